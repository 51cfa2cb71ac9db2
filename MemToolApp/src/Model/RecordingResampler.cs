using Lorvarix.MemoryToolLib;
using System;
using System.Collections.Generic;

namespace MemToolApp.Model
{
    /// <summary>
    /// One row of the two-gauge comparison: a reference sample and the source recording at the
    /// same moment. Pressures are in psiA and temperatures in °C; the deltas are source minus
    /// reference.
    /// </summary>
    public class DualDataSample
    {
        /// <summary>
        /// Time since the start of the reference recording.
        /// </summary>
        public TimeSpan TimeStamp { get; set; }
        public double Pressure1 { get; set; }
        public double Temperature1 { get; set; }
        public double Pressure2 { get; set; }
        public double Temperature2 { get; set; }
        public double DeltaPressure { get { return Pressure2 - Pressure1; } }
        public double DeltaTemperature { get { return Temperature2 - Temperature1; } }
    }

    /// <summary>
    /// Resamples the source recording at the sample times of the reference recording, so the two
    /// gauges can be compared sample by sample. Both are matched on clock time (their
    /// RecordingStartTime plus the sample time stamp), so moving one recording's start time
    /// aligns them.
    /// </summary>
    public class RecordingResampler
    {
        public Recording SourceRecording { get; set; }
        public Recording ReferenceRecording { get; set; }

        /// <summary>
        /// One row per reference sample inside the source recording; the source value is
        /// interpolated linearly between its two samples around that time. The program asks for
        /// matched rows only (includeUnmatched false).
        /// </summary>
        public List<DualDataSample> GetDualSamples(bool includeUnmatched)
        {
            var result = new List<DualDataSample>();
            if ((SourceRecording == null) || (ReferenceRecording == null) || (SourceRecording.SamplesAvailable == 0))
            {
                return result;
            }

            TimeSpan offset = ReferenceRecording.RecordingStartTime - SourceRecording.RecordingStartTime;
            TimeSpan sourceFirst = SourceRecording.GetSample(0).Timestamp;
            TimeSpan sourceLast = SourceRecording.GetSample(SourceRecording.SamplesAvailable - 1).Timestamp;
            int count = ReferenceRecording.SamplesAvailable;
            for (int i = 0; i < count; i++)
            {
                DataSample reference = ReferenceRecording.GetSample(i);
                TimeSpan sourceTime = reference.Timestamp + offset;
                if ((sourceTime < sourceFirst) || (sourceTime > sourceLast)) continue;

                DataSample lower = SourceRecording.GetLowerSample(sourceTime);
                DataSample higher = SourceRecording.GetHigherSample(sourceTime);
                double fraction = (higher.Timestamp > lower.Timestamp) ? (sourceTime - lower.Timestamp).Ticks / (double)(higher.Timestamp - lower.Timestamp).Ticks : 0.0;
                result.Add(new DualDataSample
                {
                    TimeStamp = reference.Timestamp,
                    Pressure1 = reference.Pressure,
                    Temperature1 = reference.Temperature,
                    Pressure2 = lower.Pressure + fraction * (higher.Pressure - lower.Pressure),
                    Temperature2 = lower.Temperature + fraction * (higher.Temperature - lower.Temperature),
                });
            }
            return result;
        }

        /// <summary>
        /// The index of the row nearest to the time stamp, or -1 for no rows. The rows are in time
        /// order.
        /// </summary>
        public static int GetDualSampleIndex(List<DualDataSample> samples, TimeSpan timeStamp)
        {
            if ((samples == null) || (samples.Count == 0)) return -1;
            int lo = 0;
            int hi = samples.Count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (samples[mid].TimeStamp <= timeStamp) lo = mid; else hi = mid;
            }
            return ((timeStamp - samples[lo].TimeStamp) <= (samples[hi].TimeStamp - timeStamp)) ? lo : hi;
        }
    }
}
