/*
 * Lets the user choose a development branch and merge between it and the branch it was created
 * from. A Rebase merges the source into the development branch, optionally up to a baseline label.
 * A Deliver merges the development branch back into the source with a check-in lock. The Deliver
 * flag, set in the constructor, picks the title, hides the baseline controls and sets the merge
 * direction. Load fills the branch list, choosing a branch fills the source text box, which in
 * turn refreshes the baseline list, and Start runs the merge and auto-resolves conflicts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio.TeamFoundation;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using EnvDTE80;

namespace ClearTfs
{
    public partial class MergeForm : Form
    {
        /// <summary>
        /// Resource strings for titles and messages; like VCE, it is only set by the three-argument
        /// constructor, which every handler here relies on.
        /// </summary>
        private System.Resources.ResourceManager rm;
        public VersionControlExt VCE { get; private set; }

        public DTE2 _app { get; private set; }

        /// <summary>
        /// True merges the development branch into its source; false rebases the development branch
        /// from the source.
        /// </summary>
        public bool Deliver { get; private set; }


        public MergeForm()
        {
            InitializeComponent();
        }

        public MergeForm(VersionControlExt vxt,DTE2 app,bool deliver)
        {
            // Either null argument throws ArgumentNullException before any field or control is
            // set.
            if (vxt == null || app == null)
            {
                throw new ArgumentNullException("Version conrol and app cannot be null");
            }
            rm = ClearTFS.ResourceManager;
            VCE = vxt;
            _app = app;
            Deliver = deliver;
            // The controls are created here, so hiding them or setting the title must come after
            // this call.
            InitializeComponent();
            if (Deliver)
            {
                this.Text = rm.GetString("MERGE_FORM_DELIVER");
                // A Deliver merges without a label, so the baseline picker is hidden.
                lbsBaseline.Visible = false;
                cmbBaseLine.Visible = false;
            }
            else
            {
                this.Text = rm.GetString("MERGE_FORM_REBASE");
            }
        }

        private void MergeForm_Load(object sender, EventArgs e)
        {
            Workspace wk = VCE.Explorer.Workspace;
            PendingChange[] changes = wk.GetPendingChanges();
            // Any pending change in the workspace aborts the dialog, so a merge never mixes with
            // existing edits.
            if (changes.GetLength(0) > 0)
            {
                MessageBox.Show(rm.GetString("ERROR_FILES_CHECKEDOUT"), this.Text);
                this.Close();
                return;
            }
            edMergeInfo.Text = rm.GetString(Deliver ? "DELIVER_INFO" : "REBASE_INFO");
            VersionControlServer vcs = VCE.Explorer.Workspace.VersionControlServer;
            TeamFoundationServer server = VCE.Explorer.Workspace.VersionControlServer.TeamFoundationServer;
            // Holds one ItemSpec per pass, so branchtree[0][0] is the history of that project's
            // root folder; it is cleared at the end of each pass so the next query covers only the
            // next project.
            List<ItemSpec> list = new List<ItemSpec>();
            WorkItemStore store = (WorkItemStore)server.GetService(typeof(WorkItemStore));
            ProjectCollection projects = store.Projects;
            foreach (Project project in projects)
            {
                // For a team project named Alpha this queries "$/Alpha" one level deep.
                list.Add(new ItemSpec("$/" + project.Name, RecursionType.OneLevel));
                BranchHistoryTreeItem[][] branchtree = vcs.GetBranchHistory(list.ToArray(), VersionSpec.Latest);
                foreach (BranchHistoryTreeItem child in branchtree[0][0].Children)
                {
                    // A DeletionId of zero marks a branch that still exists; deleted branches are
                    // skipped.
                    if (child.Relative.BranchToItem.DeletionId == 0)
                    {
                        // Branch is not deleted
                        cmblDevProject.Items.Add(new BranchInfo(child.Relative.BranchFromItem.ServerItem,
                            child.Relative.BranchToItem.ServerItem,
                            true));
                    }
                }
                list.Clear();
            }
        }

        // Displays source branch
        private void cmblDevProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting the text fires edSourceProject_TextChanged, which reloads the baseline list
            // for the new source.
            this.edSourceProject.Text = ((BranchInfo)this.cmblDevProject.SelectedItem).BranchFrom;
        }

        private void edSourceProject_TextChanged(object sender, EventArgs e)
        {
            VersionControlServer server = VCE.Explorer.Workspace.VersionControlServer;
            ItemSpec item = new ItemSpec(this.edSourceProject.Text, RecursionType.None);
            // Only the folder at that exact path is returned; a path that is not an existing
            // folder yields no items and leaves the baseline list empty.
            ItemSet sourceProject = server.GetItems(item, VersionSpec.Latest, DeletedState.NonDeleted, ItemType.Folder, true);
            // Cleared first so labels of a previously chosen source do not remain selectable.
            this.cmbBaseLine.Items.Clear();
            foreach (Item myItem in sourceProject.Items)
            {
                // Finds labels whose names start with "BaseLine" that are scoped to the source
                // folder.
                VersionControlLabel[] labels = server.QueryLabels("BaseLine*", null, null, false, myItem.ServerItem, VersionSpec.Latest);
                foreach (VersionControlLabel possibleLabel in labels)
                {
                    this.cmbBaseLine.Items.Add(new LabelInfo(possibleLabel));
                }
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {

            try
            {
                Workspace workspace = VCE.Explorer.Workspace;
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                GetStatus status = null;
                // With no development branch selected the cast yields null and the property access
                // throws, which the catch below reports.
                string mergePath = ((BranchInfo)this.cmblDevProject.SelectedItem).BranchTo;
                if (!Deliver)
                {

                    LabelVersionSpec labelVerspec;
                    // The selected label is passed as the end version with a null start version, so
                    // the merge takes the source up to the baseline; with no label selected, both ends
                    // are null.
                    if (this.cmbBaseLine.SelectedItem != null)
                    {
                        VersionControlLabel label = ((LabelInfo)this.cmbBaseLine.SelectedItem).Label;
                        labelVerspec = new LabelVersionSpec(label.Name);
                    }
                    else
                    {
                        labelVerspec = null;
                    }

                    // The merge writes pending changes into the local copy of the development
                    // branch, so that path must be mapped in the workspace.
                    if (VCE.Explorer.Workspace.IsServerPathMapped(mergePath))
                    {
                        status = workspace.Merge(this.edSourceProject.Text, mergePath, null, labelVerspec, LockLevel.None, RecursionType.Full, MergeOptions.None);
                    }
                    else
                    {
                        MessageBox.Show(String.Format(rm.GetString("ERROR_PATH_NOTMAPPED"), mergePath), this.Text);
                    }

                }
                else
                {
                    // On a Deliver the source project receives the changes, so it is the path that
                    // must be mapped; LockLevel.Checkin is requested for the merge.
                    if (VCE.Explorer.Workspace.IsServerPathMapped(this.edSourceProject.Text))
                    {
                        // deliver the changes
                        status = workspace.Merge(mergePath, this.edSourceProject.Text, null, null, LockLevel.Checkin, RecursionType.Full, MergeOptions.None);
                    }
                    else
                    {
                        MessageBox.Show(String.Format(rm.GetString("ERROR_PATH_NOTMAPPED"), this.edSourceProject.Text), this.Text);
                    }
                }

                // Reset before the early return so the wait cursor does not stay on screen.
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                // No merge ran when the target was not mapped.
                if (status == null)
                {
                    return;
                }
                if (status.NumConflicts > 0)
                {

                    // Conflicts are queried recursively under the merge's target: the development
                    // branch on a Rebase, the source project on a Deliver.
                    Conflict[] conflicts = workspace.QueryConflicts(new string[] { Deliver ? this.edSourceProject.Text : ((BranchInfo)this.cmblDevProject.SelectedItem).BranchTo }, true);
                    foreach (Conflict conflict in conflicts)
                    {
                        // Only conflicts whose content merges automatically are marked AcceptMerge
                        // and resolved; the rest remain for the user to resolve.
                        if (workspace.MergeContent(conflict, true))
                        {
                            conflict.Resolution = Resolution.AcceptMerge;
                            workspace.ResolveConflict(conflict);
                        }
                    }
                }
                // The dialog closes before the completion message is shown.
                Close();
                if (!Deliver)
                {
                    MessageBox.Show(rm.GetString("REBASE_COMPLETE"));
                }
                else
                {
                    MessageBox.Show(rm.GetString("DELIVER_COMPLETE"));
                }

            }
            catch (Exception ex)
            {
                // Any failure, including from the server calls, is shown with the dialog's title
                // and leaves the form open.
                MessageBox.Show(ex.Message, this.Text);
            }

        }
    }

    /// <summary>
    /// Wraps a label so the baseline combo box shows its name and Start can read back the label.
    /// </summary>
    class LabelInfo
    {
        public VersionControlLabel Label { get; set; }

        public LabelInfo(VersionControlLabel lbl)
        {
            this.Label = lbl;
        }
        public override string ToString()
        {
            return this.Label.Name;
        }
    }

    /// <summary>
    /// Wraps a team project so a list control would display its name.
    /// </summary>
    class ProjectInfo
    {
        public Project project { get; private set; }
        public override string ToString()
        {
            return this.project.Name;
        }

        public ProjectInfo(Project prj)
        {
            this.project = prj;
        }
    }
    /// <summary>
    /// Carries both ends of a branch relation; with ShowTarget true, as Load always passes, the
    /// combo box shows the development branch path, e.g. "$/Alpha/Dev" rather than its source.
    /// </summary>
    class BranchInfo
    {
        public string BranchFrom { get; private set; }
        public string BranchTo { get; private set; }

        public bool ShowTarget { get; private set; }

        public BranchInfo(string source, string target, bool showTarget)
        {
            this.BranchFrom = source;
            this.BranchTo = target;
            this.ShowTarget = showTarget;
        }
        public override string ToString()
        {
            return this.ShowTarget ? this.BranchTo : this.BranchFrom;
        }
    }
}
