// Stand-in for Google's GData .NET client library and the Docs server (see README): resumable uploads into the store.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Google.GData.Documents;
using Google.GData.Extensions;

namespace Google.GData.Client.ResumableUpload
{
    // Copies entry.MediaSource into the store, raising AsyncOperationProgress per percent and then always AsyncOperationCompleted
    // (Error: a WebException on failure; ResponseStream: an Atom feed naming the entry). All done before the call returns.
    public class ResumableUploader
    {
        public const string CreateMediaRelation = "http://schemas.google.com/g/2005#resumable-create-media";
        private readonly int chunkSize;

        public ResumableUploader(int chunkSize) { this.chunkSize = Math.Max(1, chunkSize); }
        public bool Convert { get; set; } = true;
        public bool NewRevision { get; set; }
        public event AsyncOperationCompletedEventHandler AsyncOperationCompleted;
        public event AsyncOperationProgressEventHandler AsyncOperationProgress;

        // Creates a new entry; conversion is asked for by "convert=true" in the create-media link.
        public void InsertAsync(ClientLoginAuthenticator authentication, AtomEntry payload, object userData) => Run(authentication, payload, true);

        // Replaces the bytes of an existing entry; its kind stays.
        public void UpdateAsync(ClientLoginAuthenticator authentication, AtomEntry payload, object userData) => Run(authentication, payload, false);

        private void Run(ClientLoginAuthenticator auth, AtomEntry entry, bool insert)
        {
            Exception error = null;
            Stream response = null;
            DocsStore.Record r = null;
            DocsStore store = null;
            try
            {
                try { store = DocsStore.For(auth.Credentials.Username, auth.Credentials.Password); }
                catch (InvalidCredentialsException) { throw GDataRequestException.Http(401, "Unauthorized"); }
                string file = entry.MediaSource?.Name;
                if (file == null || !File.Exists(file)) throw GDataRequestException.Http(400, "Bad Request");
                if (insert)
                {
                    var link = entry.Links.FirstOrDefault(l => l.Rel == CreateMediaRelation);
                    string kind = (link != null ? link.HRef.Contains("convert=true") : Convert) ? DocumentsService.ConvertedKind(file) : null;
                    kind = kind ?? (Path.GetExtension(file).ToLowerInvariant() == ".pdf" ? "pdf" : "file");
                    r = store.Create(kind, string.IsNullOrEmpty(entry.Title?.Text) ? Path.GetFileName(file) : entry.Title.Text, null);
                }
                else
                {
                    r = store.Load((entry as DocumentEntry)?.ResourceId ?? "");
                    if (r == null || r.Trashed) throw GDataRequestException.Http(404, "Not Found");
                }
                Copy(file, store.DataPath(r.Id));
                r.Md5 = r.Kind == "file" || r.Kind == "pdf" ? DocsStore.Md5(store.DataPath(r.Id)) : null;
                r.Md5b = entry.Extensions.OfType<ExtendedProperty>().LastOrDefault(p => p.Name == "md5Checksum2")?.Value;
                store.Commit(r);
                response = new MemoryStream(Encoding.UTF8.GetBytes(
                    "<feed xmlns=\"http://www.w3.org/2005/Atom\"><entry><id>" + Addresses.IdUri(r.Id) + "</id></entry></feed>"));
            }
            catch (Exception ex)
            {
                error = ex as WebException ?? new WebException(ex.Message, ex);
                try { if (insert && r != null) File.Delete(store.DataPath(r.Id)); } catch { }
            }
            // The userData passed to InsertAsync or UpdateAsync is dropped, so these event args
            // carry no user state. In the GData library, that object comes back to the completed
            // handler as UserState.
            AsyncOperationCompleted?.Invoke(this, new AsyncOperationCompletedEventArgs(error, response));
        }

        private void Copy(string source, string target)
        {
            using (var input = File.OpenRead(source))
            using (var output = File.Create(target))
            {
                var buffer = new byte[chunkSize];
                int read, reported = -1;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    var progress = new AsyncOperationProgressEventArgs(input.Length, input.Position);
                    // Like the server's progress reports: one per percent, not one per chunk.
                    if (progress.ProgressPercentage != reported)
                        AsyncOperationProgress?.Invoke(this, progress);
                    reported = progress.ProgressPercentage;
                }
            }
        }
    }
}
