using System;
using System.Diagnostics;
using System.IO;

namespace GarveNo.core
{
    /// <summary>
    /// Trace listener that writes timestamped "GarveNo" lines to a file and deletes the file once
    /// it passes a size limit.
    /// </summary>
    public class ApplicationTraceListener : TextWriterTraceListener
    {
        public const string CATEGORY_GARVENO = "GarveNo";

        private int m_maxSizeBytes = 5;

        public int MaxSize
        {
            get { return m_maxSizeBytes; }
            // The getter returns the stored byte count while the setter takes megabytes; for
            // example setting 5 stores 5000000.
            set { m_maxSizeBytes = value * 1000000; }
        }
        
        private string m_filename;
        
        protected override void Dispose(bool disposing)
        {
            this.Flush();
            base.Dispose(disposing);
            // Disposing removes the log file, so the trace does not outlive the listener.
            File.Delete(m_filename);
        }
        
        #region Constructor /* ApplicationTraceListener(string filename) */
        /// <summary>
        /// Constructor which specifies the filename to use.
        /// </summary>
        /// <param name="filename">Filename to write to.</param>
        public ApplicationTraceListener(string filename, int maxSizeMB)
            : base(filename)
        {
            m_filename = filename;
            // Decimal megabytes: 5 becomes 5000000 bytes, not 5242880.
            m_maxSizeBytes = maxSizeMB * 1000000;
        }
        #endregion Constructor ApplicationTraceListener(string)
        
        #region .Filename
        /// <summary>
        /// Gets the name of the output file.
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
        }
        #endregion .Filename
        
        #region .Write/.WriteLine Override Methods
        public override void Close()
        {
            base.Close();
        }

        public override void WriteLine(string message, string category)
        {
            // Lines of other categories are dropped, but the size check below still runs for them.
            if(ApplicationTraceListener.CATEGORY_GARVENO == category)
            {
                Write(DateTime.Now.ToString() + " ");
                base.WriteLine(message);
            }
            FileInfo info = new FileInfo(m_filename);
            // Once the file passes the limit the whole log is discarded rather than trimmed, so
            // earlier entries are lost.
            if (info.Exists && info.Length > m_maxSizeBytes)
            {
                Clean();
            }
        }

        /// <summary>
        /// Uncategorised lines are discarded on purpose; only the categorised overload writes.
        /// </summary>
        public override void WriteLine(string message)
        {
        }
        #endregion .Write/.WriteLine Override Methods

        public void Clean()
        {
            // The writer must be closed before deleting, since the open file would otherwise block
            // the delete.
            Close();
            FileInfo info = new FileInfo(m_filename);
            info.Delete();
            // Writing an empty string makes the base listener open a fresh file at the same path.
            Write("");      // Reopen
        }
    }
}
