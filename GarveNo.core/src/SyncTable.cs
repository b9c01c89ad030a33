/*
 * Keeps a SQLite file whose SyncEntry table links each local file entry to a remote entry within a
 * feed, with last-update times and checksums. Each database operation opens a fresh connection,
 * runs its statement and disposes the connection. All operations except CreateDatabase get that
 * connection through GetConnection, which first creates the file and table if they are missing.
 * Set chooses insert or update from the entry's ID, and Insert writes the new ID back onto the
 * object. Lookups go through Query and return the first matching row via ToSyncEntry, or null when
 * nothing matches.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarveNo.core
{
    public class SyncTable
    {
        /// <summary>
        /// Path of the SQLite file; every connection from GetConnection points here, and Query puts
        /// it into the message of wrapped errors.
        /// </summary>
        private string m_controlFile;

        public SyncTable()
        {
            // The default is a fixed subfolder of the user's local application data folder; the
            // folder itself is not created here.
            m_controlFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Fieldston Software\docSync\synctable.db";
            
        }

        public SyncTable(string controlFile)
        {
            m_controlFile = controlFile;
        }

        /// <summary>
        /// Creates the SyncEntry table in the given file and returns true, or logs a trace warning
        /// and returns false on any error, including a table that already exists. GetConnection
        /// calls it only when the file is missing.
        /// </summary>
        public bool CreateDatabase(string dbFilepath)
        {
            EventLogger.TraceEntry();
            try
            {
                using (IDbConnection dbconn = new SQLiteConnection(@"Data Source=" + dbFilepath + ";Version=3;New=True;"))
                {
                    // ID integer PRIMARY KEY makes ID the SQLite rowid, so rows inserted without
                    // an ID get one assigned automatically. The remaining columns are declared
                    // text, including the two LASTUPDATE columns that receive DateTime ticks.
                    string sqlCommand = @"CREATE TABLE SyncEntry (ID integer PRIMARY KEY, LOCALFILE_FOLDERID text, LOCALFILE_ENTRYID text, LOCALFILE_LASTUPDATE text, GOOGLE_ENTRYID text, GOOGLE_LASTUPDATE text, GOOGLE_SOURCE text, FEEDID text, GOOGLE_ENTRYURI text, LOCALFILE_NAME text, GOOGLE_PATH text, LOCALFILE_CRC text, GOOGLE_CRC text)";
                    using (IDbCommand dbcmd = dbconn.CreateCommand())
                    {
                        dbcmd.CommandText = sqlCommand;
                        // The connection was created closed, so it is opened here through the
                        // command; the outer using closes it again.
                        dbcmd.Connection.Open();
                        dbcmd.ExecuteNonQuery();
                    }
                    
                    return true;
                }
            }
            catch (Exception ex)
            {
                // creation of database failed - return false
                Trace.TraceWarning("Error creating database [" + dbFilepath + "]. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes every row across all feeds; the table itself stays, so later calls keep working
        /// without recreating it.
        /// </summary>
        public void RemoveAllEntries()
        {
            EventLogger.TraceEntry();
                       
            using (IDbConnection dbconn = GetConnection())
            {
                string sqlCommand = @"DELETE FROM SYNCENTRY";
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand, (SQLiteConnection)dbconn))
                {
                    // ExecuteNonQuery returns the number of deleted rows, zero on an empty table,
                    // and that count is only traced.
                    int i = cmd.ExecuteNonQuery();
                    EventLogger.Trace("Results = (" + i + ") rows removed");
                }
            }
           
        }

        /// <summary>
        /// Deletes the stored row for this entry by its ID alone, whatever its feed; a null entry
        /// is ignored.
        /// </summary>
        public void RemoveEntry(SyncEntry syncEntry)
        {
            if (syncEntry == null) { return; }
            RemoveEntry(syncEntry.ID);
        }

        private void RemoveEntry(long entryId)
        {
            using (IDbConnection dbconn = GetConnection())
            {
                // The quoted number is compared with the integer ID column, and SQLite applies
                // numeric affinity to it, so an entryId of 42 matches the row whose ID is 42.
                string sqlCommand = string.Format(@"DELETE FROM SYNCENTRY WHERE ID = '{0}'", entryId);
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand, (SQLiteConnection)dbconn))
                {
                    int i = cmd.ExecuteNonQuery();
                    EventLogger.Trace("Results = (" + i + ") rows removed for id (" + entryId + ")");
                }
            }
        }

        /// <summary>
        /// Removes every row belonging to one feed; rows of other feeds are untouched.
        /// </summary>
        public void RemoveByFeedId(string feedId)
        {
            using (IDbConnection dbconn = GetConnection())
            {
                string sqlCommand = @"DELETE FROM SYNCENTRY WHERE FEEDID = @feedId";
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand, (SQLiteConnection)dbconn))
                {
                    cmd.Parameters.Add(CreateParameter("@feedId", feedId));
                    int i = cmd.ExecuteNonQuery();
                    EventLogger.Trace("Results = (" + i + ") rows removed for feed id (" + feedId + ")");
                }
            }
        }

        /// <summary>
        /// Overwrites all columns of the row that matches both ID and FEEDID. If the entry's feed
        /// differs from the stored one, nothing changes and no error is raised, since the
        /// affected-row count is not checked.
        /// </summary>
        private void Update(SyncEntry syncEntry)
        {
            // The entry id is stored unescaped, as in Insert; Find and FindByGoogleId unescape
            // before comparing, so "a%20b" is stored and searched as "a b". This also changes the
            // caller's object.
            syncEntry.GOOGLE_ENTRYID = Uri.UnescapeDataString(syncEntry.GOOGLE_ENTRYID);
            using (IDbConnection dbconn = GetConnection())
            {
                string sqlCommand = @"UPDATE SYNCENTRY SET LOCALFILE_ENTRYID = @localEntryId, LOCALFILE_LASTUPDATE = @localLastUpdate, GOOGLE_ENTRYID = @googleEntryId, GOOGLE_LASTUPDATE = @googleLastUpdate, GOOGLE_SOURCE = @googleSource, LOCALFILE_FOLDERID = @localFolderId, FEEDID = @feedId, GOOGLE_ENTRYURI = @googleEntryUri, LOCALFILE_NAME = @localName, GOOGLE_PATH = @googlePath, LOCALFILE_CRC = @localCrc, GOOGLE_CRC = @googleCrc WHERE ID = @id and FEEDID = @feedId";
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand, (SQLiteConnection)dbconn))
                {
                    cmd.Parameters.Add(CreateParameter("@localEntryId", syncEntry.LOCALFILE_ENTRYID));
                    // Times are stored as DateTime ticks, which ToSyncEntry turns back into the
                    // same date and time, though DateTimeKind is not kept.
                    cmd.Parameters.Add(CreateParameter("@localLastUpdate", syncEntry.LOCALFILE_LASTUPDATE.Ticks));
                    cmd.Parameters.Add(CreateParameter("@googleEntryId", syncEntry.GOOGLE_ENTRYID));
                    cmd.Parameters.Add(CreateParameter("@googleLastUpdate", syncEntry.GOOGLE_LASTUPDATE.Ticks));
                    cmd.Parameters.Add(CreateParameter("@googleSource", syncEntry.GOOGLE_SOURCE));
                    cmd.Parameters.Add(CreateParameter("@localFolderId", syncEntry.LOCALFILE_FOLDERID));
                    cmd.Parameters.Add(CreateParameter("@feedId", syncEntry.FEEDID));
                    cmd.Parameters.Add(CreateParameter("@id", syncEntry.ID));
                    cmd.Parameters.Add(CreateParameter("@googleEntryUri", syncEntry.GOOGLE_ENTRYURI));
                    cmd.Parameters.Add(CreateParameter("@localName", syncEntry.LOCALFILE_NAME));
                    cmd.Parameters.Add(CreateParameter("@googlePath", syncEntry.GOOGLE_PATH));
                    cmd.Parameters.Add(CreateParameter("@localCrc", syncEntry.LOCALFILE_CRC));
                    cmd.Parameters.Add(CreateParameter("@googleCrc", syncEntry.GOOGLE_CRC));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates only the two timestamp columns, on every row that shares this LOCALFILE_ENTRYID
        /// in any feed. The entry's ID and FEEDID are not used.
        /// </summary>
        public void UpdateAll(SyncEntry syncEntry)
        {
            using (IDbConnection dbconn = GetConnection())
            {
                string sqlCommand = @"UPDATE SYNCENTRY SET LOCALFILE_LASTUPDATE = @localLastUpdate, GOOGLE_LASTUPDATE = @googleLastUpdate WHERE LOCALFILE_ENTRYID = @localEntryId";
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand, (SQLiteConnection)dbconn))
                {
                    cmd.Parameters.Add(CreateParameter("@localLastUpdate", syncEntry.LOCALFILE_LASTUPDATE.Ticks));
                    cmd.Parameters.Add(CreateParameter("@googleLastUpdate", syncEntry.GOOGLE_LASTUPDATE.Ticks));
                    cmd.Parameters.Add(CreateParameter("@localEntryId", syncEntry.LOCALFILE_ENTRYID));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds a row without an ID so SQLite assigns one, then reads that ID back onto the entry
        /// so a later Set takes the update path.
        /// </summary>
        private void Insert(SyncEntry syncEntry)
        {
            syncEntry.GOOGLE_ENTRYID = Uri.UnescapeDataString(syncEntry.GOOGLE_ENTRYID);
            using (IDbConnection dbconn = GetConnection())
            {
                string sqlCommand = @"INSERT INTO SYNCENTRY (LOCALFILE_ENTRYID, LOCALFILE_LASTUPDATE, GOOGLE_ENTRYID, GOOGLE_LASTUPDATE, GOOGLE_SOURCE, LOCALFILE_FOLDERID, FEEDID, GOOGLE_ENTRYURI, LOCALFILE_NAME, GOOGLE_PATH, LOCALFILE_CRC, GOOGLE_CRC) VALUES (@localEntryId, @localLastUpdate, @googleEntryId, @googleLastUpdate, @googleSource, @localFolderId, @feedId, @googleEntryUri, @localName, @googlePath, @localCrc, @googleCrc)";
                using (SQLiteCommand cmd = new SQLiteCommand(sqlCommand, (SQLiteConnection)dbconn))
                {
                    cmd.Parameters.Add(CreateParameter("@localEntryId", syncEntry.LOCALFILE_ENTRYID));
                    cmd.Parameters.Add(CreateParameter("@localLastUpdate", syncEntry.LOCALFILE_LASTUPDATE.Ticks));
                    cmd.Parameters.Add(CreateParameter("@googleEntryId", syncEntry.GOOGLE_ENTRYID));
                    cmd.Parameters.Add(CreateParameter("@googleLastUpdate", syncEntry.GOOGLE_LASTUPDATE.Ticks));
                    cmd.Parameters.Add(CreateParameter("@googleSource", syncEntry.GOOGLE_SOURCE));
                    cmd.Parameters.Add(CreateParameter("@localFolderId", syncEntry.LOCALFILE_FOLDERID));
                    cmd.Parameters.Add(CreateParameter("@feedId", syncEntry.FEEDID));
                    cmd.Parameters.Add(CreateParameter("@googleEntryUri", syncEntry.GOOGLE_ENTRYURI));
                    cmd.Parameters.Add(CreateParameter("@localName", syncEntry.LOCALFILE_NAME));
                    cmd.Parameters.Add(CreateParameter("@googlePath", syncEntry.GOOGLE_PATH));
                    cmd.Parameters.Add(CreateParameter("@localCrc", syncEntry.LOCALFILE_CRC));
                    cmd.Parameters.Add(CreateParameter("@googleCrc", syncEntry.GOOGLE_CRC));
                    cmd.ExecuteNonQuery();
                }
            }

            // The inserting connection is already disposed here, so the new ID is read as MAX(ID)
            // on a new connection.
            syncEntry.ID = GetLastSequenceId();
        }

        /// <summary>
        /// An ID of -1 or less means the entry is not yet stored and leads to Insert; any other ID
        /// leads to Update, keyed by ID and FEEDID. A null FEEDID throws before any database work.
        /// </summary>
        public void Set(SyncEntry syncEntry)
        {
            if (syncEntry.FEEDID == null) { throw new Exception("Sync entry missing feed id"); }
            if (syncEntry.ID > -1)
            {
                Update(syncEntry);
                return;
            }

            Insert(syncEntry);
        }

        /// <summary>
        /// Maps one row back to an object. Text columns pass through ToString, so a NULL column
        /// becomes an empty string. The timestamp columns are parsed from their stored tick values,
        /// for example 630822816000000000 gives 2000-01-01 00:00. ID is cast straight to long, the
        /// type SQLite returns for an integer primary key.
        /// </summary>
        public SyncEntry ToSyncEntry(DataRow dataRow)
        {
            return new SyncEntry()
            {
                LOCALFILE_ENTRYID = dataRow["LOCALFILE_ENTRYID"].ToString(),
                LOCALFILE_LASTUPDATE = new DateTime(Convert.ToInt64(dataRow["LOCALFILE_LASTUPDATE"].ToString())),
                GOOGLE_ENTRYURI = dataRow["GOOGLE_ENTRYURI"].ToString(),
                GOOGLE_ENTRYID = dataRow["GOOGLE_ENTRYID"].ToString(),
                GOOGLE_LASTUPDATE = new DateTime(Convert.ToInt64(dataRow["GOOGLE_LASTUPDATE"].ToString())),
                GOOGLE_SOURCE = dataRow["GOOGLE_SOURCE"].ToString(),
                LOCALFILE_FOLDERID = dataRow["LOCALFILE_FOLDERID"].ToString(),
                LOCALFILE_NAME = dataRow["LOCALFILE_NAME"].ToString(),
                FEEDID = dataRow["FEEDID"].ToString(),
                GOOGLE_PATH = dataRow["GOOGLE_PATH"].ToString(),
                GOOGLE_CRC = dataRow["GOOGLE_CRC"].ToString(),
                LOCALFILE_CRC = dataRow["LOCALFILE_CRC"].ToString(),
                ID = (long)dataRow["ID"],
            };
        }

        public SyncEntry GetEntry(long entryId, string feedId)
        {
            // entryId is a long, so concatenating it adds only digits to the SQL, while the feed
            // id goes in as a parameter. An ID that exists only under another feed yields null.
            System.Data.DataRow[] r = Query("SELECT * FROM SYNCENTRY WHERE ID = " + entryId + " and FEEDID = @feedId", CreateParameter("@feedId", feedId));

            if (r == null || r.Length == 0)
            {
                return null;
            } 

            if (r == null || r.Length == 0)
            {
                return null;
            } else
            {
                return ToSyncEntry(r[0]);
            }
        }

        /// <summary>
        /// Matches on remote entry id, source, local folder and feed together, and returns the
        /// first match or null. The entry id is unescaped the same way Update and Insert store it,
        /// and a null googleEntryId throws from Uri.UnescapeDataString.
        /// </summary>
        public SyncEntry Find(string feedId, string googleEntryId, string googleSource, string localFolderId)
        {
            System.Data.DataRow[] r = Query("SELECT * FROM SYNCENTRY WHERE GOOGLE_ENTRYID = @googleEntryId AND GOOGLE_SOURCE = @googleSource AND LOCALFILE_FOLDERID = @localFolderId AND FEEDID = @feedId", CreateParameter("@googleEntryId", Uri.UnescapeDataString(googleEntryId)), CreateParameter("@googleSource", googleSource), CreateParameter("@localFolderId", localFolderId), CreateParameter("@feedId", feedId));

            if (r == null || r.Length == 0)
            {
                return null;
            }

            if (r == null || r.Length == 0)
            {
                return null;
            }
            else
            {
                return ToSyncEntry(r[0]);
            }
        }

        /// <summary>
        /// Compares LOCALFILE_NAME with the given path exactly as stored, within one feed.
        /// </summary>
        public SyncEntry FindByLocalFilePath(string feedId, string localFilePath)
        {
            System.Data.DataRow[] r = Query("SELECT * FROM SYNCENTRY WHERE FEEDID = @feedId AND LOCALFILE_NAME = @localName", CreateParameter("@feedId", feedId), CreateParameter("@localName", localFilePath));

            if (r == null || r.Length == 0)
            {
                return null;
            }

            if (r == null || r.Length == 0)
            {
                return null;
            }
            else
            {
                return ToSyncEntry(r[0]);
            }
        }

        /// <summary>
        /// Finds a row within one feed by its local entry id; that value is compared as given,
        /// without any unescaping.
        /// </summary>
        public SyncEntry FindByLocalFileId(string feedId, string localFileId)
        {
            System.Data.DataRow[] r = Query("SELECT * FROM SYNCENTRY WHERE FEEDID = @feedId AND LOCALFILE_ENTRYID = @localEntryId", CreateParameter("@feedId", feedId), CreateParameter("@localEntryId", localFileId));

            if (r == null || r.Length == 0)
            {
                return null;
            }

            if (r == null || r.Length == 0)
            {
                return null;
            }
            else
            {
                return ToSyncEntry(r[0]);
            }
        }

        /// <summary>
        /// The remote entry id is unescaped before comparing, which matches how Update and Insert
        /// store it.
        /// </summary>
        public SyncEntry FindByGoogleId(string feedId, string googleEntryId)
        {
            System.Data.DataRow[] r = Query("SELECT * FROM SYNCENTRY WHERE FEEDID = @feedId AND GOOGLE_ENTRYID = @googleEntryId", CreateParameter("@feedId", feedId), CreateParameter("@googleEntryId", Uri.UnescapeDataString(googleEntryId)));
   
            if (r == null || r.Length == 0)
            {
                return null;
            }

            if (r == null || r.Length == 0)
            {
                return null;
            }
            else
            {
                return ToSyncEntry(r[0]);
            }
        }

        /// <summary>
        /// Runs a parameterized SELECT on a fresh connection, fills a DataTable and copies its rows
        /// into an array, which is empty rather than null when nothing matches. Any failure is
        /// rethrown as an Exception that names the database file and keeps the original as its
        /// inner exception.
        /// </summary>
        private System.Data.DataRow[] Query(string query, params SQLiteParameter[] parameters)
        {
            try
            {
                using (IDbConnection dbconn = GetConnection())
                {
                    using (SQLiteDataAdapter a = new SQLiteDataAdapter(query, (SQLiteConnection)dbconn))
                    {
                        a.SelectCommand.Parameters.AddRange(parameters);
                        System.Data.DataTable dt = new System.Data.DataTable();
                        a.Fill(dt);
                        System.Data.DataRow[] r = new System.Data.DataRow[dt.Rows.Count];
                        dt.Rows.CopyTo(r, 0);

                        return r;
                    }

                }
            }
            catch (Exception ex)
            {
                // error connecting to database
                throw new Exception("Failure accessing [" + m_controlFile + "]. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// A null value becomes an empty string, so these parameters never write NULL, and a null
        /// search argument matches rows that hold an empty string.
        /// </summary>
        private static SQLiteParameter CreateParameter(string name, object value)
        {
            return new SQLiteParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// Collects the IDs of all rows in one feed; an unknown feed gives an empty list.
        /// </summary>
        public IList<long> GetSyncEntryIds(string feedId)
        {
            IList<long> ids = new List<long>();
            DataRow[] dr = Query("SELECT * FROM SyncEntry where FEEDID = @feedId", CreateParameter("@feedId", feedId));

            foreach (DataRow r in dr)
            {
                ids.Add((long)r["ID"]);
            }

            return ids;
        }

        /// <summary>
        /// Filters on the GOOGLE_SOURCE column across all feeds and converts each matching row with
        /// ToSyncEntry.
        /// </summary>
        public IList<SyncEntry> GetSyncEntrysByGoogleId(string googleSourceId)
        {
            IList<SyncEntry> syncEntries = new List<SyncEntry>();
            DataRow[] dr = Query("SELECT * FROM SyncEntry where GOOGLE_SOURCE = @googleSource", CreateParameter("@googleSource", googleSourceId));

            foreach (DataRow r in dr)
            {
                syncEntries.Add(ToSyncEntry(r));
            }

            return syncEntries;
        }

        /// <summary>
        /// Returns an open connection, which the caller must dispose. A missing file is first
        /// created through CreateDatabase, whose result is not checked, so a failed creation shows
        /// up as an error from the first statement.
        /// </summary>
        private IDbConnection GetConnection()
        {
            if (!File.Exists(m_controlFile))
            {
                CreateDatabase(m_controlFile);
            }

            IDbConnection dbconn = new SQLiteConnection(@"Data Source=" + m_controlFile + ";Version=3;New=True;");
            dbconn.Open();

            // synchronous=OFF lets SQLite hand writes to the operating system without waiting for
            // them to reach disk. The setting lasts only for its connection, so it is repeated on
            // every connection opened here.
            using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA synchronous=OFF", (SQLiteConnection)dbconn))
            {
                cmd.ExecuteNonQuery();
            }

            return dbconn;
        }

        /// <summary>
        /// Returns the largest ID as an int, or -1 when the reader has no row. It is called right
        /// after Insert adds a row, so the result is that row's ID unless a higher ID was inserted
        /// in between.
        /// </summary>
        private int GetLastSequenceId()
        {
            using (IDbConnection dbconn = GetConnection())
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT MAX(ID) FROM SyncEntry", (SQLiteConnection)dbconn))
                {
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows && dr.Read())
                        {
                            return dr.GetInt32(0);
                        }

                        return -1;
                    }

                }
            }
        }

        /// <summary>
        /// Returns the latest remote update time in a feed as MAX of the stored ticks, converted
        /// with Convert.ToInt64. A feed without rows makes MAX return NULL, and the method then
        /// returns the fixed date 1970-01-01.
        /// </summary>
        public DateTime GetLastModifiedGoogleEntry(string feedId)
        {
            using (IDbConnection dbconn = GetConnection())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT MAX(GOOGLE_LASTUPDATE) FROM SyncEntry WHERE FEEDID = @feedId", (SQLiteConnection)dbconn))
                {
                    cmd.Parameters.Add(CreateParameter("@feedId", feedId));
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows && dr.Read() && !dr.IsDBNull(0))
                        {
                            return new DateTime(Convert.ToInt64(dr.GetValue(0)));
                        }

                        return new DateTime(1970, 1, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetLastModifiedGoogleEntry but over LOCALFILE_LASTUPDATE, with the same
        /// 1970-01-01 result for a feed that has no rows.
        /// </summary>
        public DateTime GetLastModifiedOutlookEntry(string feedId)
        {
            using (IDbConnection dbconn = GetConnection())
            {
                using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT MAX(LOCALFILE_LASTUPDATE) FROM SyncEntry WHERE FEEDID = @feedId", (SQLiteConnection)dbconn))
                {
                    cmd.Parameters.Add(CreateParameter("@feedId", feedId));
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows && dr.Read() && !dr.IsDBNull(0))
                        {
                            return new DateTime(Convert.ToInt64(dr.GetValue(0)));
                        }

                        return new DateTime(1970, 1, 1);
                    }
                }
            }
        }
    }
}
