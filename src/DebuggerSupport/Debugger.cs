/*
 * Writes a formatted message to the attached Windows debugger through kernel32's
 * OutputDebugString, and swallows any formatting or call failure so logging never throws.
 */
using System;
using System.Runtime.InteropServices;

namespace DebuggerSupport
{
    public class Debugger
    {
        [DllImport("kernel32.dll")]
        private static extern void OutputDebugString(string lpOutputString);
        public static void OutputDebugStringVarArg(string format, params object[] args)
        {
            try
            {
                OutputDebugString(String.Format(format, args));
            }
            catch (Exception)
            {
            }
        }
    }
}
