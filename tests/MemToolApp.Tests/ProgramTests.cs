/*
 * Tests memory tool programs. It builds a program from CreateSimpleProgram, edits its steps, and
 * saves and reloads it while tracking the dirty flag. It also checks the scan-rate and duration
 * rules that decide IsValid. Before each test the constructor creates a temporary folder for
 * program files and calls ToolSession.SetLoggers.
 */
using System;
using System.IO;
using System.Linq;
using Lorvarix.MemoryToolLib;
using Xunit;

namespace MemToolApp.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ProgramTests_" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
            ToolSession.SetLoggers();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProgramFileIsCreatedEditedSavedAndLoaded()
        {
            MemoryToolProgram program = MemoryToolProgram.CreateSimpleProgram();
            // The simple program starts with exactly one step, numbered 1.
            Assert.Equal(1, program.Steps.Single().StepNumber);
            Assert.True(program.AddStep(new ProgramStep { ScanRate = MemoryTool.MSecScanRate, Duration = TimeSpan.FromMinutes(5) }));
            // Worked trace: AddStep makes steps 1 and 2. InsertStep at 1 places the 10 s step
            // second, giving three. DeleteStep(3) then removes the step numbered 3, the one added
            // by AddStep. Steps[0] and Steps[1] are the simple step and the inserted one.
            Assert.True(program.InsertStep(new ProgramStep { ScanRate = TimeSpan.FromSeconds(10), StartDelay = TimeSpan.FromHours(1) }, 1));
            program.Steps[0].Duration = TimeSpan.FromHours(2);
            program.Steps[1].PressureTemperatureRatio = ProgramStep.PressureTemperatureRatioType.Ratio_5to1;
            Assert.True(program.DeleteStep(3));
            program.Description = "Build-up test";
            // Editing steps or the description marks the program dirty. SaveToFile clears the
            // flag, and a program read from file starts clean.
            Assert.True(program.IsDirty);

            string path = Path.Combine(dir, "buildup.prg");
            Assert.True(program.SaveToFile(path));
            Assert.False(program.IsDirty);
            MemoryToolProgram loaded = MemoryToolProgram.ReadFromFile(path);

            Assert.False(loaded.IsDirty);
            Assert.True(loaded.IsValid);
            Assert.Equal(("Build-up test", program.Author, program.StartMode), (loaded.Description, loaded.Author, loaded.StartMode));
            Assert.Equal(new[] { 1, 2 }, loaded.Steps.Select(s => s.StepNumber));
            // The 10 s step was given no duration and reads back with MemoryTool.MaxDuration.
            Assert.Equal(new[] { (TimeSpan.FromSeconds(1), TimeSpan.Zero, TimeSpan.FromHours(2), ProgramStep.PressureTemperatureRatioType.Both),
                                 (TimeSpan.FromSeconds(10), TimeSpan.FromHours(1), MemoryTool.MaxDuration, ProgramStep.PressureTemperatureRatioType.Ratio_5to1) },
                loaded.Steps.Select(s => (s.ScanRate, s.StartDelay, s.Duration, s.PressureTemperatureRatio)));
            // Reading a file that doesn't exist returns null rather than throwing.
            Assert.Null(MemoryToolProgram.ReadFromFile(Path.Combine(dir, "missing.prg")));
        }

        [Fact]
        public void ScanRateAndDurationRulesDecideValidity()
        {
            MemoryToolProgram program = new MemoryToolProgram();
            // A program with no steps is invalid.
            Assert.False(program.IsValid);
            program.AddStep(new ProgramStep { ScanRate = TimeSpan.FromMilliseconds(500) });
            // A 500 ms scan rate makes the step invalid. Changing it to 1 s, with no duration set,
            // makes it valid.
            Assert.False(program.IsValid);
            program.Steps[0].ScanRate = TimeSpan.FromSeconds(1);
            Assert.True(program.IsValid);
            program.InsertStep(0);                         // a new step has no duration yet
            Assert.False(program.IsValid);
        }
    }
}
