/*
 * Finds serial ports over WMI by matching device descriptions, then sends packets through
 * SerialAlt ports. FindSerialPorts gathers port names in two passes, Win32_SerialPort and then
 * Win32_PNPEntity, and opens a SerialPort for each name. It returns a dictionary keyed by port
 * name. SendPacket and SendRecvPacket open the port when it is closed and treat any non-empty
 * port.Fault as failure. On failure they flush and close the port. SendPacket swallows the error,
 * while SendRecvPacket rethrows it.
 */
using SerialAlt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

namespace SolreNia
{
    public static class SyreDorSerial
    {
        public const string DescriptionToMatch = "Preferred Instruments COM Port";
        public const string DescriptionAltToMatch = "PI USB to Serial";

        public static Dictionary<string, SerialPort> FindSerialPorts()
        {
            var ports = new Dictionary<string, SerialPort>();

            try
            {
                var found = new List<string>();
                var foundAlt = new List<string>();
                string machineName = Environment.MachineName;
                // Queries the local machine's standard CIM namespace.
                var scope = new ManagementScope(@"\\" + machineName + @"\root\cimv2");

                var q = new ObjectQuery("Select * from Win32_SerialPort");

                var enumOpts = new EnumerationOptions();
                // Enumeration gives up after one second, and ReturnImmediately false makes the
                // results arrive as a block before looping.
                enumOpts.Timeout = new TimeSpan(0, 0, 1);
                enumOpts.ReturnImmediately = false;

                var searcher = new ManagementObjectSearcher(scope, q, enumOpts);

                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        // A device without a Description makes ToString throw a
                        // NullReferenceException. The per-device catch skips that device and keeps
                        // scanning the rest.
                        string desc = obj["Description"].ToString();

                        if (desc == DescriptionToMatch)
                        {
                            string devId = obj["DeviceID"].ToString();

                            found.Add(devId);
                        }
                        else
                        if (desc == DescriptionAltToMatch)
                        {
                            string devId = obj["DeviceID"].ToString();

                            foundAlt.Add(devId);
                        }
                    }
                    catch (Exception) { }
                }

                // The second pass looks only at devices with no configuration error, which covers
                // ports that Win32_SerialPort does not report. Matches for both descriptions are
                // added to found here.
                q = new ObjectQuery("Select * from Win32_PNPEntity WHERE ConfigManagerErrorCode = 0");
                searcher = new ManagementObjectSearcher(scope, q);

                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        if (obj["Description"] != null)
                        {
                            string desc = obj["Description"].ToString();

                            if (desc == DescriptionToMatch)
                            {
                                string name = obj["Name"].ToString();

                                // Pulls the port name out of the display name. For example, "PI
                                // USB to Serial (COM5)": Substring(i + 1) gives "COM5)",
                                // IndexOf(")") is 4, and Substring(0, 4) gives "COM5". A name
                                // without "(COM" is kept whole.
                                int i = name.IndexOf("(COM");

                                if (i >= 0)
                                {
                                    name = name.Substring(i + 1);
                                    i = name.IndexOf(")");
                                    if (i > 0)
                                    {
                                        name = name.Substring(0, i);
                                    }
                                }

                                // Keeps a port that both passes reported from being listed twice
                                // in found.
                                if (!found.Contains(name))
                                {
                                    found.Add(name);
                                }
                            }
                            else
                            if (desc == DescriptionAltToMatch)
                            {
                                string name = obj["Name"].ToString();

                                int i = name.IndexOf("(COM");
                                if (i >= 0)
                                {
                                    name = name.Substring(i + 1);
                                    i = name.IndexOf(")");
                                    if (i > 0)
                                    {
                                        name = name.Substring(0, i);
                                    }
                                }

                                if (!found.Contains(name))
                                {
                                    found.Add(name);
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }

                // found is processed before foundAlt. If the same name is in both, the second
                // ports.Add throws ArgumentException, which is caught, so the entry from found is
                // the one kept.
                foreach (var name in found)
                {
                    try
                    {
                        var config = new SerialCnfg(name);

                        var port = new SerialPort(config);

                        if (port != null)
                        {
                            ports.Add(name, port);
                        }
                    }
                    catch (Exception) { }
                }

                foreach (var name in foundAlt)
                {
                    try
                    {
                        var config = new SerialCnfg(name);

                        var port = new SerialPort(config);

                        if (port != null)
                        {
                            ports.Add(name, port);
                        }
                    }
                    catch (Exception) { }
                }

                return ports;
            }
            catch (Exception) { return ports; }
        }

        /// <summary>
        /// The port is closed after a successful send. Errors after the null check, including a
        /// Fault, are swallowed, so the caller gets no sign that the send failed.
        /// </summary>
        public static void SendPacket(SerialPort port, byte[] packet, int millisecondsTimeout = 0)
        {
            if (port == null)
            {
                throw new NullReferenceException("SendRequestPacket: port is null");
            }

            try
            {
                if (port.IsOpen == false)
                {
                    port.Open();
                }

                port.Send(packet);
                if (port.Fault != "")
                {
                    throw new Exception(port.Fault);
                }

                // A zero or negative timeout skips the wait. A positive one holds the port open
                // for that long before closing.
                if (millisecondsTimeout > 0)
                {
                    Thread.Sleep(millisecondsTimeout);
                }

                port.Close();
            }
            catch (Exception)
            {
                if (port != null)
                {
                    port.Flush();
                    if (port.IsOpen == true)
                    {
                        port.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SendPacket, this leaves the port open when it succeeds and rethrows any error
        /// after cleanup. Callers must close the port themselves and handle the exception.
        /// </summary>
        public static byte[] SendRecvPacket(SerialPort port, byte[] packet, int millisecondsTimeout = 0)
        {
            if (port == null)
            {
                throw new NullReferenceException("SendRequestPacket: port is null");
            }

            try
            {
                if (port.IsOpen == false)
                {
                    port.Open();
                }

                port.Send(packet);
                if (port.Fault != "")
                {
                    throw new Exception(port.Fault);
                }

                // The wait comes between sending and Recv, so the reply is read only after
                // millisecondsTimeout has passed.
                if (millisecondsTimeout > 0)
                {
                    Thread.Sleep(millisecondsTimeout);
                }

                byte[] result;

                port.Recv(out result);
                // Fault is checked after Recv too, so a failed read throws instead of returning
                // result.
                if (port.Fault != "")
                {
                    throw new Exception(port.Fault);
                }

                return result;
            }
            catch (Exception)
            {
                if (port != null)
                {
                    port.Flush();
                    if (port.IsOpen == true)
                    {
                        port.Close();
                    }
                }
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }
    }
}
