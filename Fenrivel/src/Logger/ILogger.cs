using System;

namespace Fenrivel.Logger
{
    /// <summary>
    /// Interface to provide logging methods.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log a message at the TRACE level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogTrace(string line);

        /// <summary>
        /// Log a message at the DEBUG level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogDebug(string line);


        /// <summary>
        /// Log a message at the VERBOSE level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogVerbose(string line);

        /// <summary>
        /// Log a message at the INFO level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogInfo(string line);

        /// <summary>
        /// Log a message at the WARN level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogWarn(string line);

        /// <summary>
        /// Log a message at the ERROR level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogError(string line);

        /// <summary>
        /// Log a message at the NOTE level
        /// </summary>
        /// <param name="line">text to write</param>
        void LogNote(string line);

        /// <summary>
        /// Log an exception at the EXCEPTION level
        /// </summary>
        /// <param name="ex">exception to write</param>
        /// <param name="line">text to write</param>
        /// <param name="stackTrace">whether or not to include the stack trace</param>
        void LogEx(Exception ex, string line = "Exception caught:", bool stackTrace = true);
    }
}
