/*
 * Tests the log writer only through the static LogManager, and checks every result by polling the
 * files it leaves behind. Holds and Read are the polling helpers the tests share: Holds rereads a
 * file every half second and counts the lines that contain a marker. LogManager keeps static state
 * such as useConsoleOut and the configured shared and stat files, so a setting made in one test
 * stays for later tests in the same process. LogMaintenanceTests waits for the maintenance pass to
 * copy an old log in the application's logs folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UpgradeAccout.Log;
using Xunit;

namespace UpgradeAccout.Tests
{
    /// <summary>
    /// J38: the background log writer (LogManager) with more lines than one batch, files it cannot
    /// write, rotation and the maintenance of old logs.
    /// </summary>
    public class LogWriterTests
    {
        /// <summary>
        /// Waits up to the given seconds for the file to hold the text as often as asked.
        /// </summary>
        private static bool Holds(string file, string text, int times, int seconds)
        {
            // The loop makes two attempts for each second, so seconds = 30 gives 60 polls and
            // about 30 seconds of sleep before it returns false. A seconds value of zero or less
            // returns false without looking at the file.
            for (int i = 0; i < seconds * 2; i++)
            {
                // Counts lines that contain the text, not occurrences, so two markers on one line
                // count once. The Exists check covers a writer that has not yet created the file.
                if (File.Exists(file) && Read(file).Split('\n').Count(l => l.Contains(text)) >= times)
                {
                    return true;
                }
                Thread.Sleep(500);
            }
            return false;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the read open a file the writer still holds open for writing,
        /// so polling does not fail on a sharing violation.
        /// </summary>
        private static string Read(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.Default))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void J38_LinesBeyondOneBatchAreAllWritten()
        {
            string dir = LocalJobTests.NewFolder();
            // The field is static, so console output stays off for any later test that runs in the
            // same process.
            LogManager.useConsoleOut = false;
            LogManager.ConfigureLogFile(Path.Combine(dir, "shared.log"));
            LogManager.ConfigureStatFile(Path.Combine(dir, "stat.log"));
            // Info lines go to the configured shared file and Stat lines to the stat file, as the
            // two Holds checks below expect.
            ILog log = LogManager.GetLogger("bulk");
            // more than twice the batch of 1000, so one flush holds at least two full batches
            for (int i = 0; i < 4000; i++)
            {
                log.Info("bulk-line");
                log.Stat("stat-line");
            }
            // All 4000 copies must appear within 30 seconds. Any line lost after the first batch
            // leaves the count short, and the poll then times out.
            Assert.True(Holds(Path.Combine(dir, "shared.log"), "bulk-line", 4000, 30));
            Assert.True(Holds(Path.Combine(dir, "stat.log"), "stat-line", 4000, 30));
        }

        [Fact]
        public void J38_AFileThatCannotBeWrittenDoesNotStopTheOthers()
        {
            string dir = LocalJobTests.NewFolder();
            // A plain file stands where a directory is needed, so no log path beneath it can ever
            // be created.
            string notADirectory = Path.Combine(dir, "plain-file");
            File.WriteAllText(notADirectory, "");
            string locked = Path.Combine(dir, "locked.log");
            string good = Path.Combine(dir, "good.log");
            // This overload takes a file path and a name, and the Holds checks on good show that
            // its lines go to that path.
            ILog goodLog = LogManager.GetLogger(good, "good");

            // FileShare.None shuts the writer out of locked.log until this block ends, while the
            // good log must still receive both of its lines.
            using (new FileStream(locked, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // The logger whose file can never be opened logs first, so the good log's lines
                // come after a failing one.
                LogManager.GetLogger(Path.Combine(notADirectory, "x.log"), "nowhere").Warn("lost");
                LogManager.GetLogger(locked, "locked").Warn("waiting");
                goodLog.Warn("first");
                Assert.True(Holds(good, "first", 1, 20));
                // A second line written after the first one has appeared shows that the writer
                // keeps working after failed files, not just that a single flush got through.
                goodLog.Warn("second");
                Assert.True(Holds(good, "second", 1, 20));
            }
            // After the handle is released, the earlier line must reach locked.log, so the writer
            // keeps lines for a file it could not open and writes them later.
            Assert.True(Holds(locked, "waiting", 1, 20));
        }

        [Fact]
        public void J38_ALogPastItsLimitIsRotatedEvenThirdTimeOnADay()
        {
            string dir = LocalJobTests.NewFolder();
            string file = Path.Combine(dir, "big.log");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                byte[] head = Encoding.ASCII.GetBytes("first-content\n");
                stream.Write(head, 0, head.Length);
                // SetLength grows the file to 513 × 1024 × 1024 = 537,919,488 bytes without
                // writing the rest, which puts it past the limit while keeping the first line
                // readable.
                stream.SetLength(513L * 1024 * 1024);
            }
            // The dated name is the file name plus its last access date in yyyy-MM-dd form, which
            // the test computes the same way the rotation is expected to.
            string rotated = file + "." + File.GetLastAccessTime(file).ToString("yyyy-MM-dd");
            // The dated name and the dated name plus "0" are both taken already, so this rotation
            // is the third of the day and must land on the name with "00".
            File.WriteAllText(rotated, "earlier");
            File.WriteAllText(rotated + "0", "earlier");

            LogManager.GetLogger(file, "big").Warn("after-rotation");
            Assert.True(Holds(file, "after-rotation", 1, 20));
            Assert.True(File.Exists(rotated + "00"));
            using (var reader = new StreamReader(rotated + "00"))
            {
                // The rotated copy still starts with the original first line, so rotation moved
                // the old content rather than truncating it.
                Assert.Equal("first-content", reader.ReadLine());
            }
            // The earlier rotation keeps its own content, so the new rotation did not overwrite an
            // existing dated file.
            Assert.Equal("earlier", File.ReadAllText(rotated + "0"));
        }
    }

    /// <summary>
    /// J38: the maintenance of old logs, apart so that its minute of waiting runs beside the rest.
    /// </summary>
    public class LogMaintenanceTests
    {
        [Fact]
        public void J38_MaintenanceKeepsTheCopyOfAnOldLog()
        {
            // The file gets a GUID in its name so that runs sharing this logs folder do not
            // collide.
            string logs = Constants.getAbsolutePath("logs");
            Directory.CreateDirectory(logs);
            string old = Path.Combine(logs, "old-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(old, "yesterday's lines");
            // Setting the last write time back one day makes the file old enough for the
            // maintenance pass to act on it.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-1));

            LogManager.ConfigureDir();
            // the maintenance run waits one minute before it looks at the folder
            string copy = null;
            // Polls once a second for up to 100 seconds for any file named as the old log plus a
            // dot and a suffix, which leaves room beyond the one-minute wait.
            for (int i = 0; i < 100 && copy == null; i++)
            {
                Thread.Sleep(1000);
                copy = Directory.GetFiles(logs).FirstOrDefault(f => f.StartsWith(old + "."));
            }
            // The extra two seconds let a copy that is still being written finish before its
            // contents are compared.
            Thread.Sleep(2000);
            Assert.NotNull(copy);
            Assert.True(File.Exists(copy));
            Assert.Equal("yesterday's lines", File.ReadAllText(copy));
        }
    }
}
