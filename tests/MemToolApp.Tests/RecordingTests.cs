/*
 * Tests downloading recordings and working on them. ToolSession.NewGauge and Recorded give a tool
 * with recorded data, and Downloaded transfers that data into a MemoryToolRecording. The tests
 * then check samples, events and battery jobs, saving and loading, and resuming a transfer into a
 * saved recording. They also cover event editing, clipping a copy, and aborting a transfer.
 * DownloadTests joins the BatteryDatabase collection because the download writes a job and a
 * battery to the shared database. RecordingTests keeps saved files in its own temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lorvarix.MemoryToolLib;
using Lorvarix.SmartBattery;
using Lorvarix.SmartBattery.Model;
using Xunit;

namespace MemToolApp.Tests
{
    /// <summary>
    /// Saving battery jobs writes to the battery database. This class therefore shares the fixture
    /// that set DataDirectory and runs serially with BatteryRepositoryTests.
    /// </summary>
    [Collection("BatteryDatabase")]
    public class DownloadTests
    {
        [Fact]
        public async Task DownloadFillsTheRecordingAndStoresTheBatteryJob()
        {
            MemoryTool tool = await ToolSession.Recorded(ToolSession.NewGauge("2001"));
            bool completed = false;
            // The handler is attached before the download starts, so the completion event can't be
            // missed.
            tool.DataTransferCompleteEvent += (sender, e) => completed = true;
            MemoryToolRecording recording = await ToolSession.Downloaded(tool);

            Assert.True(completed && recording.Complete);
            Assert.True(tool.Synchronized);
            DataSample[] samples = recording.SampleSequence.ToArray();
            Assert.Equal(tool.TotalSamplesOnTool, samples.Length);
            // Timestamps run 0 to 9 s, then jump to 15 s and 17 s. Samples carry run record
            // numbers 1 and 2 only, so the download spans two runs on one timeline.
            Assert.Equal(Enumerable.Range(0, 10).Select(s => TimeSpan.FromSeconds(s)), samples.Take(10).Select(s => s.Timestamp));
            Assert.Equal(TimeSpan.FromSeconds(15), samples[10].Timestamp);
            Assert.Equal(TimeSpan.FromSeconds(17), samples[11].Timestamp);
            Assert.Equal(new uint[] { 1, 2 }, samples.Select(s => s.RunRecordNumber).Distinct());
            Assert.All(samples, s => Assert.InRange(s.Pressure, 14, 3020));
            // Summary values are compared with the samples themselves, so the recording's minimum
            // and maximum must cover every downloaded sample.
            Assert.Equal(samples.Min(s => s.Pressure), recording.MinRecordedPressure);
            Assert.Equal(samples.Max(s => s.Temperature), recording.MaxRecordedTemperature);

            // Events are two StartRecording and one StopRecording, numbered 1 to 3 in order. The
            // last one carries the last sample's pressure.
            Assert.Equal(new[] { MemoryToolEvent.EventType.StartRecording, MemoryToolEvent.EventType.StartRecording, MemoryToolEvent.EventType.StopRecording },
                recording.Events.Select(e => e.Type));
            Assert.Equal(new[] { 1, 2, 3 }, recording.Events.Select(e => e.EventNumber));
            Assert.Equal(samples.Last().Pressure, recording.Events.Last().Pressure);

            Job job = recording.BatteryJobs.Single();
            Assert.Equal("BT0002001", job.SerialNumber);
            Assert.Equal(samples.Length, job.SampleCount);
            // Worked example: 0.01 Ah used over 2 h is an average of 0.005, inside the range.
            Assert.InRange(job.Usage / job.Duration.TotalHours, 0.001, 0.01);   // Ah: a gauge draws a few mA
            recording.Name = "download_2001";
            // SaveBatteryJobs stores the recording's Name as the job's DataFile, which is why Name
            // is set first.
            recording.SaveBatteryJobs();
            Job stored = new BatteryRepository().Jobs().Single(j => j.SerialNumber == "BT0002001");
            Assert.Equal(("download_2001", "2001", samples.Length), (stored.DataFile, stored.ToolSerialNumber, stored.SampleCount));
            // Saving the job also leaves a battery row for its serial number, with part number and
            // dates filled in.
            Battery battery = new BatteryRepository().Batteries().Single(b => b.SerialNumber == "BT0002001");
            Assert.Equal(("D22457-150", new DateTime(2024, 1, 15), new DateTime(2024, 1, 16)), (battery.PartNumber, battery.DateOfManufacture, battery.DateFirstUsed));
        }
    }

    public class RecordingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "RecordingTests_" + Guid.NewGuid().ToString("N"));

        public RecordingTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static async Task<MemoryToolRecording> Download(string serialNumber)
        {
            // Records and downloads in one call, for tests that don't need the tool afterwards.
            return await ToolSession.Downloaded(await ToolSession.Recorded(ToolSession.NewGauge(serialNumber)));
        }

        [Fact]
        public async Task RecordingIsSavedAndLoaded()
        {
            MemoryToolRecording recording = await Download("3001");
            // The comparisons after the round trip check that these zero values come back
            // unchanged.
            recording.SampleSequence.First().Temperature = 0;   // readings of exactly zero
            recording.Events.First().Depth = 0;
            string path = Path.Combine(dir, recording.CreateFileName());
            recording.SerializeToFile(path);

            MemoryToolRecording loaded = MemoryToolRecording.DeserializeFromFile(path);

            // The loaded Name equals the file name without its extension.
            Assert.Equal(Path.GetFileNameWithoutExtension(path), loaded.Name);
            Assert.True(loaded.Complete);
            Assert.Equal(("3001", recording.RecordingStartTime), (loaded.SerialNumber, loaded.RecordingStartTime));
            Assert.Equal(recording.Hash, loaded.Hash);
            Assert.Equal(recording.SampleSequence.Select(s => (s.Timestamp, s.Pressure, s.Temperature)), loaded.SampleSequence.Select(s => (s.Timestamp, s.Pressure, s.Temperature)));
            Assert.Equal(recording.RawSamples.Select(s => s.PCounts), loaded.RawSamples.Select(s => s.PCounts));
            Assert.Equal(recording.Events.Select(e => (e.EventNumber, e.Type, e.TimeStamp, e.Depth)), loaded.Events.Select(e => (e.EventNumber, e.Type, e.TimeStamp, e.Depth)));
            Assert.Equal(recording.RunRecords.Count(), loaded.RunRecords.Count());
            Assert.True(loaded.Calibration.IsValid);
            // Serializing to the same path a second time throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => recording.SerializeToFile(path));
        }

        [Fact]
        public async Task SavedRecordingTakesTheResumedDownload()
        {
            MemoryTool tool = await ToolSession.Recorded(ToolSession.NewGauge("3002"));
            MemoryToolRecording first = await ToolSession.Downloaded(tool);
            string path = Path.Combine(dir, first.CreateFileName());
            first.SerializeToFile(path);
            // Recording again after a full download leaves the tool unsynchronized. The pause
            // gives the new run time to add samples.
            await tool.StartRecording();                   // recorded again, not reprogrammed
            await Task.Delay(30);
            await tool.StopRecording();
            Assert.False(tool.Synchronized);

            MemoryToolRecording loaded = MemoryToolRecording.DeserializeFromFile(path);
            // The saved recording's ResumeTransfer(tool) result is the starting point passed to
            // TransferSampleData. The new samples end up in loaded, after the ones already saved.
            await tool.TransferSampleData(loaded.ResumeTransfer(tool), false);

            Assert.True(loaded.Complete && tool.Synchronized);
            DataSample[] samples = loaded.SampleSequence.ToArray();
            Assert.Equal(tool.TotalSamplesOnTool, samples.Length);
            // The first TotalSamples entries are unchanged from the first download.
            Assert.Equal(first.SampleSequence.Select(s => (s.Timestamp, s.Pressure)), samples.Take(first.TotalSamples).Select(s => (s.Timestamp, s.Pressure)));
            Assert.Equal(Enumerable.Range(1, tool.RunRecords.Count()).Select(r => (uint)r), samples.Select(s => s.RunRecordNumber).Distinct());
            // Zip pairs each sample with the one before it, so timestamps must strictly increase
            // across every run.
            Assert.All(samples.Skip(1).Zip(samples), pair => Assert.True(pair.First.Timestamp > pair.Second.Timestamp));
            // Each run record's start time appears, in order, as a StartRecording event.
            Assert.Equal(tool.RunRecords.Select(r => r.StartTime), loaded.Events.Where(e => e.Type == MemoryToolEvent.EventType.StartRecording).Select(e => e.TimeStamp));
        }

        [Fact]
        public async Task EventsAreInsertedMovedAndDeleted()
        {
            MemoryToolRecording recording = await Download("3003");
            MemoryToolEvent note = new MemoryToolEvent(TimeSpan.FromSeconds(5));

            // InsertEvent returns the new event's number, here 2. Passing true gives the event the
            // pressure of the sample at 5 s.
            Assert.Equal(2, recording.InsertEvent(note, true));
            Assert.Equal(recording.GetSample(TimeSpan.FromSeconds(5)).Pressure, note.Pressure);

            note.TimeStamp = TimeSpan.FromSeconds(20);     // an edit in the event window moves it
            // Changing TimeStamp after insertion reorders Events. Moved to 20 s, the note becomes
            // number 3 at index 2.
            Assert.Equal(3, note.EventNumber);
            Assert.Same(note, recording.Events[2]);

            // DeleteEvent returns the number the event had. The remaining events are renumbered 1
            // to 3 with no gap.
            Assert.Equal(3, recording.DeleteEvent(note));
            Assert.DoesNotContain(note, recording.Events);
            Assert.Equal(new[] { 1, 2, 3 }, recording.Events.Select(e => e.EventNumber));
        }

        [Fact]
        public async Task ClipKeepsTheRangeAndRenumbersEvents()
        {
            MemoryToolRecording source = await Download("3004");
            source.InsertEvent(new MemoryToolEvent(TimeSpan.FromSeconds(30)), true);
            var sourceSamples = source.SampleSequence.Select(s => s.Timestamp).ToArray();
            var sourceEvents = source.Events.Select(e => (e.EventNumber, e.TimeStamp)).ToArray();
            MemoryToolRecording recording = new MemoryToolRecording(source);     // Save range clips a copy
            DateTime start = recording.RecordingStartTime;
            DataSample[] kept = recording.SampleSequence.Skip(5).Take(20).ToArray();
            TimeSpan last = kept.Last().Timestamp;

            // ClipSampleRange returns the offset cut from the front, here 5 s. Sample and event
            // timestamps drop by that offset, and RecordingStartTime moves forward by it.
            Assert.Equal(TimeSpan.FromSeconds(5), recording.ClipSampleRange(TimeSpan.FromSeconds(5), last));

            Assert.Equal(kept.Length, recording.TotalSamples);
            Assert.Equal(TimeSpan.Zero, recording.SampleSequence.First().Timestamp);
            Assert.Equal(last - TimeSpan.FromSeconds(5), recording.SampleSequence.Last().Timestamp);
            Assert.Equal(start + TimeSpan.FromSeconds(5), recording.RecordingStartTime);
            Assert.Equal(kept.Min(s => s.Pressure), recording.MinRecordedPressure);
            // Only events inside the kept range remain. For example, the one inserted at 30 s now
            // sits at 25 s, and the two are renumbered 1 and 2.
            Assert.Equal(new[] { TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(25) }, recording.Events.Select(e => e.TimeStamp));
            Assert.Equal(new[] { 1, 2 }, recording.Events.Select(e => e.EventNumber));

            recording.DeleteEvent(recording.Events[1]);
            // After deleting the inserted event, the only event left is a StartRecording.
            Assert.Equal(MemoryToolEvent.EventType.StartRecording, recording.Events.Single().Type);
            // Clipping and editing the copy leaves the source's samples and events as they were.
            Assert.Equal(sourceSamples, source.SampleSequence.Select(s => s.Timestamp));
            Assert.Equal(sourceEvents, source.Events.Select(e => (e.EventNumber, e.TimeStamp)));
        }

        [Fact]
        public async Task AbortedDownloadEndsWithoutCompleting()
        {
            MemoryTool tool = await ToolSession.Recorded(ToolSession.NewGauge("3005"));
            MemoryToolRecording recording = new MemoryToolRecording(tool);
            bool aborted = false, completed = false;
            tool.DataTransferAbortedEvent += (sender, e) => aborted = true;
            tool.DataTransferCompleteEvent += (sender, e) => completed = true;

            // The transfer isn't awaited yet, so AbortDataTransfer is called while it is still
            // running.
            Task transfer = tool.TransferSampleData(0, true);
            tool.AbortDataTransfer();
            await transfer;

            Assert.True(aborted);
            // An aborted transfer raises only the aborted event. It leaves the recording
            // incomplete and without battery jobs, and the tool stays connected.
            Assert.False(completed || recording.Complete);
            Assert.False(tool.TransferingData);
            Assert.False(tool.Synchronized);
            Assert.Empty(recording.BatteryJobs);
            Assert.True(tool.IsConnected);
        }
    }
}
