/*
 * These tests cover UserSettings: the defaults of a new file, a Save and reload of values and
 * mappings, loading beside an existing default settings file found through XDG_DATA_HOME,
 * UpdateGoogleAcountInfo, and DocumentSyncMapping.Compare.
 */
using System;
using System.IO;
using Xunit;

namespace GarveNo.core.Tests
{
    public class UserSettingsTests
    {
        [Fact]
        public void SaveThenLoadGivesBackValuesAndMappingsInTheEncodedFormat()
        {
            string path = Path.Combine(Fixture.NewFolder(), "settings.dat");
            UserSettings settings = new UserSettings(path);
            // A path with no file gives defaults: update checks are on and there are no mappings.
            Assert.True(settings.CHECK4UPDATES2);
            Assert.Empty(settings.DocumentSyncMapping);

            settings.SYNCTASK_SHOWPROG = true;
            DocumentSyncMapping mapping = Fixture.Mapping();
            mapping.DocumentFolderName = "\\Docs";
            settings.AddDocumentSyncMapping(mapping);
            settings.Save();

            // The saved file must not be plain XML with a UserSettings element.
            Assert.DoesNotContain("<UserSettings", File.ReadAllText(path));
            UserSettings loaded = new UserSettings(path);
            Assert.True(loaded.SYNCTASK_SHOWPROG);
            // Compare checks that every field of the mapping survived the round trip.
            Assert.True(mapping.Compare(loaded.DocumentSyncMapping[0]));
        }

        [Fact]
        public void ASettingsFileLoadsBesideAnExistingDefaultOne()
        {
            string data = Fixture.NewFolder();
            // An empty default settings.dat is placed under the vendor's docSync folder inside
            // XDG_DATA_HOME. Settings at another path must still save and load normally.
            Directory.CreateDirectory(Path.Combine(data, "Sample Vendor", "docSync"));
            File.WriteAllText(Path.Combine(data, "Sample Vendor", "docSync", "settings.dat"), "");
            string previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                UserSettings settings = Fixture.Settings();
                settings.SYNCTASK_SHOWPROG = true;
                settings.Save();
                Assert.True(new UserSettings(settings.FilePath).SYNCTASK_SHOWPROG);
            }
            finally
            {
                // Environment variables are process-wide, so the previous value is put back even
                // if the test fails.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }
        }

        [Fact]
        public void UpdateGoogleAcountInfoChangesOnlyEnabledMappingsOfThatUser()
        {
            UserSettings settings = Fixture.Settings();
            // There are two mappings for "a", and the second one is disabled below, plus one
            // mapping for "b".
            foreach (var user in new[] { "a", "a", "b" })
            {
                DocumentSyncMapping mapping = new DocumentSyncMapping();
                mapping.Username = user;
                mapping.Password = "old";
                settings.AddDocumentSyncMapping(mapping);
            }
            settings.DocumentSyncMapping[1].Enabled = false;

            settings.UpdateGoogleAcountInfo("a", "a2", "new");

            // Only the enabled mapping of "a" takes the new username and password. The disabled
            // one and the mapping of "b" keep theirs.
            Assert.Equal("a2/new", settings.DocumentSyncMapping[0].Username + "/" + settings.DocumentSyncMapping[0].Password);
            Assert.Equal("a/old", settings.DocumentSyncMapping[1].Username + "/" + settings.DocumentSyncMapping[1].Password);
            Assert.Equal("b/old", settings.DocumentSyncMapping[2].Username + "/" + settings.DocumentSyncMapping[2].Password);
        }

        [Fact]
        public void MappingCompareIsTrueForACopyAndFalseAfterAChange()
        {
            DocumentSyncMapping mapping = Fixture.Mapping();
            // ExcludeFileSpec is set so the copy constructor and Compare are checked on a field
            // the default mapping leaves unset.
            mapping.ExcludeFileSpec = ".tmp";
            DocumentSyncMapping copy = new DocumentSyncMapping(mapping);
            Assert.True(mapping.Compare(copy));

            copy.MakePublic = true;
            // MakePublic counts in Compare, so changing it on the copy makes the two differ.
            Assert.False(mapping.Compare(copy));
        }
    }
}
