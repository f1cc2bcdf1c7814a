/*
 * Lets the user branch a source team project into a named development branch under a development
 * project, taken either from a baseline label or from the latest version. Load fills both project
 * lists, and picking a source project fills the baseline list with labels on that project's root
 * folder. Setting the workspace location looks up the workspace that already maps that folder and
 * stores it in ws. OK either reuses ws or creates a new workspace, then pends the branch and
 * checks it in. The versionControl field is assigned only in Load, so the other handlers need Load
 * to have reached a server first.
 */
using System;
using System.Windows.Forms;
using EnvDTE80;
using System.Text;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.VisualStudio.CommandBars;
using System.Reflection;
using System.Resources;

namespace ClearTfs
{
	public partial class JoinProjectForm : Form
	{
		/// <summary>
		/// Assigns neither VCE nor _app; only the two-argument constructor sets them.
		/// </summary>
		public JoinProjectForm()
		{
			InitializeComponent();
		}

		public VersionControlExt VCE { get; private set; }
		public DTE2 _app { get; private set; }

		/// <summary>
		/// Both arguments are checked before InitializeComponent, so a null argument throws before
		/// any control exists.
		/// </summary>
		public JoinProjectForm(VersionControlExt vxt, DTE2 app)
		{
			if (vxt == null)
			{
				throw new ArgumentNullException("ERROR_ARG_DTE");
			}
			this.VCE = vxt;
			if (app == null)
			{
				throw new ArgumentNullException("ERROR_ARG_APP_NULL");
			}
			this._app = app;

			InitializeComponent();
		}

		void JoinProjectForm_Load(object sender, EventArgs e)
		{
			if(!this.VCE.Explorer.Connected)
			{
				MessageBox.Show(ClearTFS.ERROR_NOT_CONNECTED, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
				return;
			}
			try
			{
				tfs = this.VCE.Explorer.Workspace.VersionControlServer.TeamFoundationServer;
				if(tfs != null)
				{
					versionControl = this.VCE.Explorer.Workspace.VersionControlServer;
					WorkItemStore store = (WorkItemStore)tfs.GetService(typeof(WorkItemStore));
					ProjectCollection projects = store.Projects;
					// Each combo gets its own ProjectInfo instance, so the two lists never share
					// item objects.
					foreach(Project project in projects)
					{
						this.ctlProjList.Items.Add(new ProjectInfo(project));
						this.cmbTarget.Items.Add(new ProjectInfo(project));
					}
				}

				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

		}

		void ctlProjList_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				ProjectInfo info = ctlProjList.SelectedItem as ProjectInfo;
				// For a source project named Alpha this asks for "$/Alpha" with no recursion, so
				// only the root folder comes back and only labels matching "BaseLine*" scoped to
				// it are listed. If nothing is selected, info is null and the resulting exception
				// is shown in the warning box.
				ItemSpec spec = new ItemSpec(string.Format("$/{0}", info.project.Name), RecursionType.None);
				ItemSet set = versionControl.GetItems(spec, VersionSpec.Latest, DeletedState.NonDeleted, ItemType.Folder, true);
				// Cleared first so that switching the source project replaces the baseline list
				// instead of adding to it.
				cmbBaseline.Items.Clear();

				foreach (Item item in set.Items)
				{
					VersionControlLabel[] labels = versionControl.QueryLabels("BaseLine*", null, null, false, item.ServerItem, VersionSpec.Latest);
					foreach (VersionControlLabel label in labels)
					{
						cmbBaseline.Items.Add(new LabelInfo(label));

					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		void btnWSLoc_Click(object sender, EventArgs e)
		{
			if(ctrlFolderBrowser.ShowDialog() == DialogResult.OK)
			{
				edWorkspaceLoc.Text = ctrlFolderBrowser.SelectedPath;
			}
		}

		void btnOK_Click(object sender, EventArgs e)
		{
			if(!this.VCE.Explorer.Connected)
			{
				MessageBox.Show(ClearTFS.ERROR_NOT_CONNECTED, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
				return;
			}
			try
			{
				ResourceManager mgr = ClearTFS.ResourceManager;
				ProjectInfo src = ctlProjList.SelectedItem as ProjectInfo;
				ProjectInfo target = cmbTarget.SelectedItem as ProjectInfo;
				
				// Maps the target project root to the chosen folder; for target Dev and folder
				// C:\work this maps $/Dev to C:\work. The mapping is used only when a new
				// workspace has to be created.
				WorkingFolder[] wfs = new[] { new WorkingFolder("$/" + target.project.Name, edWorkspaceLoc.Text, WorkingFolderType.Map) };
				if (ws == null)
				{
					try
					{
						ws = versionControl.CreateWorkspace(edWorkSpaceName.Text, System.Environment.UserName, "ClearTfs working environment", wfs, System.Environment.MachineName, true);

					}
					catch (Exception ex)
					{
						MessageBox.Show(mgr.GetString("ERROR_CREATE_WORKSPACE") + ex.Message, this.Text);
						return;
					}
				}
				VersionSpec spec;
				VersionControlLabel label;
				if(cmbBaseline.SelectedItem != null)
				{
					label = ((LabelInfo)cmbBaseline.SelectedItem).Label;
					spec = new LabelVersionSpec(label.Name);
				}
				else
				{
					spec = LatestVersionSpec.Instance;
				}
				// For source Main, target Dev and branch name feature this branches $/Main to
				// $/Dev/feature at the chosen version. The return value counts pended changes, so
				// zero or less means nothing was pended and nothing is checked in.
				int ret = ws.PendBranch("$/" + src.project.Name, "$/" + target.project.Name + "/" + edDevBranchName.Text, spec);
				if (ret <= 0)
				{
					MessageBox.Show(string.Format(mgr.GetString("ERROR_FAILED_CREATE_DEV_BRANCH"), edDevBranchName.Text));
					return;
				}

				// Checks in every pending change in the workspace, not only the new branch.
				ws.CheckIn(ws.GetPendingChanges(), "Development environment Created");
				this.Close();
				MessageBox.Show(string.Format(mgr.GetString("JOINED_PROJECT"), edDevBranchName.Text, target.project.Name), this.Text);


			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}


		void edWorkspaceLoc_TextChanged(object sender, EventArgs e)
		{
			// Only reports the lost connection; the lookup below still runs.
			if (!this.VCE.Explorer.Connected)
			{
				MessageBox.Show(ClearTFS.ERROR_NOT_CONNECTED, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			try
			{
				this.edWorkSpaceName.Text = "";
				this.edWorkSpaceName.Enabled = true;
				ws = null;
				ws = versionControl.GetWorkspace(edWorkspaceLoc.Text);
				this.edWorkSpaceName.Text = ws.DisplayName;
				edWorkSpaceName.Enabled = false;
			}
			catch(Exception)
			{
			}
		}

		void edWorkspaceLoc_Enter(object sender, EventArgs e)
		{
			// Detaches TextChanged while the box has focus, so typing does not start a workspace
			// lookup on every keystroke; Leave does one lookup and reattaches the handler.
			this.edWorkspaceLoc.TextChanged -= edWorkspaceLoc_TextChanged;

		}

		void edWorkspaceLoc_Leave(object sender, EventArgs e)
		{
			try
			{
				// Cleared before the lookup so that if no workspace maps this folder and
				// GetWorkspace throws, ws stays null, the name box is empty and editable, and OK
				// creates a new workspace.
				this.edWorkSpaceName.Text = "";
				this.edWorkSpaceName.Enabled = true;
				ws = null;
				ws = versionControl.GetWorkspace(edWorkspaceLoc.Text);
				this.edWorkSpaceName.Text = ws.DisplayName;
				edWorkSpaceName.Enabled = false;
			}
			catch(Exception)
			{

			}
			finally
			{
				// Reattached in finally so the handler comes back even when the lookup throws,
				// which keeps exactly one subscription across each Enter and Leave pair.
				edWorkspaceLoc.TextChanged += new EventHandler(edWorkspaceLoc_TextChanged);
			}
		}

		void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		Workspace ws;
		VersionControlServer versionControl;
		TeamFoundationServer tfs;


	}
}
