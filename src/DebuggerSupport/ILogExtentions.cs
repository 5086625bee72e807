/*
 * Adds Trace and Verbose levels to log4net's ILog as extension methods. Each message-only overload
 * passes a null exception to its three-argument twin, which writes through the wrapped ILogger.
 */
using System;

namespace DebuggerSupport
{
    public static class ILogExtentions
    {
        public static void Trace(this log4net.ILog log, string message, Exception exception)
        {
            // The declaring type, which is this class, tells log4net where the caller's stack
            // frames begin for location info.
            log.Logger.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, log4net.Core.Level.Trace, message, exception);
        }

        public static void Trace(this log4net.ILog log, string message)
        {
            log.Trace(message, null);
        }

        public static void Verbose(this log4net.ILog log, string message, Exception exception)
        {
            log.Logger.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, log4net.Core.Level.Verbose, message, exception);
        }

        public static void Verbose(this log4net.ILog log, string message)
        {
            log.Verbose(message, null);
        }
    }
}
