/*
 * Stores and reads battery records, jobs and factory reference tables through an Entity Framework
 * Core context, opening a new context for every call and disposing it before the call returns. A
 * static constructor runs once, before the class is first used. It applies pending migrations and
 * then seeds battery specifications, self-discharge currents and tool currents, inserting only the
 * rows whose natural key is not already stored. Read methods load a whole table into a list.
 * Batteries are added only when their serial number is new, an update changes only the Hidden
 * flag, and a delete removes the battery together with every job carrying its serial number. Jobs
 * are inserted as given, with no duplicate check.
 */
using Microsoft.EntityFrameworkCore;
using Lorvarix.SmartBattery.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvarix.SmartBattery
{
    /// <summary>
    /// Holds no instance fields, so separate instances share nothing except the database. Every
    /// public method opens and disposes its own context, which means no entity stays tracked
    /// between calls. An object returned by one method is detached when a later method receives it,
    /// and the write methods look rows up again by serial number instead of relying on tracking.
    /// </summary>
    public class BatteryRepository : IBatteryRepository
    {
        /// <summary>
        /// Returns every battery specification row without filtering. In the shown code these rows
        /// come from the factory list that PopulateFactoryData inserts, so the list holds at least
        /// those part numbers once the static constructor has finished.
        /// </summary>
        public IEnumerable<BatterySpecification> BatterySpecifications()
        {
            // A fresh context per call keeps this read independent of any other call. The using
            // block disposes the context even when the query throws.
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // ToList runs the query and copies the rows into memory before the context is
                // disposed. Returning the DbSet or an unevaluated query instead would defer
                // execution until after disposal, and enumerating it would then fail with an
                // ObjectDisposedException.
                return dc.BatterySpecifications.ToList();
            }
        }

        /// <summary>
        /// Returns every battery, including those whose Hidden flag is set, because no filter is
        /// applied here. Callers that want only visible batteries must filter the returned list
        /// themselves.
        /// </summary>
        public IEnumerable<Battery> Batteries()
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // The result is a detached snapshot. Changing a battery in this list writes
                // nothing to the database unless it is passed back through UpdateBattery, and that
                // method copies only Hidden.
                return dc.Batteries.ToList();
            }
        }

        /// <summary>
        /// Returns jobs for all batteries in one list, with no filter by serial number.
        /// DeleteBattery removes jobs through the same SerialNumber field that callers would use to
        /// match jobs to a battery.
        /// </summary>
        public IEnumerable<Job> Jobs()
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                return dc.Jobs.ToList();
            }
        }

        /// <summary>
        /// Returns the self-discharge table as stored. PopulateFactoryData divides the seeded
        /// Current values by 1000 before inserting them, so the Series 3 entry at 25 holds
        /// 0.000051747485 and not the 0.051747485 written in the seed list.
        /// </summary>
        public IEnumerable<BatterySelfDischarge> BatterySelfDischarges()
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                return dc.BatterySelfDischarges.ToList();
            }
        }

        /// <summary>
        /// Returns the tool current table as stored. Rows are identified by PwbPartNumber, ScanRate
        /// and Temperature, and their Current values were divided by 1000 at seeding. Only the
        /// sampled points listed in PopulateFactoryData are present, and no interpolation between
        /// them happens in this class.
        /// </summary>
        public IEnumerable<ToolCurrent> ToolCurrents()
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                return dc.ToolCurrents.ToList();
            }
        }

        /// <summary>
        /// The runtime runs a static constructor exactly once, before the first instance is created
        /// or a static member is used. Every public method therefore works against a migrated and
        /// seeded database. If migration or seeding throws, the exception surfaces as a
        /// TypeInitializationException, and later uses of the type keep failing for the rest of the
        /// process.
        /// </summary>
        static BatteryRepository()
        {
            // This context exists only to run migrations. Seeding opens its own context inside
            // PopulateFactoryData.
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // Migrate applies any pending migrations and creates the database if it does not
                // exist yet. It must run before seeding, because the seed step queries and inserts
                // into tables that only exist after migration.
                dc.Database.Migrate();
            }
            // Runs after migration so the reference tables exist. PopulateFactoryData calls
            // Migrate again, which finds nothing pending at this point and returns without
            // changes.
            PopulateFactoryData();
        }

        /// <summary>
        /// Inserts a battery only if no stored battery has the same serial number. When one already
        /// exists the call returns silently: it neither updates the stored row nor throws, so
        /// changes to an existing battery have to go through UpdateBattery.
        /// </summary>
        public void AddBattery(Battery battery)
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // The Where and Any pair becomes a single existence query against the database, so
                // the check sees rows saved by earlier calls but knows nothing about the passed
                // object's other fields.
                if (!dc.Batteries.Where(b => b.SerialNumber.Equals(battery.SerialNumber)).Any())
                {
                    // Add begins tracking the caller's object in the Added state. Once SaveChanges
                    // succeeds, any store-generated key values are written back onto that same
                    // object.
                    dc.Batteries.Add(battery);
                    // Saves this one insert immediately. With no exception here the battery is
                    // stored. If the save fails, the exception propagates to the caller, and the
                    // context is disposed by the using block.
                    dc.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Batch form of AddBattery: batteries whose serial number is already stored are skipped,
        /// and the rest are added in one context. A null collection throws when the foreach starts.
        /// An empty collection reaches SaveChanges with nothing to write.
        /// </summary>
        public void AddBatteries(IEnumerable<Battery> batteries)
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // The input is enumerated once. Each element causes one existence query, so a
                // batch of 50 batteries issues 50 lookups followed by one save.
                foreach (Battery battery in batteries)
                {
                    // Checks only the serial number against stored rows. Skipped batteries are
                    // left untouched and are not reported to the caller.
                    if (!dc.Batteries.Where(b => b.SerialNumber.Equals(battery.SerialNumber)).Any())
                    {
                        // Add only marks the entity as Added. Nothing is written until the single
                        // SaveChanges after the loop.
                        dc.Batteries.Add(battery);
                    }
                }
                // A single SaveChanges covers the whole batch. By default EF Core wraps it in one
                // transaction, so if one insert fails, none of this batch's inserts are kept.
                dc.SaveChanges();
            }
        }

        /// <summary>
        /// Only the Hidden flag of the passed battery is applied. Every other property on the
        /// argument is ignored, and the stored values stay as they were. If no battery with that
        /// serial number exists, nothing happens and no error is raised.
        /// </summary>
        public void UpdateBattery(Battery battery)
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // SingleOrDefault returns null when no row matches. It throws
                // InvalidOperationException when more than one stored battery shares the serial
                // number, and that exception reaches the caller.
                Battery found = dc.Batteries.Where(b => b.SerialNumber.Equals(battery.SerialNumber)).SingleOrDefault();
                // A missing battery is treated as a no-op rather than an insert. Callers that need
                // the row created must call AddBattery first.
                if (found != null)
                { 
                    // found is tracked by this context, so setting Hidden on it is enough for
                    // change tracking to record the new value.
                    found.Hidden = battery.Hidden;
                    // Update puts the tracked entity in the Modified state with all of its
                    // properties marked modified. The following save therefore writes every column
                    // of the row with its current values, not just Hidden.
                    dc.Batteries.Update(found);
                    // Writes the change for this one battery. The context is disposed right after,
                    // so found is not kept anywhere.
                    dc.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Removes the battery with this serial number together with every job whose SerialNumber
        /// equals it, both in one save. Jobs are removed even when no battery with that number
        /// exists. With neither present, the save has nothing to write.
        /// </summary>
        public void DeleteBattery(string serialNumber)
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // Same lookup rule as UpdateBattery: null when absent, and
                // InvalidOperationException if the serial number matches more than one battery.
                Battery battery = dc.Batteries.Where(b => b.SerialNumber.Equals(serialNumber)).SingleOrDefault();
                // A missing battery does not stop the method, so orphaned jobs for that serial
                // number are still cleaned up below.
                if (battery != null)
                {
                    dc.Batteries.Remove(battery);
                }
                // jobs is an unevaluated query. The Any below and the ToArray after it each send
                // their own query to the database.
                IQueryable<Job> jobs = dc.Jobs.Where(j => j.SerialNumber == serialNumber);
                // Skips RemoveRange when no job matches. In that case the save holds only the
                // battery removal, if there is one.
                if (jobs.Any())
                {
                    // ToArray loads the matching jobs so the context tracks them. RemoveRange then
                    // marks each one Deleted, and the rows are removed by the save below.
                    dc.Jobs.RemoveRange(jobs.ToArray());
                }
                // Battery and job deletions are written in one SaveChanges, which by default runs
                // in one transaction, so either both kinds of row are removed or neither is.
                dc.SaveChanges();
            }
        }

        /// <summary>
        /// Inserts the job as given. Unlike batteries there is no lookup first, so calling this
        /// twice with equal job data stores two rows, unless the database itself rejects the
        /// second.
        /// </summary>
        public void AddJob(Job job)
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // Tracks the caller's job object as Added. Store-generated values are written back
                // onto that object after the save.
                dc.Jobs.Add(job);
                // Saves immediately. A failure propagates to the caller, and the job is not
                // stored.
                dc.SaveChanges();
            }
        }

        /// <summary>
        /// Inserts all given jobs in one context with no duplicate check. A null collection throws,
        /// and an empty one leads to a save with nothing to write.
        /// </summary>
        public void AddJobs(IEnumerable<Job> jobs)
        {
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // AddRange enumerates the collection once and marks every job as Added.
                dc.Jobs.AddRange(jobs);
                // One SaveChanges for the whole set, so by default either all of these jobs are
                // stored or, if one insert fails, none of them are.
                dc.SaveChanges();
            }
        }

        /// <summary>
        /// Populate tool self-discharge current, tool current and battery specification data. 
        /// This should only need to be done once because these entries are loaded from factory data.
        /// </summary>
        private static void PopulateFactoryData()
        {
            // Its own context, separate from the static constructor's, so everything added below
            // is tracked and saved together at the end.
            using (BatteryDbContext dc = new BatteryDbContext())
            {
                // Applies any pending migrations so the three reference tables exist before they
                // are queried. Reached from the static constructor, this call runs after the
                // constructor's own Migrate and finds nothing left to apply.
                dc.Database.Migrate();

                // Ten specifications keyed by PartNumber. Each SelfDischargeModel value names a
                // Model used in the self-discharge list below (Series 3, 4, 5 or 6). That link
                // exists only as matching strings and is not checked here.
                BatterySpecification[] specifications =
                {
                    new BatterySpecification {  PartNumber = "D22571-150-1CC",       Type = "150C 1CC",         Voltage = 3.9,      MaxTemperature = 150,       Capacity = 13,      Cells = "1CC",      SelfDischargeModel = "Series 3" },
                    new BatterySpecification {  PartNumber = "D22571-150-2CC",       Type = "150C 2CC",         Voltage = 3.9,      MaxTemperature = 150,       Capacity = 26,      Cells = "2CC",      SelfDischargeModel = "Series 4" },
                    new BatterySpecification {  PartNumber = "D22457-150",           Type = "150C 2AA",         Voltage = 3.9,      MaxTemperature = 150,       Capacity = 3.2,     Cells = "2AA",      SelfDischargeModel = "Series 6" },
                    new BatterySpecification {  PartNumber = "D22571-165-1CC",       Type = "165C 1CC",         Voltage = 3.9,      MaxTemperature = 165,       Capacity = 13,      Cells = "1CC",      SelfDischargeModel = "Series 3" },
                    new BatterySpecification {  PartNumber = "D22571-165-2CC",       Type = "165C 2CC",         Voltage = 3.9,      MaxTemperature = 165,       Capacity = 26,      Cells = "2CC",      SelfDischargeModel = "Series 4" },
                    new BatterySpecification {  PartNumber = "D22339-200-02C",       Type = "200C 2C",          Voltage = 7.2,      MaxTemperature = 200,       Capacity = 4.5,     Cells = "2C",       SelfDischargeModel = "Series 5" },
                    new BatterySpecification {  PartNumber = "D22339-200-04C",       Type = "200C 4C",          Voltage = 7.2,      MaxTemperature = 200,       Capacity = 9,       Cells = "4C",       SelfDischargeModel = "Series 6" },
                    new BatterySpecification {  PartNumber = "D22457-200",           Type = "200C 2AA",         Voltage = 7.2,      MaxTemperature = 200,       Capacity = 1.1,     Cells = "2AA",      SelfDischargeModel = "Series 5" },
                    new BatterySpecification {  PartNumber = "D22339-150-2C",        Type = "150C 2C",          Voltage = 7.8,      MaxTemperature = 150,       Capacity = 6.2,     Cells = "2C",       SelfDischargeModel = "Series 6" },
                    new BatterySpecification {  PartNumber = "D22339-165-2C",        Type = "165C 2C",          Voltage = 7.8,      MaxTemperature = 165,       Capacity = 6.2,     Cells = "2C",       SelfDischargeModel = "Series 6" }
                };
                // A specification is inserted only when its PartNumber is not stored yet. An
                // existing row is never updated, so editing a value in this list has no effect on
                // a database that already holds that part number.
                foreach (BatterySpecification spec in specifications)
                {
                    // Only a reference to the DbSet. No query runs until Any is called on the
                    // filtered set.
                    var batt_specs = dc.BatterySpecifications;
                    // One existence query per specification, run on every start. Pending Adds from
                    // earlier iterations are not part of this query; it only sees rows already in
                    // the database.
                    if (!batt_specs.Where(b => b.PartNumber.Equals(spec.PartNumber)).Any())
                    {
                        // Marked as Added only. The insert happens in the single SaveChanges at
                        // the end of the method.
                        dc.BatterySpecifications.Add(spec);
                    }
                }

                // Thirty-six rows keyed by Model and Temperature: seven temperatures from 25 to
                // 160 for Series 3 and 4, and eleven from 25 to 200 for Series 5 and 6. Within
                // each series, Current rises with temperature; Series 6, for example, climbs from
                // 0.042480887 at 25 to 6.226404187 at 200 before scaling.
                BatterySelfDischarge[] batterySelfDischarges =
                {
                    // Series 3
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 25,     Current = 0.051747485  },
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 50,     Current = 0.107112087  },
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 75,     Current = 0.221711242  },
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 100,    Current = 0.458919964  },
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 125,    Current = 0.949918152  },
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 150,    Current = 1.966234999  },
                    new BatterySelfDischarge {  Model = "Series 3",     Temperature = 160,    Current = 2.630359545  },

                    // Series 4
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 25,     Current = 0.10195413   },
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 50,     Current = 0.207892892  },
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 75,     Current = 0.423910779  },
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 100,    Current = 0.864389092  },
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 125,    Current = 1.762560756  },
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 150,    Current = 3.594006965  },
                    new BatterySelfDischarge {  Model = "Series 4",     Temperature = 160,    Current = 4.779173992  },

                    // Series 5
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 25,     Current = 0.016992355  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 50,     Current = 0.034648815  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 75,     Current = 0.070651796  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 100,    Current = 0.144064849  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 125,    Current = 0.293760126  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 150,    Current = 0.599001161  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 160,    Current = 0.796528999  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 170,    Current = 1.059194017  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 180,    Current = 1.408475984  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 190,    Current = 1.872937881  },
                    new BatterySelfDischarge {  Model = "Series 5",     Temperature = 200,    Current = 2.490561675  },

                    // Series 6
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 25,     Current = 0.042480887  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 50,     Current = 0.086622038  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 75,     Current = 0.176629491  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 100,    Current = 0.360162122  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 125,    Current = 0.734400315  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 150,    Current = 1.497502902  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 160,    Current = 1.991322496  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 170,    Current = 2.647985042  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 180,    Current = 3.521189959  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 190,    Current = 4.682344702  },
                    new BatterySelfDischarge {  Model = "Series 6",     Temperature = 200,    Current = 6.226404187  }
                };
                // Walks every self-discharge entry, scales its Current, and inserts it only if the
                // database lacks that Model and Temperature pair.
                foreach (var bsd in batterySelfDischarges)
                {
                    // Divides by 1000 before anything is stored. Series 4 at 100, for example,
                    // goes from 0.864389092 to 0.000864389092. The array is rebuilt on every call,
                    // so no entry is divided twice. The existence check below ignores Current, so
                    // the scaling affects newly inserted rows only and never rewrites stored ones.
                    bsd.Current /= 1000;

                    // The natural key is the Model and Temperature pair. A stored row with the
                    // same pair blocks the insert whatever its Current is, which keeps reseeding
                    // idempotent.
                    if (!dc.BatterySelfDischarges.Where(b => b.Model.Equals(bsd.Model) && b.Temperature == bsd.Temperature).Any())
                    {
                        // Queued for the shared save at the end. Because the check only sees saved
                        // rows, the database state before this method ran decides which entries
                        // are added.
                        dc.BatterySelfDischarges.Add(bsd);
                    }
                }

                // Rows keyed by PwbPartNumber, ScanRate and Temperature. Piezo Gen 2 has 11 scan
                // rates at 6 temperatures (66 rows) and Quartz Gen 2 has 11 at 11 temperatures
                // (121). Piezo Gen 1 has 3 scan rates at 4 temperatures (12) and Quartz Gen 1 has
                // 5 at 5 temperatures (25), giving 224 rows in total. Gen 1 grids are coarser, so
                // fewer points exist for those part numbers.
                ToolCurrent[] toolCurrents =
                {
                    // Piezo Gen 2
                    // Temperature: 25
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 25,       Current = 10.432    },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 25,       Current = 1.209     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 25,       Current = 0.681     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 25,       Current = 0.541     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 25,       Current = 0.443     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 25,       Current = 0.357     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 25,       Current = 0.361     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 25,       Current = 0.344     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 25,       Current = 0.326     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 25,       Current = 0.295     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 25,       Current = 0.264     },
                    // Temperature: 50
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 50,       Current = 10.872    },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 50,       Current = 1.262     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 50,       Current = 0.716     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 50,       Current = 0.57      },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 50,       Current = 0.463     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 50,       Current = 0.383     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 50,       Current = 0.389     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 50,       Current = 0.367     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 50,       Current = 0.345     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 50,       Current = 0.31      },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 50,       Current = 0.274     },
                    // Temperature: 75
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 75,       Current = 11.183    },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 75,       Current = 1.276     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 75,       Current = 0.716     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 75,       Current = 0.562     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 75,       Current = 0.463     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 75,       Current = 0.373     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 75,       Current = 0.374     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 75,       Current = 0.351     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 75,       Current = 0.328     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 75,       Current = 0.294     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 75,       Current = 0.259     },
                    // Temperature: 100
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 100,      Current = 11.476    },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 100,      Current = 1.310     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 100,      Current = 0.737     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 100,      Current = 0.580     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 100,      Current = 0.477     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 100,      Current = 0.388     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 100,      Current = 0.390     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 100,      Current = 0.366     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 100,      Current = 0.342     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 100,      Current = 0.303     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 100,      Current = 0.264     },
                    // Temperature: 125
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 125,      Current = 11.844    },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 125,      Current = 1.354     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 125,      Current = 0.759     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 125,      Current = 0.604     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 125,      Current = 0.494     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 125,      Current = 0.404     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 125,      Current = 0.406     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 125,      Current = 0.383     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 125,      Current = 0.361     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 125,      Current = 0.321     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 125,      Current = 0.282     },
                    // Temperature: 150
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 150,      Current = 12.517    },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 150,      Current = 1.466     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 150,      Current = 0.848     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 150,      Current = 0.683     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 150,      Current = 0.568     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 150,      Current = 0.471     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 150,      Current = 0.477     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 150,      Current = 0.454     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 150,      Current = 0.431     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 150,      Current = 0.392     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 2",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 150,      Current = 0.354     },


                    // Quartz Gen 2
                    // Temperature: 25
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 25,       Current = 1.830     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 25,       Current = 1.621     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 25,       Current = 1.619     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 25,       Current = 0.819     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 25,       Current = 0.627     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 25,       Current = 0.512     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 25,       Current = 0.441     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 25,       Current = 0.394     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 25,       Current = 0.348     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 25,       Current = 0.319     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 25,       Current = 0.291     },
                    // Temperature: 50
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 50,       Current = 1.859     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 50,       Current = 1.657     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 50,       Current = 1.647     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 50,       Current = 0.830     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 50,       Current = 0.633     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 50,       Current = 0.518     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 50,       Current = 0.443     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 50,       Current = 0.393     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 50,       Current = 0.344     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 50,       Current = 0.316     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 50,       Current = 0.288     },
                    // Temperature: 75
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 75,       Current = 1.877     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 75,       Current = 1.683     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 75,       Current = 1.685     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 75,       Current = 0.851     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 75,       Current = 0.647     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 75,       Current = 0.531     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 75,       Current = 0.453     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 75,       Current = 0.405     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 75,       Current = 0.356     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 75,       Current = 0.327     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 75,       Current = 0.298     },
                    // Temperature: 100
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 100,      Current = 1.899     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 100,      Current = 1.721     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 100,      Current = 1.718     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 100,      Current = 0.864     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 100,      Current = 0.668     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 100,      Current = 0.545     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 100,      Current = 0.461     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 100,      Current = 0.415     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 100,      Current = 0.369     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 100,      Current = 0.339     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 100,      Current = 0.308     },
                    // Temperature: 125
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 125,      Current = 1.968     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 125,      Current = 1.794     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 125,      Current = 1.788     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 125,      Current = 0.918     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 125,      Current = 0.714     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 125,      Current = 0.591     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 125,      Current = 0.509     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 125,      Current = 0.459     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 125,      Current = 0.409     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 125,      Current = 0.381     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 125,      Current = 0.353     },
                    // Temperature: 150
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 150,      Current = 2.036     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 150,      Current = 1.859     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 150,      Current = 1.865     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 150,      Current = 0.982     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 150,      Current = 0.777     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 150,      Current = 0.653     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 150,      Current = 0.575     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 150,      Current = 0.523     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 150,      Current = 0.470     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 150,      Current = 0.441     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 150,      Current = 0.412     },
                    // Temperature: 160
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 160,      Current = 2.212     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 160,      Current = 2.034     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 160,      Current = 2.030     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 160,      Current = 1.118     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 160,      Current = 0.913     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 160,      Current = 0.778     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 160,      Current = 0.691     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 160,      Current = 0.637     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 160,      Current = 0.582     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 160,      Current = 0.557     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 160,      Current = 0.531     },
                    // Temperature: 170
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 170,      Current = 2.312     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 170,      Current = 2.150     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 170,      Current = 2.161     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 170,      Current = 1.253     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 170,      Current = 1.049     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 170,      Current = 0.931     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 170,      Current = 0.850     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 170,      Current = 0.796     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 170,      Current = 0.743     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 170,      Current = 0.716     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 170,      Current = 0.688     },
                    // Temperature: 180
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 180,      Current = 2.612     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 180,      Current = 2.441     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 180,      Current = 2.453     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 180,      Current = 1.535     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 180,      Current = 1.335     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 180,      Current = 1.213     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 180,      Current = 1.133     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 180,      Current = 1.083     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 180,      Current = 1.034     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 180,      Current = 1.002     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 180,      Current = 0.97      },
                    // Temperature: 190
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 190,      Current = 2.994     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 190,      Current = 2.814     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 190,      Current = 2.821     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 190,      Current = 1.906     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 190,      Current = 1.705     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 190,      Current = 1.576     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 190,      Current = 1.486     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 190,      Current = 1.432     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 190,      Current = 1.378     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 190,      Current = 1.346     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 190,      Current = 1.314     },
                    // Temperature: 200
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 200,      Current = 3.652     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 200,      Current = 3.411     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 200,      Current = 3.412     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(3000),     Temperature = 200,      Current = 2.461     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(4000),     Temperature = 200,      Current = 2.234     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 200,      Current = 2.097     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(6000),     Temperature = 200,      Current = 2.004     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(7000),     Temperature = 200,      Current = 1.952     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(8000),     Temperature = 200,      Current = 1.900     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(9000),     Temperature = 200,      Current = 1.867     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 2",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 200,      Current = 1.835     },


                    // Piezo Gen 1
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 25,       Current = 8.885     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 25,       Current = 1.428     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 25,       Current = 0.760     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 75,       Current = 9.794     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 75,       Current = 1.634     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 75,       Current = 0.8     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 125,      Current = 10.73     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 125,      Current = 1.813     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 125,      Current = 1.100     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 150,      Current = 11.33     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 150,      Current = 2.000     },
                    new ToolCurrent {   PwbPartNumber = "Piezo Gen 1",      ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 150,      Current = 1.300     },


                    // Quartz Gen 1
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 25,       Current = 3.9       },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 25,       Current = 3.71      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 25,       Current = 3.71      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 25,       Current = 1.50      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 25,       Current = 1.080     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 75,       Current = 4.22      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 75,       Current = 4.04      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 75,       Current = 4.04      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 75,       Current = 1.670     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 75,       Current = 1.270     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 125,      Current = 4.64      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 125,      Current = 4.47      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 125,      Current = 4.47      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 125,      Current = 1.960     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 125,      Current = 1.490     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 150,      Current = 4.88      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 150,      Current = 4.73      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 150,      Current = 4.73      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 150,      Current = 2.180     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 150,      Current = 1.710     },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(100),      Temperature = 190,      Current = 6.50      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(1000),     Temperature = 190,      Current = 6.33      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(2000),     Temperature = 190,      Current = 6.33      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(5000),     Temperature = 190,      Current = 3.30      },
                    new ToolCurrent {   PwbPartNumber = "Quartz Gen 1",     ScanRate = TimeSpan.FromMilliseconds(10000),    Temperature = 190,      Current = 2.80      }
                };
                // Same pattern as the self-discharge loop: scale Current, then insert only when
                // the three-part key is missing. This loop issues one existence query per entry,
                // 224 on each start.
                foreach (var tc in toolCurrents)
                {
                    // Scales by 1000 before insertion. Piezo Gen 2 at 100 ms and 25, for example,
                    // goes from 10.432 to 0.010432. As with self-discharge, stored rows keep
                    // whatever Current they were first inserted with.
                    tc.Current /= 1000;

                    // All three fields must match for a row to count as present. A new ScanRate or
                    // Temperature for an existing part number is therefore inserted, while an
                    // edited Current for an existing point is not.
                    if (!dc.ToolCurrents.Where(c => c.PwbPartNumber.Equals(tc.PwbPartNumber) && c.ScanRate == tc.ScanRate 
                                                    && c.Temperature == tc.Temperature).Any())
                    {
                        // Queued as Added. It joins the specification and self-discharge rows in
                        // the one save below.
                        dc.ToolCurrents.Add(tc);
                    }
                }

                // On an already seeded database no row was added, so this check skips the save and
                // the startup writes nothing.
                if (dc.ChangeTracker.HasChanges())
                {
                    // Writes every newly added row from all three tables in one SaveChanges, by
                    // default in one transaction. A failure here escapes the static constructor
                    // and makes BatteryRepository unusable for the rest of the process.
                    dc.SaveChanges();
                }
            }
        }
    }
}
