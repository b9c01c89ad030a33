// Stand-in for Google's GData .NET client library (see README): the Atom types, sign-in and request plumbing the sync engine uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Google.GData.Documents;

namespace Google.GData.Client
{
    public class GDataCredentials
    {
        public GDataCredentials(string username, string password) { Username = username; Password = password; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class InvalidCredentialsException : Exception { public InvalidCredentialsException(string message) : base(message) { } }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message, Exception inner) : base(message, inner) { }
        public GDataRequestException(string message, WebResponse response) : base(message) { }
        /// <summary>
        /// This stub always gives an empty string, and the constructor that takes a WebResponse
        /// drops it; the library gives the text of the server's error response.
        /// </summary>
        public string ResponseString => "";

        internal static WebException Http(int code, string status) =>
            new WebException("The remote server returned an error: (" + code + ") " + status + ".", WebExceptionStatus.ProtocolError);
        internal static GDataRequestException Failed(string what) =>
            new GDataRequestException("Execution of request failed: " + what, Http(404, "Not Found"));
    }

    // Request settings are kept as given; nothing goes over a network, so they change nothing.
    public class GDataRequestFactory
    {
        public IWebProxy Proxy { get; set; }
        public bool KeepAlive { get; set; }
        public int Timeout { get; set; }
        public bool UseGZip { get; set; }
        public bool UseSSL { get; set; }
    }

    public class GDataGAuthRequestFactory : GDataRequestFactory
    {
        public int NumberOfRetries { get; set; }
        public string AccountType { get; set; }
    }

    // Signs in by username and password: an empty one of either is refused, any other pair opens that user's store.
    public class Service
    {
        /// <summary>
        /// The application name is dropped here, while the library sends it in its requests as part
        /// of the user agent.
        /// </summary>
        public Service(string applicationName) { }
        public GDataRequestFactory RequestFactory { get; } = new GDataGAuthRequestFactory();
        public GDataCredentials Credentials { get; set; }
        public void setUserCredentials(string username, string password) { Credentials = new GDataCredentials(username, password); }
        /// <summary>
        /// This stub gets no token from a sign-in service: it builds one from the username, and
        /// Store() fails only on an empty username or password, whereas the library asks Google's
        /// ClientLogin and throws InvalidCredentialsException for a wrong password.
        /// </summary>
        public string QueryClientLoginToken() => "stub-auth:" + Store().User;
        public void SetAuthenticationToken(string authToken) { } // requests go by Credentials
        internal DocsStore Store() => DocsStore.For(Credentials?.Username, Credentials?.Password);
    }

    public static class ServiceNames { public const string Documents = "writely"; }

    public class ClientLoginAuthenticator
    {
        public ClientLoginAuthenticator(string applicationName, string serviceName, string username, string password)
        { Credentials = new GDataCredentials(username, password); }
        public GDataCredentials Credentials { get; }
    }

    // Names only, never contacted; the engine relies on their shape (README).
    internal static class Addresses
    {
        internal const string Full = "https://docs.google.com/feeds/default/private/full";
        internal static string Self(string id) => Full + "/" + Uri.EscapeDataString(id);
        internal static string IdUri(string id) => "https://docs.google.com/feeds/id/" + Uri.EscapeDataString(id);
        internal static string Download(string id, string kind) =>
            "https://docs.google.com/feeds/download/" + kind + "s/Export?id=" + Uri.EscapeDataString(id);

        // Resource ids named by an address: the segments after ".../full", else the "id=" query value, else the last segment.
        internal static List<string> Segments(string uri)
        {
            string[] s = (uri ?? "").Split('?');
            string id = s.Skip(1).SelectMany(q => q.Split('&')).FirstOrDefault(p => p.StartsWith("id="));
            if (id != null) return new List<string> { Uri.UnescapeDataString(id.Substring(3)) };
            int i = s[0].IndexOf("/private/full");
            string path = i >= 0 ? s[0].Substring(i + "/private/full".Length) : s[0].Substring(s[0].LastIndexOf('/') + 1);
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
        }
    }

    public class AtomUri
    {
        public AtomUri(string content) { Content = content; }
        public string Content { get; set; }
    }

    public class AtomId
    {
        public AtomId(string uri) { AbsoluteUri = uri; }
        public string AbsoluteUri { get; set; }
        public string Uri => AbsoluteUri;
    }

    public class AtomTextConstruct { public string Text { get; set; } }

    public class AtomContent
    {
        public AtomUri Src { get; set; }
        public string AbsoluteUri => Src?.Content;
    }

    public class AtomLink
    {
        public AtomLink(string href) { HRef = href; }
        public string HRef { get; set; }
        public string Rel { get; set; }
        public string AbsoluteUri => HRef;
    }

    public class AtomCategory
    {
        public AtomCategory(string term) { Term = term; }
        public AtomCategory(string term, string scheme) { Term = term; Scheme = scheme; }
        public string Term { get; set; }
        public string Scheme { get; set; }
    }

    public interface IExtensionElementFactory
    {
        string XmlName { get; }
        string XmlNameSpace { get; }
    }

    public class ExtensionList : List<IExtensionElementFactory>
    { internal ExtensionList(IEnumerable<IExtensionElementFactory> items) : base(items) { } }

    public class XmlExtension : IExtensionElementFactory
    {
        public XmlExtension(XmlNode node) { Node = node; }
        public XmlNode Node { get; }
        public string XmlName => Node.LocalName;
        public string XmlNameSpace => Node.NamespaceURI;

        internal static XmlExtension Make(string ns, string name, string value)
        {
            XmlElement element = new XmlDocument().CreateElement("docs", name, ns);
            element.InnerText = value;
            return new XmlExtension(element);
        }
    }

    public class AtomEntry
    {
        internal DocumentsService Owner;
        private readonly List<IExtensionElementFactory> extensions = new List<IExtensionElementFactory>();

        public AtomTextConstruct Title { get; set; } = new AtomTextConstruct();
        public AtomTextConstruct Summary { get; set; }
        public AtomId Id { get; set; }
        public AtomUri SelfUri { get; set; }
        public AtomUri EditUri { get; set; }
        public AtomContent Content { get; set; } = new AtomContent();
        public List<AtomLink> Links { get; } = new List<AtomLink>();
        public List<AtomCategory> Categories { get; } = new List<AtomCategory>();
        public DateTime Updated { get; set; }
        public DateTime Published { get; set; }
        public MediaFileSource MediaSource { get; set; }

        public ExtensionList FindExtensions(string localName, string ns) =>
            new ExtensionList(extensions.Where(x => x.XmlName == localName && x.XmlNameSpace == ns));
        public void AddExtension(IExtensionElementFactory extension) => extensions.Add(extension);
        internal IEnumerable<IExtensionElementFactory> Extensions => extensions;

        // Saves a changed title and gives the entry as now stored.
        public AtomEntry Update() => Service().UpdateEntry(this);
        public void Delete() => Service().DeleteEntry(this);
        public static AtomEntry ImportFromFeed(AtomEntry entry) => entry;
        private DocumentsService Service() => Owner ?? throw new InvalidOperationException("The entry was not read from a service.");
    }

    public class AtomEntryCollection : List<AtomEntry> { }

    public enum AlternativeFormat { Atom }

    public class AtomFeed
    {
        private readonly DocumentsService service;
        public AtomFeed(Uri uriBase, Service iService) { service = iService as DocumentsService; }
        public AtomEntryCollection Entries { get; } = new AtomEntryCollection();
        public string NextChunk { get; set; }

        // Reads the entry ids of an Atom document and adds each entry as read again from the service's store.
        public void Parse(Stream stream, AlternativeFormat format)
        {
            // Only the Atom id elements are used: any other content in the document is ignored,
            // and an id that the store lacks or has trashed throws a 404 GDataRequestException
            // through Get, whereas the library builds its entries from the XML itself.
            var xml = new XmlDocument();
            xml.Load(stream);
            foreach (XmlNode id in xml.GetElementsByTagName("id", "http://www.w3.org/2005/Atom"))
                Entries.Add(service.Get(id.InnerText));
        }
    }

    public enum QueryCategoryOperator { AND }

    public class QueryCategory
    {
        public QueryCategory(AtomCategory category) { Category = category; }
        public QueryCategory(string term, QueryCategoryOperator op) { Category = new AtomCategory(term); Operator = op; }
        public AtomCategory Category { get; set; }
        public QueryCategoryOperator Operator { get; set; }
    }

    public class FeedQuery
    {
        public Uri Uri { get; set; }
        public string BaseAddress { get; set; }
        public List<QueryCategory> Categories { get; } = new List<QueryCategory>();
        public int NumberToRetrieve { get; set; }
    }

    public class MediaFileSource
    {
        /// <summary>
        /// This stub discards contentType, unlike the library, which keeps it as the content type
        /// of the upload.
        /// </summary>
        public MediaFileSource(string fileName, string contentType) { Name = fileName; }
        public string Name { get; }
        public long ContentLength => File.Exists(Name) ? new FileInfo(Name).Length : 0;

        // The content type of a known extension (the service's document types), else null.
        public static string GetContentTypeForFileName(string fileName)
        {
            string ext = Path.GetExtension(fileName ?? "");
            return ext.Length > 1 ? DocumentsService.DocumentTypes[ext.Substring(1).ToUpperInvariant()] as string : null;
        }
    }

    public class AsyncOperationCompletedEventArgs : EventArgs
    {
        internal AsyncOperationCompletedEventArgs(Exception error, Stream response) { Error = error; ResponseStream = response; }
        public Exception Error { get; }
        public Stream ResponseStream { get; }
    }

    public class AsyncOperationProgressEventArgs : EventArgs
    {
        internal AsyncOperationProgressEventArgs(long completeSize, long position) { CompleteSize = completeSize; Position = position; }
        public int ProgressPercentage => CompleteSize > 0 ? (int)(Position * 100 / CompleteSize) : 100;
        public long CompleteSize { get; }
        public long Position { get; }
    }

    public delegate void AsyncOperationCompletedEventHandler(object sender, AsyncOperationCompletedEventArgs e);
    public delegate void AsyncOperationProgressEventHandler(object sender, AsyncOperationProgressEventArgs e);
}
