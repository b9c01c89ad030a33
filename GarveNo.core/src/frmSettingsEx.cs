/*
 * Edits the general options and a list of document sync mappings through one shared detail panel.
 * The list's selection decides which working copy the panel is loaded from and stored back to.
 * m_current is the index of the mapping the fields currently show. m_loading silences the list and
 * text-change handlers while code itself changes the list. Every move away from a mapping, and OK,
 * first calls StoreFields, so edits reach the working copy before the panel is reloaded or the
 * copies are checked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarveNo.core
{
    /// <summary>
    /// The settings editor opened by "kumocmd /config FILE". It edits copies of the mappings and
    /// writes them, with the general options, into the settings only when OK succeeds: every
    /// enabled mapping's account is checked and its collection looked up (or created) first, then
    /// the settings are saved and the removed mappings' rows leave the sync table. Cancel leaves
    /// the settings untouched.
    /// </summary>
    public class frmSettingsEx : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grpGeneral;
        private System.Windows.Forms.CheckBox chkShowProgress;
        private System.Windows.Forms.CheckBox chkMinimized;
        private System.Windows.Forms.CheckBox chkCheckUpdates;
        private System.Windows.Forms.CheckBox chkCheckBetaUpdates;
        private System.Windows.Forms.Label lblMappings;
        private System.Windows.Forms.ListBox lstMappings;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.GroupBox grpMapping;
        private System.Windows.Forms.CheckBox chkEnabled;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblLocalPath;
        private System.Windows.Forms.TextBox txtLocalPath;
        private System.Windows.Forms.Label lblFolderName;
        private System.Windows.Forms.TextBox txtFolderName;
        private System.Windows.Forms.Label lblPathSpec;
        private System.Windows.Forms.TextBox txtPathSpec;
        private System.Windows.Forms.Label lblExclude;
        private System.Windows.Forms.TextBox txtExclude;
        private System.Windows.Forms.Label lblDirection;
        private System.Windows.Forms.ComboBox cboDirection;
        private System.Windows.Forms.CheckBox chkSync2Google;
        private System.Windows.Forms.CheckBox chkSync2Outlook;
        private System.Windows.Forms.CheckBox chkRecursive;
        private System.Windows.Forms.CheckBox chkAllowDeletes;
        private System.Windows.Forms.CheckBox chkConfirmDeletes;
        private System.Windows.Forms.CheckBox chkUseTrash;
        private System.Windows.Forms.CheckBox chkConversion;
        private System.Windows.Forms.CheckBox chkRevisions;
        private System.Windows.Forms.CheckBox chkMakePublic;
        private System.Windows.Forms.CheckBox chkContinueOnError;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private UserSettings m_settings;
        private Controller m_controller;
        // Holds the edited copies of the mappings; never saved itself.
        private UserSettings m_work;
        /// <summary>
        /// Feed ids of removed mappings that were present in the original settings, each kept once;
        /// they are read only after a successful save.
        /// </summary>
        private List<string> m_removedFeedIds = new List<string>();
        /// <summary>
        /// -1 means the panel shows no mapping; StoreFields then does nothing and the detail group
        /// stays disabled.
        /// </summary>
        private int m_current = -1;
        /// <summary>
        /// Set while code changes the list or the fields, so the handlers neither store nor reload
        /// in the middle of that change.
        /// </summary>
        private bool m_loading;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.grpGeneral = new System.Windows.Forms.GroupBox();
            this.chkShowProgress = new System.Windows.Forms.CheckBox();
            this.chkMinimized = new System.Windows.Forms.CheckBox();
            this.chkCheckUpdates = new System.Windows.Forms.CheckBox();
            this.chkCheckBetaUpdates = new System.Windows.Forms.CheckBox();
            this.lblMappings = new System.Windows.Forms.Label();
            this.lstMappings = new System.Windows.Forms.ListBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.grpMapping = new System.Windows.Forms.GroupBox();
            this.chkEnabled = new System.Windows.Forms.CheckBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblLocalPath = new System.Windows.Forms.Label();
            this.txtLocalPath = new System.Windows.Forms.TextBox();
            this.lblFolderName = new System.Windows.Forms.Label();
            this.txtFolderName = new System.Windows.Forms.TextBox();
            this.lblPathSpec = new System.Windows.Forms.Label();
            this.txtPathSpec = new System.Windows.Forms.TextBox();
            this.lblExclude = new System.Windows.Forms.Label();
            this.txtExclude = new System.Windows.Forms.TextBox();
            this.lblDirection = new System.Windows.Forms.Label();
            this.cboDirection = new System.Windows.Forms.ComboBox();
            this.chkSync2Google = new System.Windows.Forms.CheckBox();
            this.chkSync2Outlook = new System.Windows.Forms.CheckBox();
            this.chkRecursive = new System.Windows.Forms.CheckBox();
            this.chkAllowDeletes = new System.Windows.Forms.CheckBox();
            this.chkConfirmDeletes = new System.Windows.Forms.CheckBox();
            this.chkUseTrash = new System.Windows.Forms.CheckBox();
            this.chkConversion = new System.Windows.Forms.CheckBox();
            this.chkRevisions = new System.Windows.Forms.CheckBox();
            this.chkMakePublic = new System.Windows.Forms.CheckBox();
            this.chkContinueOnError = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpGeneral.SuspendLayout();
            this.grpMapping.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpGeneral
            // 
            this.grpGeneral.Controls.Add(this.chkShowProgress);
            this.grpGeneral.Controls.Add(this.chkMinimized);
            this.grpGeneral.Controls.Add(this.chkCheckUpdates);
            this.grpGeneral.Controls.Add(this.chkCheckBetaUpdates);
            this.grpGeneral.Location = new System.Drawing.Point(12, 12);
            this.grpGeneral.Name = "grpGeneral";
            this.grpGeneral.Size = new System.Drawing.Size(656, 72);
            this.grpGeneral.TabIndex = 0;
            this.grpGeneral.TabStop = false;
            this.grpGeneral.Text = "General";
            // 
            // chkShowProgress
            // 
            this.chkShowProgress.AutoSize = true;
            this.chkShowProgress.Location = new System.Drawing.Point(12, 20);
            this.chkShowProgress.Name = "chkShowProgress";
            this.chkShowProgress.TabIndex = 0;
            this.chkShowProgress.Text = "Show the progress window";
            // 
            // chkMinimized
            // 
            this.chkMinimized.AutoSize = true;
            this.chkMinimized.Location = new System.Drawing.Point(330, 20);
            this.chkMinimized.Name = "chkMinimized";
            this.chkMinimized.TabIndex = 1;
            this.chkMinimized.Text = "Start the progress window minimized";
            // 
            // chkCheckUpdates
            // 
            this.chkCheckUpdates.AutoSize = true;
            this.chkCheckUpdates.Location = new System.Drawing.Point(12, 44);
            this.chkCheckUpdates.Name = "chkCheckUpdates";
            this.chkCheckUpdates.TabIndex = 2;
            this.chkCheckUpdates.Text = "Check for updates";
            // 
            // chkCheckBetaUpdates
            // 
            this.chkCheckBetaUpdates.AutoSize = true;
            this.chkCheckBetaUpdates.Location = new System.Drawing.Point(330, 44);
            this.chkCheckBetaUpdates.Name = "chkCheckBetaUpdates";
            this.chkCheckBetaUpdates.TabIndex = 3;
            this.chkCheckBetaUpdates.Text = "Check for beta updates";
            // 
            // lblMappings
            // 
            this.lblMappings.AutoSize = true;
            this.lblMappings.Location = new System.Drawing.Point(12, 94);
            this.lblMappings.Name = "lblMappings";
            this.lblMappings.TabIndex = 1;
            this.lblMappings.Text = "Sync mappings:";
            // 
            // lstMappings
            // 
            this.lstMappings.FormattingEnabled = true;
            this.lstMappings.IntegralHeight = false;
            this.lstMappings.HorizontalScrollbar = true;
            this.lstMappings.Location = new System.Drawing.Point(12, 112);
            this.lstMappings.Name = "lstMappings";
            this.lstMappings.Size = new System.Drawing.Size(180, 342);
            this.lstMappings.TabIndex = 2;
            this.lstMappings.SelectedIndexChanged += new System.EventHandler(this.lstMappings_SelectedIndexChanged);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(12, 462);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(85, 23);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(107, 462);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(85, 23);
            this.btnRemove.TabIndex = 4;
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // grpMapping
            // 
            this.grpMapping.Controls.Add(this.chkEnabled);
            this.grpMapping.Controls.Add(this.lblUsername);
            this.grpMapping.Controls.Add(this.txtUsername);
            this.grpMapping.Controls.Add(this.lblPassword);
            this.grpMapping.Controls.Add(this.txtPassword);
            this.grpMapping.Controls.Add(this.lblLocalPath);
            this.grpMapping.Controls.Add(this.txtLocalPath);
            this.grpMapping.Controls.Add(this.lblFolderName);
            this.grpMapping.Controls.Add(this.txtFolderName);
            this.grpMapping.Controls.Add(this.lblPathSpec);
            this.grpMapping.Controls.Add(this.txtPathSpec);
            this.grpMapping.Controls.Add(this.lblExclude);
            this.grpMapping.Controls.Add(this.txtExclude);
            this.grpMapping.Controls.Add(this.lblDirection);
            this.grpMapping.Controls.Add(this.cboDirection);
            this.grpMapping.Controls.Add(this.chkSync2Google);
            this.grpMapping.Controls.Add(this.chkSync2Outlook);
            this.grpMapping.Controls.Add(this.chkRecursive);
            this.grpMapping.Controls.Add(this.chkAllowDeletes);
            this.grpMapping.Controls.Add(this.chkConfirmDeletes);
            this.grpMapping.Controls.Add(this.chkUseTrash);
            this.grpMapping.Controls.Add(this.chkConversion);
            this.grpMapping.Controls.Add(this.chkRevisions);
            this.grpMapping.Controls.Add(this.chkMakePublic);
            this.grpMapping.Controls.Add(this.chkContinueOnError);
            this.grpMapping.Enabled = false;
            this.grpMapping.Location = new System.Drawing.Point(204, 90);
            this.grpMapping.Name = "grpMapping";
            this.grpMapping.Size = new System.Drawing.Size(464, 395);
            this.grpMapping.TabIndex = 5;
            this.grpMapping.TabStop = false;
            this.grpMapping.Text = "Selected mapping";
            // 
            // chkEnabled
            // 
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Location = new System.Drawing.Point(12, 20);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.TabIndex = 0;
            this.chkEnabled.Text = "Enabled";
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(12, 50);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.TabIndex = 1;
            this.lblUsername.Text = "Google username:";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(170, 47);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(282, 20);
            this.txtUsername.TabIndex = 2;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 77);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Google password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(170, 74);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(282, 20);
            this.txtPassword.TabIndex = 4;
            // 
            // lblLocalPath
            // 
            this.lblLocalPath.AutoSize = true;
            this.lblLocalPath.Location = new System.Drawing.Point(12, 104);
            this.lblLocalPath.Name = "lblLocalPath";
            this.lblLocalPath.TabIndex = 5;
            this.lblLocalPath.Text = "Local folder:";
            // 
            // txtLocalPath
            // 
            this.txtLocalPath.Location = new System.Drawing.Point(170, 101);
            this.txtLocalPath.Name = "txtLocalPath";
            this.txtLocalPath.Size = new System.Drawing.Size(282, 20);
            this.txtLocalPath.TabIndex = 6;
            this.txtLocalPath.TextChanged += new System.EventHandler(this.txtLocalPath_TextChanged);
            // 
            // lblFolderName
            // 
            this.lblFolderName.AutoSize = true;
            this.lblFolderName.Location = new System.Drawing.Point(12, 131);
            this.lblFolderName.Name = "lblFolderName";
            this.lblFolderName.TabIndex = 7;
            this.lblFolderName.Text = "Google collection (\\Docs):";
            // 
            // txtFolderName
            // 
            this.txtFolderName.Location = new System.Drawing.Point(170, 128);
            this.txtFolderName.Name = "txtFolderName";
            this.txtFolderName.Size = new System.Drawing.Size(282, 20);
            this.txtFolderName.TabIndex = 8;
            // 
            // lblPathSpec
            // 
            this.lblPathSpec.AutoSize = true;
            this.lblPathSpec.Location = new System.Drawing.Point(12, 158);
            this.lblPathSpec.Name = "lblPathSpec";
            this.lblPathSpec.TabIndex = 9;
            this.lblPathSpec.Text = "File pattern:";
            // 
            // txtPathSpec
            // 
            this.txtPathSpec.Location = new System.Drawing.Point(170, 155);
            this.txtPathSpec.Name = "txtPathSpec";
            this.txtPathSpec.Size = new System.Drawing.Size(282, 20);
            this.txtPathSpec.TabIndex = 10;
            // 
            // lblExclude
            // 
            this.lblExclude.AutoSize = true;
            this.lblExclude.Location = new System.Drawing.Point(12, 185);
            this.lblExclude.Name = "lblExclude";
            this.lblExclude.TabIndex = 11;
            this.lblExclude.Text = "Excluded extensions:";
            // 
            // txtExclude
            // 
            this.txtExclude.Location = new System.Drawing.Point(170, 182);
            this.txtExclude.Name = "txtExclude";
            this.txtExclude.Size = new System.Drawing.Size(282, 20);
            this.txtExclude.TabIndex = 12;
            // 
            // lblDirection
            // 
            this.lblDirection.AutoSize = true;
            this.lblDirection.Location = new System.Drawing.Point(12, 212);
            this.lblDirection.Name = "lblDirection";
            this.lblDirection.TabIndex = 13;
            this.lblDirection.Text = "Which side goes first:";
            // 
            // cboDirection
            // 
            this.cboDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDirection.FormattingEnabled = true;
            this.cboDirection.Items.AddRange(new object[] {
            "Upload first (local to Google)",
            "Download first (Google to local)"});
            this.cboDirection.Location = new System.Drawing.Point(170, 209);
            this.cboDirection.Name = "cboDirection";
            this.cboDirection.Size = new System.Drawing.Size(282, 21);
            this.cboDirection.TabIndex = 14;
            // 
            // chkSync2Google
            // 
            this.chkSync2Google.AutoSize = true;
            this.chkSync2Google.Location = new System.Drawing.Point(12, 246);
            this.chkSync2Google.Name = "chkSync2Google";
            this.chkSync2Google.TabIndex = 15;
            this.chkSync2Google.Text = "Upload changes";
            // 
            // chkSync2Outlook
            // 
            this.chkSync2Outlook.AutoSize = true;
            this.chkSync2Outlook.Location = new System.Drawing.Point(236, 246);
            this.chkSync2Outlook.Name = "chkSync2Outlook";
            this.chkSync2Outlook.TabIndex = 16;
            this.chkSync2Outlook.Text = "Download changes";
            // 
            // chkRecursive
            // 
            this.chkRecursive.AutoSize = true;
            this.chkRecursive.Location = new System.Drawing.Point(12, 272);
            this.chkRecursive.Name = "chkRecursive";
            this.chkRecursive.TabIndex = 17;
            this.chkRecursive.Text = "Include subfolders";
            // 
            // chkAllowDeletes
            // 
            this.chkAllowDeletes.AutoSize = true;
            this.chkAllowDeletes.Location = new System.Drawing.Point(236, 272);
            this.chkAllowDeletes.Name = "chkAllowDeletes";
            this.chkAllowDeletes.TabIndex = 18;
            this.chkAllowDeletes.Text = "Allow deletes";
            // 
            // chkConfirmDeletes
            // 
            this.chkConfirmDeletes.AutoSize = true;
            this.chkConfirmDeletes.Location = new System.Drawing.Point(12, 298);
            this.chkConfirmDeletes.Name = "chkConfirmDeletes";
            this.chkConfirmDeletes.TabIndex = 19;
            this.chkConfirmDeletes.Text = "Confirm deletes";
            // 
            // chkUseTrash
            // 
            this.chkUseTrash.AutoSize = true;
            this.chkUseTrash.Location = new System.Drawing.Point(236, 298);
            this.chkUseTrash.Name = "chkUseTrash";
            this.chkUseTrash.TabIndex = 20;
            this.chkUseTrash.Text = "Deleted documents to the trash";
            // 
            // chkConversion
            // 
            this.chkConversion.AutoSize = true;
            this.chkConversion.Location = new System.Drawing.Point(12, 324);
            this.chkConversion.Name = "chkConversion";
            this.chkConversion.TabIndex = 21;
            this.chkConversion.Text = "Convert to Google formats";
            // 
            // chkRevisions
            // 
            this.chkRevisions.AutoSize = true;
            this.chkRevisions.Location = new System.Drawing.Point(236, 324);
            this.chkRevisions.Name = "chkRevisions";
            this.chkRevisions.TabIndex = 22;
            this.chkRevisions.Text = "Keep revisions";
            // 
            // chkMakePublic
            // 
            this.chkMakePublic.AutoSize = true;
            this.chkMakePublic.Location = new System.Drawing.Point(12, 350);
            this.chkMakePublic.Name = "chkMakePublic";
            this.chkMakePublic.TabIndex = 23;
            this.chkMakePublic.Text = "Make the collection public";
            // 
            // chkContinueOnError
            // 
            this.chkContinueOnError.AutoSize = true;
            this.chkContinueOnError.Location = new System.Drawing.Point(236, 350);
            this.chkContinueOnError.Name = "chkContinueOnError";
            this.chkContinueOnError.TabIndex = 24;
            this.chkContinueOnError.Text = "Continue on error";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(502, 497);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(588, 497);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmSettingsEx
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(680, 532);
            this.Controls.Add(this.grpGeneral);
            this.Controls.Add(this.lblMappings);
            this.Controls.Add(this.lstMappings);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.grpMapping);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSettingsEx";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarveNo - Settings";
            this.grpGeneral.ResumeLayout(false);
            this.grpGeneral.PerformLayout();
            this.grpMapping.ResumeLayout(false);
            this.grpMapping.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public frmSettingsEx(UserSettings settings, Controller controller)
        {
            m_settings = settings;
            m_controller = controller;

            InitializeComponent();

            chkShowProgress.Checked = settings.SYNCTASK_SHOWPROG;
            chkMinimized.Checked = settings.SYNCTASK_MINPROGBOX;
            chkCheckUpdates.Checked = settings.CHECK4UPDATES2;
            chkCheckBetaUpdates.Checked = settings.CHECK4BETAUPDATES;

            // AddDocumentSyncMapping stores a copy, so the editor never touches the live mappings.
            m_work = new UserSettings(settings);
            // Starts from an empty array so only non-null entries are copied in; list rows
            // therefore match m_work's indexes, not necessarily the original array's.
            m_work.DocumentSyncMapping = new DocumentSyncMapping[0];
            if (settings.DocumentSyncMapping != null)
            {
                foreach (DocumentSyncMapping mapping in settings.DocumentSyncMapping)
                {
                    if (mapping != null)
                        m_work.AddDocumentSyncMapping(mapping);
                }
            }

            foreach (DocumentSyncMapping mapping in m_work.DocumentSyncMapping)
            {
                lstMappings.Items.Add(Caption(mapping.localPath));
            }
            // Selecting the first row raises SelectedIndexChanged, which loads that mapping; with
            // m_current still -1, the StoreFields call there does nothing.
            if (lstMappings.Items.Count > 0)
                lstMappings.SelectedIndex = 0;
            UpdateButtons();
        }

        private static string Caption(string localPath)
        {
            // Null or empty paths get a placeholder, so a new mapping still has a visible row.
            return String.IsNullOrEmpty(localPath) ? "(new mapping)" : localPath;
        }

        private void UpdateButtons()
        {
            // The two can briefly differ: Remove follows the list selection, while the panel
            // follows the mapping actually loaded.
            btnRemove.Enabled = lstMappings.SelectedIndex >= 0;
            grpMapping.Enabled = m_current >= 0;
        }

        private void ShowFields(DocumentSyncMapping m)
        {
            chkEnabled.Checked = m.Enabled;
            txtUsername.Text = m.Username ?? "";
            txtPassword.Text = m.Password ?? "";
            txtLocalPath.Text = m.localPath ?? "";
            txtFolderName.Text = m.DocumentFolderName ?? "";
            txtPathSpec.Text = m.localPathSpec ?? "";
            txtExclude.Text = m.ExcludeFileSpec ?? "";
            // Any direction other than Google2Outlook shows as the first entry.
            cboDirection.SelectedIndex = m.PrimarySyncDirection == SyncDirection.Google2Outlook ? 1 : 0;
            chkSync2Google.Checked = m.Sync2Google;
            chkSync2Outlook.Checked = m.Sync2Outlook;
            chkRecursive.Checked = m.SyncRecursive;
            chkAllowDeletes.Checked = m.AllowDeletes;
            chkConfirmDeletes.Checked = m.ConfirmDeletes;
            chkUseTrash.Checked = m.UseGDocTrash;
            chkConversion.Checked = m.AllowGoogleConversion;
            chkRevisions.Checked = m.AllowRevisions;
            chkMakePublic.Checked = m.MakePublic;
            chkContinueOnError.Checked = m.ContinueOnError;
        }

        private void ClearFields()
        {
            // Only TextBox and CheckBox controls directly inside grpMapping are reset; labels keep
            // their text, and the combo box is cleared separately to no selection.
            foreach (Control c in grpMapping.Controls)
            {
                if (c is TextBox) c.Text = "";
                if (c is CheckBox) ((CheckBox)c).Checked = false;
            }
            cboDirection.SelectedIndex = -1;
        }

        /// <summary>
        /// Writes the fields into the edited copy of the current mapping and refreshes its caption.
        /// </summary>
        private void StoreFields()
        {
            // With no current mapping, after a removal or before the first selection, there is
            // nothing to write to; the bounds check keeps a stale index from reaching past the
            // array.
            if (m_current < 0 || m_current >= m_work.DocumentSyncMapping.Length)
                return;
            DocumentSyncMapping m = m_work.DocumentSyncMapping[m_current];
            m.Enabled = chkEnabled.Checked;
            m.Username = txtUsername.Text.Trim();
            // The password is kept exactly as typed, while the other text fields are trimmed.
            m.Password = txtPassword.Text;
            m.localPath = txtLocalPath.Text.Trim();
            m.DocumentFolderName = txtFolderName.Text.Trim();
            m.localPathSpec = txtPathSpec.Text.Trim();
            m.ExcludeFileSpec = txtExclude.Text.Trim();
            // Only index 1 means Google2Outlook, so no selection (-1, as left by ClearFields) is
            // stored as Outlook2Google.
            m.PrimarySyncDirection = cboDirection.SelectedIndex == 1 ? SyncDirection.Google2Outlook : SyncDirection.Outlook2Google;
            m.Sync2Google = chkSync2Google.Checked;
            m.Sync2Outlook = chkSync2Outlook.Checked;
            m.SyncRecursive = chkRecursive.Checked;
            m.AllowDeletes = chkAllowDeletes.Checked;
            m.ConfirmDeletes = chkConfirmDeletes.Checked;
            m.UseGDocTrash = chkUseTrash.Checked;
            m.AllowGoogleConversion = chkConversion.Checked;
            m.AllowRevisions = chkRevisions.Checked;
            m.MakePublic = chkMakePublic.Checked;
            m.ContinueOnError = chkContinueOnError.Checked;
        }

        private void lstMappings_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns when code is already changing the list, so fields are never stored into the
            // wrong mapping.
            if (m_loading)
                return;
            m_loading = true;
            try
            {
                // Storing must come before m_current changes; otherwise the fields would be
                // written into the newly selected mapping.
                StoreFields();
                m_current = lstMappings.SelectedIndex;
                if (m_current >= 0)
                    ShowFields(m_work.DocumentSyncMapping[m_current]);
                else
                    ClearFields();
            }
            finally
            {
                m_loading = false;
            }
            UpdateButtons();
        }

        private void txtLocalPath_TextChanged(object sender, EventArgs e)
        {
            // Keeps the list caption in step with the local folder being typed.
            if (m_loading || m_current < 0)
                return;
            string caption = Caption(txtLocalPath.Text.Trim());
            // The items are strings, so this compares text and skips rewriting an unchanged row.
            if (!caption.Equals(lstMappings.Items[m_current]))
            {
                // Replacing an item can make the list raise SelectedIndexChanged; the flag stops
                // that from storing or reloading fields during typing.
                m_loading = true;
                lstMappings.Items[m_current] = caption;
                m_loading = false;
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Saves the shown mapping before the selection moves to the new row.
            StoreFields();
            m_work.AddDocumentSyncMapping(new DocumentSyncMapping());
            // Reads the new mapping back from the array, since the stored object is the one later
            // edits must reach.
            DocumentSyncMapping added = m_work.DocumentSyncMapping[m_work.DocumentSyncMapping.Length - 1];
            lstMappings.Items.Add(Caption(added.localPath));
            // Raises SelectedIndexChanged, which shows the new mapping's defaults and enables the
            // panel.
            lstMappings.SelectedIndex = lstMappings.Items.Count - 1;
            txtUsername.Focus();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            int index = lstMappings.SelectedIndex;
            if (index < 0)
                return;

            DocumentSyncMapping removed = m_work.DocumentSyncMapping[index];
            if (m_settings.DocumentSyncMapping != null)
            {
                foreach (DocumentSyncMapping original in m_settings.DocumentSyncMapping)
                {
                    // Records a feed id only when an original mapping has the same one, and only
                    // once.
                    if (original != null && original.FeedId == removed.FeedId && !m_removedFeedIds.Contains(removed.FeedId))
                        m_removedFeedIds.Add(removed.FeedId);
                }
            }

            List<DocumentSyncMapping> rest = new List<DocumentSyncMapping>(m_work.DocumentSyncMapping);
            rest.RemoveAt(index);
            m_work.DocumentSyncMapping = rest.ToArray();

            // The removed mapping's fields are not stored anywhere.
            m_current = -1;
            // Removing the row with the flag set keeps the handler from running before the new
            // selection is chosen below.
            m_loading = true;
            lstMappings.Items.RemoveAt(index);
            m_loading = false;
            // Keeps the same position if a row follows, otherwise the new last row: removing index
            // 1 of 3 selects index 1 (the old third row), and removing index 2 of 3 gives Min(2,
            // 1) = 1.
            if (lstMappings.Items.Count > 0)
                lstMappings.SelectedIndex = Math.Min(index, lstMappings.Items.Count - 1);
            else
            {
                // With no rows left, the panel is cleared and stays disabled because m_current is
                // -1.
                lstMappings.SelectedIndex = -1;
                ClearFields();
            }
            // Selecting the same index again raises no event on every platform: show it directly.
            if (lstMappings.SelectedIndex >= 0 && m_current != lstMappings.SelectedIndex)
            {
                m_current = lstMappings.SelectedIndex;
                ShowFields(m_work.DocumentSyncMapping[m_current]);
            }
            UpdateButtons();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Captures the fields still on screen, which no selection change has stored yet.
            StoreFields();

            // Everything is computed into copies; the settings change only once all mappings pass.
            List<DocumentSyncMapping> mappings = new List<DocumentSyncMapping>();
            try
            {
                foreach (DocumentSyncMapping edited in m_work.DocumentSyncMapping)
                {
                    // Each mapping is copied again, so the folder URI set below never reaches
                    // m_work; if OK fails, the editor's copies stay as they were.
                    DocumentSyncMapping mapping = new DocumentSyncMapping(edited);
                    if (mapping.Enabled)
                    {
                        // Runs only for enabled mappings; disabled ones keep the DocumentFolderUri
                        // they already had. An exception from any mapping ends the loop before the
                        // settings are assigned.
                        DocumentSyncController.ValidateGoogleAccount(m_settings, mapping);
                        if (String.IsNullOrEmpty(mapping.DocumentFolderName))
                        {
                            // An empty collection name stores an empty URI instead of looking one
                            // up.
                            mapping.DocumentFolderUri = "";
                        }
                        else
                        {
                            // A controller is built just for this lookup, from this mapping and a
                            // context made for it; its result becomes the mapping's stored
                            // collection URI.
                            DocumentSyncController controller = new DocumentSyncController(mapping, null, DocumentSyncController.CreateContext(m_settings, mapping), IntPtr.Zero);
                            mapping.DocumentFolderUri = controller.GetCollection(mapping.DocumentFolderName, true);
                        }
                    }
                    mappings.Add(mapping);
                }

                // The general options are assigned only after every mapping has passed, together
                // with the new mapping array.
                m_settings.SYNCTASK_SHOWPROG = chkShowProgress.Checked;
                m_settings.SYNCTASK_MINPROGBOX = chkMinimized.Checked;
                m_settings.CHECK4UPDATES2 = chkCheckUpdates.Checked;
                m_settings.CHECK4BETAUPDATES = chkCheckBetaUpdates.Checked;
                m_settings.DocumentSyncMapping = mappings.ToArray();
                m_settings.Save();

                // Cleanup runs after Save; a failure here or in Save comes after these in-memory
                // settings fields were already assigned.
                SyncTable syncTable = new SyncTable(Controller.SyncTableFile);
                foreach (string feedId in m_removedFeedIds)
                    syncTable.RemoveByFeedId(feedId);
            }
            catch (Exception ex)
            {
                // Any failure is shown and the form stays open with the edits intact, because
                // DialogResult is not set.
                new frmError(Controller.GetExceptionMessage(ex), ex).ShowDialog();
                return;
            }

            // btnOK has no DialogResult of its own, so this line is what ends ShowDialog with OK;
            // Enter reaches it too, as the accept button.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
