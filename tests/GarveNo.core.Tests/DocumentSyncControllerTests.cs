using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GarveNo.core.Tests
{
    public class DocumentSyncControllerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own table file, account
        /// and local folder.
        /// </summary>
        private readonly SyncTable table = new SyncTable(Path.Combine(Fixture.NewFolder(), "synctable.db"));
        private readonly DocumentSyncMapping mapping = Fixture.Mapping();

        private string Local(string name, string text)
        {
            // The name may include a subfolder, which the caller must create first.
            string path = Path.Combine(mapping.localPath, name);
            File.WriteAllText(path, text);
            return path;
        }

        private string[] StoreMeta()
        {
            // Every .meta file in the account folder is read, including trashed entries that
            // Online does not list.
            return Directory.GetFiles(Path.Combine(Fixture.Store, mapping.Username), "*.meta").Select(File.ReadAllText).ToArray();
        }

        /// <summary>
        /// The .meta file of the online entry with this title.
        /// </summary>
        private string Meta(string title)
        {
            // The trailing newline keeps "a.txt" from also matching a longer title. Single throws
            // unless exactly one entry has this title.
            return Directory.GetFiles(Path.Combine(Fixture.Store, mapping.Username), "*.meta").Single(m => File.ReadAllText(m).Contains("title: " + title + "\n"));
        }

        /// <summary>
        /// Changes the .meta of the online entry with this title, as an edit made online.
        /// </summary>
        private void EditOnline(string title, Func<string, string> change)
        {
            string meta = Meta(title);
            File.WriteAllText(meta, change(File.ReadAllText(meta)));
        }

        [Fact]
        public void UploadsNewFilesOnceAndNeverExcludedOnes()
        {
            Local("a.txt", "alpha");
            Local("skip.bak", "backup");
            // The .bak file must stay local under the mapping's default settings.
            DocumentSyncController controller = Fixture.Controller(mapping, table);

            Assert.True(controller.SyncChangesToGoogle());
            var online = Fixture.Online(controller);
            Assert.Equal(new[] { "a.txt" }, online.Keys.ToArray());
            DateTime uploaded = online["a.txt"].Updated;

            // A second pass over an unchanged file must not upload it again, so its Updated time
            // stays the same.
            Assert.True(Fixture.Controller(mapping, table).SyncChangesToGoogle());
            Assert.Equal(uploaded, Fixture.Online(controller)["a.txt"].Updated);

            // The summary is added online before the local change. After re-uploading, Updated
            // moves but the summary survives, so only the bytes are replaced.
            EditOnline("a.txt", m => m + "summary: described online\n");
            File.AppendAllText(Path.Combine(mapping.localPath, "a.txt"), " changed");
            Assert.True(Fixture.Controller(mapping, table).SyncChangesToGoogle());
            Assert.NotEqual(uploaded, Fixture.Online(controller)["a.txt"].Updated);
            Assert.Equal("described online", Fixture.Online(controller)["a.txt"].Summary.Text);
        }

        [Fact]
        public void ARenamedAndChangedFileKeepsItsOnlineDocumentRetitled()
        {
            string path = Local("a.txt", "alpha");
            DocumentSyncController controller = Fixture.Controller(mapping, table);
            controller.SyncChangesToGoogle();
            string id = Fixture.Online(controller)["a.txt"].ResourceId;

            // The file is both renamed and changed. It must still map to the same resource, now
            // titled b.txt.
            File.Move(path, Path.Combine(mapping.localPath, "b.txt"));
            File.AppendAllText(Path.Combine(mapping.localPath, "b.txt"), " beta");
            Fixture.Controller(mapping, table).SyncChangesToGoogle();

            var online = Fixture.Online(controller);
            Assert.Equal(new[] { "b.txt" }, online.Keys.ToArray());
            Assert.Equal(id, online["b.txt"].ResourceId);
        }

        /// <summary>
        /// With the trash in use, one .meta remains and is marked trashed. Without it, no .meta
        /// remains, so SingleOrDefault gives null.
        /// </summary>
        [Theory]
        [InlineData(true, "trashed: true")]
        [InlineData(false, null)]
        public void AFileRemovedLocallyGoesToTheTrashOrForGood(bool useTrash, string meta)
        {
            mapping.UseGDocTrash = useTrash;
            string path = Local("a.txt", "alpha");
            Fixture.Controller(mapping, table).SyncChangesToGoogle();

            File.Delete(path);
            DocumentSyncController controller = Fixture.Controller(mapping, table);
            Assert.True(controller.SyncChangesToGoogle());

            Assert.Empty(Fixture.Online(controller));
            // Each .meta is reduced to the marker if it is trashed. An untrashed leftover would
            // show up as its full text and fail the test.
            Assert.Equal(meta, StoreMeta().Select(m => m.Contains("trashed: true") ? "trashed: true" : m).SingleOrDefault());
        }

        private DocumentSyncMapping Downloader()
        {
            // The copy keeps the same account and SyncTable. A new FeedId keeps its rows apart
            // from the uploader's rows, and a new folder gives it an empty local side.
            DocumentSyncMapping other = new DocumentSyncMapping(mapping);
            other.FeedId = Guid.NewGuid().ToString();
            other.localPath = Fixture.NewFolder();
            return other;
        }

        [Fact]
        public void DownloadsOnlyWhatChangedOnlineAndDeletesWhatWasRemoved()
        {
            Local("a.txt", "alpha");
            Local("b.txt", "beta");
            Fixture.Controller(mapping, table).SyncChangesToGoogle();
            DocumentSyncMapping other = Downloader();
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            string a = Path.Combine(other.localPath, "a.txt"), b = Path.Combine(other.localPath, "b.txt");
            Assert.Equal("beta", File.ReadAllText(b));

            Local("deck.ppt", "slides");
            Local("report.pdf", "%PDF");
            Fixture.Controller(mapping, table).SyncChangesToGoogle();
            // The titles are changed online. On download, deck keeps its local name deck.ppt,
            // while report.pdf is saved under the bare title "report".
            EditOnline("deck.ppt", m => m.Replace("title: deck.ppt", "title: deck"));
            EditOnline("report.pdf", m => m.Replace("title: report.pdf", "title: report"));
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            Assert.Equal("slides", File.ReadAllText(Path.Combine(other.localPath, "deck.ppt")));
            Assert.Equal("%PDF", File.ReadAllText(Path.Combine(other.localPath, "report")));

            // a.txt changes only locally and b.txt only online. The .data time is moved a minute
            // ahead so b reads as changed since the last download. The pass must overwrite b and
            // leave a alone.
            File.WriteAllText(a, "kept locally");
            string meta = Meta("b.txt");
            File.WriteAllText(Path.ChangeExtension(meta, ".data"), "beta changed online");
            File.SetLastWriteTimeUtc(Path.ChangeExtension(meta, ".data"), DateTime.UtcNow.AddMinutes(1));
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            Assert.Equal("kept locally", File.ReadAllText(a));
            Assert.Equal("beta changed online", File.ReadAllText(b));

            // Removing b's files from the store removes b locally. The unchanged a stays.
            File.Delete(meta);
            File.Delete(Path.ChangeExtension(meta, ".data"));
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            Assert.True(File.Exists(a));
            Assert.False(File.Exists(b));
        }

        [Fact]
        public void ContinueOnErrorKeepsGoingPastAFailedItem()
        {
            foreach (string name in new[] { "a.txt", "m.txt", "z.txt" })
                Local(name, name);
            Fixture.Controller(mapping, table).SyncChangesToGoogle();
            DocumentSyncMapping other = Downloader();
            // A folder named m.txt blocks writing that file, so the m.txt item fails.
            Directory.CreateDirectory(Path.Combine(other.localPath, "m.txt"));

            // Without ContinueOnError, the failure ends the pass with an exception.
            Assert.ThrowsAny<Exception>(() => Fixture.Controller(other, table).SyncChangesToLocal());

            other.ContinueOnError = true;
            // With ContinueOnError set, the pass still returns true, and the items on either side
            // of the failed one are written.
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            Assert.True(File.Exists(Path.Combine(other.localPath, "a.txt")));
            Assert.True(File.Exists(Path.Combine(other.localPath, "z.txt")));
        }

        [Fact]
        public void SubfoldersBecomeCollectionsAndComeBackAsSubfolders()
        {
            mapping.SyncRecursive = true;
            mapping.DocumentFolderName = "\\Docs";
            // The top collection is created first, and its uri is stored in the mapping before the
            // recursive pass.
            mapping.DocumentFolderUri = Fixture.Controller(mapping, table).GetCollection(mapping.DocumentFolderName, true);
            Directory.CreateDirectory(Path.Combine(mapping.localPath, "sub"));
            Local(Path.Combine("sub", "c.txt"), "in sub");
            DocumentSyncController controller = Fixture.Controller(mapping, table);
            Assert.True(controller.SyncChangesToGoogle());

            // The local subfolder "sub" becomes the collection "\\Docs\\sub" under the mapping's
            // collection.
            Assert.Equal(new[] { "\\Docs", "\\Docs\\sub" }, controller.GetCollectionList().Keys.OrderBy(k => k).ToArray());
            // Collections are not among the listed documents; only c.txt appears.
            Assert.Equal(new[] { "c.txt" }, Fixture.Online(controller).Keys.ToArray());

            DocumentSyncMapping other = Downloader();
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            Assert.Equal("in sub", File.ReadAllText(Path.Combine(other.localPath, "sub", "c.txt")));

            var collections = Fixture.Controller(mapping, table).GetCollectionList();
            // A collection's id is the unescaped last segment of its uri, which is the form used
            // on the "parent: " lines of a .meta file.
            Func<string, string> id = path => Uri.UnescapeDataString(Path.GetFileName(collections[path]));
            // Moving c.txt's parent online from sub to Docs must move the local copy from sub up
            // to the root of the download folder.
            EditOnline("c.txt", m => m.Replace("parent: " + id("\\Docs\\sub"), "parent: " + id("\\Docs")));
            Assert.True(Fixture.Controller(other, table).SyncChangesToLocal());
            Assert.False(File.Exists(Path.Combine(other.localPath, "sub", "c.txt")));
            Assert.Equal("in sub", File.ReadAllText(Path.Combine(other.localPath, "c.txt")));
        }
    }
}
