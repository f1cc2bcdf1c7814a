using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace ClearTfs
{
	partial class JoinProjectForm
	{
		
		/// <summary>
		/// Lets the designer know that this method should be called when the form is being disposed, so that it
		/// can call its own Dispose, as well as calls to Dispose any objects it has created.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			//
			// Make sure that we call the parent's Dispose()
			//
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Initializes the form.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();

			this.label1 = new System.Windows.Forms.Label();
			this.ctlProjList = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.edWorkSpaceName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cmbBaseline = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.edWorkspaceLoc = new System.Windows.Forms.TextBox();
			this.btnWSLoc = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.ctrlFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.cmbTarget = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.edDevBranchName = new System.Windows.Forms.TextBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();


			// label1
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(26, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(83, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Source Project :";
			
			// ctlProjList
			this.ctlProjList.FormattingEnabled = true;
			this.ctlProjList.Location = new System.Drawing.Point(116, 13);
			this.ctlProjList.Name = "ctlProjList";
			this.ctlProjList.Size = new System.Drawing.Size(156, 21);
			this.ctlProjList.TabIndex = 1;
			this.toolTip.SetToolTip(this.ctlProjList, "Main Project. This should be treated as the integration stream in clear case");
			this.ctlProjList.SelectedIndexChanged += new EventHandler(this.ctlProjList_SelectedIndexChanged);

			// label2
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(13, 123);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "WorkspaceName :";
			
			// edWorkSpaceName
			this.edWorkSpaceName.Location = new System.Drawing.Point(116, 123);
			this.edWorkSpaceName.Name = "edWorkSpaceName";
			this.edWorkSpaceName.Size = new System.Drawing.Size(156, 20);
			this.edWorkSpaceName.TabIndex = 9;
			this.toolTip.SetToolTip(this.edWorkSpaceName, "If there no workspaces assigned to the working folder then you might want to give a name");

			// label3
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(5, 152);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 13);
			this.label3.TabIndex = 10;
			this.label3.Text = "Seed from Baseline :";
			
			// cmbBaseline
			this.cmbBaseline.FormattingEnabled = true;
			this.cmbBaseline.Location = new System.Drawing.Point(116, 149);
			this.cmbBaseline.Name = "cmbBaseline";
			this.cmbBaseline.Size = new System.Drawing.Size(156, 21);
			this.cmbBaseline.TabIndex = 11;
			this.toolTip.SetToolTip(this.cmbBaseline, "When joining a project you can either get the current version from the main branch or select a version by the label. ");

			// label4
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(0, 97);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(109, 13);
			this.label4.TabIndex = 6;
			this.label4.Text = "Workspace Location:";
			
			// edWorkspaceLoc
			this.edWorkspaceLoc.Location = new System.Drawing.Point(116, 97);
			this.edWorkspaceLoc.Name = "edWorkspaceLoc";
			this.edWorkspaceLoc.Size = new System.Drawing.Size(156, 20);
			this.edWorkspaceLoc.TabIndex = 7;
			this.toolTip.SetToolTip(this.edWorkspaceLoc, "This is the working folder in workspace. ");
			this.edWorkspaceLoc.TextChanged += new EventHandler(this.edWorkspaceLoc_TextChanged);
			this.edWorkspaceLoc.Leave += new EventHandler(this.edWorkspaceLoc_Leave);
			this.edWorkspaceLoc.Enter += new EventHandler(this.edWorkspaceLoc_Enter);
			
			// btnWSLoc
			this.btnWSLoc.Location = new System.Drawing.Point(278, 97);
			this.btnWSLoc.Name = "btnWSLoc";
			this.btnWSLoc.Size = new System.Drawing.Size(28, 23);
			this.btnWSLoc.TabIndex = 12;
			this.btnWSLoc.Text = "...";
			this.btnWSLoc.UseVisualStyleBackColor = true;
			this.btnWSLoc.Click += new EventHandler(this.btnWSLoc_Click);
			
			// btnOK
			this.btnOK.Location = new System.Drawing.Point(67, 188);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 13;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			
			// btnCancel
			this.btnCancel.Location = new System.Drawing.Point(167, 188);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 14;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			
			// cmbTarget
			this.cmbTarget.FormattingEnabled = true;
			this.cmbTarget.Location = new System.Drawing.Point(116, 41);
			this.cmbTarget.Name = "cmbTarget";
			this.cmbTarget.Size = new System.Drawing.Size(156, 21);
			this.cmbTarget.TabIndex = 3;
			this.toolTip.SetToolTip(this.cmbTarget, "The development project in TFS. This is equivalent to the development stream.");
			
			// label5
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(31, 44);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "Dev. Project :";
			
			// label6
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(5, 74);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(98, 13);
			this.label6.TabIndex = 4;
			this.label6.Text = "Dev Branch Name:";
			
			// edDevBranchName
			this.edDevBranchName.Location = new System.Drawing.Point(116, 71);
			this.edDevBranchName.Name = "edDevBranchName";
			this.edDevBranchName.Size = new System.Drawing.Size(156, 20);
			this.edDevBranchName.TabIndex = 5;
			this.toolTip.SetToolTip(this.edDevBranchName, "The name you want to call this development branch.");

			// JoinProjectForm
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(311, 219);
			this.Controls.Add(this.edDevBranchName);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.cmbTarget);

			
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnWSLoc);
			this.Controls.Add(this.edWorkspaceLoc);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cmbBaseline);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.edWorkSpaceName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.ctlProjList);
			this.Controls.Add(this.label1);
			this.Name = "JoinProjectForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Join Project";
			
			
			this.Load += new EventHandler(this.JoinProjectForm_Load);
			
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox ctlProjList;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox edWorkSpaceName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbBaseline;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox edWorkspaceLoc;
		private System.Windows.Forms.Button btnWSLoc;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private FolderBrowserDialog ctrlFolderBrowser;
		private ComboBox cmbTarget;
		private Label label5;
		private Label label6;
		private TextBox edDevBranchName;
		private ToolTip toolTip;
	}
}
