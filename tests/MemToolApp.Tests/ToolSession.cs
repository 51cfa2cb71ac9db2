using System;
using System.IO;
using System.Threading.Tasks;
using Fenrivel.Logger;
using Lorvarix.MemoryToolLib;
using ToolSimulator;

namespace MemToolApp.Tests
{
    /// <summary>
    /// Joins 002 to the simulated gauge as the program does: loggers first, then connect, program, record, download.
    /// The simulated clock runs 1000 times faster than real time.
    /// </summary>
    internal static class ToolSession
    {
        public static readonly Logger Log = Logger.GetInstance(Path.Combine(Path.GetTempPath(), "MemToolTests_logs"), "tests");

        public static void SetLoggers()
        {
            MemoryToolRecording.SetLogger(Log);
            MemoryToolProgram.SetLogger(Log);
        }

        public static SimulatedTool NewGauge(string serialNumber)
        {
            return new SimulatedTool(serialNumber, "D23071-100") { TimeScale = 1000 };
        }

        public static async Task<MemoryTool> Connect(SimulatedTool gauge)
        {
            SetLoggers();
            SimulatedToolConnection connection = new SimulatedToolConnection(Log, gauge);
            await connection.Connect();
            MemoryTool tool = await MemoryTool.CreateFromConnectedTool(connection);
            await tool.FetchDetailedStatus();
            return tool;
        }

        /// <summary>Step 1: every second for 10 s; step 2: 5 s later, every 2 s until stopped.</summary>
        public static MemoryToolProgram TwoSteps()
        {
            SetLoggers();
            MemoryToolProgram program = new MemoryToolProgram();
            program.AddStep(new ProgramStep { ScanRate = TimeSpan.FromSeconds(1) });
            program.AddStep(new ProgramStep { ScanRate = TimeSpan.FromSeconds(2), StartDelay = TimeSpan.FromSeconds(5) });
            program.Steps[0].Duration = TimeSpan.FromSeconds(10);
            return program;
        }

        /// <summary>Programs and starts the gauge, lets it record about a minute of its time, and stops it.</summary>
        public static async Task<MemoryTool> Recorded(SimulatedTool gauge)
        {
            MemoryTool tool = await Connect(gauge);
            await tool.ReplaceProgram(TwoSteps(), true);
            await Task.Delay(60);
            await tool.StopRecording();
            return tool;
        }

        public static async Task<MemoryToolRecording> Downloaded(MemoryTool tool)
        {
            MemoryToolRecording recording = new MemoryToolRecording(tool);
            await tool.TransferSampleData(0, true);
            return recording;
        }
    }
}
