/*
 * Synchronizes each enabled document mapping from the user settings while a status form shows
 * progress, either on a new worker thread (RunAsync) or on the calling thread (RunSync). Both
 * entry points share one setup under a lock on the instance, and a non-null _statusDialog marks a
 * run in progress. _SyncDocuments checks connectivity and updates first. Then, for each mapping,
 * it builds a DocumentSyncController whose status, progress and error events are forwarded to the
 * form with BeginInvoke. Its finally block saves the last-sync time, closes the form and clears
 * _running and _statusDialog, so that a later run can start.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GarveNo.core
{
    public class SyncProcess
    {
        /// <summary>
        /// Set while a run owns the status form, and set back to null in the finally block of
        /// _SyncDocuments.
        /// </summary>
        private frmSyncStatus _statusDialog;
        private Thread _syncThread;
        private SyncTable _syncTable;
        private UserSettings _userSettings;
        /// <summary>
        /// Controller of the mapping being synced, kept so that the form's Abort button reaches it.
        /// </summary>
        private IController _activeController;
        private bool _running;
        private Boolean _showDialog;
        /// <summary>
        /// Defaults to true; RunAsync overwrites it and RunSync keeps the current value.
        /// </summary>
        private bool _showErrors = true;

        public bool ShowErrors
        {
            get { return _showErrors; }
            set { _showErrors = value; }
        }

        /// <summary>
        /// The desktop handle is passed to each controller and used as parent for the credentials
        /// dialog.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        public SyncProcess()
        {
        }

        /// <summary>
        /// Does nothing until the first mapping's controller has been created.
        /// </summary>
        private void _statusDialog_Abort()
        {
            if (_activeController != null)
                _activeController.AbortCurrentSync();
        }

        public bool IsRunning()
        {
            return _running;
        }

        /// <summary>
        /// Starts the sync on a new thread and returns at once; showMinimized sets the form's
        /// window state directly.
        /// </summary>
        public void RunAsync(Form owner, SyncTable syncTable, UserSettings userSettings, bool showDialog, bool showMinimized, bool showErrors)
        {
            // Locking the instance serializes setup across both entry points, so only one caller
            // can create a form and start a run.
            lock (this)
            {
                // A second request during a run only shows the existing form again.
                if (_statusDialog != null)
                {
                    _statusDialog.Show();
                    return;
                }

                _showDialog = showDialog;
                _running = true;

                // Does not start another worker while the previous thread is still alive.
                if (_syncThread != null && _syncThread.IsAlive == true)
                {
                    return;
                }

                // When not registered, a modal Splash form appears before syncing, and the lock
                // stays held while it is open.
                if (Controller.IsRegistered() == false)
                {
                    Splash s = new Splash();
                    s.ShowDialog();
                }

                _syncTable = syncTable;
                _userSettings = userSettings;
                _statusDialog = new frmSyncStatus();
                // Attached before the form is shown, so Abort and hide requests from the form
                // reach this instance.
                _statusDialog.Abort += new BasicCallbackHandler(_statusDialog_Abort);
                _statusDialog.HideDialog += new BasicCallbackHandler(_statusDialog_HideDialog);

                if (showMinimized == true)
                    _statusDialog.WindowState = FormWindowState.Minimized;

                // A hidden form gets no status posts, because _SyncDocuments posts only to a
                // visible form.
                if (showDialog == true)
                {
                    _statusDialog.Show();
                }
                else
                {
                    _statusDialog.Visible = showDialog;
                    _statusDialog.Hide();
                }

                _showErrors = showErrors;
                // The object parameter lets _SyncDocuments serve as a parameterized thread start;
                // the state is unused.
                _syncThread = new Thread(_SyncDocuments);
                _syncThread.Start(null);
            }
        }

        /// <summary>
        /// Runs the whole sync on the calling thread and returns only when it ends, holding the
        /// lock the whole time; minimization comes from SYNCTASK_MINPROGBOX.
        /// </summary>
        public void RunSync(Form owner, SyncTable syncTable, UserSettings userSettings, Boolean showDialog)
        {
            lock (this)
            {
                if (_statusDialog != null)
                {
                    _statusDialog.Show();
                    return;
                }

                _showDialog = showDialog;
                _running = true;

                if (_syncThread != null && _syncThread.IsAlive == true)
                {
                    return;
                }

                if (Controller.IsRegistered() == false)
                {
                    Splash s = new Splash();
                    s.ShowDialog();
                }

                _syncTable = syncTable;
                _userSettings = userSettings;
                _statusDialog = new frmSyncStatus();
                _statusDialog.Abort += new BasicCallbackHandler(_statusDialog_Abort);
                _statusDialog.HideDialog += new BasicCallbackHandler(_statusDialog_HideDialog);

                if (_userSettings.SYNCTASK_MINPROGBOX == true)
                    _statusDialog.WindowState = FormWindowState.Minimized;

                if (showDialog == true)
                {
                    _statusDialog.Show();
                }
                else
                {
                    _statusDialog.Visible = showDialog;
                    _statusDialog.Hide();
                }

                _SyncDocuments(null);
            }
        }

        /// <summary>
        /// Hides the form while the sync keeps running.
        /// </summary>
        void _statusDialog_HideDialog()
        {
            if (_statusDialog != null)
                _statusDialog.Hide();
        }

        /// <summary>
        /// Every exit path, including early returns, goes through the finally block below.
        /// </summary>
        public void _SyncDocuments(Object state)
        {
            try
            {
                if (_statusDialog != null && _statusDialog.Visible == true)
                {
                    // BeginInvoke queues the call on the form's thread without waiting. The array
                    // follows SyncStatusHandler's order: mapping, status, local path, remote path,
                    // size, index and item count.
                    _statusDialog.BeginInvoke(new SyncStatusHandler(_statusDialog.UpdateSyncStatus), new object[] { null, "Checking internet connection ...", "", "", 0, 0, 0 });
                }

                Controller.InternetCheckConnection("www.google.com");

                if (_statusDialog != null && _statusDialog.Visible == true)
                {
                    _statusDialog.BeginInvoke(new SyncStatusHandler(_statusDialog.UpdateSyncStatus), new object[] { null, "Checking for updates ...", "", "", 0, 0, 0 });
                }

                // When PromptForUpdate returns true the run ends here, but the finally block still
                // saves settings and closes the form.
                if (_userSettings.CHECK4UPDATES2 == true && Controller.PromptForUpdate(_userSettings, false, false))
                {
                    return;
                }

                // The beta check runs only if the regular update check did not end the run.
                if (_userSettings.CHECK4BETAUPDATES == true && Controller.PromptForUpdate(_userSettings, false, true))
                {
                    return;
                }

                foreach (var mapping in _userSettings.DocumentSyncMapping)
                {
                    // Every mapping, disabled ones included, is written to the trace before the
                    // Enabled check.
                    EventLogger.Trace("==================================================================");
                    EventLogger.Trace("Enabled              :" + mapping.Enabled);
                    EventLogger.Trace("FeedId               :" + mapping.FeedId);
                    EventLogger.Trace("Username             :" + mapping.Username);
                    EventLogger.Trace("Sync2Google          :" + mapping.Sync2Google);
                    EventLogger.Trace("Sync2Outlook         :" + mapping.Sync2Outlook);
                    EventLogger.Trace("DocumentFolderName   :" + mapping.DocumentFolderName);
                    EventLogger.Trace("DocumentFolderUri    :" + mapping.DocumentFolderUri);
                    EventLogger.Trace("AllowDeletes         :" + mapping.AllowDeletes);
                    EventLogger.Trace("AllowGoogleConversion:" + mapping.AllowGoogleConversion);
                    EventLogger.Trace("AllowRevisions       :" + mapping.AllowRevisions);
                    EventLogger.Trace("ConfirmDeletes       :" + mapping.ConfirmDeletes);
                    EventLogger.Trace("ContinueOnError      :" + mapping.ContinueOnError);
                    EventLogger.Trace("EnableSSL            :" + mapping.EnableSSL);
                    EventLogger.Trace("GoogleAccountType    :" + mapping.GoogleAccountType);
                    EventLogger.Trace("localPath            :" + mapping.localPath);
                    EventLogger.Trace("localPathSpec        :" + mapping.localPathSpec);
                    EventLogger.Trace("MakePublic           :" + mapping.MakePublic);
                    EventLogger.Trace("MapDriveLetter       :" + mapping.MapDriveLetter);
                    EventLogger.Trace("MapToDrive           :" + mapping.MapToDrive);
                    EventLogger.Trace("OverwriteOlderEntries:" + mapping.OverwriteOlderEntries);
                    EventLogger.Trace("PrimarySyncDirection :" + mapping.PrimarySyncDirection);
                    EventLogger.Trace("SyncRecursive        :" + mapping.SyncRecursive);
                    EventLogger.Trace("UseGDocTrash         :" + mapping.UseGDocTrash);
                    EventLogger.Trace("==================================================================");

                    if (mapping.Enabled == false)
                        continue;

                    // Each mapping gets a fresh context and controller, and _activeController is
                    // replaced so that Abort targets the mapping in progress.
                    var context = DocumentSyncController.CreateContext(_userSettings, mapping);
                    DocumentSyncController controller = new DocumentSyncController(mapping, _syncTable, context, GetDesktopWindow());
                    _activeController = controller;
                    controller.OnSyncStatus += new DocSyncStatusHandler(controller_OnSyncStatus);
                    controller.OnSyncError += new OnNoteErrorHandler(controller_OnSyncError);
                    controller.PercentComplete += new DocSyncPercentComplete(controller_PercentComplete);

                    if (_statusDialog != null && _statusDialog.Visible == true)
                    {
                        // Switches the form to the new mapping, with empty status fields.
                        _statusDialog.BeginInvoke(new SyncStatusHandler(_statusDialog.UpdateSyncStatus),
                                                  new object[] { mapping, "", "", "", 0, 0, 0 });
                    }

                    // The mapping repeats only after new credentials are accepted; every other
                    // outcome leaves restart false and moves on to the next mapping.
                    bool restart;
                    do
                    {
                        restart = false;
                        try
                        {
                            //Synchronize the contents
                            bool success = true;
                            // Outlook2Google runs SyncChangesToGoogle before SyncChangesToLocal,
                            // and any other direction runs them in reverse. The second step runs
                            // only if the first succeeded, and a disabled step leaves success
                            // true. For example, with Sync2Google false, the Google step is
                            // skipped, success stays true and SyncChangesToLocal runs.
                            if (mapping.PrimarySyncDirection == SyncDirection.Outlook2Google)
                            {
                                if (mapping.Sync2Google == true)
                                    success = controller.SyncChangesToGoogle();
                                if (success == true)
                                {
                                    if (mapping.Sync2Outlook == true)
                                        success = controller.SyncChangesToLocal();
                                }
                            }
                            else
                            {
                                if (mapping.Sync2Outlook == true)
                                    success = controller.SyncChangesToLocal();
                                if (success == true)
                                {
                                    if (mapping.Sync2Google == true)
                                        success = controller.SyncChangesToGoogle();
                                }
                            }
                        }
                        catch (Google.GData.Client.InvalidCredentialsException)
                        {
                            // Asks for new Google credentials, prefilled from the mapping.
                            // Accepted values are saved in the settings and set on the live
                            // context before the mapping restarts; cancelling leaves restart
                            // false, so the loop ends.
                            var dlgCredsGoogle = new frmUpdateCreds("Google");
                            dlgCredsGoogle.Parent = Control.FromHandle(GetDesktopWindow());
                            dlgCredsGoogle.GoogleUsername = mapping.Username;
                            dlgCredsGoogle.GooglePassword = mapping.Password;
                            if (dlgCredsGoogle.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                _userSettings.UpdateGoogleAcountInfo(mapping.Username, dlgCredsGoogle.GoogleUsername,
                                                                     dlgCredsGoogle.GooglePassword);
                                _userSettings.Save();
                                context.GoogleDocuments.Credentials = new Google.GData.Client.GDataCredentials(dlgCredsGoogle.GoogleUsername, dlgCredsGoogle.GooglePassword);
                                restart = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // With ContinueOnError false an error dialog is shown, and with it
                            // true the exception is dropped. In a do-while, continue jumps to the
                            // while test, which is false here, so both paths go on to the next
                            // mapping.
                            if (!mapping.ContinueOnError)
                            {
                                var messageFail = new frmError(Controller.GetExceptionMessage(ex), ex);
                                messageFail.ShowDialog();
                                continue;
                            }
                        }
                    } while (restart);

                }
            }
            catch (Exception ex)
            {
                // Failures from the checks or from outside the per-mapping handling end up here.
                // They are always traced, and shown only when the form was requested and
                // ShowErrors is true.
                EventLogger.TraceError(ex.Message, ex);
                if (_showDialog == true && _showErrors == true)
                {
                    frmError messageFail = new frmError("Operation Failed. " + ex.Message, ex);
                    messageFail.ShowDialog();
                }
            }
            finally
            {
                // Runs on every exit, so the last-sync time is saved even when nothing synced.
                _userSettings.SYNCTASK_LASTSYNC = DateTime.Now;
                _userSettings.Save();
                // Close is posted only when the form has a handle; the field is then cleared so
                // that a later run can create a new form.
                if (_statusDialog != null && _statusDialog.IsHandleCreated == true)
                {
                    _statusDialog.BeginInvoke(new BasicCallbackHandler(_statusDialog.Close));
                }
                _running = false;
                _statusDialog = null;
            }
        }

        /// <summary>
        /// Forwards byte-level progress only while the form is visible and not disposed.
        /// </summary>
        private void controller_PercentComplete(DocumentSyncMapping mapping, long percentComplete, long totalBytes, long bytesRead)
        {
            if (_statusDialog != null && _statusDialog.Visible == true && _statusDialog.IsDisposed == false)
            {
                _statusDialog.BeginInvoke(new SyncStatusActivityPercentHandler(_statusDialog.UpdateSyncActivtyPercent),
                                          mapping, percentComplete, totalBytes, bytesRead);
            }
        }

        /// <summary>
        /// Answering No sets cancel to true for the controller; any other answer leaves it false.
        /// </summary>
        void controller_OnSyncError(Exception ex, DocumentSyncMapping feedMapping, String subject, ref Boolean cancel)
        {
            cancel = false;
            frmErrorYesNo messageFail = new frmErrorYesNo(Controller.GetExceptionMessage(ex), ex);
            if (messageFail.ShowDialog() == DialogResult.No)
            {
                cancel = true;
            }
        }

        /// <summary>
        /// Forwards the controller's status with the arguments in SyncStatusHandler's order, under
        /// the same visibility and disposal check as progress.
        /// </summary>
        void controller_OnSyncStatus(DocumentSyncMapping mapping, String status, String localPath, String remotePath, long fileSize, int index, int items)
        {
            if (_statusDialog != null && _statusDialog.Visible == true && _statusDialog.IsDisposed == false)
            {
                _statusDialog.BeginInvoke(new SyncStatusHandler(_statusDialog.UpdateSyncStatus), mapping, status, localPath, remotePath, fileSize, index, items);
            }
        }
    }
}
