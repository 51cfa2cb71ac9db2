using System;


namespace Lorvarix.SmartBattery.Model
{
  /// <summary>
  /// Stored battery identity; the constants give byte positions and lengths of each value in
  /// battery memory.
  /// </summary>
  public class Battery
  {
    // These constants represent the variables actual stored in the NVRAM on the battery.
    public const byte _SMART_BATTERY_SN_MAX_LEN            = 16;		// maximum serial number length, we use 15, but null term?
    /// <summary>
    /// This fits inside the 16-byte serial field.
    /// </summary>
    public const byte _SMART_BATTERY_SN_CURRENT_LEN        = 9;		    // current serial number schema
    public const byte _SMART_BATTERY_DATE_FIRST_USED_LEN   = 4;   // regardless of strings done as integers
    public const byte _SMART_BATTERY_DATE_MFG_LEN          = 4;   // regardless of strings done as integers
    public const byte _SMART_BATTERY_PN_LEN                = 14;  // length 13 char + null term
    /// <summary>
    /// The offsets pack the fields with no gaps, so changing any length shifts every later offset.
    /// </summary>
    public const byte _SMART_BATTERY_FRAM_OFFSET_SN               = 0;
    /// <summary>
    /// The first-used date starts right after the full serial field: 0 + 16 = 16.
    /// </summary>
    public const byte _SMART_BATTERY_FRAM_OFFSET_DATE_FIRST_USED  = 16;
    /// <summary>
    /// The manufacture date follows the first-used date: 16 + 4 = 20.
    /// </summary>
    public const byte _SMART_BATTERY_FRAM_OFFSET_DATE_MFG         = 20;
    /// <summary>
    /// The part number starts right after the manufacture date: 20 + 4 = 24.
    /// </summary>
    public const byte _SMART_BATTERY_FRAM_OFFSET_PN               = 24;

    public const uint DATA_BUFFER_LENGTH = 8192U;

    public int      ID
    { 
      get; 
      set;
    }	
    public string SerialNumber
    { 
      get; 
      set;
    }
    public string PartNumber
    { 
      get; 
      set;
    }
    public DateTime DateOfManufacture
    { 
      get; 
      set;
    }
    public DateTime DateFirstUsed
    { 
      get; 
      set;
    }
    public bool Hidden
    { 
      get; 
      set;
    }
  }
}
