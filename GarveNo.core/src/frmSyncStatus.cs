/*
 * Shows the progress of a sync pass in a fixed dialog. Callers push text into the labels through
 * UpdateSyncStatus and set the bar through UpdateSyncActivtyPercent. The Hide and Abort buttons
 * only raise the HideDialog and Abort events, so what happens next is left to subscribers. Both
 * update methods return early once the form is disposed.
 */
using System;
using System.Windows.Forms;

namespace GarveNo.core
{
    /// <summary>
    /// Progress window of a sync pass: the mapping, the current action, both paths, the item
    /// count and the transfer's percent. Abort stops the current mapping, Hide hides the window.
    /// </summary>
    public class frmSyncStatus : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblMappingCaption;
        private System.Windows.Forms.Label lblMapping;
        private System.Windows.Forms.Label lblActionCaption;
        private System.Windows.Forms.Label lblAction;
        private System.Windows.Forms.Label lblLocalPathCaption;
        private System.Windows.Forms.Label lblLocalPath;
        private System.Windows.Forms.Label lblRemotePathCaption;
        private System.Windows.Forms.Label lblRemotePath;
        private System.Windows.Forms.Label lblItemsCaption;
        private System.Windows.Forms.Label lblItems;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btnHide;
        private System.Windows.Forms.Button btnAbort;

        /// <summary>
        /// Raised with no arguments by the Abort button; with no subscriber, clicking it does
        /// nothing.
        /// </summary>
        public event BasicCallbackHandler Abort;
        public event BasicCallbackHandler HideDialog;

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
            this.lblMappingCaption = new System.Windows.Forms.Label();
            this.lblMapping = new System.Windows.Forms.Label();
            this.lblActionCaption = new System.Windows.Forms.Label();
            this.lblAction = new System.Windows.Forms.Label();
            this.lblLocalPathCaption = new System.Windows.Forms.Label();
            this.lblLocalPath = new System.Windows.Forms.Label();
            this.lblRemotePathCaption = new System.Windows.Forms.Label();
            this.lblRemotePath = new System.Windows.Forms.Label();
            this.lblItemsCaption = new System.Windows.Forms.Label();
            this.lblItems = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnHide = new System.Windows.Forms.Button();
            this.btnAbort = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMappingCaption
            // 
            this.lblMappingCaption.Location = new System.Drawing.Point(12, 12);
            this.lblMappingCaption.Name = "lblMappingCaption";
            this.lblMappingCaption.Size = new System.Drawing.Size(80, 16);
            this.lblMappingCaption.TabIndex = 0;
            this.lblMappingCaption.Text = "Mapping:";
            // 
            // lblMapping
            // 
            this.lblMapping.AutoEllipsis = true;
            this.lblMapping.Location = new System.Drawing.Point(95, 12);
            this.lblMapping.Name = "lblMapping";
            this.lblMapping.Size = new System.Drawing.Size(373, 16);
            this.lblMapping.TabIndex = 1;
            // 
            // lblActionCaption
            // 
            this.lblActionCaption.Location = new System.Drawing.Point(12, 34);
            this.lblActionCaption.Name = "lblActionCaption";
            this.lblActionCaption.Size = new System.Drawing.Size(80, 16);
            this.lblActionCaption.TabIndex = 2;
            this.lblActionCaption.Text = "Action:";
            // 
            // lblAction
            // 
            this.lblAction.AutoEllipsis = true;
            this.lblAction.Location = new System.Drawing.Point(95, 34);
            this.lblAction.Name = "lblAction";
            this.lblAction.Size = new System.Drawing.Size(373, 16);
            this.lblAction.TabIndex = 3;
            // 
            // lblLocalPathCaption
            // 
            this.lblLocalPathCaption.Location = new System.Drawing.Point(12, 56);
            this.lblLocalPathCaption.Name = "lblLocalPathCaption";
            this.lblLocalPathCaption.Size = new System.Drawing.Size(80, 16);
            this.lblLocalPathCaption.TabIndex = 4;
            this.lblLocalPathCaption.Text = "Local:";
            // 
            // lblLocalPath
            // 
            this.lblLocalPath.AutoEllipsis = true;
            this.lblLocalPath.Location = new System.Drawing.Point(95, 56);
            this.lblLocalPath.Name = "lblLocalPath";
            this.lblLocalPath.Size = new System.Drawing.Size(373, 16);
            this.lblLocalPath.TabIndex = 5;
            // 
            // lblRemotePathCaption
            // 
            this.lblRemotePathCaption.Location = new System.Drawing.Point(12, 78);
            this.lblRemotePathCaption.Name = "lblRemotePathCaption";
            this.lblRemotePathCaption.Size = new System.Drawing.Size(80, 16);
            this.lblRemotePathCaption.TabIndex = 6;
            this.lblRemotePathCaption.Text = "Google:";
            // 
            // lblRemotePath
            // 
            this.lblRemotePath.AutoEllipsis = true;
            this.lblRemotePath.Location = new System.Drawing.Point(95, 78);
            this.lblRemotePath.Name = "lblRemotePath";
            this.lblRemotePath.Size = new System.Drawing.Size(373, 16);
            this.lblRemotePath.TabIndex = 7;
            // 
            // lblItemsCaption
            // 
            this.lblItemsCaption.Location = new System.Drawing.Point(12, 100);
            this.lblItemsCaption.Name = "lblItemsCaption";
            this.lblItemsCaption.Size = new System.Drawing.Size(80, 16);
            this.lblItemsCaption.TabIndex = 8;
            this.lblItemsCaption.Text = "Item:";
            // 
            // lblItems
            // 
            this.lblItems.Location = new System.Drawing.Point(95, 100);
            this.lblItems.Name = "lblItems";
            this.lblItems.Size = new System.Drawing.Size(373, 16);
            this.lblItems.TabIndex = 9;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 126);
            this.progressBar.Maximum = 100;
            this.progressBar.Minimum = 0;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(456, 20);
            this.progressBar.TabIndex = 10;
            // 
            // btnHide
            // 
            this.btnHide.Location = new System.Drawing.Point(312, 158);
            this.btnHide.Name = "btnHide";
            this.btnHide.Size = new System.Drawing.Size(75, 25);
            this.btnHide.TabIndex = 11;
            this.btnHide.Text = "Hide";
            this.btnHide.UseVisualStyleBackColor = true;
            this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
            // 
            // btnAbort
            // 
            this.btnAbort.Location = new System.Drawing.Point(393, 158);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(75, 25);
            this.btnAbort.TabIndex = 12;
            this.btnAbort.Text = "Abort";
            this.btnAbort.UseVisualStyleBackColor = true;
            this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
            // 
            // frmSyncStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 195);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.btnHide);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblItems);
            this.Controls.Add(this.lblItemsCaption);
            this.Controls.Add(this.lblRemotePath);
            this.Controls.Add(this.lblRemotePathCaption);
            this.Controls.Add(this.lblLocalPath);
            this.Controls.Add(this.lblLocalPathCaption);
            this.Controls.Add(this.lblAction);
            this.Controls.Add(this.lblActionCaption);
            this.Controls.Add(this.lblMapping);
            this.Controls.Add(this.lblMappingCaption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "frmSyncStatus";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarveNo - Synchronizing";
            this.ResumeLayout(false);

        }

        #endregion

        public frmSyncStatus()
        {
            InitializeComponent();
        }

        private void btnHide_Click(object sender, EventArgs e)
        {
            // The null check covers the case where nothing subscribed, since invoking an empty
            // event would throw.
            if (HideDialog != null)
                HideDialog();
        }

        private void btnAbort_Click(object sender, EventArgs e)
        {
            if (Abort != null)
                Abort();
        }

        /// <summary>
        /// Called through BeginInvoke by SyncProcess; a null mapping leaves the mapping line as it is.
        /// </summary>
        public void UpdateSyncStatus(DocumentSyncMapping mapping, string currentAction, string localPath, string remotePath, long fileSize, int index, int items)
        {
            // Skips updates that arrive after the form has been closed and disposed.
            if (IsDisposed)
                return;

            if (mapping != null)
                lblMapping.Text = mapping.localPath + "  <->  " + mapping.DocumentFolderName;

            lblAction.Text = currentAction;
            lblLocalPath.Text = localPath;
            lblRemotePath.Text = remotePath;
            // A count of zero or less blanks the line; index 3 with items 10 shows "3 of 10".
            lblItems.Text = items > 0 ? index + " of " + items : "";
        }

        public void UpdateSyncActivtyPercent(DocumentSyncMapping mapping, long percentComplete, long completeSize, long position)
        {
            if (IsDisposed)
                return;

            // Clamps to the bar's 0 to 100 range before the cast, because ProgressBar.Value throws
            // outside Minimum..Maximum; 130 becomes 100 and -5 becomes 0.
            progressBar.Value = (int)Math.Max(0, Math.Min(100, percentComplete));
        }
    }
}
