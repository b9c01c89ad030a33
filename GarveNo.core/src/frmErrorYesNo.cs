/*
 * Extends the error window with a question line and a No button, and relabels the inherited OK
 * button as Yes.
 */
using System;
using System.Windows.Forms;

namespace GarveNo.core
{
    /// <summary>
    /// The error window asking whether to continue: Yes (DialogResult.Yes) goes on, No
    /// (DialogResult.No) stops.
    /// </summary>
    public class frmErrorYesNo : frmError
    {
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.Button btnNo;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblQuestion = new System.Windows.Forms.Label();
            this.btnNo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblQuestion
            // 
            this.lblQuestion.Location = new System.Drawing.Point(12, 240);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(290, 16);
            this.lblQuestion.TabIndex = 4;
            this.lblQuestion.Text = "Do you want to continue?";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnOK.Location = new System.Drawing.Point(312, 236);
            this.btnOK.Text = "Yes";
            // 
            // btnNo
            // 
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.Location = new System.Drawing.Point(393, 236);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 25);
            this.btnNo.TabIndex = 1;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            // 
            // frmErrorYesNo
            // 
            this.CancelButton = this.btnNo;
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.lblQuestion);
            this.Name = "frmErrorYesNo";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public frmErrorYesNo(string message, Exception ex)
            : base(message, ex)
        {
            // Runs after the base constructor has built btnOK; this form's own InitializeComponent
            // then moves that button and changes its result to DialogResult.Yes, and Escape maps
            // to No.
            InitializeComponent();
        }
    }
}
