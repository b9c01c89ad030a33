using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace GarveNo.core
{
    /// <summary>
    /// The program's shared services: logging, the sync table's place, the licence and update
    /// checks, and the helpers the sync engine calls.
    /// </summary>
    public class Controller
    {
        private Context m_context;

        public Controller(Context context)
        {
            m_context = context;
        }

        public static void SetLogging(string logFile, int maxSizeMB)
        {
            Trace.Listeners.Add(new ApplicationTraceListener(logFile, maxSizeMB));
        }

        /// <summary>
        /// The sync table lives in the program's data folder, beside the default settings file.
        /// </summary>
        public static string SyncTableFile
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sample Vendor", "docSync");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "synctable.db");
            }
        }

        /// <summary>
        /// Only the vendor's licence server can confirm a registration.
        /// </summary>
        public static bool IsRegistered()
        {
            return LicenceServer.IsRegistered();
        }

        public static void InternetCheckConnection(string url)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                throw new Exception("No internet connection available to reach [" + url + "].");
            }
        }

        /// <summary>
        /// Reads the update feed named by the UpdateFeed setting; true when the user chose to
        /// download a newer version. showCurrent also tells the user when no newer one exists.
        /// </summary>
        public static bool PromptForUpdate(UserSettings settings, bool showCurrent, bool beta)
        {
            string version;
            string url;
            try
            {
                XmlDocument feed = new XmlDocument();
                feed.Load(new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/"), ConfigurationManager.AppSettings["UpdateFeed"]).AbsoluteUri);
                XmlElement release = (XmlElement)feed.DocumentElement.SelectSingleNode(beta ? "beta" : "release");
                version = release.GetAttribute("version");
                url = release.GetAttribute("url");
            }
            catch (Exception ex)
            {
                EventLogger.TraceError("Unable to read the update feed.", ex);
                return false;
            }

            if (new Version(version) > typeof(Controller).Assembly.GetName().Version)
            {
                if (MessageBox.Show("Version " + version + " is available. Download it now?", "GarveNo - Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Process.Start(url);
                    return true;
                }
            }
            else if (showCurrent)
            {
                MessageBox.Show("You have the latest version.", "GarveNo - Update");
            }
            return false;
        }

        public static string GetExceptionMessage(Exception ex)
        {
            StringBuilder message = new StringBuilder(ex.Message);
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                message.Append(" " + inner.Message);
            }
            return message.ToString();
        }

        public static IWebProxy Proxy
        {
            get { return WebRequest.DefaultWebProxy; }
        }

        /// <summary>
        /// Replaces the characters Windows forbids in file names, the same on every system.
        /// </summary>
        public static string MakeSafeFileName(string name)
        {
            StringBuilder safe = new StringBuilder(name);
            for (int i = 0; i < safe.Length; i++)
            {
                if (safe[i] < ' ' || "\\/:*?\"<>|".IndexOf(safe[i]) >= 0)
                    safe[i] = '_';
            }
            return safe.ToString();
        }

        public static bool CanReadFile(string filePath)
        {
            return UserSettings.CanReadFile(filePath);
        }
    }
}
