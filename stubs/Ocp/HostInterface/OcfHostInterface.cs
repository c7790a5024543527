// Replaces the maker's host interface library (Oca.HostInterface.Interfaces) with a small working stand-in of this project.
using System;

namespace Oca.HostInterface.Interfaces
{
    /// <summary>
    /// The log of the host program: here, the console
    /// </summary>
    public static class OcfHostInterface
    {
        /// <summary>
        /// Logs information, formatted as String.Format does
        /// </summary>
        public static void LogInfo(string format, params object[] args)
        {
            Console.WriteLine("INFO: " + format, args);
        }

        /// <summary>
        /// Logs a warning, formatted as String.Format does
        /// </summary>
        public static void LogWarning(string format, params object[] args)
        {
            Console.WriteLine("WARNING: " + format, args);
        }

        /// <summary>
        /// Logs an error, formatted as String.Format does
        /// </summary>
        public static void LogError(string format, params object[] args)
        {
            Console.WriteLine("ERROR: " + format, args);
        }
    }
}
