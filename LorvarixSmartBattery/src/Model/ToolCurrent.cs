/*
 * Entity mapped to ToolCurrents and keyed on ID: one Current and Temperature for a PwbPartNumber
 * at a given ScanRate.
 */
using System;

namespace Lorvarix.SmartBattery.Model
{
  public class ToolCurrent
  {
    public int      ID // primary key
    { 
      get; 
      set;
    }	
    public string PwbPartNumber // unique lookup value
    { 
      get; 
      set;
    }
    public TimeSpan ScanRate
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
