/*
 * These tests use a new SyncTable database for each test. Set inserts a row and writes its new ID
 * back into the entry, then later updates that row. The Google id, local file id and local path
 * lookups match only inside the given feed. GetLastModifiedGoogleEntry returns the newest Google
 * update time in a feed.
 */
using System;
using System.IO;
using Xunit;

namespace GarveNo.core.Tests
{
    public class SyncTableTests
    {
        private readonly SyncTable table = new SyncTable(Path.Combine(Fixture.NewFolder(), "synctable.db"));

        private SyncEntry Entry(string feed, string googleId, long ticks)
        {
            // Each row gets a local id of "0x" plus the Google id and a local name of "/local/"
            // plus the Google id, so each lookup has a distinct key.
            SyncEntry entry = new SyncEntry();
            entry.FEEDID = feed;
            entry.GOOGLE_ENTRYID = googleId;
            entry.GOOGLE_SOURCE = "src";
            entry.GOOGLE_LASTUPDATE = new DateTime(ticks);
            entry.LOCALFILE_FOLDERID = "/local";
            entry.LOCALFILE_ENTRYID = "0x" + googleId;
            entry.LOCALFILE_NAME = "/local/" + googleId;
            table.Set(entry);
            return entry;
        }

        [Fact]
        public void SetInsertsWithANewIdThenUpdatesThatRow()
        {
            SyncEntry entry = Entry("feed", "document:a", 1);
            Assert.True(entry.ID > -1);

            entry.LOCALFILE_NAME = "/local/renamed";
            // A second Set on the same entry must update its row rather than add one, so the feed
            // still has a single id.
            table.Set(entry);

            Assert.Single(table.GetSyncEntryIds("feed"));
            Assert.Equal("/local/renamed", table.GetEntry(entry.ID, "feed").LOCALFILE_NAME);
            // An entry with no fields set is rejected, with exactly System.Exception.
            Assert.Throws<Exception>(() => table.Set(new SyncEntry()));
        }

        [Fact]
        public void LookupsMatchOnlyWithinTheirFeed()
        {
            SyncEntry entry = Entry("feed", "document:a", 1);
            Entry("other", "document:b", 1);

            // The Google id is given with its colon escaped as %3A, and it still matches the row
            // stored as "document:a".
            Assert.Equal(entry.ID, table.Find("feed", "document%3Aa", "src", "/local").ID);
            Assert.Equal(entry.ID, table.FindByGoogleId("feed", "document%3Aa").ID);
            Assert.Equal(entry.ID, table.FindByLocalFileId("feed", entry.LOCALFILE_ENTRYID).ID);
            Assert.Equal(entry.ID, table.FindByLocalFilePath("feed", "/local/document:a").ID);

            // Each key belongs to a row in "feed", so the same keys must miss in "other".
            Assert.Null(table.Find("other", "document:a", "src", "/local"));
            Assert.Null(table.FindByGoogleId("other", "document:a"));
            Assert.Null(table.FindByLocalFileId("other", entry.LOCALFILE_ENTRYID));
            Assert.Null(table.FindByLocalFilePath("other", "/local/document:a"));
        }

        [Fact]
        public void LastModifiedIsThe1970ForAnEmptyFeedAndTheNewestOtherwise()
        {
            // A feed with no rows gives 1 January 1970.
            Assert.Equal(new DateTime(1970, 1, 1), table.GetLastModifiedGoogleEntry("feed"));

            Entry("feed", "document:a", new DateTime(2020, 5, 1).Ticks);
            Entry("feed", "document:b", new DateTime(2021, 5, 1).Ticks);
            // The 2022 row is newer but belongs to another feed, so it must not count.
            Entry("other", "document:c", new DateTime(2022, 5, 1).Ticks);

            Assert.Equal(new DateTime(2021, 5, 1), table.GetLastModifiedGoogleEntry("feed"));
        }
    }
}
