/*
 * Asks WMI for the Win32_Process row with the given id and calls its GetOwner method to read the
 * owning user and domain. Any exception is swallowed and reported as a false return.
 */
using System;
using System.Management;

namespace ActualizadorGis
{
    public static class ProcessHelper
    {
        /// <summary>
        /// O utilizador e o domínio donos de um processo, pelo WMI (Win32_Process.GetOwner). Devolve
        /// false se não os conseguir saber.
        /// </summary>
        public static bool GetProcessUsernameAndDomain(int processId, out string username, out string domainName)
        {
            username = "";
            domainName = "";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + processId))
                {
                    foreach (ManagementObject processo in searcher.Get())
                    {
                        // GetOwner fills this array as its two out parameters, with the user at
                        // index 0 and the domain at index 1. A return value of 0 means it
                        // succeeded.
                        object[] dono = new object[] { "", "" };
                        if (Convert.ToInt32(processo.InvokeMethod("GetOwner", dono)) == 0)
                        {
                            username = (string)dono[0];
                            domainName = (string)dono[1];
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when no process matches, when GetOwner returns nonzero, or when the query
            // throws. In each case both outputs stay as empty strings.
            return false;
        }
    }
}
