// Stand-in for Google's GData .NET client library and the Docs server (see README): an entry's access list.
using System;
using Google.GData.Client;

namespace Google.GData.AccessControl
{
    // One rule of an entry's access list; Delete() removes it from the stored entry.
    public class AclEntry : AtomEntry
    {
        internal string TargetId;
        public AclRole Role { get; set; }
        public AclScope Scope { get; set; }
    }

    public class AclRole
    {
        public AclRole(string value) { Value = value; }
        public string Value { get; set; }
    }

    public class AclScope
    {
        public string Type { get; set; }
    }

    public class AclQuery : FeedQuery { }

    public class AclFeed : AtomFeed
    {
        public AclFeed(Uri uriBase, Service iService) : base(uriBase, iService) { }
    }
}
