/*
 * One test runs a full SyncProcess.RunSync pass over a single mapping. It checks that the pass
 * uploads local files, downloads files that exist only online, shows the splash and stamps the
 * last sync time. The other test checks which items frmDeleteItems reports for deletion after one
 * is unchecked.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveNo.core.Tests
{
    public class SyncProcessTests
    {
        [Fact]
        public void APassBehindTheSplashSyncsBothWaysAndStampsTheLastSync()
        {
            SyncTable table = new SyncTable(Path.Combine(Fixture.NewFolder(), "synctable.db"));
            DocumentSyncMapping mapping = Fixture.Mapping();
            // A second mapping on the same account uploads online.txt first, so for the first
            // mapping that file exists only online.
            DocumentSyncMapping elsewhere = Fixture.Mapping();
            elsewhere.Username = mapping.Username;
            File.WriteAllText(Path.Combine(elsewhere.localPath, "online.txt"), "from the store");
            Fixture.Controller(elsewhere, table).SyncChangesToGoogle();
            File.WriteAllText(Path.Combine(mapping.localPath, "local.txt"), "from here");

            string path = Path.Combine(Fixture.NewFolder(), "settings.dat");
            UserSettings settings = new UserSettings(path);
            settings.AddDocumentSyncMapping(mapping);
            bool splash = false;
            Fixture.Answer<Splash>(s => { splash = true; s.Close(); });

            // The pass shows a Splash form, and Answer closes it.
            new SyncProcess().RunSync(null, table, settings, false);

            Assert.True(splash);
            Assert.Equal(new[] { "local.txt", "online.txt" }, Fixture.Online(Fixture.Controller(mapping, table)).Keys.OrderBy(k => k).ToArray());
            Assert.Equal("from the store", File.ReadAllText(Path.Combine(mapping.localPath, "online.txt")));
            // The time is read from a fresh UserSettings on the same file, so RunSync must have
            // saved it.
            Assert.True(DateTime.Now - new UserSettings(path).SYNCTASK_LASTSYNC < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void UncheckedItemsAreKeptFromTheDeletion()
        {
            frmDeleteItems form = new frmDeleteItems(frmDeleteItems.DeleteType.Local, frmDeleteItems.DeleteItemType.Document, "/tmp");
            form.AddSelection("a", 1);
            form.AddSelection("b", 2);

            ((CheckedListBox)form.Controls.Find("lstItems", true)[0]).SetItemChecked(0, false);

            // Unchecking the first item clears only its Delete flag. Both entries keep their
            // objects, in the order they were added.
            Assert.Equal(new[] { false, true }, form.GetSelection().Select(e => e.Delete).ToArray());
            Assert.Equal(new object[] { 1, 2 }, form.GetSelection().Select(e => e.Object).ToArray());
        }
    }
}
