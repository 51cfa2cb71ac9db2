/*
 * Entity for a BatterySelfDischarges row: a Model name with one Temperature and Current pair.
 */
namespace Lorvarix.SmartBattery.Model
{
  public class BatterySelfDischarge
  {
    public int      ID
    { 
      get; 
      set;
    }	
    public string Model
    { 
      get; 
      set;
    }
    public double Temperature
    { 
      get; 
      set;
    }
    public double Current
    { 
      get; 
      set;
    }
  }
}
