/*
 * Maps the five model classes onto an SQLite database named in the application's configuration;
 * the context sets itself up in OnConfiguring, so no options are passed in, and OnModelCreating
 * keys each entity on ID.
 */
using System.Configuration;
using Microsoft.EntityFrameworkCore;
using Lorvarix.SmartBattery.Model;

namespace Lorvarix.SmartBattery
{
  public class BatteryDbContext : DbContext
  {
    public DbSet< Battery > Batteries { get; set; }
    public DbSet< BatterySpecification > BatterySpecifications { get; set; }
    public DbSet< Job > Jobs { get; set; }
    public DbSet< BatterySelfDischarge > BatterySelfDischarges { get; set; }
    public DbSet< ToolCurrent > ToolCurrents { get; set; }
    public BatteryDbContext(): base()
    {
      // intentionally empty.
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The SQLite native provider has to be initialised before UseSqlite opens any connection.
        SQLitePCL.Batteries_V2.Init();
				// If there is no BatteryDatabase entry, the indexer returns null and this line
				// throws.
				string _connectionString = ConfigurationManager.ConnectionStrings[ "BatteryDatabase" ].ConnectionString;
        optionsBuilder.UseSqlite( _connectionString );
    }
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      base.OnModelCreating(modelBuilder);
      modelBuilder.Entity< Battery >( ).HasKey(c => c.ID);
      modelBuilder.Entity< BatterySpecification >( ).HasKey(c => c.ID);
      modelBuilder.Entity< Job >( ).HasKey(c => c.ID);
      modelBuilder.Entity< BatterySelfDischarge >( ).HasKey(c => c.ID);
      modelBuilder.Entity< ToolCurrent >( ).HasKey(c => c.ID);
    }
  }
}
