using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Fenrivel.Logger;
using Newtonsoft.Json;
using Lorvarix.MemoryToolLib;
using Lorvarix.MemoryToolLib.Utils;

// ReSharper disable once CheckNamespace
namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// Defines a program for a MemoryTool
    /// </summary>
    [Serializable]
    public class MemoryToolProgram : ObservableProperties
    {
        public static double PressureThresholdDefault { get; set; }
        public static double PressureThresholdDifferentialDefault { get; set; }
        public static double TemperatureThresholdDefault { get; set; }

        public const int MaxStepCount = 127;

        private const double TEMPERATURE_THRESHOLD_DEFAULT = 30.0;
        private const double PRESSURE_THRESHOLD_DEFAULT = 100.0;
        private const double PRESSURE_THRESHOLD_DIFFERENTIAL_DEFAULT = 10.0;

        static MemoryToolProgram()
        {
            PressureThresholdDefault = PRESSURE_THRESHOLD_DEFAULT;
            PressureThresholdDifferentialDefault = PRESSURE_THRESHOLD_DIFFERENTIAL_DEFAULT;
            TemperatureThresholdDefault = TEMPERATURE_THRESHOLD_DEFAULT;
        }

        private static ILogger _log;
        public static void SetLogger(ILogger logger)
        {
            _log = logger;
        }


        private ProgramStep.PressureStartModeType _StartMode;
        private double _PressureThreshold;
        private double _PressureStop;
        private double _TemperatureThreshold;
        private string _Description = "No description";
        private string _Author = "No Author";
        private DateTime _CreationDate;
        private bool _IsDirty;

        public MemoryToolProgram()
        {
            Steps = new ObservableCollection<ProgramStep>();
            CreationDate = new DateTime();
            Description = "";
            Author = "";
            IsDirty = false;
            StartMode = ProgramStep.PressureStartModeType.None;
            PressureThreshold = PressureThresholdDefault;
            PressureStop = PressureThresholdDefault - PressureThresholdDifferentialDefault;
            TemperatureThreshold = TemperatureThresholdDefault;
            UpdateStepCount();
        }
        
        /// <summary>
        /// Deep copy. Every step is cloned, and the copy starts with IsDirty false.
        /// </summary>
        public MemoryToolProgram(MemoryToolProgram other)
        {
            // _log must be set through SetLogger before this runs, or this call throws.
            _log.LogInfo($"MemoryToolProgram({other.ToString()})");
            Steps = new ObservableCollection<ProgramStep>();
            foreach (var step in other.Steps)
            {
                Steps.Add(new ProgramStep(step));
            }
            CreationDate = other.CreationDate;
            Description = string.Copy(other.Description);
            Author = string.Copy(other.Author);
            IsDirty = false;
            StartMode = other.StartMode;
            PressureThreshold = other.PressureThreshold;
            PressureStop = other.PressureStop;
            TemperatureThreshold = other.TemperatureThreshold;
            UpdateStepCount();
        }

        /// <summary>
        /// Builds a program from the tool's current global settings and steps.
        /// </summary>
        public MemoryToolProgram(MemoryTool tool)
        {
            // The null check only affects the log text. The next lines dereference tool anyway.
            string toolString = tool == null ? "null" : tool.ToString();
            _log.LogInfo($"MemoryToolProgram({toolString})");
            CreationDate = DateTime.Now;
            Description = tool.SerialNumber;
            Author = "MemoryTool";

            StartMode = tool.GlobalProgamStep.PressureStartMode;
            PressureThreshold = tool.GlobalProgamStep.PressureThreshold;
            PressureStop = tool.GlobalProgamStep.PressureStop;
            TemperatureThreshold = tool.GlobalProgamStep.TemperatureThreshold;
            var c = new ObservableCollection<ProgramStep>();
            foreach (ProgramStep step in tool.ProgramSteps)
            {
                c.Add(new ProgramStep(step));
            }
            Steps = c;
            UpdateStepCount();
        }

        /// <summary>
        /// True only when there is at least one step and every step is valid. An empty program is
        /// invalid.
        /// </summary>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                if (Steps.Count > 0)
                {
                    foreach(ProgramStep step in Steps)
                    {
                        if(!step.IsValid)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        public ObservableCollection<ProgramStep> Steps { get; set; }


        public ProgramStep.PressureStartModeType StartMode
        {
            get => _StartMode;
            set => SetValue(ref _StartMode, value);
        }

        public double PressureThreshold
        {
            get => _PressureThreshold;
            set => SetValue(ref _PressureThreshold, value);
        }

        public double PressureStop
        {
            get => _PressureStop;
            set => SetValue(ref _PressureStop, value);
        }

        public double TemperatureThreshold
        {
            get => _TemperatureThreshold;
            set => SetValue(ref _TemperatureThreshold, value);
        }

        public string Description
        {
            get => _Description;
            set
            {
                // Only a real change marks the program dirty.
                if (SetValue(ref _Description, value))
                {
                    IsDirty = true;
                }
            }
        }

        public string Author
        {
            get => _Author;
            set
            {
                if (SetValue(ref _Author, value))
                {
                    IsDirty = true;
                }
            }
        }

        public DateTime CreationDate
        {
            get => GetDateTimeValue(_CreationDate);
            set
            {
                if (SetDateTimeValue(ref _CreationDate, value))
                {
                    IsDirty = true;
                }
            }
        }

        [JsonIgnore]
        public int StepCount
        {
            get => Steps.Count;
        }

        [JsonIgnore]
        public bool CanInsert
        {
            // Inserts stop once there are MaxStepCount (127) steps.
            get => Steps.Count < MaxStepCount;
        }

        [JsonIgnore]
        public bool IsDirty
        {
            get => _IsDirty;
            set => SetValue(ref _IsDirty, value);
        }


        /// <summary>
        /// Force a notification as if something changed.
        /// </summary>
        public void NotifyChange()
        {
            // A null property name asks listeners to refresh every property.
            OnPropertyChanged(null);
        }


        /// <summary>
        /// Save the program to a file
        /// </summary>
        /// <param name="filePath">Path to file</param>
        /// <returns>True if successful</returns>
        public bool SaveToFile(string filePath)
        {
            _log.LogInfo($"Program.SaveToFile({filePath})");
            bool success = true;
            try
            {
                // StreamWriter overwrites any existing file.
                using (var file = new StreamWriter(filePath))
                {
                    string s = JsonConvert.SerializeObject(this, Formatting.Indented);
                    file.Write(s);
                    // Dirty is cleared only after the JSON has been written.
                    IsDirty = false;
                }
            }
            catch (Exception ex)
            {
                _log.LogEx(ex, "Program.SaveToFile, " + filePath, true);
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Read a program from a file
        /// </summary>
        /// <param name="filePath">Path to file</param>
        /// <returns>MemoryToolProgram or null if unsuccessful</returns>
        public static MemoryToolProgram ReadFromFile(string filePath)
        {
            _log.LogInfo($"Program.ReadFromFile({filePath})");
            MemoryToolProgram program = null;
            try
            {
                using (StreamReader file = new StreamReader(filePath))
                {
                    program = JsonConvert.DeserializeObject<MemoryToolProgram>(file.ReadToEnd());
                    if (program != null)
                    {
                        // Deserialized steps have no numbering or change handlers until this call,
                        // and the last step's duration is not yet forced. Dirty is cleared after
                        // that, because UpdateStepCount can set it.
                        program.UpdateStepCount();
                        program.IsDirty = false;
                    }
                }
            }
            catch(Exception ex)
            {
                _log.LogEx(ex, "Program.ReadFromFile, " + filePath, true);
            }
            return program;
        }


        /// <summary>
        /// Create a simple program.
        /// </summary>
        /// <returns>MemoryToolProgram</returns>
        public static MemoryToolProgram CreateSimpleProgram()
        {
            _log.LogInfo("Program.CreateSimpleProgram()");
            var program = new MemoryToolProgram();
            var programStep = new ProgramStep();
            programStep.ScanRate = MemoryTool.MinScanRate;
            programStep.StartDelay = MemoryTool.MinStartDelay;
            // UpdateStepCount forces the last step to MaxDuration, so this matches that rule.
            programStep.Duration = MemoryTool.MaxDuration;
            programStep.PressureStartMode = ProgramStep.PressureStartModeType.None;
            programStep.PressureThreshold = 0.0;
            programStep.TemperatureThreshold = 0.0;
            program.AddStep(programStep);
            program.Description = "Simple Program";
            program.Author = Environment.UserName;
            program.CreationDate = DateTime.Now;

            return program;
        }


        /// <summary>
        /// Add a Step
        /// </summary>
        /// <param name="step">ProgramStep to insert</param>
        /// <returns>True on success, False if the maximum number of Program Steps limit would be exceeded.</returns>
        public bool AddStep(ProgramStep step)
        {
            _log.LogInfo($"Program.AddStep(step)");
            // Count + 1 is always at least Count, so the step always goes at the end.
            return InsertStep(step, Steps.Count + 1);
        }


        /// <summary>
        /// Add an empty ProgramStep at the end
        /// </summary>
        /// <returns>True on success, False if the maximum number of Program Steps limit would be exceeded.</returns>
        public bool AddStep()
        {
            _log.LogInfo($"Program.AddStep()");
            return AddStep(new ProgramStep());
        }


        /// <summary>
        /// Insert an empty ProgramStep
        /// </summary>
        /// <param name="afterStepNumber">
        /// Number of the step that the new step follows, which is also its zero-based place. Use 0 to
        /// insert a new first step. If the value is outside the existing number of steps, the step
        /// is added to the end.
        /// </param>
        /// <returns>True on success, False if the maximum number of Program Steps limit would be exceeded.</returns>
        public bool InsertStep(int afterStepNumber)
        {
            _log.LogInfo($"Program.InsertStep({afterStepNumber})");
            return InsertStep(new ProgramStep(), afterStepNumber);
        }


        /// <summary>
        /// Insert a ProgramStep
        /// </summary>
        /// <param name="step">ProgramStep to insert</param>
        /// <param name="afterStepNumber">
        /// Number of the step that the new step follows, which is also its zero-based place. Use 0 to
        /// insert a new first step. If the value is outside the existing number of steps, the step
        /// is added to the end.
        /// </param>
        /// <returns>True on success, False if the maximum number of Program Steps limit would be exceeded.</returns>
        public bool InsertStep(ProgramStep step, int afterStepNumber)
        {
            _log.LogInfo($"Program.InsertStep(step,{afterStepNumber})");
            bool success = Steps.Count < MaxStepCount;
            if (success)
            {
                // afterStepNumber works as a zero-based index here. With 3 steps, 1 inserts at
                // position 1 (the second place), and 3 or more appends.
                if (afterStepNumber >= Steps.Count)
                {
                    Steps.Add(step);
                } else if (afterStepNumber <= 0)
                {
                    Steps.Insert(0, step);
                }
                else
                {
                    Steps.Insert(afterStepNumber, step);
                }
                UpdateStepCount();
                IsDirty = true;
            }
            return success;
        }


        /// <summary>
        /// Delete a Step
        /// </summary>
        /// <param name="stepnumber">Step number to delete</param>
        /// <returns>True if successful, false if invalid step number</returns>
        public bool DeleteStep(int stepnumber)
        {
            _log.LogInfo($"Program.DeleteStep({stepnumber})");
            // The last remaining step is never deleted, so a program keeps at least one step.
            bool success = Steps.Count > 1;
            if (success)
            {
                // Numbers are 1-based and anything 1 or below removes the first step. A number
                // above Count removes nothing but still returns true.
                if (stepnumber <= 1)
                {
                    // Delete the first
                    Steps.RemoveAt(0);
                }
                else if (stepnumber <= Steps.Count)
                {
                    Steps.RemoveAt(stepnumber - 1);
                }
                UpdateStepCount();
                IsDirty = true;
            }
            return success;
        }


        /// <summary>
        /// Renumbers steps from 1 and re-hooks change tracking. Removing the handler first keeps
        /// each step from being subscribed twice.
        /// </summary>
        private void UpdateStepCount()
        {
            for (int idx = 0; idx < Steps.Count; idx++)
            {
                Steps[idx].PropertyChanged -= MemoryToolProgram_PropertyChanged;
                Steps[idx].StepNumber = idx + 1;
                Steps[idx].PropertyChanged += MemoryToolProgram_PropertyChanged;
            }
            // Last step is always duration = MaxDuration
            if (Steps.Count > 0)
            {
                // The final step always runs for MaxDuration. The step raises PropertyChanged for
                // this, which can mark the program dirty.
                Steps[Steps.Count - 1].Duration = MemoryTool.MaxDuration;
            }
            OnPropertyChanged(nameof(StepCount));
            OnPropertyChanged(nameof(CanInsert));
        }

        /// <summary>
        /// Any change inside a step marks the whole program dirty.
        /// </summary>
        private void MemoryToolProgram_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        public override string ToString()
        {
            string s = "none";
            if (IsValid)
            {
                if (Description != "")
                {
                    s = Description;
                }
                if (Author != "")
                {
                    s = $"{s}, {Author}";
                }
                // DateTime.Year is never 0, so the date is always appended.
                if (CreationDate.Year != 0)
                {
                    s = $"{s}, {CreationDate.ToString("f")}";
                }
            }
            return s;
        }
    }
}
