// Stand-in for Google's GData .NET client library and the Docs server (see README): the documents list service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.GData.AccessControl;
using Google.GData.Client;

namespace Google.GData.Documents
{
    public class DocumentsService : Service
    {
        internal const string DocsNs = "http://schemas.google.com/docs/2007";
        private const string Root = "folder:root";

        public DocumentsService(string applicationName) : base(applicationName) { }

        // Types the service converts, keyed by upper-case extension without the dot.
        public static Hashtable DocumentTypes = new Hashtable(("DOC=application/msword DOCX=application/vnd.openxmlformats-officedocument.wordprocessingml.document "
            + "ODT=application/vnd.oasis.opendocument.text RTF=application/rtf TXT=text/plain HTM=text/html HTML=text/html XLS=application/vnd.ms-excel "
            + "XLSX=application/vnd.openxmlformats-officedocument.spreadsheetml.sheet ODS=application/x-vnd.oasis.opendocument.spreadsheet CSV=text/csv "
            + "TSV=text/tab-separated-values PPT=application/vnd.ms-powerpoint PPS=application/vnd.ms-powerpoint PDF=application/pdf "
            + "PPTX=application/vnd.openxmlformats-officedocument.presentationml.presentation").Split(' ').ToDictionary(x => x.Split('=')[0], x => x.Split('=')[1]));

        // The kind a converted upload of this file name becomes, or null when it is not converted.
        internal static string ConvertedKind(string fileName)
        {
            string ext = Path.GetExtension(fileName ?? "").TrimStart('.').ToUpperInvariant();
            if (!DocumentTypes.ContainsKey(ext)) return null;
            switch (ext)
            {
                case "XLS": case "XLSX": case "ODS": case "CSV": case "TSV": return "spreadsheet";
                case "PPT": case "PPS": case "PPTX": return "presentation";
                case "PDF": return null;
                default: return "document";
            }
        }

        // The account's entries that are not trashed: collections only when the "folder" category is asked for.
        public DocumentsFeed Query(DocumentsListQuery query)
        {
            // This stub ignores ShowFolders, ShowDeleted, TitleExact and NumberToRetrieve: trashed
            // entries never come back, a title must match exactly, and every match arrives in one
            // feed with NextChunk unset, whereas the service honours these settings and pages its
            // results.
            DocsStore store = Store();
            bool folders = query.Categories.Any(c => c.Category?.Term != null && c.Category.Term.Split('#').Last() == "folder");
            var feed = new DocumentsFeed(query.Uri, this);
            feed.Entries.AddRange(store.All()
                .Where(r => !r.Trashed && (r.Kind == "folder") == folders && (query.Title == null || r.Title == query.Title))
                .OrderBy(r => r.Title, StringComparer.Ordinal).ThenBy(r => r.Id, StringComparer.Ordinal).Select(r => Build(store, r)));
            return feed;
        }

        public AclFeed Query(AclQuery query)
        {
            DocsStore store = Store();
            var r = Find(store, query.Uri.AbsoluteUri);
            var feed = new AclFeed(query.Uri, this);
            feed.Entries.AddRange(r.Acl.Select(x => new AclEntry
            {
                Owner = this, TargetId = r.Id, Role = new AclRole(x.ElementAtOrDefault(1)),
                Scope = new AclScope { Type = x[0] },
            }));
            return feed;
        }

        // The stored bytes of the entry a content address names; an export format is accepted but nothing is converted.
        public Stream Query(Uri uri)
        {
            DocsStore store = Store();
            string data = store.DataPath(Find(store, uri.AbsoluteUri).Id);
            return File.Exists(data) ? (Stream)File.OpenRead(data) : new MemoryStream();
        }

        public AtomEntry Get(string uri)
        {
            DocsStore store = Store();
            return Build(store, Find(store, uri));
        }

        // A folder-category entry creates a collection in the one the uri names (top level for the base uri); an entry
        // carrying only the Id of an existing one adds that collection to its parents; an AclEntry adds a rule.
        public T Insert<T>(Uri uri, T entry) where T : AtomEntry
        {
            DocsStore store = Store();
            string target = Addresses.Segments(uri.AbsoluteUri).FirstOrDefault();
            target = target == Root || target == null ? null : Find(store, uri.AbsoluteUri).Id;
            if (entry is AclEntry acl)
            {
                var r = Find(store, null, target);
                var rule = new[] { acl.Scope.Type, acl.Role.Value }.Where(x => x != null).ToArray();
                if (!r.Acl.Any(x => x.SequenceEqual(rule))) r.Acl.Add(rule);
                store.Save(r);
                acl.Owner = this;
                acl.TargetId = target;
                return entry;
            }
            if (entry.Categories.Any(c => c.Term != null && c.Term.EndsWith("#folder")))
            {
                var folder = store.Create("folder", entry.Title?.Text, target);
                store.Commit(folder);
                return (T)(AtomEntry)Build(store, folder);
            }
            var existing = Find(store, entry.Id.AbsoluteUri);
            if (target != null && !existing.Parents.Contains(target))
            {
                existing.Parents.Add(target);
                store.Save(existing);
            }
            return (T)(AtomEntry)Build(store, existing);
        }

        // ".../{collection}/contents/{id}" takes the entry out of that collection (folder%3Aroot: the top).
        public void Delete(Uri uri, string etag)
        {
            // The etag is ignored here, so a stale one is never refused, whereas the library sends
            // it for the server to check; a uri without the collection and entry segments makes
            // the parts index throw ArgumentOutOfRangeException.
            DocsStore store = Store();
            List<string> parts = Addresses.Segments(uri.AbsoluteUri);
            var r = Find(store, uri.AbsoluteUri, parts[2]);
            if (r.Parents.Remove(parts[0])) store.Save(r);
        }

        public void Delete(AtomEntry entry, bool permanently)
        {
            DocsStore store = Store();
            var r = Find(store, entry.Id?.AbsoluteUri, null, permanently);
            if (permanently) store.Remove(r);
            else { r.Trashed = true; store.Commit(r); }
        }

        internal AtomEntry UpdateEntry(AtomEntry entry)
        {
            DocsStore store = Store();
            var r = Find(store, entry.Id?.AbsoluteUri);
            r.Title = entry.Title?.Text ?? r.Title;
            r.Summary = entry.Summary?.Text ?? r.Summary;
            store.Commit(r);
            return Build(store, r);
        }

        internal void DeleteEntry(AtomEntry entry)
        {
            DocsStore store = Store();
            if (!(entry is AclEntry acl)) { store.Remove(Find(store, entry.Id?.AbsoluteUri, null, true)); return; }
            var r = Find(store, null, acl.TargetId);
            r.Acl.RemoveAll(x => x[0] == acl.Scope.Type && x.ElementAtOrDefault(1) == acl.Role.Value);
            store.Save(r);
        }

        // The entry an address (or the given id) names, else a 404 failure; trashed ones count as missing unless asked for.
        private static DocsStore.Record Find(DocsStore store, string uri, string id = null, bool trashedToo = false)
        {
            id = id ?? Addresses.Segments(uri).FirstOrDefault();
            var r = string.IsNullOrEmpty(id) ? null : store.Load(id);
            if (r == null || (r.Trashed && !trashedToo)) throw GDataRequestException.Failed(uri ?? id);
            return r;
        }

        private DocumentEntry Build(DocsStore store, DocsStore.Record r)
        {
            string self = Addresses.Self(r.Id);
            var e = new DocumentEntry
            {
                Owner = this, Kind = r.Kind, ResourceId = r.Id,
                Title = new AtomTextConstruct { Text = r.Title }, Summary = new AtomTextConstruct { Text = r.Summary },
                Id = new AtomId(Addresses.IdUri(r.Id)),
                SelfUri = new AtomUri(self), EditUri = new AtomUri(self),
                Content = new AtomContent { Src = new AtomUri(r.Kind == "folder" ? self + "/contents" : Addresses.Download(r.Id, r.Kind)) },
                Updated = r.Updated, Published = r.Updated,
                QuotaUsed = new QuotaBytesUsed { Value = store.Size(r).ToString() },
            };
            e.Categories.Add(new AtomCategory(DocsNs + "#" + r.Kind, "http://schemas.google.com/g/2005#kind"));
            foreach (string parent in r.Parents)
            {
                var link = new AtomLink(Addresses.Self(parent)) { Rel = DocsNs + "#parent" };
                e.ParentFolders.Add(link);
                e.Links.Add(link);
            }
            if (r.Md5 != null) e.AddExtension(XmlExtension.Make(DocsNs, "md5Checksum", r.Md5));
            if (r.Md5b != null) e.AddExtension(XmlExtension.Make(DocsNs, "md5Checksum2", r.Md5b));
            return e;
        }
    }

    public class DocumentEntry : AtomEntry
    {
        internal string Kind;
        public string ResourceId { get; internal set; }
        public List<AtomLink> ParentFolders { get; } = new List<AtomLink>();
        public bool IsDocument => Kind == "document";
        public bool IsSpreadsheet => Kind == "spreadsheet";
        public bool IsPresentation => Kind == "presentation";
        public bool IsPDF => Kind == "pdf";
        public bool IsFolder => Kind == "folder";
        public bool ReadOnly => false;
        public QuotaBytesUsed QuotaUsed { get; internal set; }
        public string AccessControlList => SelfUri?.Content + "/acl";
    }

    public class QuotaBytesUsed { public string Value { get; internal set; } }

    public class DocumentsFeed : AtomFeed
    {
        public DocumentsFeed(Uri uriBase, Service iService) : base(uriBase, iService) { }
    }

    public class DocumentsListQuery : FeedQuery
    {
        public static string documentsBaseUri = Addresses.Full;
        public bool ShowFolders { get; set; }
        public bool ShowDeleted { get; set; }
        public string Title { get; set; }
        public bool TitleExact { get; set; }
    }
}

namespace Google.GData.Extensions
{
    // A named value sent with an entry; the server keeps md5Checksum2 and gives it back as a docs extension.
    public class ExtendedProperty : IExtensionElementFactory
    {
        public ExtendedProperty(string value, string name) { Value = value; Name = name; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string XmlName => "extendedProperty";
        public string XmlNameSpace => "http://schemas.google.com/g/2005";
    }
}

namespace Google.GData.Spreadsheets
{
    public class SpreadsheetsService : Service
    {
        public SpreadsheetsService(string applicationName) : base(applicationName) { }
    }
}
