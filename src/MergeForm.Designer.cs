namespace ClearTfs
{
    partial class MergeForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.cmblDevProject = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbsBaseline = new System.Windows.Forms.Label();
            this.cmbBaseLine = new System.Windows.Forms.ComboBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.edSourceProject = new System.Windows.Forms.TextBox();
            this.edMergeInfo = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 81);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Development Project:";
            // 
            // cmblDevProject
            // 
            this.cmblDevProject.FormattingEnabled = true;
            this.cmblDevProject.Location = new System.Drawing.Point(143, 81);
            this.cmblDevProject.Name = "cmblDevProject";
            this.cmblDevProject.Size = new System.Drawing.Size(203, 21);
            this.cmblDevProject.TabIndex = 2;
            this.cmblDevProject.SelectedIndexChanged += new System.EventHandler(this.cmblDevProject_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 111);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Source Project :";
            // 
            // lbsBaseline
            // 
            this.lbsBaseline.AutoSize = true;
            this.lbsBaseline.Location = new System.Drawing.Point(20, 148);
            this.lbsBaseline.Name = "lbsBaseline";
            this.lbsBaseline.Size = new System.Drawing.Size(116, 13);
            this.lbsBaseline.TabIndex = 5;
            this.lbsBaseline.Text = "Rebase From Baseline:";
            // 
            // cmbBaseLine
            // 
            this.cmbBaseLine.FormattingEnabled = true;
            this.cmbBaseLine.Location = new System.Drawing.Point(143, 139);
            this.cmbBaseLine.Name = "cmbBaseLine";
            this.cmbBaseLine.Size = new System.Drawing.Size(203, 21);
            this.cmbBaseLine.TabIndex = 6;
            // 
            // btnStart
            // 
            this.btnStart.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnStart.Location = new System.Drawing.Point(146, 188);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 7;
            this.btnStart.Text = "Start";
            this.btnStart.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // edSourceProject
            // 
            this.edSourceProject.Location = new System.Drawing.Point(143, 111);
            this.edSourceProject.Name = "edSourceProject";
            this.edSourceProject.Size = new System.Drawing.Size(203, 20);
            this.edSourceProject.TabIndex = 8;
            this.edSourceProject.TextChanged += new System.EventHandler(this.edSourceProject_TextChanged);
            // 
            // edMergeInfo
            // 
            this.edMergeInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edMergeInfo.Enabled = false;
            this.edMergeInfo.Location = new System.Drawing.Point(23, 13);
            this.edMergeInfo.Multiline = true;
            this.edMergeInfo.Name = "edMergeInfo";
            this.edMergeInfo.Size = new System.Drawing.Size(323, 62);
            this.edMergeInfo.TabIndex = 9;
            // 
            // MergeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 227);
            this.Controls.Add(this.edMergeInfo);
            this.Controls.Add(this.edSourceProject);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.cmbBaseLine);
            this.Controls.Add(this.lbsBaseline);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmblDevProject);
            this.Controls.Add(this.label1);
            this.Name = "MergeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MergeForm";
            this.Load += new System.EventHandler(this.MergeForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmblDevProject;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbsBaseline;
        private System.Windows.Forms.ComboBox cmbBaseLine;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.TextBox edSourceProject;
        private System.Windows.Forms.TextBox edMergeInfo;
    }
}
