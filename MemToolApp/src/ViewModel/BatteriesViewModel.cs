/*
 * Builds the battery list and job list that a view binds to, from the specifications, batteries
 * and jobs held in a battery repository. RefreshBatteries runs when the view model is built and
 * again after each saved recording or hide, delete or unhide action. It rebuilds the rows, selects
 * the first one and hands its serial number to RefreshJobs. Remaining capacity is the rated
 * capacity minus the summed job usage scaled by DeratingFactor. Setting Batteries, SelectedBattery
 * and Jobs goes through SetValue with the property name.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using Lorvarix.SmartBattery;
using Lorvarix.SmartBattery.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MemToolApp.ViewModel
{
    public class BatteriesViewModel : ObservableProperties
    {
        /// <summary>
        /// Summed job usage is multiplied by this before being subtracted from capacity. Because it
        /// is a public static, changing it affects every instance on its next refresh.
        /// </summary>
        public static double DeratingFactor = 1.1;

        AppConfig _Cfg;
        public AppConfig Cfg
        {
            get { return _Cfg; }
            private set { _Cfg = value; }
        }

        private IEnumerable<BatteryViewRow> _Batteries;
        public IEnumerable<BatteryViewRow> Batteries
        {
            get { return _Batteries; }
            private set
            {
                SetValue(ref _Batteries, value, nameof(Batteries));
            }
        }

        private BatteryViewRow _SelectedBattery;
        public BatteryViewRow SelectedBattery
        {
            get { return _SelectedBattery; }
            set { SetValue(ref _SelectedBattery, value, nameof(SelectedBattery)); }
        }

        private IEnumerable<Job> _Jobs;
        public IEnumerable<Job> Jobs
        {
            get { return _Jobs; }
            private set
            {
                SetValue(ref _Jobs, value, nameof(Jobs));
            }
        }

        private IBatteryRepository _batteryRepo;

        public BatteriesViewModel()
        {
            Cfg = AppConfig.Instance;
            _batteryRepo = new BatteryRepository();
            // Each saved recording rebuilds the rows, so the remaining capacity takes in the new
            // jobs.
            MemoryToolManager.Instance.RecordingSavedEvent += MemoryToolManager_RecordingSavedEvent;
            RefreshBatteries();
        }

        private void MemoryToolManager_RecordingSavedEvent(object sender, RecordingArgs e)
        {
            RefreshBatteries();
        }

        public void RefreshBatteries()
        {
            // Clears the bound list first, so the view shows nothing while the query runs and
            // stays empty if no rows come back.
            Batteries = new List<BatteryViewRow>();
            // Inner joins mean a battery appears only if it is not hidden, its part number has a
            // specification and it has at least one job. Each group holds one element per joined
            // job, so JobCount counts jobs. Example: capacity 20 and usage sum 5 give 5 × 1.1 =
            // 5.5 and a remaining capacity of 14.5. CapacityPercent truncates 72.5 to 72 through
            // the int cast.
            var battery_rows = _batteryRepo.BatterySpecifications().Join(_batteryRepo.Batteries().Where((b) => !b.Hidden), (spec) => spec.PartNumber, (bat) => bat.PartNumber, (spec, bat) => new { spec, bat })
                .Join(_batteryRepo.Jobs(), (bspec) => bspec.bat.SerialNumber, (job) => job.SerialNumber, (bspec, job) => new { bspec, job })
                .GroupBy((g) => g.bspec.bat.SerialNumber, (key, g) => g)
                .Select(g => new BatteryViewRow()
                {
                    SerialNumber = g.First().bspec.bat.SerialNumber,
                    Type = g.First().bspec.spec.Type,
                    Voltage = g.First().bspec.spec.Voltage,
                    MaxTemperature = g.First().bspec.spec.MaxTemperature,
                    CapacityRemaining = g.First().bspec.spec.Capacity - g.Sum((jobs) => jobs.job.Usage) * DeratingFactor,
                    CapacityPercent = ((int)((g.First().bspec.spec.Capacity - g.Sum((jobs) => jobs.job.Usage) * DeratingFactor) / g.First().bspec.spec.Capacity * 100.0)),
                    CapacityRemainingString = FormatCapacityRemaining(g.First().bspec.spec.Capacity, g.Sum((jobs) => jobs.job.Usage) * DeratingFactor),
                    DateFirstUsed = g.First().bspec.bat.DateFirstUsed,
                    DateOfManufacture = g.First().bspec.bat.DateOfManufacture,
                    JobCount = g.Count(),
                }).OrderByDescending((r) => r.CapacityRemaining);
            // Rows are sorted by most capacity remaining, so the first row is selected and its
            // jobs are loaded.
            if (battery_rows.Any())
            {
                Batteries = battery_rows.ToList();
                SelectedBattery = Batteries.First();
                RefreshJobs(Batteries.First().SerialNumber);
            }
            else
            {
                // An empty serial makes RefreshJobs leave Jobs as an empty list.
                RefreshJobs(string.Empty);
            }

        }

        /// <summary>
        /// SelectedBattery must be set. SingleOrDefault throws if two stored batteries share the
        /// serial.
        /// </summary>
        public void HideSelectedBattery()
        {
            var battery = _batteryRepo.Batteries().Where(b => b.SerialNumber.SequenceEqual(SelectedBattery.SerialNumber)).SingleOrDefault();
            if (battery != null)
            {
                battery.Hidden = true;
                _batteryRepo.UpdateBattery(battery);
                RefreshBatteries();
            }
        }

        public void DeleteSelectedBattery()
        {
            _batteryRepo.DeleteBattery(SelectedBattery.SerialNumber);
            RefreshBatteries();
        }

        /// <summary>
        /// Writes back only the batteries that were hidden, then refreshes once at the end.
        /// </summary>
        public void UnhideAllBatteries()
        {
            foreach (var b in _batteryRepo.Batteries())
            {
                if (b.Hidden)
                {
                    b.Hidden = false;
                    _batteryRepo.UpdateBattery(b);
                }
            }
            RefreshBatteries();
        }

        /// <summary>
        /// Jobs is reset first, so a null, empty or whitespace serial leaves an empty list.
        /// Otherwise the jobs for that serial are listed largest usage first.
        /// </summary>
        public void RefreshJobs(string serialNumber)
        {
            Jobs = new List<Job>();
            if (string.IsNullOrWhiteSpace(serialNumber) == true)
            {
                return;
            }
            var job_list = _batteryRepo.Jobs().Where((j) => j.SerialNumber.Equals(serialNumber)).OrderByDescending((j) => j.Usage);
            Jobs = job_list.ToList();
        }

        private string FormatCapacityRemaining(double capacity, double usage)
        {
            string str = string.Empty;
            double remaining = (capacity - usage);
            double remainingPercent = (remaining / capacity * 100.0);
            // The amount uses the invariant culture with two decimals. The percent uses the
            // current culture and is rounded by F0, whereas CapacityPercent truncates. Example:
            // capacity 20 and usage 5.5 begin with "14.50Ah  /  ".
            str = remaining.ToString("F2", CultureInfo.InvariantCulture) + "Ah  /  " + remainingPercent.ToString("F0") + "%";

            return str;
        }
    }
}
