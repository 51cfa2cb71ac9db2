/*
 * Tests that connect a MemoryTool to a simulated gauge from ToolSession.NewGauge, run one
 * operation and check the tool's state afterwards. Each test builds its own gauge with its own
 * serial number, so no state is shared between tests. Some tests change the gauge itself, by
 * logging an error, corrupting CRCs or going silent, to check how the tool handles faults.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvarix.MemoryToolLib;
using ToolSimulator;
using Xunit;

namespace MemToolApp.Tests
{
    public class MemoryToolTests
    {
        [Fact]
        public async Task ConnectReadsIdentityAndStatus()
        {
            MemoryTool tool = await ToolSession.Connect(ToolSession.NewGauge("SN4711"));

            Assert.Equal(4711, tool.ID);
            Assert.Equal("SN4711", tool.SerialNumber);
            Assert.Equal("D23071-100", tool.PartNumber);
            Assert.Equal(MemoryTool.MemoryToolType.Quartz, tool.ToolType);
            Assert.Equal("Gen 2", tool.ToolGen);
            Assert.Equal("01.06.00", tool.FWVersion.ToCanonicalString());
            Assert.False(tool.IsRecording);
            Assert.False(tool.InvalidData);
            Assert.True(tool.Calibration.IsValid);
            Assert.Empty(tool.RunRecords);
            // Integer division: 0x100000 is 1048576, and 1048576 / 6 gives an expected capacity of
            // 174762.
            Assert.Equal(0x100000 / 6, tool.SampleCapacity);
            // The live sample is checked against a range, not an exact value.
            Assert.InRange(tool.RecentSample.Pressure, 14, 3020);
            Assert.InRange(tool.RecentSample.Temperature, 24, 86);
        }

        [Fact]
        public async Task ProgramIsWrittenAndReadBack()
        {
            MemoryTool tool = await ToolSession.Connect(ToolSession.NewGauge("1001"));
            MemoryToolProgram program = ToolSession.TwoSteps();
            program.StartMode = ProgramStep.PressureStartModeType.Trigger;
            program.PressureThreshold = 250;
            program.Steps[1].PressureTemperatureRatio = ProgramStep.PressureTemperatureRatioType.Ratio_3to1;

            // The one-second margins on each side allow for clock resolution when
            // RecordingStartTime is compared.
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            await tool.ReplaceProgram(program, false);
            // Reads back through the MemoryToolProgram(MemoryTool) constructor, which copies the
            // tool's global step settings and clones each of its program steps.
            MemoryToolProgram read = new MemoryToolProgram(tool);

            Assert.True(tool.IsConnected);
            Assert.False(tool.IsRecording);
            Assert.Equal(ProgramStep.PressureStartModeType.Trigger, read.StartMode);
            Assert.Equal(250, read.PressureThreshold);
            // That constructor renumbers the steps from 1, so two steps read back as 1 and 2.
            Assert.Equal(new[] { 1, 2 }, read.Steps.Select(s => s.StepNumber));
            // Tuples are compared in order, so step order and each listed value must match. Both
            // programs have the last step's Duration forced to MaxDuration.
            Assert.Equal(program.Steps.Select(s => (s.ScanRate, s.StartDelay, s.Duration, s.PressureTemperatureRatio)),
                read.Steps.Select(s => (s.ScanRate, s.StartDelay, s.Duration, s.PressureTemperatureRatio)));
            // The test expects writing the program to count as one started job.
            Assert.Equal(1, tool.HobbsMeter.TotalJobsStarted);
            Assert.InRange(tool.RecordingStartTime, before, DateTime.UtcNow.AddSeconds(1));
        }

        [Fact]
        public async Task CalibrationIsWrittenAndReadBack()
        {
            MemoryTool tool = await ToolSession.Connect(ToolSession.NewGauge("1002"));
            MemoryStream image = new MemoryStream();
            CalibrationFile.SerializeToMT(tool.Calibration.File, image);
            CalibrationFile file = CalibrationFile.FromBytes(image.ToArray());
            // These three bytes are expected to read back as the text "001234".
            file.CalibrationNumber = new byte[] { 0x00, 0x12, 0x34 };
            file.CalibrationData[0].Zero -= 1;             // reads 1 psi lower

            // The raw pair is fixed, so only the calibration change can move the result.
            double before = tool.Calibration.calculatePressure(1500000, 2030000);
            await tool.ReplaceCalibration(file);
            // The status is fetched again so that Calibration reflects what was written.
            await tool.FetchDetailedStatus();

            Assert.True(tool.Calibration.IsValid);
            Assert.Equal("001234", tool.Calibration.CalibrationNumber);
            // Compared to 6 decimal places: lowering Zero by 1 should lower the pressure by
            // exactly 1.
            Assert.Equal(before - 1, tool.Calibration.calculatePressure(1500000, 2030000), 6);
        }

        [Fact]
        public async Task RecordingStartsAndStops()
        {
            MemoryTool tool = await ToolSession.Connect(ToolSession.NewGauge("1003"));
            await tool.ReplaceProgram(ToolSession.TwoSteps(), false);
            await tool.StartRecording();
            Assert.True(tool.IsRecording);

            // After the wait, the first record should be done and the second, still running,
            // should be ended by StopRecording.
            await Task.Delay(60);
            await tool.StopRecording();

            Assert.False(tool.IsRecording);
            Assert.Equal(2, tool.RunRecords.Count());
            RunRecord first = tool.RunRecords.First(), second = tool.RunRecords.Last();
            Assert.True(first.Done && !first.Stopped);
            Assert.True(second.Stopped);
            Assert.Equal(tool.TotalSamplesOnTool, tool.NewSamplesOnTool);
            Assert.False(tool.Synchronized);
        }

        [Fact]
        public async Task ErrorLogIsErased()
        {
            SimulatedTool gauge = ToolSession.NewGauge("1004");
            gauge.LogError(MemoryToolErrorCode.Quartz_Read_Failure);
            MemoryTool tool = await ToolSession.Connect(gauge);
            // The recording is built from the connected tool and exposes the error log logged on
            // the gauge.
            MemoryToolRecording recording = new MemoryToolRecording(tool);
            Assert.Equal(MemoryToolErrorCode.Quartz_Read_Failure, recording.ErrorLog.Single().ErrorCode);

            await tool.EraseErrorLog();

            Assert.False(new MemoryToolRecording(tool).HasErrors);
        }

        [Fact]
        public async Task BlockWithWrongCrcIsReadAgainAndTooManyCloseTheLink()
        {
            SimulatedTool gauge = ToolSession.NewGauge("1005");
            MemoryTool tool = await ToolSession.Connect(gauge);

            // With 3 corrupt blocks the status reads still succeed, but with 10 the link closes.
            gauge.CorruptCrcCount = 3;
            await tool.FetchDetailedStatus();
            Assert.True(tool.IsConnected);
            Assert.Equal("1005", tool.SerialNumber);
            Assert.True(tool.Calibration.IsValid);

            gauge.CorruptCrcCount = 10;
            await tool.FetchDetailedStatus();
            Assert.False(tool.IsConnected);
        }

        [Fact]
        public async Task ToolThatStopsAnsweringClosesTheLink()
        {
            SimulatedTool gauge = ToolSession.NewGauge("1006");
            MemoryTool tool = await ToolSession.Connect(gauge);
            bool told = false;
            // The |= keeps told true once an IsConnected notification has been seen, even if other
            // properties change later.
            tool.PropertyChanged += (sender, e) => told |= e.PropertyName == nameof(MemoryTool.IsConnected);

            gauge.Unresponsive = true;
            await tool.FetchDetailedStatus();

            Assert.False(tool.IsConnected);
            Assert.True(told);
        }
    }
}
