// Stand-in for the Google Docs server (see README): each account's entries kept as plain files on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Google.GData.Client
{
    // One folder per username under $GDATA_STORE (default: local application data/GDataStore). Per entry "{kind}_{key}.meta"
    // holds "name: value" lines a person can read and change, and "{kind}_{key}.data" its bytes. Bytes changed by hand
    // (write time unlike the recorded data-written) count as a new version online.
    internal class DocsStore
    {
        internal class Record
        {
            public string Id, Kind = "file", Title = "", Summary, Md5, Md5b;
            public List<string> Parents = new List<string>();
            public List<string[]> Acl = new List<string[]>();
            public DateTime Updated;
            public bool Trashed;
            public long Written;
        }

        private static readonly object Gate = new object();
        private static long lastStamp;
        private readonly string dir;
        public string User { get; }

        private DocsStore(string user)
        {
            User = user;
            string root = Environment.GetEnvironmentVariable("GDATA_STORE");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GDataStore");
            dir = Directory.CreateDirectory(Path.Combine(root, Safe(user))).FullName;
        }

        // Refuses an empty username or password; any other pair opens that username's store.
        public static DocsStore For(string username, string password)
        {
            // Only emptiness is checked: the password is never compared with anything, so any
            // non-empty password opens the store, unlike the Google sign-in, which refuses a wrong
            // one.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                throw new InvalidCredentialsException("Invalid credentials");
            return new DocsStore(username);
        }

        private static string Safe(string name) =>
            string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ':' || c == '\\' ? '_' : c));
        private string MetaPath(string id) => Path.Combine(dir, Safe(id) + ".meta");
        public string DataPath(string id) => Path.Combine(dir, Safe(id) + ".data");

        // Strictly increasing UTC times, so every change shows as a new Updated value.
        private static DateTime Stamp()
        {
            lock (Gate) return new DateTime(lastStamp = Math.Max(DateTime.UtcNow.Ticks, lastStamp + 1), DateTimeKind.Utc);
        }

        public Record Create(string kind, string title, string parent)
        {
            var r = new Record { Id = kind + ":" + Guid.NewGuid().ToString("N").Substring(0, 12), Kind = kind, Title = title ?? "" };
            if (parent != null) r.Parents.Add(parent);
            return r;
        }

        public List<Record> All() => Directory.GetFiles(dir, "*.meta").Select(Read).Where(r => r != null).ToList();
        public Record Load(string id) => Read(MetaPath(id));

        private Record Read(string metaPath)
        {
            if (!File.Exists(metaPath)) return null;
            string name = Path.GetFileNameWithoutExtension(metaPath);
            int u = name.IndexOf('_');
            var r = new Record { Id = u > 0 ? name.Remove(u, 1).Insert(u, ":") : name };
            foreach (string line in File.ReadAllLines(metaPath, Encoding.UTF8))
            {
                int i = line.IndexOf(':');
                if (line.StartsWith("#") || i < 0) continue;
                string text = line.Substring(i + 1), value = text.Trim();
                switch (line.Substring(0, i).Trim())
                {
                    case "id": r.Id = value; break;
                    case "kind": r.Kind = value; break;
                    case "title": r.Title = text.StartsWith(" ") ? text.Substring(1) : text; break;
                    case "summary": r.Summary = value; break;
                    case "parent": r.Parents.Add(value); break;
                    case "trashed": r.Trashed = value == "true"; break;
                    case "md5Checksum": r.Md5 = value; break;
                    case "md5Checksum2": r.Md5b = value; break;
                    case "data-written": long.TryParse(value, out r.Written); break;
                    case "acl": r.Acl.Add(value.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)); break;
                    case "updated": DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out r.Updated); break;
                }
            }
            string data = DataPath(r.Id);
            bool edited = File.Exists(data) && File.GetLastWriteTimeUtc(data).Ticks != r.Written;
            if (edited)
            {
                if (r.Md5 != null || r.Kind == "file" || r.Kind == "pdf") r.Md5 = Md5(data);
                if (r.Md5b != null) r.Md5b = Md5(data);
            }
            if (edited || r.Updated == default(DateTime)) Commit(r);
            return r;
        }

        public void Save(Record r)
        {
            var lines = new List<string> { "# GData stand-in: one online entry (README); data-written is its .data file's write time", "id: " + r.Id, "kind: " + r.Kind, "title: " + r.Title };
            if (r.Summary != null) lines.Add("summary: " + r.Summary);
            lines.AddRange(r.Parents.Select(p => "parent: " + p));
            lines.Add("updated: " + r.Updated.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            lines.Add("trashed: " + (r.Trashed ? "true" : "false"));
            lines.AddRange(r.Acl.Select(x => "acl: " + string.Join(" ", x)));
            if (r.Md5 != null) lines.Add("md5Checksum: " + r.Md5);
            if (r.Md5b != null) lines.Add("md5Checksum2: " + r.Md5b);
            if (File.Exists(DataPath(r.Id))) lines.Add("data-written: " + r.Written);
            File.WriteAllLines(MetaPath(r.Id), lines.Select(l => l.Replace('\r', ' ').Replace('\n', ' ')), new UTF8Encoding(false));
        }

        // Saves a change that counts as an update (new Updated time).
        public void Commit(Record r)
        {
            string data = DataPath(r.Id);
            if (File.Exists(data)) r.Written = File.GetLastWriteTimeUtc(data).Ticks;
            r.Updated = Stamp();
            Save(r);
        }

        // Removes the entry for good; a removed collection's items lose it as a parent.
        public void Remove(Record r)
        {
            File.Delete(MetaPath(r.Id));
            File.Delete(DataPath(r.Id));
            foreach (Record child in All().Where(c => c.Parents.Remove(r.Id))) Save(child);
        }

        public long Size(Record r) => File.Exists(DataPath(r.Id)) ? new FileInfo(DataPath(r.Id)).Length : 0;

        public static string Md5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
        }
    }
}
