using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Lorvarix.SmartBattery;

namespace Lorvarix.SmartBattery.Migrations
{
    [DbContext(typeof(BatteryDbContext))]
    [Migration("20190120175520_V1_27_1")]
    partial class V1_27_1
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "2.2.1-servicing-10028");

            modelBuilder.Entity("Lorvarix.SmartBattery.Model.Battery", b =>
                {
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("DateFirstUsed");

                    b.Property<DateTime>("DateOfManufacture");

                    b.Property<bool>("Hidden");

                    b.Property<string>("PartNumber");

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

                    b.Property<TimeSpan>("ScanRate");

                    b.Property<double>("Temperature");

                    b.HasKey("ID");

                    b.ToTable("ToolCurrents");
                });
#pragma warning restore 612, 618
        }
    }
}
