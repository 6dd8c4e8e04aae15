namespace Iris.Synchronizer
{
    partial class SynchronizeDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SynchronizeDlg));
            this.btnSyncToInbox = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.sstStatusbar = new System.Windows.Forms.StatusStrip();
            this.sslStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblState = new System.Windows.Forms.TextBox();
            this.btnUploadDataset = new System.Windows.Forms.Button();
            this.bgw = new System.ComponentModel.BackgroundWorker();
            this.btnCancel = new System.Windows.Forms.Button();
            this.sstStatusbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSyncToInbox
            // 
            this.btnSyncToInbox.Image = global::Iris.Synchronizer.Properties.Resources.sendtoinbox1;
            this.btnSyncToInbox.Location = new System.Drawing.Point(12, 12);
            this.btnSyncToInbox.Name = "btnSyncToInbox";
            this.btnSyncToInbox.Size = new System.Drawing.Size(162, 111);
            this.btnSyncToInbox.TabIndex = 8;
            this.btnSyncToInbox.Text = "Send data to Inbox";
            this.btnSyncToInbox.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSyncToInbox.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.btnSyncToInbox.UseVisualStyleBackColor = true;
            this.btnSyncToInbox.Click += new System.EventHandler(this.btnSynctoinbox_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(480, 271);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(95, 25);
            this.btnOk.TabIndex = 35;
            this.btnOk.Text = "Close";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // sstStatusbar
            // 
            this.sstStatusbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sslStatusLabel});
            this.sstStatusbar.Location = new System.Drawing.Point(0, 310);
            this.sstStatusbar.Name = "sstStatusbar";
            this.sstStatusbar.Size = new System.Drawing.Size(583, 22);
            this.sstStatusbar.SizingGrip = false;
            this.sstStatusbar.TabIndex = 40;
            this.sstStatusbar.Text = "statusStrip1";
            // 
            // sslStatusLabel
            // 
            this.sslStatusLabel.AutoSize = false;
            this.sslStatusLabel.Name = "sslStatusLabel";
            this.sslStatusLabel.Size = new System.Drawing.Size(560, 17);
            this.sslStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblState
            // 
            this.lblState.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblState.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblState.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblState.Font = new System.Drawing.Font("Consolas", 9.75F);
            this.lblState.Location = new System.Drawing.Point(180, 12);
            this.lblState.Multiline = true;
            this.lblState.Name = "lblState";
            this.lblState.ReadOnly = true;
            this.lblState.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.lblState.Size = new System.Drawing.Size(395, 241);
            this.lblState.TabIndex = 41;
            // 
            // btnUploadDataset
            // 
            this.btnUploadDataset.Image = global::Iris.Synchronizer.Properties.Resources.UploadDataset;
            this.btnUploadDataset.Location = new System.Drawing.Point(12, 144);
            this.btnUploadDataset.Name = "btnUploadDataset";
            this.btnUploadDataset.Size = new System.Drawing.Size(162, 111);
            this.btnUploadDataset.TabIndex = 42;
            this.btnUploadDataset.Text = "Upload dataset to App Service";
            this.btnUploadDataset.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnUploadDataset.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.btnUploadDataset.UseVisualStyleBackColor = true;
            this.btnUploadDataset.Click += new System.EventHandler(this.btnUploadDataset_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(379, 271);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(95, 25);
            this.btnCancel.TabIndex = 43;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SynchronizeDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 332);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUploadDataset);
            this.Controls.Add(this.lblState);
            this.Controls.Add(this.btnSyncToInbox);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.sstStatusbar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(589, 361);
            this.Name = "SynchronizeDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Syncronize with IrisBG Handheld App ";
            this.sstStatusbar.ResumeLayout(false);
            this.sstStatusbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button btnSyncToInbox;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.StatusStrip sstStatusbar;
        private System.Windows.Forms.ToolStripStatusLabel sslStatusLabel;
        private System.Windows.Forms.TextBox lblState;
        private System.Windows.Forms.Button btnUploadDataset;
        private System.ComponentModel.BackgroundWorker bgw;
        private System.Windows.Forms.Button btnCancel;
    }
}
