/*
 * Contract for battery storage: five kinds of records can be read, but only batteries and jobs can
 * be written.
 */
using System.Collections.Generic;
using Lorvarix.SmartBattery.Model;

namespace Lorvarix.SmartBattery
{
    /// <summary>
    /// Interface to SmartBattery storage.
    /// </summary>
    public interface IBatteryRepository
    {
        IEnumerable<BatterySpecification> BatterySpecifications();
        IEnumerable<Battery> Batteries();
        IEnumerable<Job> Jobs();
        IEnumerable<BatterySelfDischarge> BatterySelfDischarges();
        IEnumerable<ToolCurrent> ToolCurrents();

        void AddBattery(Battery battery);
        void AddBatteries(IEnumerable<Battery> batteries);
        void UpdateBattery(Battery battery);
        /// <summary>
        /// Unlike the other battery writes, deletion takes a serial number instead of a Battery
        /// object.
        /// </summary>
        void DeleteBattery(string serialNumber);
        void AddJob(Job job);
        void AddJobs(IEnumerable<Job> jobs);
    }
}
