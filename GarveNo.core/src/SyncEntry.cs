/*
 * Record pairing a local file with its remote counterpart for one feed, holding paths, ids, names,
 * checksums and update times for each side.
 */
using System;


namespace GarveNo.core
{
    public class SyncEntry
    {
        public String LOCALFILE_PATH;
        public String LOCALFILE_FOLDERID;
        public String LOCALFILE_ENTRYID;
        public String LOCALFILE_NAME;
        public String LOCALFILE_CRC;
        public DateTime LOCALFILE_LASTUPDATE;
        public String GOOGLE_ENTRYID;
        public String GOOGLE_ENTRYURI;
        public DateTime GOOGLE_LASTUPDATE;
        public string GOOGLE_PATH;
        public string GOOGLE_SOURCE;
        public string GOOGLE_CRC;
        public string FEEDID;
        public long ID;

        public SyncEntry()
        {
            // Remote id, URI and source start as empty strings while the local ids start as null.
            // Unset fields keep null, and both DateTime fields keep DateTime.MinValue.
            LOCALFILE_FOLDERID = null;
            LOCALFILE_ENTRYID = null;
            LOCALFILE_NAME = null;
            GOOGLE_ENTRYURI="";
            GOOGLE_ENTRYID = "";
            GOOGLE_SOURCE = "";
            FEEDID = null;
            ID = -1;
        }
    }
}
