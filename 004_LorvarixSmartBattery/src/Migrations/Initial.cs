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
		/// Up and Down are empty, so applying or reverting this migration changes no tables.
		/// </summary>
		protected override void Up(MigrationBuilder migrationBuilder)
		{
		}

		protected override void Down(MigrationBuilder migrationBuilder)
		{
		}

		/// <summary>
		/// The snapshot holds only annotations and no entities, so the next migration is compared
		/// against an empty model.
		/// </summary>
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			modelBuilder
				.HasAnnotation("ChangeDetector.SkipDetectChanges", "true")
				.HasAnnotation("ProductVersion", "2.2.1-servicing-10028");
		}
	}
}
