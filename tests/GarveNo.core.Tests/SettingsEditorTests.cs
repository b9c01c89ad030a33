/*
 * These tests drive frmSettingsEx through its named controls: Add, then username, password, local
 * path and "\\Docs", then OK. With a password, OK saves the mapping to the settings file and
 * creates the Docs collection on the new account. With an empty password, frmError appears,
 * nothing is saved, and the form stays open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Google.GData.Documents;
using Xunit;

namespace GarveNo.core.Tests
{
    public class SettingsEditorTests
    {
        private readonly string path = Path.Combine(Fixture.NewFolder(), "settings.dat");
        private readonly DocumentSyncMapping entered = Fixture.Mapping();

        private frmSettingsEx EnterMapping(string password)
        {
            frmSettingsEx form = new frmSettingsEx(new UserSettings(path), new Controller(new Context()));
            // The form is shown without a modal loop, so each PerformClick runs right away on this
            // thread.
            form.Show();
            ((Button)form.Controls.Find("btnAdd", true)[0]).PerformClick();
            form.Controls.Find("txtUsername", true)[0].Text = entered.Username;
            form.Controls.Find("txtPassword", true)[0].Text = password;
            form.Controls.Find("txtLocalPath", true)[0].Text = entered.localPath;
            form.Controls.Find("txtFolderName", true)[0].Text = "\\Docs";
            ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick();
            return form;
        }

        [Fact]
        public void OkSavesTheMappingWithItsCollection()
        {
            EnterMapping("secret");

            // The settings file is read back from disk, so the check covers what OK actually
            // wrote.
            DocumentSyncMapping saved = new UserSettings(path).DocumentSyncMapping.Single();
            Assert.Equal(entered.Username + "|secret|" + entered.localPath + "|\\Docs", saved.Username + "|" + saved.Password + "|" + saved.localPath + "|" + saved.DocumentFolderName);
            // The account is new, so its only folder is the one OK created. Its self uri must be
            // the one saved in the mapping.
            DocumentEntry docs = Fixture.Controller(entered, null)._GetFolderList().Entries.Cast<DocumentEntry>().Single();
            Assert.Equal("Docs", docs.Title.Text);
            Assert.Equal(docs.SelfUri.Content, saved.DocumentFolderUri);
        }

        [Fact]
        public void AnEmptyPasswordShowsTheErrorAndSavesNothing()
        {
            bool error = false;
            // The error form is closed as soon as it shows, so the OK click can return.
            Fixture.Answer<frmError>(f => { error = true; f.Close(); });

            frmSettingsEx form = EnterMapping("");

            Assert.True(error);
            Assert.False(File.Exists(path));
            Assert.True(form.Visible);
            form.Close();
        }
    }
}
