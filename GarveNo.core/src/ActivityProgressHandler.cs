/*
 * Declares a callback type that reports a mapping's progress as a percentage and as bytes read out
 * of total bytes.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

namespace GarveNo.core
{
    public delegate void ActivityProgressHandler(DocumentSyncMapping mapping, long percentComplete, long totalBytes, long bytesRead);
}
