/*
 * Opens a named serial port at the shared baud rate, then pings the tool before marking the
 * connection open and starting a once-a-second keep-alive job. CreateFromPortName wraps
 * construction and Connect, and returns null instead of throwing when either fails. Read and Write
 * run the blocking SerialPort calls on the thread pool so the awaited command exchanges in
 * ToolConnection can use them. Disconnect, Dispose and the finalizer all release the port, and Key
 * and GetKey both return the port name.
 */
using Fenrivel.Logger;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;

namespace Lorvarix.MemoryToolLib
{
    public class SerialConnection : ToolConnection
    {
        #region Static

        /// <summary>
        /// Failure to open the port in the constructor or a failed ping in Connect is logged with
        /// its stack trace, and any partly built connection is disposed, so the caller gets null
        /// rather than an exception.
        /// </summary>
        public static async Task<SerialConnection> CreateFromPortName(ILogger logger, string portName)
        {
            SerialConnection connection = null;

            try
            {
                connection = new SerialConnection(logger, portName);
                await connection.Connect();

                // Guards against handing back a connection that is not marked open.
                if (!connection.IsOpen)
                {
                    connection = null;
                }
            }
            catch (Exception ex)
            {
                logger.LogEx(ex, "Exception creating SerialConnection from port " + portName, stackTrace: true);
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }

            return connection;
        }

        /// <summary>
        /// Returns the same string as Key, so a port's key can be computed without opening the
        /// port.
        /// </summary>
        public static string GetKey(string portName)
        {
            return portName;
        }

        #endregion

        #region Member data
        public SerialPort _port;
        public string PortName { get; protected set; }
        #endregion

        #region Destructors & Disposal
        /// <summary>
        /// The finalizer passes false, but the base Dispose(bool) still calls Disconnect and so
        /// still closes the port.
        /// </summary>
        ~SerialConnection()
        {
            Dispose(false);
        }
        #endregion

        #region ITransfer interface
        /// <summary>
        /// The first SerialPort.Read waits up to timeout_ms for at least one byte. The loop keeps
        /// filling the buffer until numBytes arrive or the stopwatch passes timeout_ms. For
        /// example, with numBytes 10 and a first read of 4, the next call asks for 6 bytes at
        /// offset 4. Each call can wait the full timeout, so the total can exceed timeout_ms.
        /// </summary>
        public override async Task<int> Read(byte[] buffer, uint numBytes, uint timeout_ms)
        {
            int numBytesRead = 0;

            await Task.Run(() =>
            {
                Stopwatch timeout = Stopwatch.StartNew();

                _port.ReadTimeout = (int)timeout_ms;
                _port.BaseStream.ReadTimeout = (int)timeout_ms;
                numBytesRead = _port.Read(buffer, 0, (int)numBytes);
                while (numBytesRead < numBytes && (timeout.ElapsedMilliseconds <= timeout_ms))
                {
                    int numBytesRemaining = (int)numBytes - numBytesRead;
                    numBytesRead += _port.Read(buffer, numBytesRead, numBytesRemaining);
                }
            });

            return numBytesRead;
        }

        /// <summary>
        /// Returns numBytes without checking, because SerialPort.Write either sends the whole range
        /// or throws, here after the 100 ms write timeout.
        /// </summary>
        public override async Task<int> Write(byte[] buffer, uint numBytes)
        {
            await Task.Run(() =>
            {
                _port.Write(buffer, 0, (int)numBytes);
            });

            return (int)numBytes;
        }
        #endregion

        #region ToolConnection abstract/virtual Methods
        /// <summary>
        /// The finally block clears IsOpen, which raises PropertyChanged, even if Close or Dispose
        /// throws.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (_port != null)
                {
                    if (_port.IsOpen)
                    {
                        _port.Close();
                        _port.Dispose();
                    }

                    _port = null;
                }
            }
            finally
            {
                IsOpen = false;
            }
        }

        public override string Key
        {
            get { return PortName; }
        }
        #endregion

        #region SerialConnection methods
        public SerialConnection(ILogger logger, string portName)
            : base(logger)
        {
            try
            {
                PortName = portName;
                _port = new SerialPort(portName);
                // The baud rate and write timeouts are applied after Open. The base stream gets
                // the same 100 ms write timeout as the port.
                _port.Open();
                _port.BaudRate = SerialConnection._baudRate;
                _port.WriteTimeout = 100;
                _port.BaseStream.WriteTimeout = 100;
            }
            catch (Exception ex)
            {
                // An opened port is closed and disposed before the exception is rethrown, so a
                // failed constructor does not leave the port held.
                if (_port != null)
                {
                    if (_port.IsOpen)
                    {
                        _port.Close();
                        _port.Dispose();
                    }
                    _port = null;
                }
                throw ex;
            }
        }

        /// <summary>
        /// The ping gets 2 attempts. If it fails, ExecuteCommand disconnects and throws, so IsOpen
        /// stays false. StartPingJob is not awaited, so Connect returns while the job keeps
        /// running.
        /// </summary>
        public async Task Connect()
        {
            await ExecuteCommand(new ToolMessage(MessageType.Ping), 2);
            IsOpen = true;
            StartPingJob(TimeSpan.FromSeconds(1.0));
        }
        #endregion
    }
}
