/*
 * Describes the current database model that EF Core compares against when it builds the next
 * migration: five entity types, each with an integer key generated on insert and mapped to its own
 * table. Entities and properties are named by strings, so the snapshot does not depend on the
 * model classes themselves. Its Battery entity already includes the Hidden column that V1_27_1
 * adds.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Lorvarix.SmartBattery;

namespace Lorvarix.SmartBattery.Migrations
{
    /// <summary>
    /// The attribute ties this snapshot to BatteryDbContext, so the migration tooling uses it for
    /// that context.
    /// </summary>
    [DbContext(typeof(BatteryDbContext))]
    class BatteryDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The suppressed warnings 612 and 618 are obsolete-member warnings, and the annotation
            // records which EF Core build wrote the model.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.1-servicing-10028");

            modelBuilder.Entity("Lorvarix.SmartBattery.Model.Battery", b =>
                {
                    // ValueGeneratedOnAdd lets the database assign ID on insert, and the same
                    // pattern keys every entity below.
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("DateFirstUsed");

                    b.Property<DateTime>("DateOfManufacture");

                    b.Property<bool>("Hidden");

                    b.Property<string>("PartNumber");

                    // String properties have no IsRequired call, so by EF convention these columns
                    // accept null.
                    b.Property<string>("SerialNumber");

                    b.HasKey("ID");

                    b.ToTable("Batteries");
                });

            modelBuilder.Entity("Lorvarix.SmartBattery.Model.BatterySelfDischarge", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Current");

                    b.Property<string>("Model");

                    b.Property<double>("Temperature");

                    b.HasKey("ID");

                    b.ToTable("BatterySelfDischarges");
                });

            modelBuilder.Entity("Lorvarix.SmartBattery.Model.BatterySpecification", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Capacity");

                    b.Property<string>("Cells");

                    b.Property<double>("MaxTemperature");

                    b.Property<string>("PartNumber");

                    b.Property<string>("SelfDischargeModel");

                    b.Property<string>("Type");

                    b.Property<double>("Voltage");

                    b.HasKey("ID");

                    b.ToTable("BatterySpecifications");
                });

            modelBuilder.Entity("Lorvarix.SmartBattery.Model.Job", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("DataFile");

                    b.Property<DateTime>("Date");

                    b.Property<TimeSpan>("Duration");

                    // As a nullable double, PeakTemperature is the only value-type column in the
                    // model that accepts null, so a job row can leave it empty.
                    b.Property<double?>("PeakTemperature");

                    b.Property<int>("SampleCount");

                    b.Property<string>("SerialNumber");

                    b.Property<string>("ToolSerialNumber");

                    b.Property<double>("Usage");

                    b.HasKey("ID");

                    b.ToTable("Jobs");
                });

            modelBuilder.Entity("Lorvarix.SmartBattery.Model.ToolCurrent", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Current");

                    b.Property<string>("PwbPartNumber");

                    // ScanRate is stored as a TimeSpan, as is Job.Duration.
                    b.Property<TimeSpan>("ScanRate");

                    b.Property<double>("Temperature");

                    b.HasKey("ID");

                    b.ToTable("ToolCurrents");
                });
#pragma warning restore 612, 618
        }
    }
}
