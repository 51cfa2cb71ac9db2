namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// Members 0 to 11 take implicit sequential values, so inserting a name shifts every later code;
    /// Debug and Appendix are pinned explicitly.
    /// </summary>
    public enum MemoryToolErrorCode
    {
        Watchdog_Timeout,
        I2C_Read_NAK,
        I2C_Read_Timeout,
        I2C_Write_NAK,
        I2C_Write_Timeout,
        SPI_Timeout,
        Quartz_Read_Failure,
        Quartz_Checksum_Error,
        BatteryNotRechargeable,
        BatteryLowAtDeployment,
        TIC_Failure,
        ZeroP1s_Tick_Failure,
        Debug = 0xfd,
        Appendix = 0xfe,
    }

    /// <summary>
    /// Values are implicit and positional from Ping at 0, so reordering or inserting renumbers
    /// every later type.
    /// </summary>
    public enum MessageType
    {
        Ping,
        ER,
        ST,
        PN,
        PS,
        TN,
        TS,
        SR,
        FW,
        HW,
        PR,
        TR,
        PT,
        PX,
        PA,
        BL,
        E0,
        E1,
        E2,
        E3,
        E4,
        E5,
        E6,
        EA,
        ED,
        RZ,
        HO,
        CR,
        IB,
        IC,
        ID
    }
}
