/*
 * Looks up a tabulated current for a tool type, temperature and scan rate in two fixed nested
 * tables. One table is for Quartz tools, and the other is used for every other tool type. The
 * outer key is the scan rate and the inner key is the temperature. GetTemperatures and
 * GetScanRates list the keys that GetAverageCurrent accepts. Lookups need an exact key match, with
 * no interpolation between entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvarix.MemoryToolLib
{
    public class MemoryToolCurrent
    {
        /// <summary>
        /// Six scan rates from 100 ms to 30 s, each with the same four temperatures: 25, 75, 125
        /// and 150. GetTemperatures relies on every inner table sharing this one key set.
        /// </summary>
        private static Dictionary<TimeSpan, Dictionary<double, double>> QuartzCurrentByTemperatureByScanRate = new Dictionary<TimeSpan, Dictionary<double, double>>()
        {
            {
                TimeSpan.FromMilliseconds(100), new Dictionary<double, double>()
                {
                    { 25.0, 3.9 },
                    { 75.0, 4.22 },
                    { 125.0, 4.64 },
                    { 150.0, 4.88 }
                }
            },
            {
                TimeSpan.FromSeconds(1.0), new Dictionary<double, double>()
                {
                    { 25.0, 3.71 },
                    { 75.0, 4.04 },
                    { 125.0, 4.47 },
                    { 150.0, 4.73 }
                }
            },
            {
                TimeSpan.FromSeconds(5.0), new Dictionary<double, double>()
                {
                    { 25.0, 1.5 },
                    { 75.0, 1.67 },
                    { 125.0, 1.96 },
                    { 150.0, 2.18 }
                }
            },
            {
                TimeSpan.FromSeconds(10.0), new Dictionary<double, double>()
                {
                    { 25.0, 1.08 },
                    { 75.0, 1.27 },
                    { 125.0, 1.49 },
                    { 150.0, 1.71 }
                }
            },
            {
                TimeSpan.FromSeconds(20.0), new Dictionary<double, double>()
                {
                    { 25.0, 1.08 },
                    { 75.0, 1.27 },
                    { 125.0, 1.47 },
                    { 150.0, 1.71 }
                }
            },
             {
                TimeSpan.FromSeconds(30.0), new Dictionary<double, double>()
                {
                    { 25.0, 1.07 },
                    { 75.0, 1.26 },
                    { 125.0, 1.47 },
                    { 150.0, 1.71 }
                }
            }
         };
        /// <summary>
        /// Holds only three scan rates (100 ms, 1 s and 10 s), so a scan rate such as 5 s is listed
        /// for Quartz but yields NaN here.
        /// </summary>
        private static Dictionary<TimeSpan, Dictionary<double, double>> PiezoCurrentByTemperatureByScanRate = new Dictionary<TimeSpan, Dictionary<double, double>>()
        {
             {
                TimeSpan.FromMilliseconds(100), new Dictionary<double, double>()
                {
                    { 25.0, 7.6 },
                    { 75.0, 7.0 },
                    { 125.0, 10.3 },
                    { 150.0, 9.7 }
                }
            },
            {
                TimeSpan.FromSeconds(1.0), new Dictionary<double, double>()
                {
                    { 25.0, 1.35 },
                    { 75.0, 1.4 },
                    { 125.0, 1.4 },
                    { 150.0, 2.3 }
                }
            },
            {
                TimeSpan.FromSeconds(10.0), new Dictionary<double, double>()
                {
                    { 25.0, 0.76 },
                    { 75.0, 0.8 },
                    { 125.0, 1.2 },
                    { 150.0, 1.6 }
                }
            }
         };


        public static List<double> GetTemperatures(MemoryTool.MemoryToolType toolType)
        {
            List<double> temps;

            // Any tool type other than Quartz falls through to the Piezo table, here and in the
            // other two methods.
            if (toolType == MemoryTool.MemoryToolType.Quartz)
            {
                // Reads the keys of just one inner table. This is valid because every inner table
                // in both maps holds the same four temperatures.
                temps = QuartzCurrentByTemperatureByScanRate.First().Value.Keys.ToList();
            }
            else
            {
                temps = PiezoCurrentByTemperatureByScanRate.First().Value.Keys.ToList();
            }
            return temps;
        }

        public static List<TimeSpan> GetScanRates(MemoryTool.MemoryToolType toolType)
        {
            List<TimeSpan> scanRates;

            if (toolType == MemoryTool.MemoryToolType.Quartz)
            {
                scanRates = QuartzCurrentByTemperatureByScanRate.Keys.ToList();
            }
            else
            {
                scanRates = PiezoCurrentByTemperatureByScanRate.Keys.ToList();
            }
            return scanRates;
        }

        public static double GetAverageCurrent(MemoryTool.MemoryToolType toolType, double temperature, TimeSpan scanRate)
        {
            // NaN is the not-found result. For example, Quartz at 75.0 and 1 s gives 4.04, while
            // 100.0 degrees or a 2 s scan rate gives NaN.
            double current = Double.NaN;

            var table = (toolType == MemoryTool.MemoryToolType.Quartz) ? QuartzCurrentByTemperatureByScanRate : PiezoCurrentByTemperatureByScanRate;
            Dictionary<double, double> byTemperature;
            // TimeSpan keys compare by ticks, so TimeSpan.FromMilliseconds(1000) finds the
            // TimeSpan.FromSeconds(1.0) row.
            if (table.TryGetValue(scanRate, out byTemperature))
            {
                if (!byTemperature.TryGetValue(temperature, out current))
                {
                    // TryGetValue leaves current at 0.0 when the temperature is absent. It is put
                    // back to NaN so a missing entry is not mistaken for a real zero.
                    current = Double.NaN;
                }
            }
            return current;
        }
    }
}
