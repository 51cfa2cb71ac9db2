/*
 * Holds the default pressure threshold, pressure differential, temperature threshold and pressure
 * start mode, marked with JsonProperty for Newtonsoft.Json. Each threshold setter logs the
 * incoming value and stores it through SetValue, so bindings hear of real changes. It then copies
 * the value into the matching MemoryToolProgram default, whether or not it changed. The
 * constructor calls Init, so any new instance, including one Json.NET creates before filling it
 * from saved data, first applies the built-in defaults and pushes them to MemoryToolProgram.
 */
using Fenrivel.Mvvm;
using Newtonsoft.Json;
using Lorvarix.MemoryToolLib;


using Fenrivel.Logger;
using ProtoBuf;

namespace MemToolApp
{
    public class ProgramSettings : ObservableProperties
    {
        private const double TEMPERATURE_THRESHOLD_DEFAULT = 30;
        private const double PRESSURE_THRESHOLD_DEFAULT = 100;
        private const double PRESSURE_THRESHOLD_DIFFERENTIAL_DEFAULT = 10;
        private const double PRESSURE_THRESHOLD_MIN = -2000;
        private const double PRESSURE_THRESHOLD_MAX = 5000;
        private const double PRESSURE_THRESHOLD_INCREMENT = 10;
        private const ProgramStep.PressureStartModeType START_MODE_DEFAULT = ProgramStep.PressureStartModeType.Trigger;

        private double _PressureThresholdDefault;

        [JsonProperty]
        public double PressureThresholdDefault 
        {
          get
          {
              return (_PressureThresholdDefault);
          }
          set
          {
              // Logged on every assignment, including ones SetValue treats as unchanged.
              AppInfo.Instance.Log.LogInfo("PressureThresholdDefault = " + value);
              this.SetValue(ref _PressureThresholdDefault, value);
                // Runs after SetValue, so PropertyChanged handlers that read
                // MemoryToolProgram.PressureThresholdDefault still see the previous value.
                MemoryToolProgram.PressureThresholdDefault = value;
          }
        }

        private double _PressureThresholdDifferential;

        [JsonProperty]
        public double PressureThresholdDifferentialDefault 
        {
          get
          {
              return (_PressureThresholdDifferential);
          }
          set
          {
              AppInfo.Instance.Log.LogInfo("PressureThresholdDifferentialDefault = " + value);
              this.SetValue(ref _PressureThresholdDifferential, value);
                MemoryToolProgram.PressureThresholdDifferentialDefault = value;
          }
        }

        private double _TemperatureThresholdDefault;

        [JsonProperty]
        public double TemperatureThresholdDefault 
        {
          get
          {
              return (_TemperatureThresholdDefault);
          }
          set
          {
              AppInfo.Instance.Log.LogInfo("TemperatureThresholdDefault = " + value);
              this.SetValue(ref _TemperatureThresholdDefault, value);
                MemoryToolProgram.TemperatureThresholdDefault = value;
          }
        }

        private ProgramStep.PressureStartModeType _StartModeDefault;
        [JsonProperty]
        public ProgramStep.PressureStartModeType StartModeDefault 
        {
          get
          {
              return (_StartModeDefault);
          }
          set
          {
              AppInfo.Instance.Log.LogInfo("StartModeDefault = " + value);
              this.SetValue(ref _StartModeDefault, value);
          }
        }

        public ProgramSettings()
        {
            Init();
        }

        /// <summary>
        /// Assigning through the setters rather than the fields makes a reset log, notify and
        /// update MemoryToolProgram. On a fresh object, for example, the backing field goes from 0
        /// to 100 and PropertyChanged fires for PressureThresholdDefault.
        /// </summary>
        public void Init()
        {
            this.PressureThresholdDefault = PRESSURE_THRESHOLD_DEFAULT;
            this.PressureThresholdDifferentialDefault = PRESSURE_THRESHOLD_DIFFERENTIAL_DEFAULT;
            this.TemperatureThresholdDefault = TEMPERATURE_THRESHOLD_DEFAULT;
            this.StartModeDefault = START_MODE_DEFAULT;
        }
    }
}
