/*
 * Builds a checklist dialog from name/object pairs and turns the check states back into entries.
 * Its message names the side and location the deletions apply to. A caller constructs it, calls
 * AddSelection once per item, shows it, then reads GetSelection. Every row starts ticked, so
 * pressing OK without changes selects everything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarveNo.core
{
    /// <summary>
    /// Lists the items that no longer exist on the other side, all checked; the checked ones are
    /// to be deleted at the given location.
    /// </summary>
    public class frmDeleteItems : System.Windows.Forms.Form
    {
        public enum DeleteType { Local, Google }

        public enum DeleteItemType { Document }

        /// <summary>
        /// Pairs a caller's object with whether its row was left ticked.
        /// </summary>
        public class DeleteEntry
        {
            public object Object;
            public bool Delete;
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.CheckedListBox lstItems;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        // The objects behind lstItems' entries, at the same indexes.
        private List<object> m_items = new List<object>();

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
            this.lblMessage = new System.Windows.Forms.Label();
            this.lstItems = new System.Windows.Forms.CheckedListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoEllipsis = true;
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(416, 48);
            this.lblMessage.TabIndex = 0;
            // 
            // lstItems
            // 
            this.lstItems.CheckOnClick = true;
            this.lstItems.HorizontalScrollbar = true;
            this.lstItems.IntegralHeight = false;
            this.lstItems.Location = new System.Drawing.Point(12, 66);
            this.lstItems.Name = "lstItems";
            this.lstItems.Size = new System.Drawing.Size(416, 200);
            this.lstItems.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(272, 276);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(353, 276);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmDeleteItems
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(440, 313);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lstItems);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDeleteItems";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarveNo - Delete Items";
            this.ResumeLayout(false);

        }

        #endregion

        public frmDeleteItems(DeleteType deleteType, DeleteItemType itemType, string location)
        {
            InitializeComponent();

            // Only DeleteType.Local chooses the local-folder wording; any other value gets the
            // Google-collection text.
            if (deleteType == DeleteType.Local)
                lblMessage.Text = "The following documents no longer exist in the Google collection and will be deleted from the local folder " + location + ":";
            else
                lblMessage.Text = "The following documents no longer exist in the local folder and will be deleted from the Google collection " + location + ":";
        }

        public void AddSelection(string name, object item)
        {
            // Both lists grow together, so row i in lstItems always belongs to m_items[i]; adding
            // rows to lstItems any other way would break GetSelection's pairing.
            m_items.Add(item);
            lstItems.Items.Add(name, true);
        }

        /// <summary>
        /// Returns an entry for every added item, unticked ones included with Delete false. It does
        /// not look at DialogResult, so the caller must check for OK and filter on Delete itself.
        /// </summary>
        public List<DeleteEntry> GetSelection()
        {
            List<DeleteEntry> selection = new List<DeleteEntry>();
            for (int i = 0; i < m_items.Count; i++)
            {
                DeleteEntry entry = new DeleteEntry();
                entry.Object = m_items[i];
                entry.Delete = lstItems.GetItemChecked(i);
                selection.Add(entry);
            }
            return selection;
        }
    }
}
