// What a caller of the library does: connect to a gauge (the simulated tool, or the serial port named on the
// command line), print its identity and status, program two steps, record a few seconds, download the data into
// a recording, save it as a .qdd file, load it back and print what came back.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenrivel.Logger;
using Lorvarix.MemoryToolLib;
using ToolSimulator;

namespace Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Log files and the saved recording both go into this folder under the system temp
            // path.
            string folder = Path.Combine(Path.GetTempPath(), "MemToolExample");
            Directory.CreateDirectory(folder);
            Logger log = Logger.GetInstance(folder, "example");
            // The recording and program classes get the logger before any of their objects are
            // made.
            MemoryToolRecording.SetLogger(log);
            MemoryToolProgram.SetLogger(log);

            ToolConnection connection;
            if (args.Length > 0)
            {
                // A null connection means no tool answered on the named port, and the example
                // exits with code 1.
                connection = await SerialConnection.CreateFromPortName(log, args[0]);
                if (connection == null)
                {
                    Console.WriteLine("No tool answers on " + args[0]);
                    return 1;
                }
            }
            else
            {
                SimulatedToolConnection simulated = new SimulatedToolConnection(log, new SimulatedTool("1234567", "D23071-100"));
                simulated.Tool.TimeScale = 20;            // a few seconds make a minute of recording
                await simulated.Connect();
                connection = simulated;
            }

            // Identifies the connected tool; a null result also ends the run with code 1.
            MemoryTool tool = await MemoryTool.CreateFromConnectedTool(connection);
            if (tool == null)
            {
                Console.WriteLine("The tool did not identify itself");
                return 1;
            }
            Console.WriteLine("Tool     : {0} (ID {1})", tool.Summary, tool.ID);
            // The status fields printed next are read only after this fetch.
            await tool.FetchDetailedStatus();
            Console.WriteLine("Status   : recording {0}, calibration {1} {2}, jobs started {3}, {4} runs, room for {5} samples, now {6:F2} psi {7:F2} degC",
                tool.IsRecording, tool.Calibration.CalibrationNumber, tool.Calibration.IsValid ? "valid" : "invalid",
                tool.HobbsMeter.TotalJobsStarted, tool.RunRecords.Count(), tool.SampleCapacity, tool.RecentSample.Pressure, tool.RecentSample.Temperature);

            // The last step always runs until the memory is full (MemoryToolProgram sets it).
            MemoryToolProgram program = new MemoryToolProgram { Description = "Example", Author = Environment.UserName, CreationDate = DateTime.Now };
            program.AddStep(new ProgramStep { ScanRate = TimeSpan.FromSeconds(1) });
            program.AddStep(new ProgramStep { ScanRate = TimeSpan.FromSeconds(2), StartDelay = TimeSpan.FromSeconds(5) });
            // Only the first step is given a fixed duration of 20 s; per the comment above, the
            // last step is left to run until memory is full.
            program.Steps[0].Duration = TimeSpan.FromSeconds(20);
            await tool.ReplaceProgram(program, false);
            // The steps are read back from the tool rather than from the local program, so the
            // printout shows what the tool holds. MaxDuration is printed as "as long as memory
            // lasts".
            foreach (ProgramStep step in new MemoryToolProgram(tool).Steps)
            {
                Console.WriteLine("Step {0}   : after {1} s, every {2} s, for {3}", step.StepNumber, step.StartDelay.TotalSeconds, step.ScanRate.TotalSeconds,
                    step.Duration == MemoryTool.MaxDuration ? "as long as memory lasts" : step.Duration.TotalSeconds + " s");
            }

            await tool.StartRecording();
            Console.WriteLine("Recording: {0}", tool.IsRecording);
            // With TimeScale 20, these 3000 ms are about 60 s of tool time.
            await Task.Delay(3000);
            await tool.StopRecording();
            Console.WriteLine("Stopped  : recording {0}, {1} runs, {2} samples on the tool", tool.IsRecording, tool.RunRecords.Count(), tool.TotalSamplesOnTool);

            MemoryToolRecording recording = new MemoryToolRecording(tool);
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            // Both handlers are attached before the transfer starts, so neither outcome can be
            // missed. TrySetResult ignores any second signal.
            tool.DataTransferCompleteEvent += (sender, e) => done.TrySetResult(true);
            tool.DataTransferAbortedEvent += (sender, e) => done.TrySetResult(false);
            Task transfer = tool.TransferSampleData(0, true);
            // The transfer's outcome comes from the events; the task is awaited afterwards so that
            // any exception it holds is still raised.
            bool complete = await done.Task;
            await transfer;
            // A download counts as failed if it was aborted or if the tool disconnected.
            if (!complete || !tool.IsConnected)
            {
                Console.WriteLine("The download did not complete");
                return 1;
            }
            // Usage times 1000 is printed as mAh, so Usage is read as Ah.
            Console.WriteLine("Download : {0} samples, {1} events, {2} battery job(s){3}", recording.TotalSamples, recording.TotalEvents, recording.BatteryJobs.Count,
                string.Concat(recording.BatteryJobs.Select(j => string.Format(" [battery {0}: {1:F3} mAh, {2} samples]", j.SerialNumber, j.Usage * 1000, j.SampleCount))));

            string path = Path.Combine(folder, recording.CreateFileName());
            recording.SerializeToFile(path, true);
            // The file is written before the connection closes, and everything after this comes
            // from the file alone.
            connection.Disconnect();

            // A null result means the file could not be read back, and the exit code is 1.
            MemoryToolRecording loaded = MemoryToolRecording.DeserializeFromFile(path);
            if (loaded == null)
            {
                Console.WriteLine("Could not load " + path);
                return 1;
            }
            Console.WriteLine("Loaded   : {0} ({1} bytes), {2} samples from {3:u}", path, new FileInfo(path).Length, loaded.TotalSamples, loaded.RecordingStartTime);
            // First and Last need at least one sample in the loaded recording.
            Console.WriteLine("  first  : " + Describe(loaded.SampleSequence.First()));
            Console.WriteLine("  last   : " + Describe(loaded.SampleSequence.Last()));
            foreach (MemoryToolEvent evt in loaded.Events)
            {
                Console.WriteLine("  event {0}: {1} at {2}, {3:F2} psi {4:F2} degC", evt.EventNumber, evt.Description, evt.TimeStamp, evt.Pressure, evt.Temperature);
            }
            // Exit code 0 means every stage completed; each failure above returns 1.
            return 0;
        }

        /// <summary>
        /// Formats one sample as its timestamp, step and run numbers, and its pressure and
        /// temperature to two decimals.
        /// </summary>
        private static string Describe(DataSample sample)
        {
            return string.Format("{0} step {1} run {2}: {3:F2} psi {4:F2} degC", sample.Timestamp, sample.ProgramStepNumber, sample.RunRecordNumber, sample.Pressure, sample.Temperature);
        }
    }
}
