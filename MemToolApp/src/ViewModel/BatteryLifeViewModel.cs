/*
 * Estimates how long a battery and the tool's memory will last, using the tool-current,
 * battery-specification and self-discharge tables in the battery repository. The constructor takes
 * its starting inputs from the program's first step. It then fills the tool, temperature,
 * scan-rate and battery-type lists and picks a battery type and its rated capacity. After setup, a
 * PropertyChanged handler on this object drives recalculation. A tool-type change rebuilds the
 * temperature and scan-rate lists before CalculateOutputs runs, and other input changes call
 * CalculateOutputs directly.
 */
using Fenrivel.Mvvm;
using MemToolApp.Model;
using Lorvarix.MemoryToolLib;
using Lorvarix.SmartBattery;
using Lorvarix.SmartBattery.Model;
using MemToolApp.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MemToolApp.ViewModel
{
    public class BatteryLifeViewModel : ObservableProperties
    {
        #region Private Properties

        /// <summary>
        /// Source of every table lookup below; the lists and calculations query it each time
        /// instead of caching results.
        /// </summary>
        IBatteryRepository _batteryRepo;

        //Battery Properties
        double _BatteryCapacity;
        double _BatteryLifeDays;
        double _BatteryLifeHours;

        //Member Variables

        bool _Dirty;
        double _BottomTemperature;
        IList<double> _TemperatureList;
        TimeSpan _ScanRate;
        IList<TimeSpan> _ScanRateList;
        string _ToolType;
        IList<string> _ToolTypeList;
        TimeSpan _TimeDownhole;


        //Batteries Properties
        string _BatteryType;
        IList<string> _BatteryTypeList;
        double _SelectedBatteryCapacity;
        string _SelectedSerialNumber;

        //Program Properites
        double _MemoryCapacityDays;
        double _MemoryCapacityHours;

        #endregion

        #region External Properties
        public AppConfig Cfg { get; private set; }
        public ActiveGauge ActiveGauge { get; private set; }
        public MemoryToolProgram ActiveProgram { get; private set; }
        public bool SimpleProgram { get; private set; }
        public ProgramStep FirstStep { get; private set; }
        
        /// <summary>
        /// returns true if the user has changed the settings.
        /// </summary>
        public bool Dirty
        {
            // After construction only the ScanRate case of the property handler sets this, so it
            // tracks scan-rate edits alone.
            get { return _Dirty; }
            set
            {
                SetValue(ref _Dirty, value, () => this.Dirty);
            }
        }

        /// <summary>
        /// The specified temperature for battery life calculations
        /// </summary>
        public double BottomTemperature
        {
            get { return _BottomTemperature; }
            set
            {
                SetValue(ref _BottomTemperature, value, () => this.BottomTemperature);
            }
        }

        /// <summary>
        /// A list of the possible temperature selections.
        /// This list is updated when the tool type changes.
        /// </summary>
        public IList<double> TemperatureList
        {
            get { return _TemperatureList; }
            set
            {
                SetValue(ref _TemperatureList, value, () => this.TemperatureList);
            }
        }

        /// <summary>
        /// The scan rate selected by the user for battery life calculations.
        /// </summary>
        public TimeSpan ScanRate
        {
            get { return _ScanRate; }
            set
            {
                SetValue(ref _ScanRate, value, () => this.ScanRate);
            }
        }

        /// <summary>
        /// A list of the possible scan rate selections.
        /// This list is updated when the tool type changes.
        /// </summary>
        public IList<TimeSpan> ScanRateList
        {
            get { return _ScanRateList; }
            set
            {
                SetValue(ref _ScanRateList, value, () => this.ScanRateList);
            }
        }

        /// <summary>
        /// The selected tool type for battery life calculations.
        /// </summary>
        public string ToolType
        {
            get { return _ToolType; }
            set
            {
                SetValue(ref _ToolType, value, () => this.ToolType);
            }
        }

        /// <summary>
        /// A list of the possible tool types selections.
        /// </summary>
        public IList<string> ToolTypeList
        {
            get { return _ToolTypeList; }
            set
            {
                SetValue(ref _ToolTypeList, value, () => this.ToolTypeList);
            }
        }

        /// <summary>
        /// Estimate of how long the tool will be downhole.
        /// </summary>
        public TimeSpan TimeDownhole
        {
            get { return _TimeDownhole; }
            set
            {
                SetValue(ref _TimeDownhole, value, () => this.TimeDownhole);
            }
        }

        #region Batteries Properties
        public string BatteryType
        {
            get { return _BatteryType; }
            set
            {
                SetValue(ref _BatteryType, value, () => this.BatteryType);
            }
        }
        public IList<string> BatteryTypeList
        {
            get { return _BatteryTypeList; }
            set
            {
                SetValue(ref _BatteryTypeList, value, () => this.BatteryTypeList);
            }
        }
        /// <summary>
        /// Divided by the total current to give BatteryLifeHours. It holds either a battery type's
        /// rated capacity or one battery's remaining capacity, rounded to one decimal place.
        /// </summary>
        public double SelectedBatteryCapacity
        {
            get { return _SelectedBatteryCapacity; }
            set
            {
                SetValue(ref _SelectedBatteryCapacity, value, () => this.SelectedBatteryCapacity);
            }
        }
        /// <summary>
        /// Null when the capacity comes from a battery type rather than a particular battery.
        /// </summary>
        public string SelectedSerialNumber
        {
            get { return _SelectedSerialNumber; }
            protected set
            {
                SetValue(ref _SelectedSerialNumber, value, () => this.SelectedSerialNumber);
            }
        }
        #endregion

        #region Battery Life Properties
        /// <summary>
        /// Capacity needed for TimeDownhole at the derated current, as opposed to
        /// SelectedBatteryCapacity, which is what the battery has.
        /// </summary>
        public double BatteryCapacity
        {
            get { return _BatteryCapacity; }
            set
            {
                SetValue(ref _BatteryCapacity, value, () => this.BatteryCapacity);
            }
        }
        public double BatteryLifeDays
        {
            get { return _BatteryLifeDays; }
            set
            {
                SetValue(ref _BatteryLifeDays, value, () => this.BatteryLifeDays);
            }
        }
        public double BatteryLifeHours
        {
            get { return _BatteryLifeHours; }
            set
            {
                SetValue(ref _BatteryLifeHours, value, () => this.BatteryLifeHours);
            }
        }
        #endregion

        #region Memory Capacity Properties
        public double MemoryCapacityDays
        {
            get { return _MemoryCapacityDays; }
            set
            {
                SetValue(ref _MemoryCapacityDays, value, () => this.MemoryCapacityDays);
            }
        }
        public double MemoryCapacityHours
        {
            get { return _MemoryCapacityHours; }
            set
            {
                SetValue(ref _MemoryCapacityHours, value, () => this.MemoryCapacityHours);
            }
        }
        #endregion

        #endregion

        #region Sub-ViewModels
        public BatteriesViewModel BatteryViewModel { get; set; }
        #endregion

        public BatteryLifeViewModel(AppConfig cfg, ActiveGauge gauge, MemoryToolProgram program)
        {
            // Set the references
            this.Cfg = cfg;
            this.ActiveGauge = gauge;
            this.ActiveProgram = program;
            // True only when the program has exactly one step.
            this.SimpleProgram = (program.StepCount == 1) ? true : false;

            // First throws if the program has no steps. The first step's scan rate becomes both
            // the starting ScanRate and the reference for Dirty.
            this.FirstStep = this.ActiveProgram.Steps.First();
            this.ScanRate = FirstStep.ScanRate;

            _batteryRepo = new BatteryRepository();

            this.BatteryViewModel = new BatteriesViewModel();

            this.BottomTemperature = 150;
            this.TimeDownhole = TimeSpan.FromDays(1);
            this.Dirty = false;
            // Subscribed only after the defaults above are assigned, so those assignments neither
            // run CalculateOutputs nor touch Dirty; later input changes recalculate through the
            // handler.
            this.PropertyChanged += BatteryLifeViewModel_PropertyChanged;

            // May replace ToolType, BottomTemperature and ScanRate with values the tables support.
            InitializeMenuLists();

            // Prefers the type of the first battery known to BatteriesViewModel. Otherwise it
            // takes the first specified type, which needs at least one battery specification
            // because First throws on an empty list.
            if (this.BatteryViewModel.Batteries.Any())
            {
                this.BatteryType = this.BatteryViewModel.Batteries.First().Type;
            }
            else
            {
                this.BatteryType = this.BatteryTypeList.First();
            }

            // Loads the chosen type's rated capacity so the final calculation uses it rather than
            // zero.
            SelectBatteryType(this.BatteryType);

            CalculateOutputs();
        }

        /// <summary>
        /// Uses one battery's remaining capacity instead of its type's rated capacity and, unlike
        /// SelectBatteryType, keeps the serial number. Example: a CapacityRemaining of 27.46
        /// becomes 27.5.
        /// </summary>
        public void SelectBattery(BatteryViewRow battery)
        {
            SelectedSerialNumber = battery.SerialNumber;
            BatteryType = battery.Type;
            SelectedBatteryCapacity = Math.Round(battery.CapacityRemaining, 1);
        }

        public void SelectBatteryType(string batteryType)
        {
            // Clearing the serial number marks the capacity as coming from the type specification.
            SelectedSerialNumber = null;

            // Takes the first specification whose Type matches exactly. With no match,
            // FirstOrDefault yields 0, so the capacity becomes 0.
            var temp = _batteryRepo.BatterySpecifications().Where(bs => bs.Type.Equals(batteryType))
                                  .Select(bs => bs.Capacity)
                                  .FirstOrDefault();
            SelectedBatteryCapacity = Math.Round(temp, 1);
        }
        
        private void InitializeMenuLists()
        {
            // Tool types are the distinct PwbPartNumber values of the current table. This list
            // must exist before InitializeToolType searches it.
            this.ToolTypeList = _batteryRepo.ToolCurrents().Select(tc => tc.PwbPartNumber)
                                            .Distinct().ToList();

            InitializeToolType();

            BatteryTypeList = _batteryRepo.BatterySpecifications().
                Select(bsp => bsp.Type).
                Distinct().ToList();

            UpdateMenuLists();
        }

        /// <summary>
        /// Without a connected gauge, or when the gauge's name is not in the table, falls back to
        /// the first tool type, or null if the list is empty.
        /// </summary>
        private void InitializeToolType()
        {
            if (this.ActiveGauge != null && this.ActiveGauge.IsConnected)
            {
                // Builds a name such as "Quartz 3" from the gauge; any type other than Quartz is
                // named Piezo.
                string temp = (this.ActiveGauge.ToolType == MemoryTool.MemoryToolType.Quartz) ? "Quartz" : "Piezo";
                temp += " " + this.ActiveGauge.ToolGen;

                if(this.ToolTypeList.Contains(temp))
                {
                    this.ToolType = temp;
                }
                else
                {
                    this.ToolType = this.ToolTypeList.FirstOrDefault();
                }
            }
            else
            {
                this.ToolType = this.ToolTypeList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Restricts the current table to the selected tool, so the lists offer only temperatures
        /// and scan rates that have rows for that tool.
        /// </summary>
        private void UpdateMenuLists()
        {
            var toolCurrent = _batteryRepo.ToolCurrents()
                                          .Where(tc => tc.PwbPartNumber.Equals(this.ToolType));
            
            // Grouping and taking each group's value gives the distinct temperatures in ascending
            // order; the scan rates are built the same way.
            this.TemperatureList = toolCurrent
                .GroupBy(tc => tc.Temperature)
                .Select(tc => tc.First().Temperature)
                .OrderBy(t => t)
                .ToList();

            this.ScanRateList = toolCurrent
                .GroupBy(tc => tc.ScanRate)
                .Select(tc => tc.First().ScanRate)
                .OrderBy(s => s)
                .ToList();

            // Needs an exact match; an unsupported temperature is replaced by the highest one.
            // Example: with [25, 100, 125] and the default of 150, BottomTemperature becomes 125.
            // Last throws when the tool has no rows.
            if (!this.TemperatureList.Contains(this.BottomTemperature))
            {
                this.BottomTemperature = this.TemperatureList.Last();
            }

            // An unsupported scan rate falls back to one second if the tool offers it, and
            // otherwise to the shortest listed rate.
            if (!this.ScanRateList.Contains(this.ScanRate))
            {
                this.ScanRate = TimeSpan.FromSeconds(1);
                if(!this.ScanRateList.Contains(this.ScanRate))
                {
                    this.ScanRate = this.ScanRateList.First();
                }
            }
        }

        private void CalculateOutputs()
        {
            // Each lookup that finds nothing yields 0 through FirstOrDefault, so an unmatched
            // combination drops that part of the current without error.
            var toolData = _batteryRepo.ToolCurrents().Where(tc => tc.PwbPartNumber.Equals(this.ToolType)
                                                               && tc.ScanRate == this.ScanRate
                                                               && tc.Temperature == this.BottomTemperature);

            var toolRate = toolData.Select(tc => tc.Current)
                                   .FirstOrDefault();

            // Links the battery type's specification to its self-discharge rows where
            // SelfDischargeModel equals Model, then keeps the row for BottomTemperature.
            var batteryRate = _batteryRepo.BatterySpecifications().Where(bs => bs.Type.Equals(this.BatteryType))
                                          .Join(_batteryRepo.BatterySelfDischarges(), bs => bs.SelfDischargeModel, sd => sd.Model,
                                                                                   (bs, sd) => new { bs, sd })
                                          .Where(bss => bss.sd.Temperature == this.BottomTemperature)
                                          .Select(bss => bss.sd.Current)
                                          .FirstOrDefault();

            // Example: a tool current of 0.4 plus a battery current of 0.1 gives 0.5 times the
            // factor. With a factor of 1, one day downhole needs 12, and a capacity of 27.5 lasts
            // 55 hours, about 2.29 days. A total of 0 makes the life infinite or NaN.
            double currentRate = (toolRate + batteryRate)*BatteriesViewModel.DeratingFactor;
            
            this.BatteryCapacity = currentRate * this.TimeDownhole.TotalHours;
            this.BatteryLifeHours = this.SelectedBatteryCapacity / currentRate;
            this.BatteryLifeDays = (BatteryLifeHours / 24);
            
            double memCapacity;
            // A connected gauge supplies its own zone table's data length; otherwise a newly
            // constructed MemoryZoneTable provides it.
            if (this.ActiveGauge != null && this.ActiveGauge.IsConnected)
            {
                memCapacity = this.ActiveGauge.ZoneTable.LengthOfData;
            }
            else
            {
                memCapacity = new MemoryZoneTable().LengthOfData;
            }
            
            // Example: a data length of 600000 divided by 6 gives 100000. At a one-second scan
            // rate that is about 27.78 hours, or 1.16 days.
            memCapacity = memCapacity / 6;
            
            this.MemoryCapacityHours = memCapacity * this.ScanRate.TotalHours;
            this.MemoryCapacityDays = this.MemoryCapacityHours / 24f;
        }

        /// <summary>
        /// Output properties set inside CalculateOutputs are not listed in the switch, so a
        /// calculation does not trigger itself.
        /// </summary>
        private void BatteryLifeViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The lists are rebuilt first so that BottomTemperature and ScanRate are valid for
                // the new tool before the calculation runs.
                case "ToolType":
                    UpdateMenuLists();
                    CalculateOutputs();
                    break;
                case "ScanRate":
                    // Returning to the first step's scan rate clears Dirty again.
                    this.Dirty = (FirstStep.ScanRate != this.ScanRate) ? true : false;
                    CalculateOutputs();
                    break;
                case "BatteryType":
                case "BottomTemperature":
                case "SelectedBatteryCapacity":
                case "TimeDownhole":
                    CalculateOutputs();
                    break;

            }
        }
    }
}
