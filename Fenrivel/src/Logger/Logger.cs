using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;																	// CultureInfo
using System.Threading;																		// Thread
using System.Reflection;                                                                    // Assembly
using System.Text;                                                                          // Encoding
using System.IO.Compression;                                                                // for zipping up log files

namespace Fenrivel.Logger
{
	/// <summary>
	/// Class object to manage writing log file and/or messages to console.
	/// </summary>
	public class Logger : ILogger
	{
		#region LOG LEVELS
		// -----------------------------------
		// Used for logging messages using the predefined log levels below
		// -----------------------------------

		/// <summary>
		/// Log Level of ALL - used for Console.WriteLine messages
		/// </summary>
		public const int LOGALL = 99;

		/// <summary>
		/// Log Level of DEBUG - used for last-level of temporary debugging
		/// </summary>
		public const int LOGDEBUG = 8;

		/// <summary>
		/// Log Level of TRACE - used for interim debugging info
		/// </summary>
		public const int LOGTRACE = 7;

		/// <summary>
		/// Log Level of Verbose - used as development-level that follows the code
		/// </summary>
		public const int LOGVERBOSE = 6;

		/// <summary>
		/// Log Level of INFORMATIONAL - used for useful status information
		/// </summary>
		public const int LOGINFO = 5;

		/// <summary>
		/// Log Level of WARNINGS - used for warning messages
		/// </summary>
		public const int LOGWARN = 4;

		/// <summary>
		/// Log Level of ERRORS - used for error messages
		/// </summary>
		public const int LOGERROR = 3;

		/// <summary>
		/// Log Level of EXCEPTION - used for exception messages
		/// </summary>
		public const int LOGEXCEPTION = 2;

		/// <summary>
		/// Log Level of NOTES - used for section header notes
		/// </summary>
		public const int LOGNOTE = 1;

		/// <summary>
		/// Log Level of NONE - absolutely nothing (level must be set to this value exactly)
		/// </summary>
		public const int LOGNONE = 0;
		#endregion

		#region PUBLIC MEMBERS

		/// <summary>
		/// Maximum log level allowed - any value above this will be changed to this value
		/// </summary>
		public const int MAX_THRESHOLD = LOGALL;					// maximum log level allowed

		/// <summary>
		/// Minimum log level allowed - any value below this will be changed to this value
		/// </summary>
		public const int MIN_THRESHOLD = LOGNONE;					// minimum log level allowed

		/// <summary>
		/// Default threshold/log level - messages must be at this level or below
		///  to be written to the log
		/// </summary>
		public const int DEF_THRESHOLD = LOGVERBOSE;				// default log level

		/// <summary>
		/// Default log level below which errors will also be echoed to console window
		/// Console messages will also be echoed if the Debugger is attached
		/// </summary>
		public const int DEF_CONSOLE_THRESHOLD = LOGINFO;			// default level below which messages are echoed to console

		/// <summary>
		/// Default name for log directory, to the current working directory
		/// </summary>
		public const string DEF_LOG_DIR = ".";


		/// <summary>
		/// Logger instances, keyed by base path
		/// </summary>
		private static Dictionary<string, Logger> _logs;
		#endregion

		#region CTOR
		/// <summary>
		/// This is protected to prevent any other instance from being created.
		/// Use GetInstance() to obtain a reference to the class.
		/// </summary>
		protected Logger( string basename = null, string logdir = null )
		{
			// Each instance locks separately, so loggers for different base paths write in
			// parallel.
			_logLock = new Object();

			BaseName = basename;
			LogDir = logdir;
			// LogDir always ends with a separator when built through GetInstance, so plain
			// concatenation forms the path.
			BasePath = LogDir + BaseName;
			
			// setup defaults
			ConsoleThreshold = DEF_CONSOLE_THRESHOLD;
			// Instance values are copied from the static defaults at creation. Changing a default
			// later does not affect loggers that already exist.
			Threshold = DefaultThreshold;
			MaxFiles = DefaultMaxFiles;
			MaxFileSize = DefaultMaxFileSize;
			EnableLog = true;
		}
		#endregion

		#region STATIC
		/// <summary>
		/// Static class constructor to initialize the statics
		/// </summary>
        static Logger()
		{
            _createLock = new Object();
            _logs = new Dictionary<string, Logger>();
			// Console echo defaults on only under a debugger. Yet the console writes below skip
			// output when a debugger is attached.
			EnableConsole = System.Diagnostics.Debugger.IsAttached;
			ConsoleThreshold = DEF_CONSOLE_THRESHOLD;
			DefaultThreshold = DEF_THRESHOLD;
			DefaultMaxFiles = DEF_MAX_FILES;
			DefaultMaxFileSize = DEF_MAX_FILE_SIZE;
			DefaultLogDir = DEF_LOG_DIR;
			DefaultBaseName = null;
		}

		/// <summary>
		/// Overridable Property that determines if log messages are echoed to the console
		/// </summary>
		public static bool EnableConsole { get; set; }

		/// <summary>
		/// Overridable Property to get or set log message Console threshold/level
		/// </summary>
		public static int ConsoleThreshold { get; set; }

		/// <summary>
		/// Overridable Property to get or set log message level
		/// </summary>
		public static int DefaultThreshold { get; set; }

		/// <summary>
		/// Overridable Property to get or set maximum log file size
		/// </summary>
		public static int DefaultMaxFileSize { get; set; }

		/// <summary>
		/// Overridable Property to get or set maximum number of old log files to save
		/// </summary>
		public static int DefaultMaxFiles { get; set; }

		/// <summary>
		/// Overridable Property to get or set directory path in which to save log file
		/// </summary>
		public static string DefaultLogDir { get; set; }

		/// <summary>
		/// Overridable Property to get or set default base name of log file
		/// </summary>
		public static string DefaultBaseName { get; set; }

		/// <summary>
		/// Get the default instance of the Logger object.
		/// </summary>
		public static Logger Instance
		{
			get
			{
				// Both arguments null mean default directory and default base name. The same base
				// path returns the same instance.
				return GetInstance(null, null);
			}
		}

		/// <summary>
		/// Create and/or get the singleton instance of the Logger object.
		/// </summary>
		/// <param name="logdir">log file directory</param>
		/// <param name="basename">base log file name</param>
		/// <returns>Logger instance</returns>
		public static Logger GetInstance(string logdir = null, string basename = null )
		{
			// set defaults in case not passed in
			if( string.IsNullOrEmpty( logdir ) )
			{
				// use default directory
				if( string.IsNullOrEmpty( DefaultLogDir ) ) DefaultLogDir = DEF_LOG_DIR;
				// An empty DefaultLogDir is reset to the current directory before use.
				logdir = DefaultLogDir;
			}

			// make sure it ends with a separator
			if( !logdir.EndsWith( Path.DirectorySeparatorChar ) )
				logdir += Path.DirectorySeparatorChar;

			// Falls back to the entry assembly name. GetEntryAssembly can return null when called
			// from unmanaged hosts.
			if( string.IsNullOrEmpty( basename ) )
			{
				// use default base name, which may be null
				if( string.IsNullOrEmpty( DefaultBaseName ) )
					DefaultBaseName = Assembly.GetEntryAssembly().GetName().Name;
				basename = DefaultBaseName;
			}
			string basepath = logdir + basename;

			Logger logger = null;
            lock (_createLock)
			{
				// Instances are keyed by combined path, so ".\" and an absolute path to the same
				// folder give two loggers.
				if( _logs.ContainsKey( basepath ) )
					logger = _logs[ basepath ];
				else
				{
					logger = new Logger( basename, logdir );
                    // Registered before the file opens, so a failed open still returns this
                    // instance. Its writes then fall back to the console.
                    _logs.Add(basepath, logger);
					try
					{
						// create the logging directory
						if( !Directory.Exists( logdir ) )
							Directory.CreateDirectory( logdir );

						logger.OpenFile();
					}
					catch( Exception ex )
					{
						LogConsole( LOGERROR, ": Unable to create log directory '" + logdir + "': " + ex.Message );
					}


				} //endif (new instance)
			}

			return logger;
		}
		#endregion

		#region LOG METHODS
		/// <summary>
		/// Write a message to the log file or console at the given level
		/// </summary>
		/// <param name="level">log level/threshold of this message</param>
		/// <param name="line">text of message to log</param>
		public void Log( int level, string line )
		{
			// write log message with header
			Log( level, line, true );
		}

		/// <summary>
		/// Write a message to the log file or console at the TRACE level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogTrace( string line )
		{
			Log( LOGTRACE, line );
		}

		/// <summary>
		/// Write a message to the log file or console at the DEBUG level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogDebug( string line )
		{
			Log( LOGDEBUG, line );
		}

		/// <summary>
		/// Write a message to the log file or console at the VERBOSE level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogVerbose( string line )
		{
			Log( LOGVERBOSE, line );
		}

		/// <summary>
		/// Write a message to the log file or console at the INFORMATION level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogInfo( string line )
		{
			Log( LOGINFO, line );
		}

		/// <summary>
		/// Write a message to the log file or console at the WARNING level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogWarn( string line )
		{
			Log( LOGWARN, line );
		}

		/// <summary>
		/// Write a message to the log file or console at the ERROR level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogError( string line )
		{
			Log( LOGERROR, line );
		}

		/// <summary>
		/// Write a message to the log file or console at the NOTE level
		/// </summary>
		/// <param name="line">text of message to log</param>
		public void LogNote( string line )
		{
			Log( LOGNOTE, line, false );
		}

		/// <summary>
		/// Write a message to the log file or console from an exception object
		/// </summary>
		/// <param name="ex">exception object to log</param>
		/// <param name="line">optional text message to log</param>
		/// <param name="stackTrace">optional flag indiciating whether or not to include the Stack Trace, default true</param>
		public void LogEx( Exception ex, string line = "Exception caught:", bool stackTrace = true )
		{
			LogEx( LOGEXCEPTION, ex, line, stackTrace );
		}

		/// <summary>
		/// Write a message to the log file or console with the given log level.
		/// If the level of the message is above the current log threshold, it will not be written.
		/// </summary>
		/// <param name="level">log level/threshold of message</param>
		/// <param name="line">text to write to log</param>
		public void Log( int level, string line, bool addHeader = true )
		{
			// do we need to write at this level?
			if( level <= Threshold )
			{
				// do we need to do anything at all?
				if( EnableLog || EnableConsole )
				{
					// add header?
					string header = String.Empty;
					// LogNote passes false, so section notes carry no timestamp or level header.
					if( addHeader )
						header = GetHeader( level );

					// protect any writing of the log file so we can run under a thread
					// and continue to be able to call this method
					lock( _logLock )
						WriteFile( header + line );

				} //endif (log or console)
			}
		}

		/// <summary>
		/// Write a message to the log file or console with the given log level from an exception object.
		/// If the level of the message is above the current log threshold, it will not be written.
		/// </summary>
		/// <param name="level">log level/threshold of message</param>
		/// <param name="ex">Exception object with message to write to log</param>
		/// <param name="line">optional text to write to log before the exception message and stack trace</param>
		/// <param name="stackTrace">flag indicating whether or not to include the full stack trace</param>
		public void LogEx( int level, Exception ex, string line, bool stackTrace )
		{
			StringBuilder sb = new StringBuilder();
			if( !string.IsNullOrEmpty( line ) )
				sb.Append( line );

			if( ex != null )
			{
				// exception message
				if( !string.IsNullOrEmpty( ex.Message ) )
					sb.Append( Environment.NewLine + ex.Message );
				// Source is appended even when null, giving "From: ".
				sb.Append( Environment.NewLine + "From: " + ex.Source );

				// inner exception
				if( ex.InnerException != null )
					sb.Append( Environment.NewLine + "Inner Exception: " + ex.InnerException.Message );

				// stack trace
				if( stackTrace )
					sb.Append( Environment.NewLine + "Stack Trace:"
							+ Environment.NewLine + ex.StackTrace + Environment.NewLine );
			}
			Log( level, sb.ToString() );
		}



		/// <summary>
		/// Create a zip file of all the log files
		/// </summary>
		/// <param name="outfile">output zip file name</param>
		/// <returns>output file name, or null if the zip could not be created</returns>
		public string ZipLogFile( string outfile )
		{
			// create a temp folder
			string temppath = Path.Combine( Path.GetTempPath(), BaseName + "_Logs" );
			try
			{
				if( !Directory.Exists( temppath ) )
					Directory.CreateDirectory( temppath );

				// copy all the log files to this temp folder
				// Note: do NOT delete them; the log cleanup upon startup should do that
				lock( _logLock )
				{
					DirectoryInfo dir = new DirectoryInfo( LogDir );
					// Copies every .log file in LogDir, including those of other base names. The
					// open file can be read because it was opened with FileShare.Read.
					foreach( FileInfo file in dir.GetFiles( "*" + LOG_FILE_EXTENSION ) )
					{
						string newpath = Path.Combine( temppath, file.Name );
						// Overwrite is false, so a leftover temp folder with the same names makes
						// the copy throw.
						file.CopyTo( newpath, false );
					}
				}

				// create a zip file out of the temp directory
				if( File.Exists( outfile ) ) File.Delete( outfile );
				ZipFile.CreateFromDirectory( temppath, outfile, CompressionLevel.Optimal, false );
			}
			catch( Exception ex )
			{
				LogError( outfile + ": Unable to create log zip file: " + ex.Message );
				outfile = null;
			}
			finally { Directory.Delete( temppath, true ); }

			return outfile;
		}

		/// <summary>
		/// Create a zip file of all the log files using a default pattern of: [basename]_logs_[timestamp].zip
		/// </summary>
		/// <param name="outDir">output directory to save the zip file</param>
		/// <returns>the full outfile path that was created</returns>
		public string ZipLogDir( string outDir )
		{
			// construct the zip file
			string zipOut = outDir + Path.DirectorySeparatorChar;
			// The second-resolution timestamp means two calls in the same second replace each
			// other's zip.
			zipOut += BaseName + "_logs_" + DateTime.Now.ToString( "yyyyMMdd_HHmmss" ) + ".zip";

			return ZipLogFile( zipOut );
		}
		#endregion

		#region UTILITY METHODS
		/// <summary>
		/// Static utility message to log directly to console at the given log level
		/// </summary>
		/// <param name="level">threshold level of message</param>
		/// <param name="line">text of message to log to console</param>
		public static void LogConsole( int level, string line )
		{
			// do we need to write this level?
			if( level <= ConsoleThreshold )
			{
				// add identifier to beginning of error messages
				string msg = string.Empty;
				// Levels 3 and below (error, exception, note) get the "**>" marker.
				if( level <= LOGERROR ) msg += "**> " + line;
				else msg += "--> " + line;

				// write to console
				try
				{
					if( !Debugger.IsAttached )
						Console.WriteLine( msg );
				}
				catch { }
			}
		}
		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// Write a message to the log file or console with the given log level
		/// </summary>
		/// <param name="level">log level/threshold of this message</param>
		/// <param name="line">text of message to log</param>
		private void WriteLine( int level, string line )
		{
			// do we need to write at this level?
			if( level <= Threshold )
			{
				// do we need to do anything at all?
				if( EnableLog || EnableConsole )
				{
                    // Unlike Log, this skips the lock and header. It is only called from OpenFile,
                    // which already runs under the lock or at creation.
                    WriteFile(line);

				} //endif (log or console)
			}
		}


		/// <summary>
		/// Open the log file in the LogDir for writing
		/// </summary>
		/// <returns>true if successful</returns>
		private bool OpenFile()
		{
			try
			{
				// Closing first writes "Log file closed" into the old file before the new one
				// replaces it.
				this.CloseFile();

				// create the directory if it doesn't exist
				if( !string.IsNullOrEmpty( LogDir ) && !Directory.Exists( LogDir ) )
					Directory.CreateDirectory( LogDir );

				// clean up old log files
				CleanUpLogFiles( -1 );

				// create best guess at log file name
				DateTime now = DateTime.Now;
				// Second-resolution names. A second open within the same second reuses the name,
				// and FileMode.Create truncates it.
				LogFileName = BasePath + "_" + now.ToString( "yyyyMMdd_HHmmss" ) + LOG_FILE_EXTENSION;

				// open log file for writing
				FileStream stream = File.Open( LogFileName, FileMode.Create, FileAccess.Write, FileShare.Read );
				// create a StreamWriter to the file stream
				LogFile = new StreamWriter( stream );
				// Each line is flushed immediately, so a crash loses at most the line being
				// written.
				LogFile.AutoFlush = true;
				NLines = 0;

				// write out starting message
				Log( LOGNOTE, now.ToString( "dddd, MMMM dd, yyyy" ) );
				Log( LOGNOTE, "Log file created: " + LogFileName );
				if( Debugger.IsAttached )
				{
					Log( LOGNOTE, "Running under the debugger" );
				}
				WriteLine( LOGNOTE, "" );
			}
			catch( Exception ex )
			{
				// open will throw if the file is currently in use ... we may want to open a unique file name
				if( string.IsNullOrEmpty( LogFileName ) )
					LogFileName = "unknown";
				LogConsole( LOGERROR, LogFileName + ": Unable to open log file: " + ex.Message );
			}

			// success if file is open
			return LogFile != null;
		}


		/// <summary>
		/// Close the currently open log file
		/// </summary>
		private void CloseFile()
		{
			// close the file if open
			if( LogFile != null )
			{
				try
				{
					// Written before Close, while LogFile is still set, so the note lands in the
					// closing file.
					Log( LOGNOTE, "Log file closed" );
					LogFile.Close();
					LogFile.Dispose();
					LogFile = null;
					NLines = 0;
				}
				catch( Exception ex )
				{
					if( string.IsNullOrEmpty( LogFileName ) )
						LogFileName = "unknown";
					LogConsole( LOGWARN, LogFileName + ": Exception trying to Close log file: " + ex.Message );
				}
			}
		}


		/// <summary>
		/// Write a log line to the log file
		/// </summary>
		/// <param name="line">text to write out</param>
		private void WriteFile( string line )
		{
			// With no open file, every line goes to the console instead, which keeps logging
			// visible when the open failed.
			bool bErrOpening = ( LogFile == null );
			if( !bErrOpening && EnableLog )
			{
				try
				{
					// only check the file size every N lines
					int nlines = ++NLines;
					// The size check runs on the 51st line and then every 51 lines after, so a
					// file can exceed MaxFileSize by up to that many lines.
					if( nlines > LINES_PER_SIZE_CHECK )
					{
						NLines = 0;
						// This may close and reopen the file. The line below then goes into the
						// new file, and the reopen's own notes recurse through Log under the same
						// reentrant lock.
						LimitFileSize();
					}

					LogFile.WriteLine( line );
				}
				catch( Exception ex )
				{
					bErrOpening = true;
					if( string.IsNullOrEmpty( LogFileName ) )
						LogFileName = "unknown";
					LogConsole( LOGERROR, LogFileName + ": Exception trying to write log file: " + ex.Message );
				}
			}

			// also write to console if enabled, or error from above
			if( bErrOpening || EnableConsole )
			{
				// write to console
				try
				{
					if( !Debugger.IsAttached )
						Console.WriteLine( line );
				}
				catch { }
			}
		}


		/// <summary>
		/// Clean up old log files before opening new one
		/// </summary>
		private void CleanUpLogFiles( int correction )
		{
			if( Directory.Exists( LogDir ) )
			{
				// get all files that named in proper log format in the given directory
				string[] files = Directory.GetFiles( LogDir, BaseName + "_*" + LOG_FILE_EXTENSION );

				// sort them into reverse order
				System.Array.Sort( files );
				// Names carry a yyyyMMdd_HHmmss stamp, so reverse ordinal sort puts the newest
				// first.
				System.Array.Reverse( files );

				// get all but the first N files and attempt to delete them
				// N = thresolhold - 1: need to account for current file
				for( int i = MaxFiles + correction; i < files.Length; ++i )
				{
					try
					{
						File.Delete( files[ i ] );
					}
					catch( Exception ex )
					{
						// Reported through the logger itself, which may still be writing to the
						// file being closed or to the console.
						LogError( files[ i ] + " : Unable to delete: " + ex.Message );
					}
				}
			}
		}


		/// <summary>
		/// create a new log file if the log is too large
		/// </summary>
		private void LimitFileSize()
		{
			if( LogFile != null )
			{
				try
				{
					LogFile.Flush();
					NLines = 0;
					// The flush above makes the stream length include buffered text.
					if( LogFile.BaseStream.Length > MaxFileSize )
					{
						LogNote( "Log file has reached maximum size" );
						this.CloseFile();
						this.OpenFile();
					}
				}
				catch( Exception ex )
				{
					LogError( "Exception while starting new log file: " + ex.Message );
				}
			}
		}


		/// <summary>
		/// Return the header for this log line
		/// </summary>
		/// <param name="level">level of message</param>
		/// <returns>header string</returns>
		private static string GetHeader( int level )
		{
            // get the time string
            string timeStr = DateTime.Now.ToString(TIME_FORMAT);

            // pad and trim the thread IDs
            string thdIDStr = Thread.CurrentThread.ManagedThreadId.ToString().PadLeft( 2 );

			// allow named threads
			string thdName = Thread.CurrentThread.Name;
			// Fixed widths keep the columns aligned: 9 characters for thread names, with longer
			// names left untrimmed.
			if( string.IsNullOrEmpty( thdName ) ) thdName = "NoName   ";
			else thdName = thdName.PadRight( 9 );

			string epoch = timeStr + " (" + thdIDStr + "," + thdName + ") " + GetLevelString( level ) + ": ";
			return epoch;
		}


		/// <summary>
		/// Return the string representation of the given log level
		/// </summary>
		/// <param name="level">log level</param>
		/// <returns>string representation</returns>
		public static string GetLevelString( int level )
		{
			switch( level )
			{
				case LOGALL: return "ALL    ";
				case LOGDEBUG: return "DEBUG  ";
				case LOGTRACE: return "TRACE  ";
				case LOGVERBOSE: return "VERBOSE";
				case LOGINFO: return "INFO   ";
				case LOGWARN: return "WARNING";
				case LOGERROR: return "**ERROR";
				// This label is longer than the 7-character width of the others, so exception
				// lines shift right.
				case LOGEXCEPTION: return "*EXCEPTION";
				case LOGNOTE: return "NOTE   ";
			}
			// Unlisted levels such as 10 give "LVL_10 ".
			return ( "LVL_" + level.ToString() + " " );
		}

		/// <summary>
		/// Overridable Property to determine if log messages are written to log file
		/// </summary>
		public bool EnableLog { get; set; }

		/// <summary>
		/// Overridable Property to get or set log message level for this instance
		/// </summary>
		public int Threshold { get; set; }

		/// <summary>
		/// Overridable Property to get or set maximum log file size for this instance
		/// </summary>
		public long MaxFileSize { get; set; }

		/// <summary>
		/// Overridable Property to get or set maximum number of old log files to save for this instance
		/// </summary>
		public int MaxFiles { get; set; }

		/// <summary>
		/// Instance stream writer object to control writing to log file
		/// </summary>
		private StreamWriter LogFile { get; set; }

		/// <summary>
		/// Instance number of lines written since last file size check; check every N lines
		/// </summary>
		private int NLines { get; set; }
		#endregion

		#region PUBLIC
		/// <summary>
		/// Directory where the log files are saved
		/// </summary>
		public string LogDir { get; protected set; }

		/// <summary>
		/// Base name of log file
		/// </summary>
		public string BaseName { get; protected set; }

		/// <summary>
		/// Base name and path of the log file
		/// </summary>
		public string BasePath { get; protected set; }

		/// <summary>
		/// Name of currently opened log file
		/// </summary>
		public string LogFileName { get; protected set; }
		#endregion

		#region PRIVATE
		/// <summary>
		/// Default maximum log file size
		/// </summary>
		private const int DEF_MAX_FILE_SIZE = 1000000;				// default maximum size of log file - 1 MB

		/// <summary>
		/// Default maximum number of old log files to keep
		/// </summary>
		private const int DEF_MAX_FILES = 5;						// default maximum number of old log files

		/// <summary>
		/// number of lines to write before checking the log file's size
		/// </summary>
        private const int LINES_PER_SIZE_CHECK = 50;                // save time by only checking every N logs

		/// <summary>
		/// Default company name
		/// </summary>
		private const string DEF_COMPANY = "ContosoSoft";

        /// <summary>
        /// Log file extension
        /// </summary>
        private const string LOG_FILE_EXTENSION = ".log";
        #endregion

        /// <summary>
        /// Time stamp format
        /// </summary>
        public const string TIME_FORMAT = "MMdd_HH:mm:ss.fff";

        #region PRIVATE DATA
		/// <summary>
		/// creation sync lock object
		/// </summary>
        private static object _createLock;

		/// <summary>
		/// instance lock object, to keep more than one thread from accessing
		/// instance-specific things, like the log file
		/// </summary>
		private Object _logLock;


		#endregion
	}
}
