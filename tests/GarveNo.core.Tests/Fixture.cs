using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GarveNo.core;
using Google.GData.Documents;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GarveNo.core.Tests
{
    /// <summary>
    /// Temporary folders, a stand-in store of its own, and a way to answer the dialogs a job shows.
    /// </summary>
    static class Fixture
    {
        public static readonly string Store = NewFolder();

        static Fixture()
        {
            Environment.SetEnvironmentVariable("GDATA_STORE", Store);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "garveno-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A mapping on a new local folder and a new account, deleting without asking.
        /// </summary>
        public static DocumentSyncMapping Mapping()
        {
            DocumentSyncMapping mapping = new DocumentSyncMapping();
            mapping.Username = "user" + Guid.NewGuid().ToString("N");
            mapping.Password = "secret";
            mapping.localPath = NewFolder();
            mapping.ConfirmDeletes = false;
            return mapping;
        }

        public static UserSettings Settings()
        {
            return new UserSettings(Path.Combine(NewFolder(), "settings.dat"));
        }

        public static DocumentSyncController Controller(DocumentSyncMapping mapping, SyncTable table)
        {
            return new DocumentSyncController(mapping, table, DocumentSyncController.CreateContext(Settings(), mapping), IntPtr.Zero);
        }

        /// <summary>
        /// The account's documents as the service lists them, by title.
        /// </summary>
        public static Dictionary<string, DocumentEntry> Online(DocumentSyncController controller)
        {
            var items = controller.GetFolderItems(null);
            return items == null ? new Dictionary<string, DocumentEntry>() : items.Cast<DocumentEntry>().ToDictionary(e => e.Title.Text);
        }

        /// <summary>
        /// Calls answer on the first open form of type T, from a timer on this thread, so it runs
        /// inside the modal loop of the dialog the job shows.
        /// </summary>
        public static Timer Answer<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    timer.Stop();
                    answer(form);
                }
            };
            timer.Start();
            return timer;
        }
    }
}
