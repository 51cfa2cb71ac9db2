/*
 * Builds the SQLite schema that BatteryDbContext maps, with one table per model class. Each table
 * has an auto-incrementing integer ID as its primary key, named PK_ plus the table name. Strings
 * are nullable; numbers, dates and TimeSpans are not, except Jobs.PeakTemperature, which matches
 * the nullable double on Job. The DbContext attribute ties the migration to BatteryDbContext, and
 * the Migration attribute supplies the identifier recorded once it has been applied.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;

namespace Lorvarix.SmartBattery.Migrations
{
	[DbContext(typeof(BatteryDbContext))]
	[Migration("20190115025755_Initial")]
	public class Initial : Migration
	{
		/// <summary>
		/// Creates the five tables; Batteries gets its Hidden column from V1_27_1.
		/// </summary>
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// No unique index is created on SerialNumber or PartNumber, so the database accepts
			// duplicate values.
			migrationBuilder.CreateTable(
				name: "Batteries",
				columns: table => new
				{
					ID = table.Column<int>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					DateFirstUsed = table.Column<DateTime>(nullable: false),
					DateOfManufacture = table.Column<DateTime>(nullable: false),
					PartNumber = table.Column<string>(nullable: true),
					SerialNumber = table.Column<string>(nullable: true)
				},
				constraints: table => table.PrimaryKey("PK_Batteries", x => x.ID));

			// Each row pairs a Model name with one Temperature and Current; several rows may share
			// a Model.
			migrationBuilder.CreateTable(
				name: "BatterySelfDischarges",
				columns: table => new
				{
					ID = table.Column<int>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					Current = table.Column<double>(nullable: false),
					Model = table.Column<string>(nullable: true),
					Temperature = table.Column<double>(nullable: false)
				},
				constraints: table => table.PrimaryKey("PK_BatterySelfDischarges", x => x.ID));

			// SelfDischargeModel is plain text, with no foreign key to BatterySelfDischarges.
			migrationBuilder.CreateTable(
				name: "BatterySpecifications",
				columns: table => new
				{
					ID = table.Column<int>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					Capacity = table.Column<double>(nullable: false),
					Cells = table.Column<string>(nullable: true),
					MaxTemperature = table.Column<double>(nullable: false),
					PartNumber = table.Column<string>(nullable: true),
					SelfDischargeModel = table.Column<string>(nullable: true),
					Type = table.Column<string>(nullable: true),
					Voltage = table.Column<double>(nullable: false)
				},
				constraints: table => table.PrimaryKey("PK_BatterySpecifications", x => x.ID));

			// Jobs refer to batteries and tools only through the SerialNumber and ToolSerialNumber
			// strings; no foreign keys are declared.
			migrationBuilder.CreateTable(
				name: "Jobs",
				columns: table => new
				{
					ID = table.Column<int>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					DataFile = table.Column<string>(nullable: true),
					Date = table.Column<DateTime>(nullable: false),
					Duration = table.Column<TimeSpan>(nullable: false),
					PeakTemperature = table.Column<double>(nullable: true),
					SampleCount = table.Column<int>(nullable: false),
					SerialNumber = table.Column<string>(nullable: true),
					ToolSerialNumber = table.Column<string>(nullable: true),
					Usage = table.Column<double>(nullable: false)
				},
				constraints: table => table.PrimaryKey("PK_Jobs", x => x.ID));

			// Like BatterySelfDischarges, each row pairs a text identifier, PwbPartNumber, with
			// Temperature and Current, plus a ScanRate TimeSpan.
			migrationBuilder.CreateTable(
				name: "ToolCurrents",
				columns: table => new
				{
					ID = table.Column<int>(nullable: false)
						.Annotation("Sqlite:Autoincrement", true),
					Current = table.Column<double>(nullable: false),
					PwbPartNumber = table.Column<string>(nullable: true),
					ScanRate = table.Column<TimeSpan>(nullable: false),
					Temperature = table.Column<double>(nullable: false)
				},
				constraints: table => table.PrimaryKey("PK_ToolCurrents", x => x.ID));
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
		}

		/// <summary>
		/// Only model-level annotations are set here; the target model describes no entity types.
		/// </summary>
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			modelBuilder
				.HasAnnotation("ChangeDetector.SkipDetectChanges", "true")
				.HasAnnotation("ProductVersion", "2.2.1-servicing-10028");
		}
	}
}
