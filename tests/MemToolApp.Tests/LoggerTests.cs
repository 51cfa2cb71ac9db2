/*
 * Tests the file logger. Each test gets a logger from Logger.GetInstance with a folder under a
 * unique temporary directory and a name. It then reads the log file back to check where the file
 * lands, that zipping keeps it, that the threshold filters lines, and that an unusable folder
 * still gives a logger.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Fenrivel.Logger;
using Xunit;

namespace MemToolApp.Tests
{
    public class LoggerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "LoggerTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static string ReadLog(Logger log)
        {
            // FileShare.ReadWrite allows the read while the logger may still hold the file open
            // for writing.
            using (var reader = new StreamReader(new FileStream(log.LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void LogFileLandsInItsFolderAndZipsHoldIt()
        {
            Logger log = Logger.GetInstance(Path.Combine(dir, "logs"), "zipped");
            log.LogInfo("hello");

            Assert.Equal(Path.Combine(dir, "logs"), Path.GetDirectoryName(log.LogFileName));
            Assert.Contains("hello", ReadLog(log));
            string name = Path.GetFileName(log.LogFileName);
            // ZipLogFile returns the path of the archive it wrote. The archive must contain an
            // entry named like the log file.
            using (ZipArchive zip = ZipFile.OpenRead(log.ZipLogFile(Path.Combine(dir, "out.zip"))))
                Assert.Contains(name, zip.Entries.Select(e => e.Name));
            // ZipLogDir is given the parent of the logs folder, and its archive lands directly in
            // that folder.
            string zipped = log.ZipLogDir(dir);
            Assert.Equal(dir, Path.GetDirectoryName(zipped));
            using (ZipArchive zip = ZipFile.OpenRead(zipped))
                Assert.Contains(name, zip.Entries.Select(e => e.Name));
        }

        [Fact]
        public void ThresholdFiltersLines()
        {
            Logger log = Logger.GetInstance(dir, "threshold");
            // Under the default threshold a verbose line is written but a debug line is not.
            log.LogVerbose("verbose kept");
            log.LogDebug("debug dropped");
            // After raising the threshold to LOGWARN, info is dropped and warn is written.
            log.Threshold = Logger.LOGWARN;
            log.LogInfo("info dropped");
            log.LogWarn("warn kept");

            string text = ReadLog(log);
            Assert.Contains("verbose kept", text);
            Assert.Contains("warn kept", text);
            Assert.DoesNotContain("dropped", text);
        }

        [Fact]
        public void UnusableFolderStillGivesALogger()
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "plain.txt");
            File.WriteAllText(file, "");

            // A path below a regular file can't become a folder. GetInstance still returns a
            // logger, with LogFileName null, and logging doesn't throw.
            Logger log = Logger.GetInstance(Path.Combine(file, "logs"), "nofolder");
            log.LogError("goes to the console");

            Assert.Null(log.LogFileName);
        }
    }
}
