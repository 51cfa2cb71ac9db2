/*
 * Manages a request/response link to a memory tool over a byte transport that subclasses supply
 * through Read, Write and Disconnect. Each public operation takes a busy flag via SetBusy, runs
 * ExecuteCommandInternal exchanges and releases the flag in finally; an error disconnects.
 * ExecuteCommandInternal writes a ToolMessage, waits for a reply of the same type with a per-type
 * timeout, and retries with doubling delays. Flash reads seek with PX, pull 256-byte PA blocks
 * checked by CRC16 and fetch a CR checksum of the range, while writes send 32-byte PA chunks. A
 * background ping checks the link after two seconds without a reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvarix.MemoryToolLib.Utils;
using Fenrivel.Logger;

namespace Lorvarix.MemoryToolLib
{
	public class ToolConnectionException : MemoryToolException
	{
		public ToolConnectionException() { }
		public ToolConnectionException(string message) : base(message) { }
		public ToolConnectionException(string message, Exception inner) : base(message, inner) { }
	}

	public abstract class ToolConnection : INotifyPropertyChanged, IDisposable
	{
		protected bool _disposed;
		protected bool _isOpen;
		protected ILogger _log;
		/// <summary>
		/// Holds _busy or _notBusy, and is an int so Interlocked can swap it atomically.
		/// </summary>
		protected int _isBusy;
		protected const int _busy = 1;
		protected const int _notBusy = 0;

		/// <summary>
		/// Updated on every non-null reply. PingTask sends no ping while this is less than two
		/// seconds old.
		/// </summary>
		protected DateTime _lastRspTime;

		/// <summary>
		/// Set from an HO command's reply: a Param1 of 1 clears it and any other value sets it. It
		/// is passed as the binary flag when reading PA replies during flash reads.
		/// </summary>
		protected bool _binaryMode;

		#region Static Data
		protected static int _baudRate = 115200;
		#endregion

		#region ITransfer interface
		public abstract Task<int> Read(byte[] buffer, uint numBytes, uint timeout_ms);
		public abstract Task<int> Write(byte[] buffer, uint numBytes);
		public abstract void Disconnect();

		/// <summary>
		/// With the default of 5 attempts there are up to five write/read rounds, with delays of 5,
		/// 10, 20 and 40 ms between them and none after the last. A missing reply or one of another
		/// type counts as a failed round. numAttemtps 0 skips the loop and throws at once.
		/// </summary>
		protected async Task<ToolMessage> ExecuteCommandInternal(ToolMessage cmd, uint numAttemtps = 5, bool binary = false)
		{
			int delayMS = 5;

			while (numAttemtps-- > 0)
			{
				await cmd.Write(this);

				uint timeout;

				// Timeouts are in milliseconds; ED allows up to 300000 ms (five minutes).
				switch (cmd.Type)
				{
					case MessageType.PR:
						timeout = 4000;
						break;
					case MessageType.TR:
						timeout = 4000;
						break;
					case MessageType.PT:
						timeout = 4000;
						break;

					case MessageType.SR:
						timeout = 5000;
						break;

					case MessageType.PA:
						timeout = 5000;
						break;

					case MessageType.ED:
						timeout = 300000;
						break;

					case MessageType.BL:
						timeout = 500;
						break;

					default:
						timeout = ToolMessage.DefaultReadTimeout;
						break;
				}
				ToolMessage rsp = await ToolMessage.Read(this, cmd, timeout, binary);
				if (rsp != null)
				{
					_lastRspTime = DateTime.UtcNow;
					if (rsp.Type == cmd.Type)
					{
						return rsp;
					}
				}

				// special case!
				if (cmd.Type == MessageType.BL)
				{
					// BL returns the command itself after one round whether or not a matching
					// reply came, so it never reaches the retry delay or the exception below.
					return cmd;
				}

				if (numAttemtps > 0)
				{
					await Task.Delay(delayMS);
					delayMS *= 2;
				}
			}

			// A failed Ping throws without a warning log entry.
			if (cmd.Type != MessageType.Ping)
			{
				_log.LogWarn("ToolConnection.ExecuteCommandInternal() Failed to execute " + cmd.Type.ToString() + "command.");
			}
			throw new ToolConnectionException(string.Format("Failed to execute {0} command.", cmd.Type.ToString()));
		}
		#endregion

		#region INotifyPropertyChanged interface
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string name = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion

		#region IDisposable interface
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Calling this again does nothing, because _disposed is set after the first Disconnect.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				Disconnect();
				_disposed = true;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Any failure, including exhausted retries, disconnects before rethrowing. The busy flag
		/// is released in finally either way.
		/// </summary>
		public async Task<ToolMessage> ExecuteCommand(ToolMessage cmd, uint numAttemtps = 5, bool binary = false)
		{
			ToolMessage rsp;
			try
			{
				await SetBusy();
				rsp = await ExecuteCommandInternal(cmd, numAttemtps, binary);
				if (rsp.Type == MessageType.HO)
				{
					// HO switches the reply format for later PA reads in the flash-read methods.
					_binaryMode = cmd.Param1 == 1 ? false : true;
				}
			}
			catch (Exception)
			{
				Disconnect();
				throw;
			}
			finally
			{
				ClearBusy();
			}

			return rsp;
		}

		/// <summary>
		/// Returns the buffer and the tool's CR checksum. On any error it disconnects and returns
		/// whatever was copied, with a crc of 0, instead of throwing. A block whose CRC16 does not
		/// match Param1 triggers a PX seek back to currentAddress, with up to 10 attempts per
		/// block.
		/// </summary>
		public async Task<KeyValuePair<byte[], uint>> ReadFlashMemory(uint address, uint length)
		{
			byte[] bytes = new byte[(int)length];
			uint crc = 0;

			try
			{
				await SetBusy();

				ToolMessage cmd = new ToolMessage(MessageType.PX, address);
				await ExecuteCommandInternal(cmd);

				uint currentAddress = address;
				int bytesRemaining = (int)length;
				cmd = new ToolMessage(MessageType.PA);

				while (bytesRemaining > 0)
				{
					int attemptsRemaining = 10;

					while (attemptsRemaining-- > 0)
					{
						ToolMessage rsp = await ExecuteCommandInternal(cmd, 5, _binaryMode);

						// The checksum always covers the first 256 reply bytes, even for a final
						// partial block.
						uint crc16 = CRC.crc16(0, rsp.ParamBytes, 0, 256);

						if (crc16 == rsp.Param1)
						{
							Array.Copy(rsp.ParamBytes, 0, bytes, currentAddress - address, bytesRemaining > 255 ? rsp.ParamBytes.Length : bytesRemaining);
							bytesRemaining -= 256;
							currentAddress += 256;
							break;
						}
						else
						{
							if (attemptsRemaining > 0)
							{
								await ExecuteCommandInternal(new ToolMessage(MessageType.PX, currentAddress));
							}
							else
							{
								throw new ToolConnectionException("Too many CRC16 errors executing PA commands.");
							}
						}
					}
				}

				// The range is inclusive: address 0x1000 with length 0x200 asks for 0x1000 through
				// 0x11FF.
				cmd = new ToolMessage(MessageType.CR, address, address + length - 1, true);
				ToolMessage rsp2 = await ExecuteCommandInternal(cmd);
				crc = rsp2.Param1;
			}
			catch (Exception ex)
			{
				crc = 0;
				Disconnect();
			}
			finally
			{
				ClearBusy();
			}

			return new KeyValuePair<byte[], uint>(bytes, crc);
		}

		/// <summary>
		/// Fills the caller's buffer and returns the CR checksum, or 0 after any error. The
		/// progress handler receives the bytes just copied and the running total; for the final
		/// partial block the total passed is length. A false return stops after the current block.
		/// </summary>
		public async Task<uint> ReadFlashMemory(uint address, uint length, byte[] buffer, Func<uint, uint, bool> progressHandler = null)
		{
			uint crc = 0;

			try
			{
				await SetBusy();

				ToolMessage cmd = new ToolMessage(MessageType.PX, address);
				await ExecuteCommandInternal(cmd);

				uint bufferWriteIndex = 0;
				uint currentAddress = address;
				int bytesRemaining = (int)length;
				bool cancelled = false;

				cmd = new ToolMessage(MessageType.PA);

				while ((bytesRemaining > 0) && !cancelled)
				{
					int attemptsRemaining = 10;

					while (attemptsRemaining-- > 0 && !cancelled)
					{
						ToolMessage rsp = await ExecuteCommandInternal(cmd, 5, _binaryMode);

						uint crc16 = CRC.crc16(0, rsp.ParamBytes, 0, 256);
						if (crc16 == rsp.Param1)
						{
							// More than 255 bytes remaining means a full block. For 600 bytes this
							// copies 256, 256, then 88.
							if (bytesRemaining > 255)
							{
								Array.Copy(rsp.ParamBytes, 0, buffer, bufferWriteIndex, 256);
								bufferWriteIndex += 256;
								bytesRemaining -= 256;

								if ((progressHandler != null) && !progressHandler(256, bufferWriteIndex))
								{
									cancelled = true;
								}
							}
							else
							{
								Array.Copy(rsp.ParamBytes, 0, buffer, bufferWriteIndex, bytesRemaining);
								bufferWriteIndex += (uint)bytesRemaining;

								if ((progressHandler != null) && !progressHandler((uint)bytesRemaining, length))
								{
									cancelled = true;
								}

								bytesRemaining = 0;
							}

							// This advances by 256 even after a partial block; it is used only to
							// seek back on a CRC retry.
							currentAddress += 256;

							break;
						}
						else
						{
							if (attemptsRemaining > 0)
							{
								_log.LogWarn("ToolConnection.ReadFlashMemory() CRC16 read error, retrying.");
								await ExecuteCommandInternal(new ToolMessage(MessageType.PX, currentAddress));
							}
							else
							{
								_log.LogError("ToolConnection.ReadFlashMemory() CRC16 read error, failing.");
								throw new ToolConnectionException("Too many CRC16 errors executing PA commands.");
							}
						}
					}
				}

				// The range covers only the bytes copied into the buffer. For example, 600
				// bytes gives a range of address through address+599.
				cmd = new ToolMessage(MessageType.CR, address, address + bufferWriteIndex - 1, true);
				ToolMessage rsp2 = await ExecuteCommandInternal(cmd);
				crc = rsp2.Param1;
			}
			catch (Exception ex)
			{
				crc = 0;
				Disconnect();
			}
			finally
			{
				ClearBusy();
			}

			return crc;
		}

		/// <summary>
		/// After a PX seek, bytes go out in 32-byte PA chunks, so 70 bytes becomes 32, 32, 6, and
		/// an empty array sends nothing. Errors disconnect and are not rethrown, so the caller sees
		/// no exception.
		/// </summary>
		public async Task WriteFlashMemory(uint address, byte[] bytes)
		{
			try
			{
				await SetBusy();

				ToolMessage cmd = new ToolMessage(MessageType.PX, address);
				await ExecuteCommandInternal(cmd);

				int offset = 0;
				int bytesRemaining = bytes.Length;

				cmd = new ToolMessage(MessageType.PA, bytes.Take(bytesRemaining > 32 ? 32 : bytesRemaining).ToArray());

				while (bytesRemaining > 0)
				{
					await ExecuteCommandInternal(cmd);
					bytesRemaining -= 32;
					offset += 32;
					cmd.ParamBytes = bytes.Skip(offset).Take(bytesRemaining > 32 ? 32 : bytesRemaining).ToArray();
				}
			}
			catch (Exception ex)
			{
				Disconnect();
			}
			finally
			{
				ClearBusy();
			}
		}
		#endregion

		#region Private/Protected Methods

		/// <summary>
		/// Each pass waits the period, then runs PingTask. The loop ends only if an exception
		/// escapes, which is logged.
		/// </summary>
		protected async Task StartPingJob(TimeSpan period)
		{
			try
			{
				while (true)
				{
					await Task.Delay(period);
					await PingTask();
				}
			}
			catch (Exception ex)
			{
				_log.LogInfo("Exception: " + ex.Message + " during Ping attempt");
			}

			_log.LogInfo("Ping Job exiting");
		}

		protected async Task PingTask()
		{
			try
			{
				// With the one-second period set in Connect, an idle open link is pinged about
				// every two seconds. A failed ping disconnects inside ExecuteCommand, so IsOpen
				// becomes false and pinging stops.
				if (IsOpen && (DateTime.UtcNow - _lastRspTime) >= TimeSpan.FromSeconds(2))
				{
					await ExecuteCommand(new ToolMessage(MessageType.Ping));
				}
			}
			catch (Exception)
			{

			}
		}

		protected async Task SetBusy()
		{
			// CompareExchange returns the previous value, so the loop ends only when this call
			// switched the flag from _notBusy to _busy. The flag is not reentrant, so code holding
			// it calls ExecuteCommandInternal, not ExecuteCommand.
			while (Interlocked.CompareExchange(ref _isBusy, _busy, _notBusy) != _notBusy)
			{
				await Task.Delay(2);
			}
		}

		protected void ClearBusy()
		{
			// Resets the flag only if it is currently _busy.
			Interlocked.CompareExchange(ref _isBusy, _notBusy, _busy);
		}
		#endregion

		#region Public Properties
		public bool IsOpen
		{
			get { return _isOpen; }
			protected set
			{
				// PropertyChanged fires only on an actual change.
				if (_isOpen != value)
				{
					_isOpen = value;
					OnPropertyChanged("IsOpen");
				}
			}
		}

		public abstract string Key { get; }
		#endregion

		#region Constructors & Destructors
		public ToolConnection(ILogger logger)
		{
			_log = logger;
			_isBusy = _notBusy;
			// MinValue makes the first ping check see the link as idle.
			_lastRspTime = DateTime.MinValue;
			_binaryMode = false;
			IsOpen = false;
		}
		#endregion
	}
}
