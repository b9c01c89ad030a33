/*
 * Keeps a local folder and a Google Docs collection in step in both directions, driven by one
 * DocumentSyncMapping and recorded as SyncEntry rows in a SyncTable. SyncChangesToLocal mirrors
 * remote collections as directories and downloads changed documents. SyncChangesToGoogle mirrors
 * local directories as collections and uploads changed files, matching renamed or moved items
 * through file-system ids and hidden per-folder descriptor files. Each pass starts with every
 * stored record id for the feed, strikes out each item it sees, and offers what is left for
 * deletion through a dialog. Folder paths are backslash strings such as "\Work\Reports", resolved
 * to collection URIs through a cached dictionary that GetCollection extends when it creates
 * folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using System.Diagnostics;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.AccessControl;
using Google.GData.Documents;
using Google.GData.Spreadsheets;
using Google.GData.Client.ResumableUpload;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

using System.Runtime.InteropServices;


namespace GarveNo.core
{
    /// <summary>
    /// Error callback whose ref flag asks a running sync pass to stop; OnSyncError below is
    /// declared with another delegate type but is invoked with the same four arguments.
    /// </summary>
    public delegate bool DocSyncErrorHandler(Exception e, DocumentSyncMapping feedMapping, string message, ref bool abortSync);
    /// <summary>
    /// Progress message callback: itemCount and itemTotal are the running position and total of the
    /// current loop, or zero for phase-level messages.
    /// </summary>
    public delegate void DocSyncStatusHandler(DocumentSyncMapping feedMapping, string message, string filePath, string itemPath, long fileSize, int itemCount, int itemTotal);
    /// <summary>
    /// In DownloadDocument, value is a percentage, maxValue the expected byte count and
    /// currentValue the bytes read so far; during uploads the library's percentage, total size and
    /// position are passed through.
    /// </summary>
    public delegate void DocSyncPercentComplete(DocumentSyncMapping feedMapping, long value, long maxValue, long currentValue);

    public class DocumentSyncController : IController
    {
        /// <summary>
        /// Format string for the resumable create-session endpoint: {0} is appended to the path and
        /// {1} receives "true" or "false" to request conversion; UploadGoogleDocument always passes
        /// an empty {0}.
        /// </summary>
        private const String Url = "https://docs.google.com/feeds/upload/create-session/default/private/full{0}?convert={1}";
        private const uint GENERIC_READ = 0x80000000;
        private const uint OPEN_EXISTING = 3;

        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr CreateFile(string FileName, uint DesiredAccess, uint ShareMode, uint SecurityAttributes, uint CreationDisposition, uint FlagsAndAttributes, int hTemplateFile);

        /// <summary>
        /// Set by AbortCurrentSync; the sync loops test it before each item and return false, so an
        /// abort takes effect at the next item rather than in the middle of a transfer.
        /// </summary>
        private bool m_abort;

        private Context m_context;
        private DocumentSyncMapping m_docSyncMapping;
        private SyncTable m_syncTable;

        /// <summary>
        /// Handle that becomes the parent of the delete-confirmation dialogs shown at the end of
        /// each sync pass.
        /// </summary>
        private IntPtr m_mainWindow = IntPtr.Zero;

        private List<DocumentEntry> _documentList = new List<DocumentEntry>();

        public DocumentSyncController(DocumentSyncMapping mapping, SyncTable syncTable, Context context, IntPtr parentWindow)
        {
            m_mainWindow = parentWindow;
            m_syncTable = syncTable;
            m_docSyncMapping = mapping;
            m_abort = false;
            m_context = context;
        }
        /// <summary>
        /// Raised for a failed item only when the mapping's ContinueOnError is off; if nobody
        /// subscribes, the exception is rethrown and the pass ends.
        /// </summary>
        public event OnNoteErrorHandler OnSyncError;
        public event DocSyncStatusHandler OnSyncStatus;
        public event DocSyncPercentComplete PercentComplete;
        /// <summary>
        /// Builds the service context used by every remote call of a controller. Credentials are
        /// set only when both the mapping's username and password are non-null; otherwise the
        /// service has none. Settings are applied to the service's request factory, which is
        /// assumed to be a GDataGAuthRequestFactory; the timeout setting is in seconds and is
        /// multiplied into milliseconds, so 30 becomes 30000.
        /// </summary>
        public static Context CreateContext(UserSettings userSettings, DocumentSyncMapping feedMapping)
        {
            Context zenmeraDriveContext2 = new Context();
            zenmeraDriveContext2.GoogleDocuments = new DocumentsService("gDocumentService");
            if ((feedMapping.Username != null) && (feedMapping.Password != null))
            {
                zenmeraDriveContext2.GoogleDocuments.setUserCredentials(feedMapping.Username, feedMapping.Password);
            }
            else
            {
                zenmeraDriveContext2.GoogleDocuments.Credentials = null;
            }

            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).NumberOfRetries = userSettings.GDATA_REQUEST_RETRY6;
            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).Proxy = Controller.Proxy;
            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).KeepAlive = userSettings.USE_KEEPALIVE2;
            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).Timeout = userSettings.GDATA_REQUEST_TIMEOUT * 1000;
            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).UseGZip = userSettings.USEZLIB;
            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).AccountType = feedMapping.GoogleAccountType;
            ((GDataGAuthRequestFactory)zenmeraDriveContext2.GoogleDocuments.RequestFactory).UseSSL = true;
            return zenmeraDriveContext2;
        }

        /// <summary>
        /// Lists folders only, excluding deleted ones, in one query capped at 10000 entries; paging
        /// links are not followed here. Every folder-path computation in this class works from this
        /// flat list.
        /// </summary>
        public DocumentsFeed _GetFolderList()
        {
            DocumentsListQuery query = new DocumentsListQuery();

            query.Categories.Add(new QueryCategory(new AtomCategory("folder")));
            query.NumberToRetrieve = 10000;
            query.ShowFolders = true;
            query.ShowDeleted = false;
            return m_context.GoogleDocuments.Query(query);

        }

        /// <summary>
        /// Builds a folder's full path by prepending "\" plus its title and then recursing into its
        /// parent. Example: "Reports" whose parent is "Work" at the root yields "\Reports" first,
        /// then "\Work\Reports".
        /// </summary>
        public void GetFullFolderPath(DocumentEntry entry, DocumentsFeed feed, ref string fullPath)
        {
            fullPath = "\\" + entry.Title.Text + fullPath;
            // Collapses a doubled separator, as produced when a title is empty: "\" + "" + "\B"
            // gives "\\B", which becomes "\B".
            fullPath = fullPath.Replace("\\\\", "\\");

            // A folder with no parent link is at the root, so the path built so far is complete.
            if (entry.ParentFolders.Count == 0)
                return;

            // Only the first parent link is followed, so a folder filed in several collections
            // gets one path. A parent that is not in the feed ends the path early, leaving it
            // shorter than the true location.
            foreach (DocumentEntry folder in feed.Entries)
            {
                if (folder.SelfUri.Content == entry.ParentFolders[0].HRef)
                {
                    GetFullFolderPath(folder, feed, ref fullPath);
                }
            }


        }

        /// <summary>
        /// Maps the last segment of each folder's Id URI to that folder's full path;
        /// SyncChangesToLocal uses it to turn a document's first parent-folder link into a path.
        /// Untitled entries are skipped.
        /// </summary>
        public Dictionary<string, string> GetCollectionList2(DocumentsFeed feed)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();

            foreach (DocumentEntry entry in feed.Entries)
            {

                if (entry.Title != null && !list.ContainsKey(entry.Title.Text))
                {
                    string fullPath = "";
                    GetFullFolderPath(entry, feed, ref fullPath);

                    if (!list.ContainsKey(entry.Id.AbsoluteUri))
                        list.Add(Path.GetFileName(entry.Id.AbsoluteUri), fullPath);
                }
            }
            return list;
        }

        Dictionary<string, string> _collectionCache = null;
        /// <summary>
        /// Maps full folder path to edit URI. The result is cached for this controller's life;
        /// GetCollection adds new folders to the same dictionary, and the cache is reset when
        /// a lookup fails and after a collection is renamed or moved.
        /// </summary>
        public Dictionary<string, string> GetCollectionList()
        {
            if (_collectionCache != null)
                return _collectionCache;

            Dictionary<string, string> list = new Dictionary<string, string>();
            DocumentsFeed feed = _GetFolderList();

            foreach (DocumentEntry entry in feed.Entries)
            {
                // Folders without a title or an edit link are left out. When two folders resolve
                // to the same full path, the first one in feed order keeps the key.
                if (entry.Title != null && entry.EditUri != null && !list.ContainsKey(entry.Title.Text))
                {
                    string fullPath = "";
                    GetFullFolderPath(entry, feed, ref fullPath);
                    if (!list.ContainsKey(fullPath))
                    {
                        list.Add(fullPath, entry.EditUri.Content);
                    }
                }
            }
            _collectionCache = list;
            return _collectionCache;
        }

        public string GetDocumentEntryFilePath(DocumentEntry documentEntry, string outputPath)
        {
            // Uses only the safe form of the title, so it can differ from the path
            // DownloadDocument returns when that method appends an export extension.
            return Path.Combine(outputPath, Controller.MakeSafeFileName(documentEntry.Title.Text));
        }

        /// <summary>
        /// Returns null when the item no longer exists, detected by "(404)" in the inner exception
        /// message or "Document not found" in the response body; any other request failure is
        /// logged and rethrown. Callers treat null as removed on the server.
        /// </summary>
        public DocumentEntry GetGoogleDocument(string uri)
        {
            try
            {
                return m_context.GoogleDocuments.Get(uri) as DocumentEntry;
            }
            catch (GDataRequestException grex)
            {

                if (grex.InnerException != null)
                    EventLogger.TraceError("Failure while reading Google document. " + grex.InnerException.Message, grex);
                else
                    EventLogger.TraceError("Failure while reading Google document. ", grex);


                if (grex.InnerException != null && grex.InnerException.Message.Contains("(404)"))
                {
                    return null;
                }
                else if (grex.ResponseString.Contains("Document not found"))
                {
                    return null;
                }
                throw grex;
            }
        }

        /// <summary>
        /// Looks up the extension, upper-cased and without its dot, in the library's DocumentTypes
        /// table: "plan.xlsx" looks up "XLSX". A null result means no conversion type is known; a
        /// file without an extension looks up the empty key.
        /// </summary>
        private string GetContentType(string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            string key = "";
            if (!string.IsNullOrEmpty(info.Extension))
            {
                key = info.Extension.ToUpper().Substring(1);
            }

            return (Google.GData.Documents.DocumentsService.DocumentTypes[key] as string);
        }
        /// <summary>
        /// Bytes below this value count as control bytes in IsBinary unless they are in its short
        /// allowed list.
        /// </summary>
        const int BINARY_THRESHOLD = 32;
        /// <summary>
        /// Sniffs at most the first 0x200 (512) bytes, counting NUL bytes, bytes above 0x7F and
        /// control bytes outside the allowed list; the file is binary when that count exceeds a
        /// third of the bytes read. Example: 200 flagged of 512 gives 200 &gt; 170, binary; 150
        /// flagged gives text. An empty file reads 0 bytes and 0 &gt; 0 is false, so it is text.
        /// </summary>
        private bool IsBinary(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                int count = 0;
                int value = 0;
                int position = 0;
                for (position = 0; ((position < 0x200) && (value = stream.ReadByte()) > -1); position++)
                {
                    if ((((value == 0) || (value > 0x7f)) || ((value < BINARY_THRESHOLD) && (((value != 8) && (value != 9)) && (((value != 10) && (value != 12)) && ((value != 13) && (value != 0x1b)))))))
                    {
                        count++;
                    }
                }
                return (count > (position / 3));
            }
        }

        /// <summary>
        /// Uploads a file as a new item (documentEntry null) or as new content for an existing one.
        /// Conversion is requested only for new items, only when allowConversion is set and only
        /// when GetContentType recognises the extension; updates never ask for conversion here.
        /// </summary>
        public DocumentEntry UploadFile(DocumentSyncMapping mapping, DocumentEntry documentEntry, string filePath, bool allowConversion, bool allowRevisions)
        {
            string contentType = GetContentType(filePath);
            bool convert = false;

            if (allowConversion && documentEntry == null)
            {
                if (contentType != null)
                    convert = true;
            }

            documentEntry = UploadGoogleDocument(documentEntry, filePath, mapping, convert, mapping.AllowRevisions);


            // Re-reads the item through its self URI, so the caller gets the server's current
            // entry, including the checksum and parent-folder links used later in
            // SyncChangesToGoogle; this is null if the read returns 404.
            documentEntry = GetGoogleDocument(documentEntry.SelfUri.Content);

            return documentEntry;
        }

        /// <summary>
        /// Downloads an item into outputPath under its safe title and returns the path actually
        /// written, which may carry an appended .doc, .xls or .ppt extension. Any failure is
        /// rethrown wrapped with the item's title.
        /// </summary>
        public string DownloadDocument(DocumentEntry documentEntry, string outputPath)
        {
            EventLogger.Trace("DownloadDocument [" + documentEntry.Title.Text + "]");

            string fileName = Controller.MakeSafeFileName(documentEntry.Title.Text);
            string fullOutputPath = Path.Combine(outputPath, fileName);

            string docType = (string)Google.GData.Documents.DocumentsService.DocumentTypes[Path.GetExtension(fullOutputPath)];
            if (docType == null)
            {
                MimeTable table = new MimeTable();
                docType = table.GetMimeType(Path.GetExtension(fullOutputPath));
            }
            try
            {
                // QuotaUsed is the expected byte count for progress. Zero is replaced with
                // long.MaxValue so the percentage division below cannot divide by zero; progress
                // then reports 0.
                long quotaLength = long.Parse(documentEntry.QuotaUsed.Value);
                if (quotaLength == 0)
                    quotaLength = long.MaxValue;

                // Export format examples: a document titled "Notes" is exported as doc and saved
                // as "Notes.doc"; "Notes.doc" keeps its name; any item ending in ".txt" is
                // exported as txt; a spreadsheet "Budget" becomes "Budget.xls". An item matching
                // no rule is fetched without an exportFormat parameter.
                string exportDocType = null;
                string originalExtension = Path.GetExtension(fullOutputPath);
                if (String.Compare(Path.GetExtension(originalExtension), ".txt", true) == 0)
                {
                    exportDocType = "txt";
                }
                string contentsSrc = documentEntry.Content.AbsoluteUri;
                if (documentEntry.IsDocument)
                {
                    if (String.IsNullOrEmpty(originalExtension) || (String.Compare(originalExtension.ToLower(), ".doc") == 0))
                    {
                        exportDocType = "doc";
                        if (!originalExtension.ToLower().EndsWith(".doc")) fullOutputPath += ".doc";
                    }
                }
                if (documentEntry.IsSpreadsheet)
                {
                    if (String.IsNullOrEmpty(originalExtension) || String.Compare(originalExtension.ToLower(), ".xls") == 0)
                    {
                        exportDocType = "xls";
                        if (!originalExtension.ToLower().EndsWith(".xls")) fullOutputPath += ".xls";
                    }
                }
                if (documentEntry.IsPresentation)
                {
                    if (String.IsNullOrEmpty(originalExtension) || (String.Compare(originalExtension.ToLower(), ".ppt") == 0))
                    {
                        exportDocType = "ppt";
                        if (!originalExtension.ToLower().EndsWith(".ppt")) fullOutputPath += ".ppt";
                    }
                }

                // Saves the current token so the finally block can restore it. For spreadsheets, a
                // token issued to a SpreadsheetsService with the same credentials is swapped in
                // for the export request; restoring the original keeps later document calls on the
                // normal token.
                string currentToken = m_context.GoogleDocuments.QueryClientLoginToken();
                try
                {


                    if (documentEntry.IsSpreadsheet)
                    {
                        SpreadsheetsService s = new SpreadsheetsService("GarveNo-v1");
                        s.Credentials = m_context.GoogleDocuments.Credentials;
                        m_context.GoogleDocuments.SetAuthenticationToken(s.QueryClientLoginToken());
                    }
                    using (Stream stream = m_context.GoogleDocuments.Query(new Uri(contentsSrc + (exportDocType != null ? "&exportFormat=" + exportDocType : ""))))
                    {
                        // Data goes to a temporary file first, so an existing local copy is
                        // replaced only after the whole download has been read.
                        string strTempFileName = Path.GetTempFileName();

                        using (BinaryReader reader = new BinaryReader(stream))
                        using (StreamWriter writer = new StreamWriter(strTempFileName))
                        {
                            BinaryWriter w = new BinaryWriter(writer.BaseStream);
                            byte[] buffer = new byte[1024];
                            int bytesRead = 0;

                            long currentFilePosition = 0;
                            while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                currentFilePosition += bytesRead;
                                if (this.PercentComplete != null)
                                {


                                    // Percentage is bytes read times 100 divided by the expected
                                    // size: 512 bytes of 2048 reports 25.
                                    PercentComplete(m_docSyncMapping, (currentFilePosition * 100) / quotaLength, quotaLength, currentFilePosition);
                                }
                                w.Write(buffer, 0, bytesRead);
                            }
                        }
                        // The read-only attribute is cleared before deleting, since File.Delete
                        // refuses read-only files; the temporary file is then moved into place.
                        if (File.Exists(fullOutputPath))
                        {
                            new FileInfo(fullOutputPath).Attributes &= ~FileAttributes.ReadOnly;
                            File.Delete(fullOutputPath);
                        }
                        File.Move(strTempFileName, fullOutputPath);
                    }
                }
                finally
                {
                    m_context.GoogleDocuments.SetAuthenticationToken(currentToken);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error while downloading [" + documentEntry.Title.Text + "]. " + Controller.GetExceptionMessage(ex), ex);
            }


            return fullOutputPath;
        }

        /// <summary>
        /// Sends a file through the library's resumable uploader, blocks until the completion
        /// handler signals, and returns the entry parsed from the server's response. New items are
        /// created with a create-media link built from Url; existing items are updated in place
        /// with the Convert and NewRevision flags.
        /// </summary>
        public DocumentEntry UploadGoogleDocument(DocumentEntry documentEntry, string fileName, DocumentSyncMapping mapping, bool convert, bool revision)
        {
            // A ClientLogin authenticator built from the mapping's username and password
            // authorises the upload, separate from the credentials on the context's service.
            var authenticator = new ClientLoginAuthenticator("GarveNo-v1", ServiceNames.Documents, mapping.Username, mapping.Password);

            // The two handlers bridge the library's asynchronous events: progress goes to
            // PercentComplete, and completion stores the outcome and releases the waiting call.
            var ru = new ResumableUploader(4096);
            ru.AsyncOperationCompleted += new AsyncOperationCompletedEventHandler(ru_AsyncOperationCompleted);
            ru.AsyncOperationProgress += new AsyncOperationProgressEventHandler(ru_AsyncOperationProgress);

            // Content type comes from the library's file-name table, then MimeTable by extension,
            // and finally the IsBinary sniff, which chooses octet-stream or plain text.
            String contentType = MediaFileSource.GetContentTypeForFileName(fileName.ToLower());
            if (contentType == null)
            {
                MimeTable table = new MimeTable();
                contentType = table.GetMimeType(Path.GetExtension(fileName.ToLower()));
                if (contentType == null)
                {
                    if (IsBinary(fileName))
                    {
                        contentType = "application/octet-stream";
                    }
                    else
                    {
                        contentType = "text/plain";
                    }
                }
            }

            if (documentEntry == null)
            {
                documentEntry = new DocumentEntry();
                documentEntry.Title.Text = Path.GetFileName(fileName);
                documentEntry.Updated = DateTime.UtcNow;
                documentEntry.Published = DateTime.UtcNow;

                // When the entry has no server checksum, the local file's MD5 is attached as an
                // extended property named md5Checksum2; SyncChangesToGoogle falls back to that
                // name when comparing checksums.
                if (documentEntry.FindExtensions("md5Checksum", "http://schemas.google.com/docs/2007").Count == 0)
                {
                    ExtendedProperty property = new ExtendedProperty(getFilesMD5Hash(fileName), "md5Checksum2");
                    documentEntry.AddExtension(property);
                }

                // The link's relation tells the uploader where to open the creation session; the
                // URL carries the convert flag chosen by UploadFile.
                AtomLink link = new AtomLink(
                  String.Format(Url, string.Empty, convert ? "true" : "false"));
                link.Rel = ResumableUploader.CreateMediaRelation;
                documentEntry.Links.Add(link);
                documentEntry.MediaSource = new MediaFileSource(fileName, contentType);

                // Both fields must be reset before the asynchronous call starts, because the
                // completion handler writes them; a stale error from an earlier upload would
                // otherwise be reported. WaitOne has no timeout and returns only after
                // ru_AsyncOperationCompleted calls Set.
                m_webException = null;
                m_uploadCompleted = new System.Threading.ManualResetEvent(false);
                ru.InsertAsync(authenticator, documentEntry, true);
                m_uploadCompleted.WaitOne();

                if (m_webException != null)
                {
                    // The failure becomes a GDataRequestException carrying the web response, which
                    // is null when the handler wrapped a non-web error.
                    throw new GDataRequestException("", m_webException.Response);
                }
            }
            else
            {
                if (documentEntry.FindExtensions("md5Checksum", "http://schemas.google.com/docs/2007").Count == 0)
                {
                    ExtendedProperty property = new ExtendedProperty(getFilesMD5Hash(fileName), "md5Checksum2");
                    documentEntry.AddExtension(property);
                }
                documentEntry.MediaSource = new MediaFileSource(fileName, contentType);

                m_webException = null;
                m_uploadCompleted = new System.Threading.ManualResetEvent(false);
                // For updates, conversion and revision behaviour are set on the uploader rather
                // than on a link.
                ru.Convert = convert;
                ru.NewRevision = revision;
                ru.UpdateAsync(authenticator, documentEntry, this);
                m_uploadCompleted.WaitOne();

                if (m_webException != null)
                {
                    string msg = m_webException.Message;
                    // A zero-length media source replaces the web error text, since that case is
                    // reported as "File length is zero".
                    if (documentEntry.MediaSource.ContentLength == 0)
                        msg = "File length is zero";
                    throw new GDataRequestException("Error encountered while uploading file [" + fileName + "] (" + msg + ")", m_webException.Response);
                }
            }

            // The response stream stored by the completion handler is parsed as an Atom feed; its
            // first entry is the created or updated item.
            DocumentsFeed feed = new DocumentsFeed(new Uri("http://www.w3.org/2005/Atom"), m_context.GoogleDocuments);
            feed.Parse(m_responseStream, AlternativeFormat.Atom);

            return (DocumentEntry)DocumentEntry.ImportFromFeed(feed.Entries[0]);
        }

        /// <summary>
        /// Forwards the uploader's progress to PercentComplete with the controller's own mapping.
        /// </summary>
        private void ru_AsyncOperationProgress(object sender, Google.GData.Client.AsyncOperationProgressEventArgs e)
        {
            if (this.PercentComplete != null)
            {
                PercentComplete(m_docSyncMapping, e.ProgressPercentage, e.CompleteSize, e.Position);
            }
        }

        /// <summary>
        /// These three fields carry a single upload's outcome from the completion handler back to
        /// the caller blocked in UploadGoogleDocument.
        /// </summary>
        private WebException m_webException;
        private System.Threading.ManualResetEvent m_uploadCompleted;
        private Stream m_responseStream;

        private void ru_AsyncOperationCompleted(object sender, Google.GData.Client.AsyncOperationCompletedEventArgs e)
        {


            // Any error that is not a WebException is wrapped in one, so the caller checks a
            // single field; the field stays null on success.
            m_webException = e.Error as WebException ?? (e.Error != null ? new WebException(e.Error.Message, e.Error) : null);

            m_responseStream = e.ResponseStream;

            m_uploadCompleted.Set();
        }

        /// <summary>
        /// Files an item into a folder and takes it out of the root. The destination is normalised
        /// to its contents feed: "X" becomes "X/contents", while "X/contents" is kept.
        /// </summary>
        public DocumentEntry AssignToCollection(DocumentEntry sourceEntry, string destFolderUri)
        {

            DocumentEntry newEntry = new DocumentEntry();
            newEntry.Id = sourceEntry.Id;

            if (!String.IsNullOrEmpty(destFolderUri))
            {
                if (!destFolderUri.EndsWith("contents"))
                {
                    destFolderUri += "/contents";
                }
            }
            // Inserting an entry that carries only the source's Id into the folder's contents feed
            // links the existing item there instead of creating a new one.
            DocumentEntry entry = m_context.GoogleDocuments.Insert<DocumentEntry>(new Uri(destFolderUri), newEntry);

            // The delete then targets the root folder's contents with the source's ResourceId,
            // removing only the root link; the wildcard "*" makes the delete unconditional on
            // version.
            string contentSrc = string.Format("https://docs.google.com/feeds/default/private/full/folder%3Aroot/contents/{1}", entry.ResourceId, sourceEntry.ResourceId);
            m_context.GoogleDocuments.Delete(new Uri(contentSrc), "*");

            return entry;
        }


        /// <summary>
        /// Removes an item's link from one collection. The collection is fetched first because the
        /// delete URI needs its ResourceId as well as the item's.
        /// </summary>
        public void RemoveFromCollection(DocumentEntry sourceEntry, string destFolderUri)
        {
            DocumentEntry collectionEntry = GetGoogleDocument(destFolderUri);
            string contentSrc = string.Format("https://docs.google.com/feeds/default/private/full/{0}/contents/{1}", collectionEntry.ResourceId, sourceEntry.ResourceId);
            m_context.GoogleDocuments.Delete(new Uri(contentSrc), "*");
        }

        /// <summary>
        /// Pulls remote changes into the local folder in three phases: mirror folders (recursive
        /// mode only), download changed items, then offer to delete local copies whose records were
        /// not seen. Returns false on abort or when the error handler cancels, true otherwise.
        /// </summary>
        public bool SyncChangesToLocal()
        {
            string localPath = m_docSyncMapping.localPath;
            if (!Directory.Exists(localPath))
                Directory.CreateDirectory(localPath);

            if (OnSyncStatus != null)
                OnSyncStatus(m_docSyncMapping, "Reading Google Drive Folder ... ", "", "", 0, 0, 0);

            AtomEntryCollection feedEntries = null;
            Dictionary<string, string> dictionaryPath = new Dictionary<string, string>();

            string prefix = Path.GetFileName(m_docSyncMapping.DocumentFolderName);

            // Starts as every record id for this feed; each item met below removes its id, so what
            // remains refers to records with no matching remote item.
            IList<long> deleteIds = m_syncTable.GetSyncEntryIds(m_docSyncMapping.FeedId);


            string overridePath = m_docSyncMapping.localPath;

            Directory.CreateDirectory(overridePath);

            DocumentsFeed folderFeed = _GetFolderList();

            // Folders are mirrored only in recursive mode and only when the mapping names a remote
            // folder.
            if (m_docSyncMapping.SyncRecursive && !string.IsNullOrEmpty(m_docSyncMapping.DocumentFolderUri))
            {

                foreach (DocumentEntry folderItem in folderFeed.Entries)
                {
                    string fullPath = "";
                    GetFullFolderPath(folderItem, folderFeed, ref fullPath);
                    // The prefix test also matches sibling names: with "\Work" mapped to
                    // "C:\Sync", "\Workshop\X" gives offset "shop\X" and path "C:\Syncshop\X",
                    // which the IsPathUnderFolder check below rejects.
                    if (fullPath.StartsWith(m_docSyncMapping.DocumentFolderName))
                    {
                        string offset = fullPath.Substring(m_docSyncMapping.DocumentFolderName.Length);

                        string outputPath = m_docSyncMapping.localPath + offset;
                        outputPath = outputPath.Replace("\\\\", "\\").Replace('\\', Path.DirectorySeparatorChar);

                        if (!IsPathUnderFolder(m_docSyncMapping.localPath, outputPath))
                            continue;

                        if (OnSyncStatus != null)
                            OnSyncStatus(m_docSyncMapping, "Reading Folder(s) ...", outputPath, offset, 0, 0, 0);

                        SyncEntry syncEntry = m_syncTable.FindByGoogleId(m_docSyncMapping.FeedId, folderItem.ResourceId);
                        if (syncEntry != null)
                        {
                            // The recorded offset is unchanged, so the folder has not moved
                            // remotely; the record is kept and nothing is rewritten.
                            if (String.Compare(syncEntry.GOOGLE_PATH, offset) == 0)
                            {
                                deleteIds.Remove(syncEntry.ID);
                                continue;
                            }
                            else
                            {
                                //if moved by google drive then move internally ...
                                if (String.Compare(syncEntry.LOCALFILE_NAME, outputPath, false) != 0)
                                {
                                    if (OnSyncStatus != null)
                                        OnSyncStatus(m_docSyncMapping, "Moving Folder ...", syncEntry.LOCALFILE_NAME, outputPath, 0, 0, 0);
                                    Directory.Move(syncEntry.LOCALFILE_NAME, outputPath);
                                }
                            }
                        }

                        if (syncEntry == null)
                        {
                            syncEntry = new SyncEntry();

                            if (OnSyncStatus != null)
                                OnSyncStatus(m_docSyncMapping, "Creating Folder ...", outputPath, offset, 0, 0, 0);

                            if (!Directory.Exists(outputPath))
                                Directory.CreateDirectory(outputPath);
                        }

                        // The descriptor named after FeedId is refreshed only when one already
                        // exists and reads as version 1.1; this pass never creates one.
                        string folderDescriptor = Path.Combine(outputPath, m_docSyncMapping.FeedId);
                        FolderDescriptor folderToken = null;
                        if (File.Exists(folderDescriptor))
                        {
                            folderToken = ReadFolderDescriptor(folderDescriptor);
                        }

                        if (folderToken != null)
                        {
                            folderToken.FolderName = Path.GetFileName(outputPath);
                            folderToken.FolderPath = fullPath;
                            folderToken.GoogleFolderID = folderItem.SelfUri.Content;
                            WriteFolderDescriptor(folderDescriptor, folderToken);
                        }
                        // Folder records are marked with LOCALFILE_ENTRYID "DIRECTORY", which the
                        // delete phases use to choose directory handling; GOOGLE_PATH holds the
                        // offset below the mapped folder.
                        syncEntry.FEEDID = m_docSyncMapping.FeedId;
                        syncEntry.GOOGLE_ENTRYID = folderItem.ResourceId;
                        syncEntry.GOOGLE_ENTRYURI = folderItem.SelfUri.Content;
                        syncEntry.GOOGLE_SOURCE = m_docSyncMapping.DocumentFolderUri;
                        syncEntry.GOOGLE_PATH = offset;
                        syncEntry.LOCALFILE_ENTRYID = "DIRECTORY";
                        syncEntry.LOCALFILE_NAME = (outputPath);
                        syncEntry.LOCALFILE_FOLDERID = (outputPath);
                        m_syncTable.Set(syncEntry);
                        deleteIds.Remove(syncEntry.ID);
                    }
                }
            }


            if (OnSyncStatus != null)
                OnSyncStatus(m_docSyncMapping, "Reading Google Drive Folder Items ... ", "", "", 0, 0, 0);

            // Both lookups reuse the folder feed read above; GetFolderItems(null) pages through
            // every item the account can see.
            dictionaryPath = GetCollectionList2(folderFeed);
            feedEntries = GetFolderItems(null);

            int current = 0;
            string googlePath = "";

            // Exclusions are a semicolon list of extensions, lower-cased: ".tmp;.bak" gives
            // [".tmp", ".bak"]; empty segments are dropped.
            List<string> fileFilter = m_docSyncMapping.ExcludeFileSpec.ToLower().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            foreach (AtomEntry entryCopy in feedEntries)
            {
                DocumentEntry document = (DocumentEntry)entryCopy;
                if (!fileFilter.Contains(Path.GetExtension(Path.GetExtension(document.Title.Text).ToLower())))
                {
                    // Folders and entries without a content source are skipped; only counted items
                    // advance the progress position.
                    if (!document.IsFolder && !(document.Content.Src == null))
                    {
                        current++;

                        if (m_abort)
                            return false;

                        googlePath = "";

                        if (!googlePath.StartsWith(m_docSyncMapping.DocumentFolderName))
                        {
                            // Only the first parent link is used, looked up by its last URI
                            // segment in the path map built by GetCollectionList2.
                            if (m_docSyncMapping.SyncRecursive && document.ParentFolders.Count > 0 && dictionaryPath.ContainsKey(Path.GetFileName(document.ParentFolders[0].AbsoluteUri)))
                            {
                                googlePath = dictionaryPath[Path.GetFileName(document.ParentFolders[0].AbsoluteUri)];
                            }
                        }

                        // In recursive mode only items under the mapped folder are synced;
                        // otherwise every item lands in the top local folder.
                        if (m_docSyncMapping.SyncRecursive == false || googlePath.StartsWith(m_docSyncMapping.DocumentFolderName))
                        {
                            // Local directory is the mapped local path plus the remote path below
                            // the mapped folder: "\Work\Reports" with "\Work" mapped to "C:\Sync"
                            // gives "C:\Sync\Reports".
                            overridePath = (m_docSyncMapping.localPath + (!String.IsNullOrEmpty(googlePath) ? googlePath.Substring(m_docSyncMapping.DocumentFolderName.Length) : "")).Replace('\\', Path.DirectorySeparatorChar);

                            googlePath += "\\" + Controller.MakeSafeFileName(document.Title.Text);

                            String finalPath = Path.Combine(overridePath, Controller.MakeSafeFileName(document.Title.Text));
                            EventLogger.Trace("================================================================");
                            EventLogger.Trace("GDoc Path   [" + googlePath + "]");
                            EventLogger.Trace("Local Path  [" + finalPath + "]");
                            EventLogger.Trace("EntryID     [" + document.Id.Uri + "]");
                            EventLogger.Trace("Modified    [" + document.Updated + "]");
                            EventLogger.Trace("================================================================");
                            SyncEntry syncEntry = null;

                            try
                            {
                                // Skips any item whose computed local path would fall outside the
                                // mapped local folder.
                                if (!IsPathUnderFolder(m_docSyncMapping.localPath, finalPath))
                                    continue;

                                if (OnSyncStatus != null)
                                    OnSyncStatus(m_docSyncMapping, "Reading Google Drive ...", finalPath, googlePath, 0, current, feedEntries.Count);

                                String outputpath = GetDocumentEntryFilePath(document, overridePath);

                                syncEntry = m_syncTable.FindByGoogleId(m_docSyncMapping.FeedId, document.ResourceId);
                                if (syncEntry == null)
                                {
                                    syncEntry = new SyncEntry();
                                }

                                // Seen remotely, so the record is kept out of the delete phase
                                // even if later steps fail.
                                deleteIds.Remove(syncEntry.ID);




                                // A stored record (ID above zero) whose remote path differs means
                                // the item moved remotely; the local file follows it before the
                                // new path is recorded.
                                if (syncEntry != null && syncEntry.ID > 0 && googlePath != syncEntry.GOOGLE_PATH)
                                {
                                    //if google drive file was moved to different folder then move within google sync ...
                                    if (File.Exists(syncEntry.LOCALFILE_NAME))
                                    {
                                        if (String.Compare(Path.GetDirectoryName(syncEntry.LOCALFILE_NAME), Path.GetDirectoryName(finalPath), true) != 0)
                                        {
                                            File.Move(syncEntry.LOCALFILE_NAME, finalPath);
                                        }
                                        else
                                        {
                                            File.Move(syncEntry.LOCALFILE_NAME, finalPath);
                                        }


                                    }
                                    syncEntry.GOOGLE_PATH = googlePath;
                                    syncEntry.LOCALFILE_NAME = (outputpath);

                                    m_syncTable.Set(syncEntry);
                                }


                                // Downloads only when the remote Updated time differs from the one
                                // saved at the last download; the old local copy is deleted first
                                // and the directory is created if needed.
                                if (syncEntry.GOOGLE_LASTUPDATE != document.Updated)
                                {
                                    Directory.CreateDirectory(overridePath);
                                    if (File.Exists(outputpath))
                                    {
                                        File.Delete(outputpath);
                                    }

                                    if (OnSyncStatus != null)
                                        OnSyncStatus(m_docSyncMapping, "Downloading Document ...", finalPath, googlePath, 0, current, feedEntries.Count);

                                    outputpath = DownloadDocument(document, overridePath);

                                    syncEntry.FEEDID = m_docSyncMapping.FeedId;
                                    syncEntry.GOOGLE_ENTRYID = Path.GetFileName(document.SelfUri.Content);
                                    syncEntry.GOOGLE_ENTRYURI = (document.SelfUri.Content);
                                    syncEntry.GOOGLE_LASTUPDATE = (document.Updated);
                                    syncEntry.GOOGLE_SOURCE = m_docSyncMapping.DocumentFolderUri;
                                    syncEntry.GOOGLE_PATH = googlePath;
                                    syncEntry.LOCALFILE_NAME = (outputpath);
                                    // The file-system id is recorded so SyncChangesToGoogle can
                                    // still match this file after a local rename or move.
                                    syncEntry.LOCALFILE_ENTRYID = GetLocalWin32FileId(outputpath);
                                    syncEntry.LOCALFILE_FOLDERID = (overridePath);
                                    syncEntry.LOCALFILE_LASTUPDATE = (new FileInfo(outputpath).LastWriteTime);

                                    m_syncTable.Set(syncEntry);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed item keeps its record out of the delete phase, so an
                                // error is never treated as a remote deletion.
                                if (syncEntry != null)
                                    deleteIds.Remove(syncEntry.ID);

                                if (m_docSyncMapping.ContinueOnError)
                                    continue;

                                if (OnSyncError != null)
                                {
                                    bool cancel = false;
                                    OnSyncError(ex, m_docSyncMapping, ex.Message, ref cancel);
                                    if (cancel)
                                    {
                                        return false;
                                    }
                                }
                                else
                                    throw ex;
                            }
                        }
                    }
                }
            }


            // Leftover records describe items no longer found remotely; they are offered for local
            // deletion only when the mapping allows deletes.
            if (deleteIds.Count > 0 && m_docSyncMapping.AllowDeletes)
            {


                frmDeleteItems form = new frmDeleteItems(frmDeleteItems.DeleteType.Local, frmDeleteItems.DeleteItemType.Document, m_docSyncMapping.localPath);
                form.Parent = Control.FromHandle(m_mainWindow);

                current = 0;
                foreach (long id in deleteIds)
                {
                    if (m_abort)
                        return false;
                    current++;

                    SyncEntry entry = m_syncTable.GetEntry(id, m_docSyncMapping.FeedId);
                    if (entry == null)
                    {
                        m_syncTable.RemoveEntry(entry);
                        continue;
                    }
                    form.AddSelection(entry.LOCALFILE_NAME, entry);
                }

                List<frmDeleteItems.DeleteEntry> deleteEntries = form.GetSelection();
                // With ConfirmDeletes the dialog decides: OK takes the user's selection, any other
                // result deletes nothing. Without it, the selection is used as the form reports
                // it.
                if (m_docSyncMapping.ConfirmDeletes && deleteEntries.Count > 0)
                {
                    DialogResult result = form.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        deleteEntries = form.GetSelection();
                    }
                    else
                    {
                        deleteEntries.Clear();
                    }
                }


                // Each processed record is removed whether or not its item was ticked, so an
                // unticked item stays on disk but is no longer tracked.
                if (deleteEntries.Count > 0)
                {
                    current = 0;
                    foreach (frmDeleteItems.DeleteEntry entry in deleteEntries)
                    {
                        if (m_abort)
                            return false;

                        current++;
                        SyncEntry originalEntry = (SyncEntry)entry.Object;
                        if (entry.Delete)
                        {
                            if (originalEntry != null && originalEntry.LOCALFILE_ENTRYID == "DIRECTORY")
                            {
                                if (OnSyncStatus != null)
                                    OnSyncStatus(m_docSyncMapping, "Deleting Directory ...", originalEntry.LOCALFILE_NAME, "...", 0, current, deleteEntries.Count);
                                if (Directory.Exists(originalEntry.LOCALFILE_NAME))
                                {
                                    Directory.Delete(originalEntry.LOCALFILE_NAME, true);
                                }
                            }
                            else
                            {
                                if (OnSyncStatus != null)
                                    OnSyncStatus(m_docSyncMapping, "Deleting File ...", originalEntry.LOCALFILE_NAME, "...", 0, current, deleteEntries.Count);

                                if (File.Exists(originalEntry.LOCALFILE_NAME))
                                {
                                    File.Delete(originalEntry.LOCALFILE_NAME);
                                }
                            }
                        }
                        m_syncTable.RemoveEntry(originalEntry);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Compares full paths with a trailing separator so a sibling sharing a prefix is not
        /// counted as inside. Example: folder "C:\Sync" gives root "C:\Sync\"; "C:\Sync2\a" gives
        /// "C:\Sync2\a\", which does not start with the root, so false. The comparison ignores
        /// case.
        /// </summary>
        private static bool IsPathUnderFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void WriteFolderDescriptor(string tokenFile, FolderDescriptor descriptor)
        {

            // Attributes are reset first so the writer can replace a file that an earlier call
            // marked hidden.
            if (File.Exists(tokenFile))
                File.SetAttributes(tokenFile, FileAttributes.Normal);


            // Format: version line "1.1", then folder name, backslash folder path and collection
            // URI, one per line.
            using (StreamWriter writer = new StreamWriter(tokenFile, false, Encoding.UTF8))
            {
                writer.WriteLine("1.1");
                writer.WriteLine(descriptor.FolderName);
                writer.WriteLine(descriptor.FolderPath);
                writer.WriteLine(descriptor.GoogleFolderID);
            }

            File.SetAttributes(tokenFile, FileAttributes.Hidden | FileAttributes.Normal);
        }
        /// <summary>
        /// Contents of the hidden per-folder file named after FeedId, linking a local directory to
        /// its collection.
        /// </summary>
        private class FolderDescriptor
        {
            public string FolderName { get; set; }
            public string FolderPath { get; set; }
            public string GoogleFolderID { get; set; }
        }
        /// <summary>
        /// Returns null for any version line other than "1.1"; a short file leaves the missing
        /// fields null.
        /// </summary>
        private FolderDescriptor ReadFolderDescriptor(string tokenFile)
        {
            FolderDescriptor descriptor = new FolderDescriptor();

            using (StreamReader reader = new StreamReader(tokenFile, Encoding.UTF8))
            {
                string version = reader.ReadLine();
                if (version != "1.1")
                    return null;

                descriptor.FolderName = reader.ReadLine();
                descriptor.FolderPath = reader.ReadLine();
                descriptor.GoogleFolderID = reader.ReadLine();
            }
            return descriptor;
        }

        /// <summary>
        /// Adds or removes a public read grant on a collection's ACL. SyncChangesToGoogle calls it
        /// only when MakePublic is set. A 404 on the read becomes "Google document collection not
        /// found."
        /// </summary>
        public void SetGoogleDocumentCollectionPublicPermission(string collectionUri, bool makePublic)
        {
            DocumentEntry entry = null;
            try
            {
                entry = (DocumentEntry)m_context.GoogleDocuments.Get(collectionUri);
            }
            catch (GDataRequestException gex)
            {

                if ((gex.InnerException as WebException).Message.Contains("404"))
                {
                    throw new Exception("Google document collection not found.");
                }
                throw gex;
            }


            AclQuery query = new AclQuery();
            query.Uri = new Uri(entry.AccessControlList);

            AclFeed aclFeed = m_context.GoogleDocuments.Query(query);

            bool exists = false;
            foreach (AclEntry aclEntry in aclFeed.Entries)
            {
                // The public grant is recognised as scope type "default" with role "reader"; each
                // such entry is deleted when making private.
                if (aclEntry.Scope.Type == "default" && aclEntry.Role.Value == "reader")
                {
                    exists = true;
                    if (!makePublic)
                    {
                        aclEntry.Delete();
                    }
                }
            }

            // A grant is inserted only when none exists, so repeated calls do not add duplicates.
            if (makePublic && exists == false)
            {
                AclEntry aclEntry = new AclEntry();
                aclEntry.Role = new AclRole("reader");
                aclEntry.Scope = new AclScope();
                aclEntry.Scope.Type = "default";
                m_context.GoogleDocuments.Insert<AclEntry>(query.Uri, aclEntry);

            }



        }

        /// <summary>
        /// Pushes local changes in four steps: collection permissions, folder mirroring (recursive
        /// mode only), file uploads and moves, then offering remote items whose records were not
        /// seen for deletion. Returns false on abort or handler cancel, true otherwise.
        /// </summary>
        public bool SyncChangesToGoogle()
        {
            if (!Directory.Exists(m_docSyncMapping.localPath))
                Directory.CreateDirectory(m_docSyncMapping.localPath);


            IList<long> deleteIds = m_syncTable.GetSyncEntryIds(m_docSyncMapping.FeedId);
            int current = 0;


            List<string> paths = new List<string>();
            paths.Add(m_docSyncMapping.localPath);

            if (!string.IsNullOrEmpty(m_docSyncMapping.DocumentFolderUri))
            {
                if (m_docSyncMapping.MakePublic)
                {
                    if (OnSyncStatus != null)
                        OnSyncStatus(m_docSyncMapping, "Syncing Collection Permissions ...", null, m_docSyncMapping.DocumentFolderName, 0, 0, 0);
                    SetGoogleDocumentCollectionPublicPermission(m_docSyncMapping.DocumentFolderUri, m_docSyncMapping.MakePublic);
                }
                if (m_docSyncMapping.SyncRecursive)
                {
                    List<string> folders = new List<string>();

                    // The folder list is the mapped root plus every subdirectory at any depth.
                    string[] fullListing = Directory.GetDirectories(m_docSyncMapping.localPath, "*.*", SearchOption.AllDirectories);

                    folders.Add(m_docSyncMapping.localPath);
                    folders.AddRange(fullListing);
                    current = 0;

                    foreach (string path in folders)
                    {
                        current++;

                        if (m_abort)
                            return false;



                        SyncEntry syncEntry = null;

                        FolderDescriptor folderTokenDescriptor = null;

                        string folderUri = m_docSyncMapping.DocumentFolderUri;
                        // Collection path is the mapped folder name plus the directory below the
                        // local root: "\Work" with "C:\Sync" and "C:\Sync\A\B" gives "\Work\A\B";
                        // the root itself gives "\Work".
                        string folderPath = m_docSyncMapping.DocumentFolderName + path.Replace(m_docSyncMapping.localPath, "").Replace(Path.DirectorySeparatorChar, '\\');

                        if (OnSyncStatus != null)
                            OnSyncStatus(m_docSyncMapping, "Syncing Collection ...", path, folderPath, 0, current, folders.Count);

                        string tokenFilePath = Path.Combine(path, m_docSyncMapping.FeedId);
                        if (File.Exists(tokenFilePath))
                        {
                            folderTokenDescriptor = ReadFolderDescriptor(tokenFilePath);
                            // A descriptor of an unknown version is deleted, and the folder is
                            // resolved by path instead.
                            if (folderTokenDescriptor == null)
                            {
                                File.Delete(tokenFilePath);
                            }
                        }


                        if (!string.IsNullOrEmpty(folderPath))
                        {
                            if (folderTokenDescriptor == null)
                            {

                                // Looks up without creating first; on a miss the cache is cleared
                                // and the lookup repeated with creation, so a folder created
                                // elsewhere since the cache was filled is found rather than
                                // created twice.
                                folderUri = GetCollection(folderPath, false);

                                if (folderUri == null)
                                {
                                    _collectionCache = null;
                                    folderUri = GetCollection(folderPath, true);

                                }
                            }
                            else
                                folderUri = folderTokenDescriptor.GoogleFolderID;
                        }



                        if (!string.IsNullOrEmpty(folderUri))
                        {
                            // Record key is the unescaped last URI segment, so "folder%3Aabc"
                            // becomes "folder:abc".
                            string entryID = Uri.UnescapeDataString(Path.GetFileName(folderUri));
                            DocumentEntry collectionEntry = null;
                            // With no descriptor on disk, one is written now, binding this
                            // directory to the resolved collection.
                            if (!File.Exists(tokenFilePath))
                            {

                                folderTokenDescriptor = new FolderDescriptor();
                                folderTokenDescriptor.FolderName = Path.GetFileName(path);
                                folderTokenDescriptor.FolderPath = folderPath;
                                folderTokenDescriptor.GoogleFolderID = folderUri;
                                WriteFolderDescriptor(tokenFilePath, folderTokenDescriptor);
                            }
                            else if (folderTokenDescriptor.FolderPath != folderPath)
                            {
                                if (String.Compare(Path.GetDirectoryName(folderTokenDescriptor.FolderPath), Path.GetDirectoryName(folderPath), true) == 0)
                                {
                                    collectionEntry = RenameCollection(folderTokenDescriptor.GoogleFolderID, Path.GetFileName(folderPath));
                                }
                                else
                                {
                                    collectionEntry = MoveCollection(folderTokenDescriptor.FolderPath, folderPath);
                                }

                                // After a successful rename or move, the record key and URI follow
                                // the returned entry and the descriptor is rewritten with the new
                                // path.
                                if (collectionEntry != null)
                                {
                                    entryID = collectionEntry.ResourceId;
                                    folderUri = collectionEntry.SelfUri.Content;

                                    folderTokenDescriptor.FolderName = Path.GetFileName(path);
                                    folderTokenDescriptor.FolderPath = folderPath;
                                    folderTokenDescriptor.GoogleFolderID = folderUri;
                                    WriteFolderDescriptor(tokenFilePath, folderTokenDescriptor);
                                    // The cached collection paths name the old place.
                                    _collectionCache = null;
                                }
                            }

                            syncEntry = m_syncTable.FindByGoogleId(m_docSyncMapping.FeedId, entryID);

                            if (syncEntry == null)
                            {
                                syncEntry = new SyncEntry();
                            }

                            syncEntry.FEEDID = m_docSyncMapping.FeedId;
                            syncEntry.GOOGLE_ENTRYID = entryID;
                            syncEntry.GOOGLE_ENTRYURI = folderUri;
                            syncEntry.GOOGLE_SOURCE = m_docSyncMapping.DocumentFolderUri;
                            syncEntry.GOOGLE_PATH = folderPath;
                            syncEntry.LOCALFILE_ENTRYID = ("DIRECTORY");
                            syncEntry.LOCALFILE_NAME = (path);
                            syncEntry.LOCALFILE_PATH = (path);
                            syncEntry.LOCALFILE_FOLDERID = (path);
                            m_syncTable.Set(syncEntry);
                            deleteIds.Remove(syncEntry.ID);
                        }

                    }
                }
            }




            // Subdirectories are scanned only in the same case where folders were mirrored above.
            String[] files = Directory.GetFiles(m_docSyncMapping.localPath, m_docSyncMapping.localPathSpec, ((!m_docSyncMapping.SyncRecursive || string.IsNullOrEmpty(m_docSyncMapping.DocumentFolderUri)) ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories));


            // This is the cached dictionary itself; collections created by GetCollection in the
            // loop are added to it, so later files in the same folder find them.
            Dictionary<string, string> collections = GetCollectionList();

            List<string> filter = m_docSyncMapping.ExcludeFileSpec.ToLower().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            files = files.Where(x => !filter.Contains(Path.GetExtension(x).ToLower())).ToArray();

            foreach (string localFile in files)
            {
                SyncEntry syncEntry = null;

                string uriPath = m_docSyncMapping.DocumentFolderUri;
                // Target collection path for the file's directory, built as in the folder loop:
                // "C:\Sync\A\f.txt" under "\Work" gives "\Work\A".
                string googlePath = m_docSyncMapping.DocumentFolderName + Path.GetDirectoryName(localFile).Replace(m_docSyncMapping.localPath, "").Replace(Path.DirectorySeparatorChar, '\\');

                if (!string.IsNullOrEmpty(googlePath))
                {
                    if (collections.ContainsKey(googlePath))
                    {
                        uriPath = collections[googlePath];
                    }
                    else
                    {
                        uriPath = GetCollection(googlePath, true);
                    }
                }

                //skip hidden token files
                if ((File.GetAttributes(localFile) & FileAttributes.Hidden) == FileAttributes.Hidden || Path.GetFileName(localFile) == m_docSyncMapping.FeedId)
                {
                    if (String.Compare(Path.GetFileNameWithoutExtension(localFile), m_docSyncMapping.FeedId) == 0 && (uriPath != null))
                    {
                        string folderFileMap = Path.Combine(Path.GetDirectoryName(localFile), m_docSyncMapping.FeedId);
                        if (File.Exists(folderFileMap))
                        {
                            syncEntry = m_syncTable.FindByLocalFilePath(m_docSyncMapping.FeedId, Path.GetDirectoryName(localFile));
                            if (syncEntry != null)
                            {
                                deleteIds.Remove(syncEntry.ID);
                            }
                        }
                    }
                    continue;

                }

                current++;

                if (m_abort)
                    return false;

                string fullGooglePath = googlePath + "\\" + Path.GetFileName(localFile);
                try
                {
                    if (OnSyncStatus != null)
                        OnSyncStatus(m_docSyncMapping, "Syncing File ...", localFile, fullGooglePath, 0, current, files.Length);


                    syncEntry = m_syncTable.FindByLocalFilePath(m_docSyncMapping.FeedId, localFile);

                    // An unreadable file is skipped, but its record is kept so it is not offered
                    // for remote deletion.
                    if (!Controller.CanReadFile(localFile))
                    {
                        if (syncEntry != null)
                        {
                            deleteIds.Remove(syncEntry.ID);
                        }
                        continue;
                    }

                    // Lookup by file-system id comes first so a renamed or moved local file still
                    // finds its old record; the path lookup covers files whose id changed.
                    syncEntry = m_syncTable.FindByLocalFileId(m_docSyncMapping.FeedId, GetLocalWin32FileId(localFile));
                    if (syncEntry == null)
                    {
                        syncEntry = m_syncTable.FindByLocalFilePath(m_docSyncMapping.FeedId, localFile);
                    }

                    if (syncEntry != null)
                    {
                        deleteIds.Remove(syncEntry.ID);
                    }
                    // Same write time and same path means nothing changed locally, so the file is
                    // skipped.
                    if (syncEntry != null && syncEntry.LOCALFILE_LASTUPDATE == new FileInfo(localFile).LastWriteTime && (String.Compare(syncEntry.LOCALFILE_NAME, localFile, true) == 0))
                    {
                        continue;
                    }


                    DocumentEntry documentEntry = null;

                    if (OnSyncStatus != null)
                        OnSyncStatus(m_docSyncMapping, "Reading Document ...", localFile, fullGooglePath, 0, current, files.Length);

                    // With a record, the remote item is read by its stored URI; without one, a
                    // same-named remote item not yet tracked is searched for so it is linked
                    // instead of uploaded twice.
                    if (syncEntry != null)
                    {
                        documentEntry = GetGoogleDocument(syncEntry.GOOGLE_ENTRYURI);
                    }
                    else
                    {
                        documentEntry = FindGoogleDocument(Path.GetFileName(localFile), uriPath, m_docSyncMapping, m_syncTable);
                    }

                    if (documentEntry != null)
                    {
                        // Items the account cannot edit are skipped entirely.
                        if (documentEntry.ReadOnly)
                            continue;
                    }

                    // Upload work runs for untracked files or changed write times. A file renamed
                    // or moved with the same write time skips this block and is handled by the
                    // path check further down.
                    if ((syncEntry == null) || (syncEntry.LOCALFILE_LASTUPDATE != new FileInfo(localFile).LastWriteTime))
                    {
                        if (OnSyncStatus != null)
                            OnSyncStatus(m_docSyncMapping, "Uploading Document ...", localFile, fullGooglePath, 0, current, files.Length);

                        string md5 = getFilesMD5Hash(localFile);

                        if ((documentEntry != null) && syncEntry != null)
                        {
                            // The local name changed, so the remote title is updated to the new
                            // file name and the summary is cleared before the content upload.
                            if(String.Compare(Path.GetFileName(syncEntry.LOCALFILE_NAME), Path.GetFileName(localFile), true) != 0)
                            {
                                documentEntry.Title = new AtomTextConstruct(); 
                                documentEntry.Title.Text = Path.GetFileName(localFile);

                                if(documentEntry.Summary == null)
                                {
                                    documentEntry.Summary = new AtomTextConstruct(); 
                                }
                                documentEntry.Summary.Text = "";
                                
                                documentEntry = (DocumentEntry)documentEntry.Update();
                            }
                        }

                        
                        // The upload is skipped when the remote checksum, or the md5Checksum2
                        // property UploadGoogleDocument adds when that is absent, equals the local
                        // MD5, compared without case.
                        bool doSyncUpload = true;
                        if (documentEntry != null)
                        {
                            ExtensionList file1MD5 = documentEntry.FindExtensions("md5Checksum", "http://schemas.google.com/docs/2007");
                            if (file1MD5 != null)
                            {
                                if (file1MD5.Count == 0)
                                {
                                    file1MD5 = documentEntry.FindExtensions("md5Checksum2", "http://schemas.google.com/docs/2007");
                                }
                            }
                            if (file1MD5 != null)
                            {
                                if (file1MD5.Count > 0)
                                {
                                    if (0 == String.Compare(((XmlExtension)file1MD5[0]).Node.InnerText, md5, true))
                                        doSyncUpload = false;
                                }
                            }
                        }
                        if (doSyncUpload)
                        {
                            // A second guard skips the upload when the local MD5 equals the one
                            // recorded at the last sync.
                            if (syncEntry == null || md5 != syncEntry.LOCALFILE_CRC)
                            {
                                documentEntry = UploadFile(m_docSyncMapping, documentEntry, localFile, m_docSyncMapping.AllowGoogleConversion, m_docSyncMapping.AllowRevisions);
                            }
                        }

                        // A newly tracked item is filed into its target collection after upload.
                        if (syncEntry == null)
                        {
                            if (!string.IsNullOrEmpty(uriPath))
                            {
                                AssignToCollection(documentEntry, uriPath);
                            }
                        }

                        if (syncEntry == null)
                        {
                            syncEntry = new SyncEntry();
                        }
                        syncEntry.FEEDID = m_docSyncMapping.FeedId;
                        syncEntry.GOOGLE_ENTRYID = documentEntry.ResourceId;
                        syncEntry.GOOGLE_ENTRYURI = documentEntry.SelfUri.Content;
                        syncEntry.GOOGLE_LASTUPDATE = (documentEntry.Updated);
                        syncEntry.GOOGLE_SOURCE = m_docSyncMapping.DocumentFolderUri;
                        syncEntry.GOOGLE_PATH = fullGooglePath;
                        syncEntry.LOCALFILE_NAME = (localFile);
                        syncEntry.LOCALFILE_ENTRYID = GetLocalWin32FileId(localFile);
                        syncEntry.LOCALFILE_FOLDERID = (m_docSyncMapping.localPath);
                        syncEntry.LOCALFILE_LASTUPDATE = (new FileInfo(localFile).LastWriteTime);
                        syncEntry.LOCALFILE_CRC = (md5);
                        m_syncTable.Set(syncEntry);
                    }

                    // Reached with a differing recorded path only when the block above did not
                    // run, meaning the write time was unchanged but the file was moved or renamed
                    // locally.
                    if (syncEntry != null && (String.Compare(syncEntry.LOCALFILE_NAME, localFile, true) != 0))
                    {
                        if (localFile != syncEntry.LOCALFILE_NAME)
                        {
                            if (OnSyncStatus != null)
                                OnSyncStatus(m_docSyncMapping, "Updating Collection ...", localFile, fullGooglePath, 0, current, files.Length);


                            // Every parent collection except the target loses the item; it is then
                            // filed into the target unless that is the mapped root.
                            foreach (AtomLink link in documentEntry.ParentFolders)
                            {
                                if (link.AbsoluteUri != uriPath)
                                {
                                    RemoveFromCollection(documentEntry, link.AbsoluteUri);
                                }
                            }

                            if (uriPath != m_docSyncMapping.DocumentFolderUri)
                            {
                                AssignToCollection(documentEntry, uriPath);
                            }

                            // Re-read so the entry reflects the new parent links before the record
                            // is updated.
                            documentEntry = GetGoogleDocument(syncEntry.GOOGLE_ENTRYURI);

                            syncEntry.LOCALFILE_NAME = (localFile);
                            syncEntry.LOCALFILE_ENTRYID = GetLocalWin32FileId(localFile);
                            syncEntry.LOCALFILE_LASTUPDATE = (new FileInfo(localFile).LastWriteTime);
                            m_syncTable.Set(syncEntry);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (syncEntry != null)
                        deleteIds.Remove(syncEntry.ID);

                    if (m_docSyncMapping.ContinueOnError)
                        continue;

                    if (OnSyncError != null)
                    {
                        bool cancel = false;
                        OnSyncError(ex, m_docSyncMapping, ex.Message, ref cancel);
                        if (cancel)
                        {
                            return false;
                        }
                    }
                    else
                        throw ex;
                }
            }

            // Leftover records describe local files or folders no longer present; their remote
            // items are offered for deletion.
            if (deleteIds.Count > 0 && m_docSyncMapping.AllowDeletes)
            {


                frmDeleteItems form = new frmDeleteItems(frmDeleteItems.DeleteType.Google, frmDeleteItems.DeleteItemType.Document, m_docSyncMapping.DocumentFolderName);
                form.Parent = Control.FromHandle(m_mainWindow);

                current = 0;
                foreach (long id in deleteIds)
                {
                    if (m_abort)
                        return false;
                    current++;

                    SyncEntry entry = m_syncTable.GetEntry(id, m_docSyncMapping.FeedId);

                    if (OnSyncStatus != null)
                        OnSyncStatus(m_docSyncMapping, "Reading Google Drive ...", entry.LOCALFILE_NAME, "", 0, current, deleteIds.Count);

                    // Folder records are offered by their recorded path without a remote read.
                    if (entry.LOCALFILE_ENTRYID == "DIRECTORY")
                    {
                        form.AddSelection(entry.GOOGLE_PATH, entry);
                        continue;
                    }

                    // A file whose remote item is already gone loses its record instead of being
                    // offered.
                    DocumentEntry googleEntry = GetGoogleDocument(entry.GOOGLE_ENTRYURI);
                    if (googleEntry != null)
                    {
                        form.AddSelection(googleEntry.Title.Text, googleEntry);
                    }
                    else
                        m_syncTable.RemoveEntry(entry);
                }



                List<frmDeleteItems.DeleteEntry> deleteEntries = form.GetSelection();
                if (m_docSyncMapping.ConfirmDeletes && deleteEntries.Count > 0)
                {
                    DialogResult result = form.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        deleteEntries = form.GetSelection();
                    }
                    else
                    {
                        deleteEntries.Clear();
                    }
                }


                if (deleteEntries.Count > 0)
                {
                    current = 0;
                    foreach (frmDeleteItems.DeleteEntry entry in deleteEntries)
                    {
                        if (m_abort)
                            return false;

                        current++;
                        SyncEntry originalEntry = null;
                        // Dialog entries hold either a SyncEntry (folders) or a DocumentEntry
                        // (files); for the latter the record is found by its ResourceId.
                        if (entry.Object is SyncEntry)
                        {
                            originalEntry = entry.Object as SyncEntry;
                        }
                        else
                        {
                            originalEntry = m_syncTable.FindByGoogleId(m_docSyncMapping.FeedId, ((DocumentEntry)entry.Object).ResourceId);
                        }

                        if (entry.Delete)
                        {
                            if (originalEntry != null && originalEntry.LOCALFILE_ENTRYID == "DIRECTORY")
                            {
                                if (OnSyncStatus != null)
                                    OnSyncStatus(m_docSyncMapping, "Deleting Google Collection ...", "...", originalEntry.GOOGLE_PATH, 0, current, deleteEntries.Count);
                                try
                                {
                                    // A collection is deleted only when the account can edit it;
                                    // failures are logged and do not stop the loop.
                                    DocumentEntry collectionEntry = m_context.GoogleDocuments.Get(originalEntry.GOOGLE_ENTRYURI) as DocumentEntry;
                                    if (collectionEntry.ReadOnly == false)
                                    {
                                        collectionEntry.Delete();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    EventLogger.TraceError("Error while deleting collection.", ex);
                                }
                            }
                            else
                            {


                                DocumentEntry documentEntry = (DocumentEntry)entry.Object;

                                if (OnSyncStatus != null)
                                    OnSyncStatus(m_docSyncMapping, "Deleting Google Drive ...", "...", originalEntry.GOOGLE_PATH, 0, current, deleteEntries.Count);

                                if (documentEntry.ReadOnly == false)
                                {
                                    // Deletion bypasses the trash unless the mapping's
                                    // UseGDocTrash is set, since the flag passed is its negation.
                                    m_context.GoogleDocuments.Delete(documentEntry, !m_docSyncMapping.UseGDocTrash);
                                }
                            }
                        }
                        // As in the local pass, the record is removed whether or not the item was
                        // ticked.
                        m_syncTable.RemoveEntry(originalEntry);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the file's MD5 as 32 lower-case hex characters; each byte becomes two digits, so
        /// 0x0A gives "0a". The file is opened with read sharing.
        /// </summary>
        public string getFilesMD5Hash(string file)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            FileStream FileCheck = new FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 8192);
            md5.ComputeHash(FileCheck);
            FileCheck.Close();
            FileCheck.Dispose();
            byte[] FileMD5HashBytes = md5.Hash;
            StringBuilder builder = new StringBuilder();
            //convert the hash to a base 16 (hex) character string
            foreach (byte OneByte in FileMD5HashBytes)
            {
                builder.Append(String.Format("{0:X2}", OneByte));
            }
            return builder.ToString().ToLower();
        }

        /// <summary>
        /// Deletes the first folder whose computed full path equals collectionPath exactly; a
        /// missing path does nothing.
        /// </summary>
        public void DeleteCollection(string collectionPath)
        {
            DocumentsFeed feed = _GetFolderList();
            foreach (DocumentEntry entry in feed.Entries)
            {
                string fullPath = "";
                GetFullFolderPath(entry, feed, ref fullPath);
                if (fullPath == collectionPath)
                {
                    entry.Delete();
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the collection by the last segment of collectionId, sets its title and returns the
        /// entry the server sends back.
        /// </summary>
        public DocumentEntry RenameCollection(string collectionId, string collectionName)
        {
            DocumentEntry entry = GetCollection(collectionId);
            entry.Title.Text = collectionName;
            return (DocumentEntry)entry.Update();
        }

        /// <summary>
        /// Moves a collection to the parent of destinationPath, creating that parent if needed; the
        /// source and its parent are resolved without creating. Returns null when the source path
        /// is not found.
        /// </summary>
        public DocumentEntry MoveCollection(string sourcePath, string destinationPath)
        {


            string targetPath = GetCollection(Path.GetDirectoryName(destinationPath), true);
            string sourcePathUri = GetCollection(sourcePath, false);
            string sourceParentPathUri = GetCollection(Path.GetDirectoryName(sourcePath), false);

            if (sourcePathUri == null)
                return null;

            DocumentEntry newEntry = new DocumentEntry();
            //get folder id
            newEntry.Id = new AtomId(sourcePathUri);

            // The folder is linked into the new parent before being unlinked from the old one,
            // mirroring AssignToCollection.
            newEntry = m_context.GoogleDocuments.Insert<DocumentEntry>(new Uri(targetPath + "/contents"), newEntry);

            RemoveFromCollection(GetCollection(sourcePathUri), sourceParentPathUri);



            return newEntry;
        }

        /// <summary>
        /// Linear scan of the folder list comparing the last Id segment, so a full URI or a bare id
        /// both match; null when nothing matches.
        /// </summary>
        public DocumentEntry GetCollection(string collectionId)
        {
            DocumentsFeed feed = _GetFolderList();

            foreach (DocumentEntry entry in feed.Entries)
            {
                if (Path.GetFileName(entry.Id.AbsoluteUri) == Path.GetFileName(collectionId))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the path one segment at a time through the cached map, returning the collection
        /// URI without "/contents", or null when a segment is missing and create is false. Example:
        /// "\Work\New" with only "\Work" cached takes the Work URI, appends "/contents" and, with
        /// create, inserts "New" there.
        /// </summary>
        public string GetCollection(string collectionPath, bool create)
        {
            Dictionary<string, string> paths = GetCollectionList();

            string[] segments = collectionPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            string entry = null;

            string currentPath = "";
            foreach (string path in segments)
            {
                currentPath += "\\" + path;
                if (paths.ContainsKey(currentPath))
                {
                    entry = paths[currentPath];
                }
                else
                {
                    // A missing first segment is created at the account's top-level feed.
                    if (String.IsNullOrEmpty(entry))
                    {
                        entry = DocumentsListQuery.documentsBaseUri;
                    }
                    else
                    {
                        if (!entry.EndsWith("contents")) entry = entry + "/contents";
                    }
                    if (create)
                    {
                        DocumentEntry newEntry = new DocumentEntry();
                        newEntry.Categories.Add(new AtomCategory("http://schemas.google.com/docs/2007#folder", "http://schemas.google.com/g/2005#kind"));
                        newEntry.Title.Text = path;
                        DocumentEntry docEntry = m_context.GoogleDocuments.Insert<DocumentEntry>(new Uri(entry), newEntry);
                        // The new folder's content source becomes the parent feed for the next
                        // segment and is added to the cache, so later lookups find it.
                        entry = docEntry.Content.Src.Content;

                        //flag mapping
                        paths.Add(currentPath, entry);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return entry.Replace("/contents", "");
        }

        /// <summary>
        /// Creates a folder under parentFeedUri, or at the top level when it is null or empty, and
        /// returns the created entry.
        /// </summary>
        public DocumentEntry CreateCollection(string parentFeedUri, string folderName)
        {
            if (String.IsNullOrEmpty(parentFeedUri))
            {
                parentFeedUri = DocumentsListQuery.documentsBaseUri;
            }
            DocumentEntry newEntry = new DocumentEntry();
            newEntry.Categories.Add(new AtomCategory("http://schemas.google.com/docs/2007#folder", "http://schemas.google.com/g/2005#kind"));
            newEntry.Title.Text = folderName;

            return m_context.GoogleDocuments.Insert<DocumentEntry>(new Uri(parentFeedUri), newEntry);
        }

        /// <summary>
        /// Collects every page of a listing by following NextChunk, appending later pages to the
        /// first page's collection. A non-empty folderName adds a category filter and includes
        /// folders; null lists everything. Returns null if the first page has no entries
        /// collection.
        /// </summary>
        public AtomEntryCollection GetFolderItems(string folderName)
        {
            DocumentsListQuery query = new DocumentsListQuery();
            if (!string.IsNullOrEmpty(folderName))
            {
                QueryCategory category = new QueryCategory(folderName, QueryCategoryOperator.AND);
                query.Categories.Add(category);

                query.ShowFolders = true;


            }
            AtomEntryCollection entries = null;

            DocumentsFeed feed = m_context.GoogleDocuments.Query(query);
            while (feed.Entries != null)
            {
                if (entries == null)
                {
                    entries = feed.Entries;
                }
                else
                {
                    foreach (DocumentEntry entry in feed.Entries)
                    {
                        entries.Add(entry);
                    }
                }
                if (feed.NextChunk != null)
                {
                    query.Uri = new Uri(feed.NextChunk);
                    query.BaseAddress = feed.NextChunk;
                    feed = m_context.GoogleDocuments.Query(query);
                }
                else
                {
                    break;
                }
            }
            return entries;
        }

        /// <summary>
        /// Checks a mapping's account by building a context and listing folders through a
        /// controller with no mapping or sync table; query failures propagate to the caller.
        /// </summary>
        public static void ValidateGoogleAccount(UserSettings userSettings, DocumentSyncMapping feedMapping)
        {
            Context zenmeraDriveContext2 = CreateContext(userSettings, feedMapping);

            DocumentSyncController controller = new DocumentSyncController(null, null, zenmeraDriveContext2, IntPtr.Zero);
            if (controller._GetFolderList() == null)
            {
                throw new Exception("Unable to access default folder listing.");

            }
        }

        /// <summary>
        /// Searches only the top level of path, deletes the first file with the given file-system
        /// id after clearing read-only, and reports whether one was found.
        /// </summary>
        public bool DeleteByLocalWin32FileId(string path, string fileId)
        {
            foreach (string filePath in Directory.GetFiles(path))
            {
                if (GetLocalWin32FileId(filePath) == fileId)
                {
                    new FileInfo(filePath).Attributes &= ~FileAttributes.ReadOnly;
                    File.Delete(filePath);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the file-system index as lowercase hex, which identifies a file across renames
        /// on the same volume. Example: high 1, low 5 gives 0x100000005. Throws if the file cannot
        /// be opened for reading.
        /// </summary>
        public string GetLocalWin32FileId(string filePath)
        {
            FileStream fs = File.OpenRead(filePath);

            Win32FileHelper.BY_HANDLE_FILE_INFORMATION objectFileInfo = new Win32FileHelper.BY_HANDLE_FILE_INFORMATION();

            Win32FileHelper.GetFileInformationByHandle(fs.SafeFileHandle.DangerousGetHandle(), out objectFileInfo);

            ulong FileIndex = (((ulong)objectFileInfo.FileIndexHigh) << 32) + objectFileInfo.FileIndexLow;

            fs.Close();
            return string.Format("0x{0:x}", FileIndex);
        }

        /// <summary>
        /// Searches the whole account by exact title and returns the first item not yet recorded
        /// for this feed, folder and local path whose title matches the file name.
        /// </summary>
        private DocumentEntry FindGoogleDocument(string fileName, string folderUri, DocumentSyncMapping feedMapping, SyncTable syncTable)
        {
            EventLogger.Trace("Criteria = Filename [" + fileName + "]");
            DocumentsListQuery query = new DocumentsListQuery();
            query.ShowFolders = false;
            query.ShowDeleted = false;
            query.Title = fileName;
            query.TitleExact = true;


            DocumentsFeed feed = m_context.GoogleDocuments.Query(query);

            while (feed.Entries != null)
            {
                foreach (DocumentEntry entry in feed.Entries)
                {
                    if (syncTable.Find(
                            feedMapping.FeedId,
                            Path.GetFileName(entry.SelfUri.Content.ToString()),
                            feedMapping.DocumentFolderUri,
                            feedMapping.localPath
                        ) == null)
                    {
                        // A prefix match accepts titles without an extension: "report.docx"
                        // matches a title "report". Otherwise the safe form of the title must
                        // equal the file name, ignoring case.
                        if (fileName.ToLower().StartsWith(entry.Title.Text.ToLower()))
                        {
                            return entry;
                        }
                        else if (String.Compare(fileName, Controller.MakeSafeFileName(entry.Title.Text), true) == 0)
                        {
                            return entry;
                        }
                    }
                }


                // Results span pages, so NextChunk is followed until a match is found or the pages
                // run out.
                if (feed.NextChunk != null)
                {
                    query.Uri = new Uri(feed.NextChunk);
                    query.BaseAddress = feed.NextChunk;
                    feed = m_context.GoogleDocuments.Query(query);
                }
                else
                {
                    break;
                }

            }
            return null;
        }

        /// <summary>
        /// Only raises the flag; the running pass notices it at its next item check.
        /// </summary>
        public void AbortCurrentSync()
        {
            m_abort = true;
        }
    }

}
