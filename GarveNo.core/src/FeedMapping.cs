/*
 * Holds the settings for one sync mapping, and loads a table that maps file extensions to MIME
 * types. XmlSerializer persists the settings under the root element ContactFeedMapping. The copy
 * constructor duplicates every setting, and the default constructor gives a new instance its
 * defaults and a fresh Guid as FeedId. Compare decides equality by serializing both instances and
 * comparing the bytes. MimeTable reads MimeTable.xml from the executing assembly's folder once,
 * when it is constructed, and then answers lookups by extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace GarveNo.core
{
    [Serializable()]
    [XmlRoot("ContactFeedMapping")]
    public class DocumentSyncMapping
    {
        public bool ContinueOnError = false;
        public string FeedId;
        public string GoogleAccountType;
        public bool MapToDrive;
        public bool SyncRecursive;
        public bool MakePublic;

        // writable data
        public string DocumentFolderName = "";
        public string DocumentFolderUri = "";
        public bool EnableSSL = true;
        public bool ConfirmDeletes = true;
        public SyncDirection PrimarySyncDirection = SyncDirection.Outlook2Google;
        public bool AllowDeletes = true;
        public bool AllowRevisions = true;
        public string Username = "";
        public string Password = "";
        public string MapDriveLetter = "";
        public bool AllowGoogleConversion = true;
        public bool UseGDocTrash = true;
        public string ExcludeFileSpec = ".bak;.bku";

        public string localPath = "";
        public string localPathSpec = "*.*";
        public bool Sync2Google = true;
        public bool Sync2Outlook = true;
        public bool Enabled = true;
        public bool OverwriteOlderEntries = true;

        /// <summary>
        /// Copies each of the 25 public fields, including FeedId, so the copy has the same identity
        /// and Compare returns true until one side changes. A field added to the class must also be
        /// added here, or copies will silently drop it. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public DocumentSyncMapping(DocumentSyncMapping feedMapping)
        {
            MakePublic = feedMapping.MakePublic;
            UseGDocTrash = feedMapping.UseGDocTrash;
            AllowGoogleConversion = feedMapping.AllowGoogleConversion;
            MapToDrive = feedMapping.MapToDrive;
            MapDriveLetter = feedMapping.MapDriveLetter;
            AllowRevisions = feedMapping.AllowRevisions;
            localPathSpec = feedMapping.localPathSpec;
            AllowDeletes = feedMapping.AllowDeletes;
            GoogleAccountType = feedMapping.GoogleAccountType;
            FeedId = feedMapping.FeedId;
            ConfirmDeletes = feedMapping.ConfirmDeletes;
            EnableSSL = feedMapping.EnableSSL;
            PrimarySyncDirection = feedMapping.PrimarySyncDirection;
            DocumentFolderName = feedMapping.DocumentFolderName;
            ContinueOnError = feedMapping.ContinueOnError;
            OverwriteOlderEntries = feedMapping.OverwriteOlderEntries;
            Password = feedMapping.Password;
            Username = feedMapping.Username;
            localPath = feedMapping.localPath;
            Sync2Google = feedMapping.Sync2Google;
            Sync2Outlook = feedMapping.Sync2Outlook;
            Enabled = feedMapping.Enabled;
            DocumentFolderUri = feedMapping.DocumentFolderUri;
            SyncRecursive = feedMapping.SyncRecursive;
            ExcludeFileSpec = feedMapping.ExcludeFileSpec;

        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. Every call gets a new Guid, so two
        /// default instances never compare equal. During deserialization the FeedId read from the
        /// XML replaces the generated one.
        /// </summary>
        public DocumentSyncMapping()
        {
            // for serialization
            DocumentFolderName = "";
            // set defaults
            ContinueOnError = false;
            OverwriteOlderEntries = true;
            Password = "";
            Username = "";
            localPath = "";
            Sync2Google = true;
            Sync2Outlook = true;
            Enabled = true;
            FeedId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Serializes both objects with the same serializer and compares the output byte by byte.
        /// Any field difference makes the XML differ, so the result is false. For example, two
        /// mappings that differ only in Enabled give false.
        /// </summary>
        public bool Compare(DocumentSyncMapping feedMapping)
        {
            // A null argument counts as not equal rather than throwing.
            if (feedMapping == null)
                return false;

            // try comparing serialized versions...
            MemoryStream stream1 = new MemoryStream();
            MemoryStream stream2 = new MemoryStream();

            XmlSerializer formatter = new XmlSerializer(typeof(DocumentSyncMapping));
            formatter.Serialize(stream1, this);
            formatter.Serialize(stream2, feedMapping);

            // GetBuffer returns the stream's underlying array, whose length is its capacity rather
            // than the number of bytes written. The comparison therefore also covers the unused,
            // zero-filled tail.
            byte[] array1 = stream1.GetBuffer();
            byte[] array2 = stream2.GetBuffer();

            if (array1.Length != array2.Length)
                return false;

            for (int i = 0; i < array1.Length; i++)
            {
                if (i == array2.Length)
                    return false;

                if (array1[i] != array2[i])
                    return false;

            }

            return true;
        }

    }

    public class MimeTable
    {
        private Dictionary<string, string> _mimeTable;

        public MimeTable()
        {
            _mimeTable = new Dictionary<string, string>();
            string file = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            file = System.IO.Path.Combine(file, "MimeTable.xml");
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs.
            doc.XmlResolver = null;
            doc.Load(file);
            // Selects Type elements at any depth. A missing ext or mime attribute yields an empty
            // string. A duplicate ext makes Add throw ArgumentException, so the constructor fails.
            foreach (XmlElement elem in doc.SelectNodes("//Type"))
            {
                _mimeTable.Add(elem.GetAttribute("ext"), elem.GetAttribute("mime"));
            }
        }

        /// <summary>
        /// Strips one leading dot, so ".pdf" and "pdf" look up the same key. The default comparer
        /// is case-sensitive, so "PDF" won't match "pdf". A null extension throws.
        /// </summary>
        public string GetMimeType(string extension)
        {
            if (extension.StartsWith("."))
            {
                extension = extension.Substring(1);
            }

            if (_mimeTable.ContainsKey(extension))
            {
                return _mimeTable[extension];
            }

            // Unknown extensions return null, and callers must handle it.
            return null;
        }
    }
}
