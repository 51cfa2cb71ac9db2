// Stand-in for the serial link to the memory tool (the downhole gauge, a device): a ToolConnection whose Write and
// Read feed the in-process SimulatedTool instead of a port.
using System;
using System.Threading.Tasks;
using Fenrivel.Logger;
using Lorvarix.MemoryToolLib;

namespace ToolSimulator
{
    public class SimulatedToolConnection : ToolConnection
    {
        private bool _disconnected;

        public SimulatedTool Tool { get; private set; }

        public SimulatedToolConnection(ILogger logger, SimulatedTool tool)
            : base(logger)
        {
            Tool = tool;
        }

        /// <summary>
        /// As SerialConnection.Connect: open once the ping is answered (throws when it is not).
        /// </summary>
        public async Task Connect()
        {
            _disconnected = false;
            await ExecuteCommand(new ToolMessage(MessageType.Ping), 2);
            IsOpen = true;
        }

        public override Task<int> Write(byte[] buffer, uint numBytes)
        {
            if (_disconnected)
            {
                throw new InvalidOperationException("The simulated link is closed.");
            }
            Tool.Receive(buffer, (int)numBytes);
            return Task.FromResult((int)numBytes);
        }

        /// <summary>
        /// The tool answers as soon as a request is complete, so a short read only waits out the timeout. Each read
        /// yields, as a port read does, so a caller can act (e.g. abort a download) while an exchange runs.
        /// </summary>
        public override async Task<int> Read(byte[] buffer, uint numBytes, uint timeout_ms)
        {
            await Task.Yield();
            int read = Tool.Take(buffer, 0, (int)numBytes);
            if (read < numBytes)
            {
                await Task.Delay((int)timeout_ms);
                read += Tool.Take(buffer, read, (int)numBytes - read);
            }
            return read;
        }

        public override void Disconnect()
        {
            _disconnected = true;
            IsOpen = false;
        }

        public override string Key
        {
            get { return "SIM"; }
        }
    }
}
