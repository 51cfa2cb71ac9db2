/*
 * Entity mapped to BatterySpecifications and keyed on ID; it holds one part number's ratings as
 * doubles, with Cells and SelfDischargeModel as free text that no declared relation links to other
 * tables.
 */
using System;

namespace Lorvarix.SmartBattery.Model
{
  public class BatterySpecification
  {
    public int      ID // primary key
    { 
      get; 
      set;
    }	
    public string PartNumber // unique lookup value
    { 
      get; 
      set;
    }
    public string Type
    { 
      get; 
      set;
    }
    public double Voltage
    { 
      get; 
      set;
    }
    public double MaxTemperature
    { 
      get; 
      set;
    }
    public double Capacity
    { 
      get; 
      set;
    }
    public string Cells
    { 
      get; 
      set;
    }
    public string SelfDischargeModel
    { 
      get; 
      set;
    }
  }
}
