/*
 * These tests cover three helpers. Controller.SetLogging adds a trace listener that writes only
 * EventLogger lines to a file and starts the file afresh once it passes its size.
 * GetLocalWin32FileId keeps a file's id across a rename. PromptForUpdate returns false when the
 * user declines or the feed cannot be read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveNo.core.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void LogGetsEventLoggerLinesAndStartsAfreshPastItsSize()
        {
            string log = Path.Combine(Fixture.NewFolder(), "trace.log");
            Controller.SetLogging(log, 1);
            // Trace.Listeners is process-wide, so the listener that SetLogging just added is
            // removed and closed in finally; otherwise later tests would keep writing into this
            // file.
            TraceListener listener = Trace.Listeners.OfType<ApplicationTraceListener>().Last();
            try
            {
                // A line in any other category must not reach the log.
                Trace.WriteLine("not ours", "Other");
                EventLogger.Trace("first line");
                Assert.Contains("first line", File.ReadAllText(log));
                Assert.DoesNotContain("not ours", File.ReadAllText(log));

                // 1100 lines of 1000 characters make over a million characters. The log must have
                // restarted to stay within 1,000,000 bytes, and the restart drops "first line".
                string line = new string('x', 1000);
                for (int i = 0; i < 1100; i++)
                    EventLogger.Trace(line);
                EventLogger.Trace("last line");
                Assert.InRange(new FileInfo(log).Length, 1, 1000000);
                Assert.DoesNotContain("first line", File.ReadAllText(log));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                listener.Close();
            }
        }

        [Fact]
        public void LocalFileIdSurvivesARenameAndDiffersBetweenFiles()
        {
            string folder = Fixture.NewFolder();
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            File.WriteAllText(a, "a");
            File.WriteAllText(b, "b");
            DocumentSyncController controller = Fixture.Controller(Fixture.Mapping(), null);

            string id = controller.GetLocalWin32FileId(a);
            Assert.NotEqual(id, controller.GetLocalWin32FileId(b));
            // The id has to follow the file through a move within its folder.
            File.Move(a, Path.Combine(folder, "c.txt"));
            Assert.Equal(id, controller.GetLocalWin32FileId(Path.Combine(folder, "c.txt")));
        }

        [Fact]
        public void UpdateCheckAsksForANewerVersionAndIsFalseOnNoOrAnUnreadableFeed()
        {
            // The feed is written beside the test assembly and deleted in finally, so no other run
            // reads it.
            string feed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-update-feed.xml");
            // Release 99.0 is newer than the running version, so the user is asked about it.
            File.WriteAllText(feed, "<update><release version=\"99.0\" url=\"file:///nowhere\"/><beta version=\"1.0\" url=\"\"/></update>");
            bool asked = false;
            Fixture.Answer<Form>(box => { asked = true; box.DialogResult = DialogResult.No; });
            try
            {
                Assert.False(Controller.PromptForUpdate(Fixture.Settings(), false, false));
                Assert.True(asked);

                File.WriteAllText(feed, "not a feed");
                // When the feed cannot be parsed there is no prompt, and the result is false.
                Assert.False(Controller.PromptForUpdate(Fixture.Settings(), false, true));
            }
            finally
            {
                File.Delete(feed);
            }
        }
    }
}
