/*
 * Reads memory figures and bitness for the current process and machine.
 */
using System;
using System.Diagnostics;

namespace Evvavan.Model.Extensions
{
    public static class ProcessExtensions
    {
        public static long GetCurrentMemory()
        {
            // Get a handle to the current process.
            using (Process proc = Process.GetCurrentProcess())
            {
                // Returns this process's private bytes, and the Process object is disposed after
                // the read.
                return proc.PrivateMemorySize64;
            }
        }

        public static bool Is64Bit()
        {
            // Reports the bitness of the process, not the OS, so a 32-bit process on 64-bit
            // Windows gets false.
            return Environment.Is64BitProcess;
        }

        public static long GetAvailableMemoryMb()
        {
            try
            {
                Microsoft.VisualBasic.Devices.ComputerInfo pc = new Microsoft.VisualBasic.Devices.ComputerInfo();

                // Divides bytes by 1024*1024 with truncation, so 8,589,934,592 bytes gives 8192. A
                // result of 0 means either that the read failed or that under 1 MB is free.
                return (long)(pc.AvailablePhysicalMemory / 1048576);
            }
            catch
            {
                return 0;
            }
        }

    }



}
