/*
 * Tests the battery repository against a SQLite database in a per-run temporary folder. A
 * collection fixture sets the DataDirectory app-domain value, and every class in the
 * "BatteryDatabase" collection shares that fixture and its database. The tests check the seeded
 * rows of a fresh database, then add, update, hide and delete batteries and jobs. Each test uses
 * its own serial numbers, so tests that share the database don't collide on rows.
 */
using System;
using System.IO;
using System.Linq;
using Lorvarix.SmartBattery;
using Lorvarix.SmartBattery.Model;
using Microsoft.Data.Sqlite;
using Xunit;

namespace MemToolApp.Tests
{
    /// <summary>
    /// Points |DataDirectory| (testhost.dll.config) at a fresh temporary folder before
    /// BatteryRepository's static constructor migrates the database there.
    /// </summary>
    public class BatteryDatabaseFixture : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each run its own folder, so runs never share a database file.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "BatteryTests_" + Guid.NewGuid().ToString("N"));

        public BatteryDatabaseFixture()
        {
            Directory.CreateDirectory(Dir);
            // xUnit builds a collection fixture before it creates any test class in that
            // collection, so this value is in place before the first repository is made.
            AppDomain.CurrentDomain.SetData("DataDirectory", Dir);
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep battery.db open. Clearing the pools first lets
            // the recursive delete remove the file.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// BatteryRepository keeps static state: every test that touches it belongs here.
    /// </summary>
    [CollectionDefinition("BatteryDatabase")]
    public class BatteryDatabaseCollection : ICollectionFixture<BatteryDatabaseFixture> { }

    /// <summary>
    /// DownloadTests also writes to this database and sits in the same collection. xUnit runs the
    /// tests of one collection one after another, not in parallel.
    /// </summary>
    [Collection("BatteryDatabase")]
    public class BatteryRepositoryTests
    {
        private readonly BatteryDatabaseFixture db;
        /// <summary>
        /// Each test instance gets a new repository object, but the rows live in the shared
        /// database, so rows left by earlier tests stay visible.
        /// </summary>
        private readonly BatteryRepository repo = new BatteryRepository();

        public BatteryRepositoryTests(BatteryDatabaseFixture db)
        {
            this.db = db;
        }

        /// <summary>
        /// Only the serial number varies. Part number and dates are fixed, and later tests check
        /// them.
        /// </summary>
        private static Battery NewBattery(string sn)
        {
            return new Battery { SerialNumber = sn, PartNumber = "D22571-150-1CC", DateOfManufacture = new DateTime(2020, 5, 1), DateFirstUsed = new DateTime(2021, 2, 3) };
        }

        private Battery Find(string sn)
        {
            // SingleOrDefault returns null when the serial number is absent and throws if it
            // appears twice, so every lookup also checks that the serial number is unique.
            return repo.Batteries().SingleOrDefault(b => b.SerialNumber == sn);
        }

        [Fact]
        public void FreshDatabaseHoldsFactoryRows()
        {
            // The file appearing under the fixture's folder shows that DataDirectory decided where
            // the database was created.
            Assert.True(File.Exists(Path.Combine(db.Dir, "battery.db")));
            // These counts hold only while no test in the collection adds specification or
            // self-discharge rows.
            Assert.Equal(10, repo.BatterySpecifications().Count());
            BatterySpecification spec = repo.BatterySpecifications().Single(s => s.PartNumber == "D22339-200-04C");
            Assert.Equal(9, spec.Capacity);
            Assert.Equal(36, repo.BatterySelfDischarges().Count());
            // The current is compared with exact double equality, so the stored value must equal
            // this quotient bit for bit.
            Assert.Equal(0.051747485 / 1000, repo.BatterySelfDischarges().Single(s => s.Model == "Series 3" && s.Temperature == 25).Current);
            Assert.Contains(repo.ToolCurrents(), c => c.PwbPartNumber == "Piezo Gen 2" && c.ScanRate == TimeSpan.FromSeconds(1) && c.Current == 1.209 / 1000);
        }

        [Fact]
        public void BatteryIsAddedUpdatedHiddenAndDeleted()
        {
            repo.AddBattery(NewBattery("SB0000001"));
            Battery stored = Find("SB0000001");
            Assert.Equal(new DateTime(2020, 5, 1), stored.DateOfManufacture);
            Assert.False(stored.Hidden);

            // The change is made on the fetched object and written back with UpdateBattery. The
            // next Find reads it from the database again.
            stored.Hidden = true;
            repo.UpdateBattery(stored);
            Assert.True(Find("SB0000001").Hidden);

            repo.DeleteBattery("SB0000001");
            Assert.Null(Find("SB0000001"));
        }

        [Fact]
        public void SerialNumberIsAddedOnce()
        {
            repo.AddBattery(NewBattery("SB0000002"));
            Battery again = NewBattery("SB0000002");
            again.PartNumber = "D22457-200";
            // The batch repeats SB0000002 with another part number. The first stored row wins: its
            // part number stays as before. SB0000003 in the same batch is still added.
            repo.AddBatteries(new[] { again, NewBattery("SB0000003") });

            Assert.Equal("D22571-150-1CC", Find("SB0000002").PartNumber);
            Assert.NotNull(Find("SB0000003"));
        }

        [Fact]
        public void JobsAreAddedReadBackAndGoWithTheirBattery()
        {
            repo.AddBattery(NewBattery("SB0000004"));
            repo.AddJob(new Job { SerialNumber = "SB0000004", Usage = 1.5, PeakTemperature = 121.5, Date = new DateTime(2022, 1, 2, 3, 4, 5), DataFile = "run1.qdd", SampleCount = 600, Duration = TimeSpan.FromHours(2), ToolSerialNumber = "12345" });
            // These jobs leave PeakTemperature and most other fields unset. One belongs to
            // SB0000005, which is never added as a battery.
            repo.AddJobs(new[] { new Job { SerialNumber = "SB0000004", Usage = 0.5 }, new Job { SerialNumber = "SB0000005", Usage = 2 } });

            Job first = repo.Jobs().Single(j => j.DataFile == "run1.qdd");
            Assert.Equal(121.5, first.PeakTemperature);
            Assert.Equal(TimeSpan.FromHours(2), first.Duration);
            Assert.Equal(new DateTime(2022, 1, 2, 3, 4, 5), first.Date);
            Assert.Equal(2, repo.Jobs().Count(j => j.SerialNumber == "SB0000004"));
            // An unset PeakTemperature reads back as null, not zero.
            Assert.Null(repo.Jobs().Single(j => j.SerialNumber == "SB0000004" && j.Usage == 0.5).PeakTemperature);

            // Deleting the battery also removes its jobs. Jobs of other serial numbers stay, even
            // one that has no battery row.
            repo.DeleteBattery("SB0000004");
            Assert.DoesNotContain(repo.Jobs(), j => j.SerialNumber == "SB0000004");
            Assert.Contains(repo.Jobs(), j => j.SerialNumber == "SB0000005");
        }
    }
}
