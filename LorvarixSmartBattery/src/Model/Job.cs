/*
 * Entity mapped to Jobs and keyed on ID; it links a job to a battery and a tool only through
 * serial-number strings. PeakTemperature is nullable, so a job can be saved without one.
 */
using System;

namespace Lorvarix.SmartBattery.Model
{
  public class Job
  {
    public int      ID // primary key
    { 
      get; 
      set;
    }	
    public string SerialNumber // unique lookup value
    { 
      get; 
      set;
    }
    public double Usage
    { 
      get; 
      set;
    }
    public double? PeakTemperature
    { 
      get; 
      set;
    }
    public DateTime Date
    { 
      get; 
      set;
    }
    public string DataFile
    { 
      get; 
      set;
    }
    public int SampleCount
    { 
      get; 
      set;
    }
    public TimeSpan Duration
    { 
      get; 
      set;
    }
    public string ToolSerialNumber
    { 
      get; 
      set;
    }
  
  }
}
