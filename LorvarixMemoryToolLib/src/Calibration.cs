using Newtonsoft.Json;
using ProtoBuf;
using Lorvarix.MemoryToolLib.Utils;
using System;
using System.IO;
using System.Text;

namespace Lorvarix.MemoryToolLib
{
    /// <summary>
    /// A class that encapsulates the concept of a calibration that can be used to calculate pressures and temperatures from 
    /// X-period values collected from the sensor, and find the X-period values that would before temperature and pressure points.
    /// </summary>
    [Serializable, ProtoContract()]
    public class Calibration
    {
        /// <summary>
        /// Always non-null after any constructor: when no valid record is supplied, an empty
        /// CalibrationFile stands in and IsValid stays false.
        /// </summary>
        private CalibrationFile _calFile;
        private bool _IsValid;

        /// <summary>
        /// An embedded class object that encapsulates the encoding of the coefficients of polynomials that define pressure and temperature.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(1)]
        public CalibrationFile File
        {
            get { return this._calFile; }
            protected set { this._calFile = value; }
        }

        [JsonProperty()]
        [ProtoMember(2)]
        public bool IsValid 
        { 
            get => _IsValid; 
            private set 
            { 
                _IsValid = value;
            }
        }

        /// <summary>
        /// Reads one record from the stream's current position; a failed read or checksum leaves
        /// IsValid false and File holding an empty record whose arrays are null.
        /// </summary>
        public Calibration(MemoryStream ms)
        {
            _calFile = CalibrationFile.CreateFromFirmwareEncoding(ms);
            IsValid = _calFile != null;
            if (!IsValid)
            {
                _calFile = new CalibrationFile();
            }
        }

        /// <summary>
        /// A null argument gives an invalid calibration backed by an empty record, so File is never
        /// null.
        /// </summary>
        public Calibration(CalibrationFile calibFile = null)
        {
            _calFile = calibFile;
            IsValid = _calFile != null;
            if (!IsValid)
            {
                _calFile = new CalibrationFile();
            }
        }

        /// <summary>
        /// Leaves IsValid false, its default.
        /// </summary>
        public Calibration()
        {
            _calFile = new CalibrationFile();
        }

        [JsonIgnore()]
        public string FileType
        {
            get
            {
                // Rendered as four uppercase hex digits, e.g. bytes decoding to 0x0301 give
                // "0301".
                return ToolEncoding.DecodeUInt16(File.FileType, 0, true).ToString("X4");
            }
        }

        [JsonIgnore()]
        public string FileVersion
        {
            get
            {
                // The version is stored in sixteenths, so a raw 0x0038 (56) reads as "3.50".
                double d = ToolEncoding.DecodeUInt16(File.FileVersion, 0, true);
                d = d / 16;
                return d.ToString("0.00");
            }
        }

        [JsonIgnore()]
        public string SerialNumber
        {
            get
            {
                if (String.IsNullOrEmpty(File.SerialNumber))
                {
                    return "unknown";
                }
                return File.SerialNumber;
            }
        }

        [JsonIgnore()]
        public string PartNumber
        {
            get
            {
                if (String.IsNullOrEmpty(File.PartNumber))
                {
                    return "unknown";
                }
                return File.PartNumber;
            }
        }

        [JsonIgnore()]
        public string CalibrationNumber
        {
            get
            {
                // Three BCD bytes give at most six decimal digits, padded with leading zeros.
                return ToolEncoding.DecodeBCD(File.CalibrationNumber, 0, 3, true).ToString("000000");
            }
        }

        [JsonIgnore()]
        public DateTime CalibrationDate
        {
            get
            {
                // Bytes 0-1 hold the BCD year, byte 2 the month and byte 3 the day, e.g. 20 20 06
                // 10 gives 2020-06-10.
                int year = ToolEncoding.DecodeBCD(File.CalibrationDate, 0, 2, true);
                int month = ToolEncoding.DecodeBCD(File.CalibrationDate, 2, 1, true);
                int day = ToolEncoding.DecodeBCD(File.CalibrationDate, 3, 1, true);
                // Checking every field before building the date keeps DaysInMonth and the DateTime
                // constructor from throwing on blank or corrupt bytes.
                if (year > 0 && year <= 9999 && month > 0 && month <= 12 && day > 0 && day <= DateTime.DaysInMonth(year, month))
                {
                    return new DateTime(year, month, day);
                }
                // DateTime.MinValue stands for an unreadable or missing date.
                return DateTime.MinValue;
            }
        }

        [JsonIgnore()]
        public uint MinPressure
        {
            get
            {
                return File.MinPressure;
            }
        }

        [JsonIgnore()]
        public uint MaxPressure
        {
            get
            {
                return File.MaxPressure;
            }
        }

        [JsonIgnore()]
        public uint MinTemperature
        {
            get
            {
                // The stored value is signed, so a negative temperature wraps to a large uint
                // here.
                return (uint)File.MinTemperature;
            }
        }

        [JsonIgnore()]
        public uint MaxTemperature
        {
            get
            {
                return (uint)File.MaxTemperature;
            }
        }

        [JsonIgnore()]
        public uint TriggerPressure
        {
            get
            {
                return File.Xp0;
            }
        }

        [JsonIgnore()]
        public uint TriggerTemperature
        {
            get
            {
                return File.Xt0;
            }
        }

        [JsonIgnore()]
        public double MaxPressureError
        {
            get
            {
                // Index 0 is the pressure fit; the null checks give 0 for an empty record.
                return File.CalibrationData?[0]?.MaxError ?? 0;
            }
        }

        [JsonIgnore()]
        public double MaxTemperatureError
        {
            get
            {
                // Index 1 is the temperature fit.
                return File.CalibrationData?[1]?.MaxError ?? 0;
            }
        }

        /// <summary>
        /// Given a sensor's raw X-pressure and X-temperature, this method calculates the pressure in psig using the polynomial with the specified coefficients 
        /// that are defined in the calibration structure.
        /// </summary>
        /// <param name="rawPressure"></param>
        /// <param name="rawTemperature"></param>
        /// <returns></returns>
        public double calculatePressure(double rawPressure, double rawTemperature)
        {
            // _calFile is never null after construction, so the raw value is returned only if a
            // derived class clears it; an empty record makes calc throw on its null
            // CalibrationData.
            if (_calFile != null)
            {
                return calc(rawPressure, rawTemperature, _calFile.CalibrationData[0]);
            }
            return rawPressure;
        }

        /// <summary>
        /// Given a sensor's raw X-temperature and X-temperature value, this method calculates the temperature in degrees Celsius using the polynomial with the 
        /// specified coefficients that are defined in the calibration structure.
        /// </summary>
        /// <param name="rawPressure"></param>
        /// <param name="rawTemperature"></param>
        /// <returns></returns>
        public double calculateTemperature(double rawPressure, double rawTemperature)
        {
            if (_calFile != null)
            {
                return calc(rawPressure, rawTemperature, _calFile.CalibrationData[1]);
            }
            return rawTemperature;
        }

        /// <summary>
        /// Evaluates a 2-D polynomial by nested Horner steps: the outer loop runs over powers of
        /// normalised pressure and the inner over powers of normalised temperature, then Span and
        /// Zero scale the result to engineering units.
        /// </summary>
        private double calc(double rawPressure, double rawTemperature, CalibrationCoefficients cc)
        {
            double P, T;
            // Normalise both raw readings; a zero scale factor gives an infinite or NaN result
            // rather than an exception.
            P = (rawPressure - cc.PressureOffset) / cc.PressureScaleFactor;
            T = (rawTemperature - cc.TemperatureOffset) / cc.TemperatureScaleFactor;
            int Ni = cc.PressureFitOrder;
            int Nj = cc.TemperatureFitOrder;
            // Coefficients are read from the highest index down, so the last stored value
            // multiplies the highest powers of P and T. With orders 2 and 3 this uses 12 values,
            // indices 11 down to 0; the orders must satisfy (Ni+1)*(Nj+1) <= 46 or the array is
            // overrun.
            int ci = (Ni + 1) * (Nj + 1) - 1;
            double Pg = 0;
            for (int i = 0; i <= Ni; i++)
            {
                Pg *= P;
                double Tg = 0;
                for (int j = 0; j <= Nj; j++)
                {
                    Tg *= T;
                    Tg += cc.Coefficients[ci--];
                }
                Pg += Tg;
            }
            Pg *= cc.Span;
            Pg += cc.Zero;
            return Pg;
        }

        /// <summary>
        /// Given a target pressure and temperature, this method uses the calibration coefficients to derive the X-pressure and X-temperature that the sensor would 
        /// produce at that pressure-temperature point.
        /// </summary>
        /// <param name="targetP"></param>
        /// <param name="targetT"></param>
        /// <param name="Xp"></param>
        /// <param name="Xt"></param>
        /// <param name="P"></param>
        /// <param name="T"></param>
        public void findQuartzX(double targetP, double targetT, out double Xp, out double Xt, out double P, out double T)
        {
            // Runs 20 halving steps from the header trigger values.
            findQuartzX(targetP, targetT, 20, File.Xp0, File.Xt0, out Xp, out Xt, out P, out T);
        }

        /// <summary>
        /// Given a target pressure and temperature, this method uses the calibration coefficients to derive the X-pressure and X-temperature that the sensor would 
        /// produce at that pressure-temperature point.
        /// </summary>
        /// <param name="targetP"></param>
        /// <param name="targetT"></param>
        /// <param name="nSteps"></param>
        /// <param name="startXp"></param>
        /// <param name="startXt"></param>
        /// <param name="Xp"></param>
        /// <param name="Xt"></param>
        /// <param name="P"></param>
        /// <param name="T"></param>
        public void findQuartzX(double targetP, double targetT, int nSteps, double startXp, double startXt, 
            out double Xp, out double Xt, out double P, out double T)
        {
            // binary search for a value of Xt where T(Xt, Xp) == targetT
            Xt = startXt;
            Xp = startXp;
            // The first step is half the start value, and each step halves, so the search only
            // reaches roughly 0 to 2*startXt. A zero start value gives no movement.
            double delta_T = startXt / 2;

            P = calculatePressure(Xp, Xt);
            T = calculateTemperature(Xp, Xt);
            // Temperature is solved first with Xp held at startXp; pressure is then solved at that
            // Xt, so cross-sensitivity of temperature to Xp is not corrected afterwards.
            double F_Xt = T - targetT;
            for (int i = 0; i < nSteps; i++)
            {
                P = calculatePressure(Xp, Xt + delta_T);
                T = calculateTemperature(Xp, Xt + delta_T);
                double F_high = T - targetT;
                // A sign change between the current point and Xt+delta means the root lies that
                // way, so step up.
                if (F_Xt * F_high < 0)
                {
                    Xt = Xt + delta_T;
                    F_Xt = F_high;
                }
                else
                {
                    P = calculatePressure(Xp, Xt - delta_T);
                    T = calculateTemperature(Xp, Xt - delta_T);
                    double F_low = T - targetT;

                    // Otherwise step down when that brackets the root or lands closer to the
                    // target; failing both, step up anyway so the search keeps moving.
                    if (F_Xt * F_low < 0 || Math.Abs(F_high) > Math.Abs(F_low))
                    {
                        Xt = Xt - delta_T;
                        F_Xt = F_low;
                    }
                    else
                    {
                        Xt = Xt + delta_T;
                        F_Xt = F_high;
                    }
                }
                // P and T left here are those of the last probe, not of the chosen Xt; the
                // pressure pass recomputes them.
                delta_T /= 2;
            }

            // binary search for a value of Xp where P(Xt, Xp) == targetP
            Xp = startXp;
            // Xp restarts from startXp so the pressure search is independent of the temperature
            // pass.
            double delta_P = startXp / 2;

            P = calculatePressure(Xp, Xt);
            T = calculateTemperature(Xp, Xt);
            double F_Xp = P - targetP;
            for (int i = 0; i < nSteps; i++)
            {
                P = calculatePressure(Xp + delta_P, Xt);
                T = calculateTemperature(Xp + delta_P, Xt);
                double F_high = P - targetP;
                if (F_Xp * F_high < 0)
                {
                    Xp = Xp + delta_P;
                    F_Xp = F_high;
                }
                else
                {
                    P = calculatePressure(Xp - delta_P, Xt);
                    T = calculateTemperature(Xp - delta_P, Xt);
                    double F_low = P - targetP;

                    if (F_Xp * F_low < 0 || Math.Abs(F_high) > Math.Abs(F_low))
                    {
                        Xp = Xp - delta_P;
                        F_Xp = F_low;
                    }
                    else
                    {
                        Xp = Xp + delta_P;
                        F_Xp = F_high;
                    }
                }
                // On exit P and T belong to the last probe point, which can differ from the
                // returned Xp by up to one step.
                delta_P /= 2;
            }
        }

        /// <summary>
        /// Given a target pressure and temperature, this method uses the calibration coefficients to derive the X-pressure and X-temperature that the sensor would 
        /// produce at that pressure-temperature point, but reading the calibration coefficients' trigger values from the file header.
        /// </summary>
        /// <param name="targetP"></param>
        /// <param name="targetT"></param>
        /// <param name="Xp"></param>
        /// <param name="Xt"></param>
        /// <param name="P"></param>
        /// <param name="T"></param>
        public void findPiezoX(double targetP, double targetT, out double Xp, out double Xt, out double P, out double T)
        {
            // Starts the linear step from the header trigger values.
            findPiezoX(targetP, targetT, File.Xp0, File.Xt0, out Xp, out Xt, out P, out T);
        }

        /// <summary>
        /// Given a target pressure and temperature, this method uses the calibration coefficients to derive the X-pressure and X-temperature that the sensor would 
        /// produce at that pressure-temperature point. This method derives a simple two-dimensional tangent plane in a 2D matrix context to get a value 
        /// of X that is closer to the target point than now.
        /// </summary>
        /// <param name="P"></param>
        /// <param name="T"></param>
        /// <param name="Xp0"></param>
        /// <param name="Xt0"></param>
        /// <param name="Xp"></param>
        /// <param name="Xt"></param>
        /// <param name="PEst"></param>
        /// <param name="TEst"></param>
        public void findPiezoX(double P, double T, double Xp0, double Xt0, out double Xp, out double Xt, out double PEst, out double TEst)
        {
            // A single finite-difference step of 100000 raw counts is used for both slopes, so the
            // result is only as good as the fit is linear over that range.
            double deltaX = 100000;

            double P1 = calculatePressure(Xp0, Xt0);
            double T1 = calculateTemperature(Xp0, Xt0);

            double P2 = calculatePressure(Xp0 + deltaX, Xt0);
            double T2 = calculateTemperature(Xp0 + deltaX, Xt0);
            // Despite the names, these are slopes with respect to Xp: dP_dT is dP/dXp and dT_dT is
            // dT/dXp.
            double dP_dT = (P2 - P1) / deltaX;
            double dT_dT = (T2 - T1) / deltaX;

            P2 = calculatePressure(Xp0, Xt0 + deltaX);
            T2 = calculateTemperature(Xp0, Xt0 + deltaX);
            // These are slopes with respect to Xt: dP_dP is dP/dXt and dT_dP is dT/dXt.
            double dP_dP = (P2 - P1) / deltaX;
            double dT_dP = (T2 - T1) / deltaX;

            // now we set up two equations in two unknowns, like an Ax = b ordeal, and solve for dXp and dXt. 
            // Let dP = P - P1, dT = T - T1.
            // dP = dX1*dP_dT + dX2*dP_dP,
            // dT = dX1*dT_dT + dX2*dT_dP
            double dXp = (dP_dP * (T - T1) - dT_dP * (P - P1)) / (dP_dP * dT_dT - dT_dP * dP_dT);
            // Back-substitution divides by dT/dXt, so a temperature that does not change with Xt
            // also gives infinite or NaN outputs.
            double dXt = (T - T1 - dT_dT * dXp) / dT_dP;

            // Only one Newton-style step is taken; PEst and TEst show how near the target it
            // lands.
            Xp = Xp0 + dXp;
            Xt = Xt0 + dXt;

            PEst = calculatePressure(Xp, Xt);
            TEst = calculateTemperature(Xp, Xt);
        }
    }

    /// <summary>
    /// A class that represents the encoding of calibration file, suitable for serialization for communication with a sensor returning its calibration information,
    /// or to be written to a modern (v8) flash file probe, or be written to an (older) v3 microcontroller icon.
    /// </summary>
    [Serializable, ProtoContract()]
    public class CalibrationFile
    {
        /// <summary>
        /// The size of the file in bytes, suitable for dialogs. This is always fixed for Gamma Series sensors.
        /// </summary>
        public static int Size_CalibrationFile = 512;

        /// <summary>
        /// The file type of this encapsulation of a calibration file.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(1)]
        public byte[] FileType;
        /// <summary>
        /// Each field's length is the next field's offset minus its own, so offsets must stay in
        /// ascending layout order.
        /// </summary>
        private static int Offset_FileType = 0;

        /// <summary>
        /// The version number of this calibration file.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(2)]
        public byte[] FileVersion;
        private static int Offset_FileVersion = 2;

        /// <summary>
        /// The sensor's serial number. This is always 10 bytes in ASCII encoding.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(3)]
        public string SerialNumber;
        private static int Offset_SerialNumber = 4;

        /// <summary>
        /// The sensor's part number, e.g. "9100000307-1306-000"
        /// </summary>
        [JsonProperty()]
        [ProtoMember(4)]
        public string PartNumber;
        private static int Offset_PartNumber = 14;

        /// <summary>
        /// The calibration number, a 3-byte BCD encoding.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(5)]
        public byte[] CalibrationNumber;
        private static int Offset_CalibrationNumber = 34;

        /// <summary>
        /// The sensor's calibration date encoded as YYYYMMDD in BCD format. 2020-06-10 would be encoded 0x20200610
        /// </summary>
        [JsonProperty()]
        [ProtoMember(6)]
        public byte[] CalibrationDate;
        private static int Offset_CalibrationDate = 37;

        /// <summary>
        /// The minimum pressure, stored as a 16-bit value.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(7)]
        public ushort MinPressure;
        private static int Offset_MinPressure = 41;

        /// <summary>
        /// The maximum pressure, stored as a 16-bit value.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(8)]
        public ushort MaxPressure;
        private static int Offset_MaxPressure = 43;

        /// <summary>
        /// The minimum temperature, stored as a signed 16-bit value.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(9)]
        public short MinTemperature;
        private static int Offset_MinTemperature = 45;

        /// <summary>
        /// The maximum temperature, stored as a signed 16-bit value.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(10)]
        public short MaxTemperature;
        private static int Offset_MaxTemperature = 47;

        /// <summary>
        /// The sensor's pressure trigger value.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(11)]
        public uint Xp0;
        private static int Offset_Xp0 = 49;

        /// <summary>
        /// The sensor's temperature trigger value.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(12)]
        public uint Xt0;
        private static int Offset_Xt0 = 53;

        /// <summary>
        /// An array of size two containing information about pressure pressure and temperature calibrations the sensor was calibrated against. 
        /// In all Gamma Series sensors, pressure is the zeroth item and temperature is the first item.
        /// Each calibration defines the calibration type, the maximum error (typically %FS), the orders of the polynomial, the calibration units, 
        /// whether this calibration was linearly stepwise or with a higher-fit order, the maximum measurement span, the zero, alternative spans and 
        /// alternative zeroes, and 46 coefficients to solve a two-dimensional polynomial in pressure and temperature.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(13)]
        public CalibrationCoefficients[] CalibrationData;
        /// <summary>
        /// Two CalibrationCoefficients blocks of 223 bytes occupy bytes 57 to 502.
        /// </summary>
        private static int Offset_CalibrationData = 57;

        /// <summary>
        /// A 5-byte array read from the calibration file, but generally of an unknown purpose as to its contents.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(14)]
        public byte[] Reserved;
        private static int Offset_Reserved = 503;

        /// <summary>
        /// A 3-byte array to signal the end of the calibration. 
        /// </summary>
        [JsonProperty()]
        [ProtoMember(15)]
        public byte[] EndOfFile;
        private static int Offset_EndOfFile = 508;

        /// <summary>
        /// The byte Checksum over all the preceding bytes of the file.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(16)]
        public byte CheckSum;
        /// <summary>
        /// Last byte of the record; the checksum covers bytes 0 to 510.
        /// </summary>
        private static int Offset_Checksum = 511;

        public CalibrationFile()
        {
        }

        /// <summary>
        /// A method that takes an in-memory calibration object and outputs the firmware format required to write to flash on a 
        /// Gamma Series sensor's calibration file.
        /// </summary>
        /// <param name="cf">The CalibrationFile object.</param>
        /// <param name="ms">A buffer memory stream that will hold only this calibration file at the end of the method call.</param>
        public static void SerializeToMT(CalibrationFile cf, MemoryStream ms)
        {
            // Fields are written in layout order and the byte arrays must be at least their slot
            // length, since Write throws on shorter arrays.
            ms.Write(cf.FileType, 0, Offset_FileVersion - Offset_FileType);
            ms.Write(cf.FileVersion, 0, Offset_SerialNumber - Offset_FileVersion);
            // Strings must hold at least 10 and 20 ASCII bytes; longer ones are cut to the slot.
            ms.Write(Encoding.ASCII.GetBytes(cf.SerialNumber), 0, Offset_PartNumber - Offset_SerialNumber);
            ms.Write(Encoding.ASCII.GetBytes(cf.PartNumber), 0, Offset_CalibrationNumber - Offset_PartNumber);
            ms.Write(cf.CalibrationNumber, 0, Offset_CalibrationDate - Offset_CalibrationNumber);
            ms.Write(cf.CalibrationDate, 0, Offset_MinPressure - Offset_CalibrationDate);
            // Multi-byte values use the same flag as the decoder, so reading and writing
            // round-trip.
            ms.Write(ToolEncoding.EncodeUInt16(cf.MinPressure, true), 0, 2);
            ms.Write(ToolEncoding.EncodeUInt16(cf.MaxPressure, true), 0, 2);
            ms.Write(ToolEncoding.EncodeInt16(cf.MinTemperature, true), 0, 2);
            ms.Write(ToolEncoding.EncodeInt16(cf.MaxTemperature, true), 0, 2);
            ms.Write(ToolEncoding.EncodeUInt32(cf.Xp0, true), 0, 4);
            ms.Write(ToolEncoding.EncodeUInt32(cf.Xt0, true), 0, 4);
            for (int i = 0; i < 2; i++)
            {
                CalibrationCoefficients.SerializeToMT(cf.CalibrationData[i], ms);
            }
            ms.Write(cf.Reserved, 0, Offset_EndOfFile - Offset_Reserved);
            ms.Write(cf.EndOfFile, 0, Offset_Checksum - Offset_EndOfFile);
            // The checksum is taken over ms.ToArray(), so the stream must be empty at entry;
            // otherwise the first 511 bytes are not this record.
            byte Checksum = CRC.Checksum(ms.ToArray(), 0, CalibrationFile.Size_CalibrationFile - 1);
            // Stores the computed checksum back into the object as well as the stream.
            cf.CheckSum = Checksum;
            ms.WriteByte(cf.CheckSum);
        }

        /// <summary>
        /// A method that converts a memory buffer read from a sensor's flash into a calibration object. It only takes CalibrationFile.Size_CalibrationFile bytes 
        /// from the stream, and validates that the last byte of the calibration file is a valid checksum; otherwise it returns null.
        /// </summary>
        /// <param name="byteStream"></param>
        /// <returns></returns>
        public static CalibrationFile CreateFromFirmwareEncoding(MemoryStream byteStream)
        {
            long start = byteStream.Position;
            byte[] buf = new byte[Size_CalibrationFile];
            try
            {
                // Only the 57 header bytes are read here; the stream is then left at the first
                // coefficient block, which the loop below reads directly.
                byteStream.Read(buf, 0, Offset_CalibrationData);
            }
            catch (Exception)
            {
                return null;
            }
            var cf = new CalibrationFile();
            cf.FileType = new byte[Offset_FileVersion - Offset_FileType];
            Array.Copy(buf, Offset_FileType, cf.FileType, 0, Offset_FileVersion - Offset_FileType);
            cf.FileVersion = new byte[Offset_SerialNumber - Offset_FileVersion];
            Array.Copy(buf, Offset_FileVersion, cf.FileVersion, 0, Offset_SerialNumber - Offset_FileVersion);
            cf.SerialNumber = Encoding.ASCII.GetString(buf, Offset_SerialNumber, Offset_PartNumber - Offset_SerialNumber);
            cf.PartNumber = Encoding.ASCII.GetString(buf, Offset_PartNumber, Offset_CalibrationNumber - Offset_PartNumber);
            cf.CalibrationNumber = new byte[Offset_CalibrationDate - Offset_CalibrationNumber];
            Array.Copy(buf, Offset_CalibrationNumber, cf.CalibrationNumber, 0, Offset_CalibrationDate - Offset_CalibrationNumber);
            cf.CalibrationDate = new byte[Offset_MinPressure - Offset_CalibrationDate];
            Array.Copy(buf, Offset_CalibrationDate, cf.CalibrationDate, 0, Offset_MinPressure - Offset_CalibrationDate);
            cf.MinPressure = ToolEncoding.DecodeUInt16(buf, Offset_MinPressure, true);
            cf.MaxPressure = ToolEncoding.DecodeUInt16(buf, Offset_MaxPressure, true);
            cf.MinTemperature = ToolEncoding.DecodeInt16(buf, Offset_MinTemperature, true);
            cf.MaxTemperature = ToolEncoding.DecodeInt16(buf, Offset_MaxTemperature, true);
            cf.Xp0 = ToolEncoding.DecodeUInt32(buf, Offset_Xp0, true);
            cf.Xt0 = ToolEncoding.DecodeUInt32(buf, Offset_Xt0, true);
            cf.CalibrationData = new CalibrationCoefficients[2];
            for (int i = 0; i < 2; i++)
            {
                // Each call consumes 223 bytes; a failed read there yields a null entry without
                // rejecting the record.
                cf.CalibrationData[i] = CalibrationCoefficients.CreateFromFirmwareEncoding(byteStream);
            }
            try
            {
                // Reads the 9 trailer bytes into offsets 503-511 of buf.
                byteStream.Read(buf, Offset_Reserved, CalibrationFile.Size_CalibrationFile - Offset_Reserved);
            }
            catch (Exception)
            {
                return null;
            }
            cf.Reserved = new byte[Offset_EndOfFile - Offset_Reserved];
            Array.Copy(buf, Offset_Reserved, cf.Reserved, 0, Offset_EndOfFile - Offset_Reserved);
            cf.EndOfFile = new byte[Offset_Checksum - Offset_EndOfFile];
            Array.Copy(buf, Offset_EndOfFile, cf.EndOfFile, 0, Offset_Checksum - Offset_EndOfFile);
            cf.CheckSum = buf[Offset_Checksum];
            //Verify Correct Checksum for CalibrationFile
            byteStream.Position = start;
            byteStream.Read(buf, 0, CalibrationFile.Size_CalibrationFile - 1);
            byteStream.Position = start + CalibrationFile.Size_CalibrationFile;
            // Records with FileType 0xFFFF are rejected even if the checksum matches, since that
            // is the value of erased flash.
            if (CRC.Checksum(buf, 0, CalibrationFile.Size_CalibrationFile - 1) != cf.CheckSum || ((cf.FileType[0] == 0xff) && (cf.FileType[1] == 0xff)))
            {
                return null;
            }
            return cf;
        }

        public static CalibrationFile FromBytes(byte[] bytes)
        {
            //Convert array to calibration file: the class holds arrays and has no fixed native
            //layout, so the bytes are read as the firmware encoding (null on a bad checksum).
            return CreateFromFirmwareEncoding(new MemoryStream(bytes));
        }

        /// <summary>
        /// A handy method to parse an Intel HEX file and derive a calibration file; This was useful for testing when we had 2k bootloader-based microcontroller icons.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static CalibrationFile FromIntelHex(string path)
        {
            string ihx = new StreamReader(path, Encoding.ASCII).ReadToEnd();
            Coshx.IntelHexParser.Serializer mcs = new Coshx.IntelHexParser.Serializer();
            // The parsed image must start with the record, because the decoder rewinds to position
            // 0 for its checksum.
            return CalibrationFile.CreateFromFirmwareEncoding(new MemoryStream(mcs.Deserialize(ihx)));
        }
    }

    public enum CalibrationType
    {
        STEPWISE_LINEAR,
        POLYNOMIAL
    }

    /// <summary>
    /// This class reflects the details of the fitted, digitized calibration from the manufacturing environment. 
    /// It describes metadata related to literally the orders for a two-dimensional polynomial with pressure and 
    /// temperature as independent variables, the coefficients of that polynomial, and the conversions from an 
    /// X-domain count to a physical pressure in say, psig, or temperature in say, deg C.
    /// </summary>
    [Serializable, ProtoContract()]
    public class CalibrationCoefficients
    {
        /// <summary>
        /// The size of the calibration coefficent object. It's used to allocate byte buffers during the manipulation of those objects.
        /// </summary>
        public static int Size_CalibrationCoefficients = 223;

        [JsonProperty()]
        [ProtoMember(1)]
        public CalibrationType CalibrationType;
        private static int Offset_CalibrationType = 0;

        /// <summary>
        /// Held as a double but stored in the record as a 4-byte float, so precision beyond single
        /// is lost on write.
        /// </summary>
        [JsonProperty()]
        [ProtoMember(2)]
        public double MaxError;
        private static int Offset_MaxError = 1;

        [JsonProperty()]
        [ProtoMember(3)]
        public byte PressureFitOrder;
        private static int Offset_PressureFitOrder = 5;

        [JsonProperty()]
        [ProtoMember(4)]
        public byte TemperatureFitOrder;
        private static int Offset_TemperatureFitOrder = 6;

        [JsonProperty()]
        [ProtoMember(5)]
        public int PressureScaleFactor;
        private static int Offset_PressureScaleFactor = 7;

        [JsonProperty()]
        [ProtoMember(6)]
        public int PressureOffset;
        private static int Offset_PressureOffset = 11;

        [JsonProperty()]
        [ProtoMember(7)]
        public int TemperatureScaleFactor;
        private static int Offset_TemperatureScaleFactor = 15;

        [JsonProperty()]
        [ProtoMember(8)]
        public int TemperatureOffset;
        private static int Offset_TemperatureOffset = 19;

        [JsonProperty()]
        [ProtoMember(9)]
        public double Span;
        private static int Offset_Span = 23;

        [JsonProperty()]
        [ProtoMember(10)]
        public double Zero;
        private static int Offset_Zero = 27;

        [JsonProperty()]
        [ProtoMember(11)]
        public double AlternateSpan;
        private static int Offset_AlternateSpan = 31;

        [JsonProperty()]
        [ProtoMember(12)]
        public double AlternateZero;
        private static int Offset_AlternateZero = 35;

        [JsonProperty()]
        [ProtoMember(13)]
        public int[] Coefficients;
        private static int Offset_Coefficients = 39;
        /// <summary>
        /// The record always holds 46 slots; a fit uses the first
        /// (PressureFitOrder+1)*(TemperatureFitOrder+1) of them.
        /// </summary>
        private static int Num_Coefficients = 46;

        public CalibrationCoefficients()
        {
        }

        public static void SerializeToMT(CalibrationCoefficients cc, MemoryStream ms)
        {
            // The enum is written as one byte, so values above 255 would be truncated.
            ms.WriteByte((byte)cc.CalibrationType);
            ms.Write(ToolEncoding.EncodeFloat32(cc.MaxError, true), 0, 4);
            ms.WriteByte(cc.PressureFitOrder);
            ms.WriteByte(cc.TemperatureFitOrder);
            ms.Write(ToolEncoding.EncodeInt32(cc.PressureScaleFactor, true), 0, 4);
            ms.Write(ToolEncoding.EncodeInt32(cc.PressureOffset, true), 0, 4);
            ms.Write(ToolEncoding.EncodeInt32(cc.TemperatureScaleFactor, true), 0, 4);
            ms.Write(ToolEncoding.EncodeInt32(cc.TemperatureOffset, true), 0, 4);
            ms.Write(ToolEncoding.EncodeFloat32(cc.Span, true), 0, 4);
            ms.Write(ToolEncoding.EncodeFloat32(cc.Zero, true), 0, 4);
            ms.Write(ToolEncoding.EncodeFloat32(cc.AlternateSpan, true), 0, 4);
            ms.Write(ToolEncoding.EncodeFloat32(cc.AlternateZero, true), 0, 4);
            // Coefficients must hold at least 46 entries, otherwise the index throws partway and
            // leaves a partial block in the stream.
            for (int i = 0; i < Num_Coefficients; i++)
                ms.Write(ToolEncoding.EncodeInt32(cc.Coefficients[i], true), 0, 4);
        }

        /// <summary>
        /// A method to parse a byte buffer into its components
        /// </summary>
        /// <param name="byteStream"></param>
        /// <returns></returns>
        public static CalibrationCoefficients CreateFromFirmwareEncoding(MemoryStream byteStream)
        {
            byte[] buf = new byte[CalibrationCoefficients.Size_CalibrationCoefficients];
            try
            {
                // A short read is not detected; the unread bytes stay zero and decode as zero
                // fields.
                byteStream.Read(buf, 0, CalibrationCoefficients.Size_CalibrationCoefficients);
            }
            catch (Exception)
            {
                return null;
            }
            var cc = new CalibrationCoefficients();
            // Any byte value casts to the enum, including ones outside STEPWISE_LINEAR and
            // POLYNOMIAL.
            cc.CalibrationType = (CalibrationType)buf[CalibrationCoefficients.Offset_CalibrationType];
            cc.MaxError = ToolEncoding.DecodeFloat32(buf, CalibrationCoefficients.Offset_MaxError, true);
            cc.PressureFitOrder = buf[CalibrationCoefficients.Offset_PressureFitOrder];
            cc.TemperatureFitOrder = buf[CalibrationCoefficients.Offset_TemperatureFitOrder];
            cc.PressureScaleFactor = ToolEncoding.DecodeInt32(buf, CalibrationCoefficients.Offset_PressureScaleFactor, true);
            cc.PressureOffset = ToolEncoding.DecodeInt32(buf, CalibrationCoefficients.Offset_PressureOffset, true);
            cc.TemperatureScaleFactor = ToolEncoding.DecodeInt32(buf, CalibrationCoefficients.Offset_TemperatureScaleFactor, true);
            cc.TemperatureOffset = ToolEncoding.DecodeInt32(buf, CalibrationCoefficients.Offset_TemperatureOffset, true);
            cc.Span = ToolEncoding.DecodeFloat32(buf, CalibrationCoefficients.Offset_Span, true);
            cc.Zero = ToolEncoding.DecodeFloat32(buf, CalibrationCoefficients.Offset_Zero, true);
            cc.AlternateSpan = ToolEncoding.DecodeFloat32(buf, CalibrationCoefficients.Offset_AlternateSpan, true);
            cc.AlternateZero = ToolEncoding.DecodeFloat32(buf, CalibrationCoefficients.Offset_AlternateZero, true);
            cc.Coefficients = new int[CalibrationCoefficients.Num_Coefficients];
            int cindex = Offset_Coefficients;
            for (int i = 0; i < CalibrationCoefficients.Num_Coefficients; i++)
            {
                cc.Coefficients[i] = ToolEncoding.DecodeInt32(buf, cindex, true);
                cindex += 4;
            }
            return cc;
        }
    }
}
