/*
 * Plain row of one battery's identity, readings, capacity figures, dates and job count; every
 * member is a settable auto-property with no logic or validation.
 */
using System;
using Lorvarix.RepositoryLib;

namespace MemToolApp.ViewModel
{
    public class BatteryViewRow
    {
        public string SerialNumber { get; set; }
        public string Type {  get; set; }
        public double Voltage {  get; set; }
        public double MaxTemperature {  get; set; }
        public double CapacityRemaining {  get; set; }
        public int CapacityPercent { get; set; }
        public string CapacityRemainingString { get; set; }
        public DateTime DateFirstUsed {  get; set; }
        public DateTime DateOfManufacture { get; set; }
        public int JobCount { get; set; }
    }
}
