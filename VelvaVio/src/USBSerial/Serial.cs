/*
 * Serializes serial-port work through one shared one-slot SemaphoreSlim. RunIO takes the slot,
 * opens the port, awaits the caller's delegate, then closes the port and frees the slot even if
 * the delegate throws. In blocking mode it waits for the slot; otherwise it fails at once with
 * SemaphoreAcquisitionException. Inside such a delegate, SendReceive writes a packet and reads
 * until a whole struct's worth of bytes has arrived, while Send only writes. GetSerialPorts and
 * PortExists search WMI for devices whose PNP device ID carries a given product ID. SerialMutex is
 * a separate acquire/release flag whose TryAcquire calls hold off while RunCriticalCode is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Threading.Tasks;
using BelviLia;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;
using LinqExtensions;

namespace USBSerial
{
    #region Exceptions
    /// <summary>
    /// Thrown by the non-blocking RunIO overloads when another RunIO call already holds the I/O
    /// semaphore.
    /// </summary>
    public class SemaphoreAcquisitionException : Exception
    {
        public SemaphoreAcquisitionException(string message = "") : base(message) { }
    }
    #endregion


    public static class Serial
    {
        /// <summary>
        /// when a serial read or write action needs to be taken, it should be wrapped in this generic method 
        /// as it provides thread safety
        /// 
        /// blocking mode is for messages like disconnect or read/write configuration. It will block 
        /// further I/O messages from getting serviced
        /// </summary>
        /// <param name="action"></param>

        public static SemaphoreSlim IOSemaphore { get; private set; } = new SemaphoreSlim(1, 1);
        /// <summary>
        /// A single shared SerialMutex. Its flag and its own semaphore are independent of
        /// IOSemaphore, so holding one does not block the other.
        /// </summary>
        public static SerialMutex ConnectionMutex { get; private set; } = new SerialMutex();

        /// <summary>
        /// The semaphore is taken before the port is opened, so only the holder opens it. If
        /// OpenPort throws, ClosePort still runs. Because ClosePort sits in its own try, the
        /// semaphore is released even when closing fails.
        /// </summary>
        public static async Task RunIO(Func<Task> action, FSCSerial port, bool isBlocking = false)
        {

            // With isBlocking the caller queues for the slot without blocking its thread.
            // Otherwise Wait(0) makes a single non-waiting attempt.
            if (isBlocking)
            {
                await IOSemaphore.WaitAsync();
            }
            else
            {
                //if we get the semaphore we can proceed otherwise we throw an exception
                if (IOSemaphore.Wait(0) == false)
                {
                    // Thrown before the try block, so the finally never releases a count this call
                    // does not hold.
                    throw new SemaphoreAcquisitionException("Could not acquire semaphore");
                }
            }


            try
            {
                port.OpenPort();
                //do some work asynchronously
                await ExecuteActionsAsync(action);
            }
            finally
            {
                try
                {
                    port.ClosePort();
                }
                finally
                {
                    // Runs last and unconditionally, so one failed call cannot leave the slot held
                    // and lock out every later RunIO.
                    IOSemaphore.Release();
                }
            }
        }
        /// <summary>
        /// Same sequence as the non-generic FSCSerial overload, but the delegate's result is handed
        /// back. It reaches the caller only after the port is closed and the semaphore released.
        /// </summary>
        public static async Task<T> RunIO<T>(Func<Task<T>> action, FSCSerial port, bool isBlocking = false)
        {

            if (isBlocking)
            {
                await IOSemaphore.WaitAsync();
            }
            else
            {
                //if we get the semaphore we can proceed otherwise we throw an exception
                if (IOSemaphore.Wait(0) == false)
                {
                    throw new SemaphoreAcquisitionException("Could not acquire semaphore");
                }
            }


            try
            {
                port.OpenPort();
                //do some work asynchronously
                return await ExecuteActionsAsync<T>(action);
            }
            finally
            {
                try
                {
                    port.ClosePort();
                }
                finally
                {
                    IOSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// SerialPort overload: after the work it closes and also disposes the port, so the caller
        /// should pass an instance it does not need afterwards. GetSerialPorts creates fresh
        /// instances that suit this.
        /// </summary>
        public static async Task RunIO(Func<Task> action, SerialPort port, bool isBlocking = false)
        {

            if (isBlocking)
            {
                await IOSemaphore.WaitAsync();
            }
            else
            {
                //if we get the semaphore we can proceed otherwise we throw an exception
                if (IOSemaphore.Wait(0) == false)
                {
                    throw new SemaphoreAcquisitionException("Could not acquire semaphore");
                }
            }


            try
            {
                port.Open();
                //do some work asynchronously
                await ExecuteActionsAsync(action);
            }
            finally
            {
                try
                {
                    port.Close();
                    port.Dispose();
                }
                finally
                {
                    IOSemaphore.Release();
                }
            }
        }
        /// <summary>
        /// Generic SerialPort overload: returns the delegate's result after the port has been
        /// closed, disposed and the slot released.
        /// </summary>
        public static async Task<T> RunIO<T>(Func<Task<T>> action, SerialPort port, bool isBlocking = false)
        {

            if (isBlocking)
            {
                await IOSemaphore.WaitAsync();
            }
            else
            {
                //if we get the semaphore we can proceed otherwise we throw an exception
                if (IOSemaphore.Wait(0) == false)
                {
                    throw new SemaphoreAcquisitionException("Could not acquire semaphore");
                }
            }


            try
            {
                port.Open();
                //do some work asynchronously
                return await ExecuteActionsAsync<T>(action);
            }
            finally
            {
                try
                {
                    port.Close();
                    port.Dispose();
                }
                finally
                {
                    IOSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Returns unopened SerialPort objects, one per Win32_SerialPort entry whose PNP device ID
        /// has a product ID equal to pid. The comparison is ordinal and case-sensitive. The list is
        /// empty if none match.
        /// </summary>
        public static List<SerialPort> GetSerialPorts(string pid, int baudRate)
        {
            List<SerialPort> serialports = new List<SerialPort>();

            // Queries the CIMV2 namespace of the local machine by name.
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", Environment.MachineName));
            ObjectQuery query = new ObjectQuery("Select * from Win32_SerialPort");
            // Each enumeration step may take up to one second. ReturnImmediately = false makes
            // Get() gather results before returning.
            EnumerationOptions rdoOptions = new EnumerationOptions
            {
                Timeout = new TimeSpan(0, 0, 1),
                ReturnImmediately = false
            };

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query, rdoOptions);

            foreach (ManagementObject obj in searcher.Get())
            {
                // Any failure while reading one device only skips that device; the scan continues
                // with the rest.
                try
                {
                    string pnpID = obj["PNPDeviceID"]?.ToString() ?? string.Empty;
                    // Captures the text after "PID_" up to the next backslash. For example,
                    // "USB\VID_1111&PID_2222\3" gives "2222", which is then compared with pid.
                    Match pidMatch = Regex.Match(pnpID, "PID_([^\\\\]+)");

                    if (pidMatch.Success)
                    {
                        string pidValue = pidMatch.Groups[1].Value;
                        if (pidValue == pid)
                        {
                            // For Win32_SerialPort, DeviceID holds the port name such as "COM3".
                            // It is used directly as the SerialPort name.
                            string portName = obj["DeviceID"].ToString() ?? string.Empty;
                            serialports.Add(new SerialPort(portName, baudRate));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return serialports;
        }

        /// <summary>
        /// Searches Win32_PnPEntity, so any plug-and-play device with a matching product ID counts,
        /// not only serial ports. The loop stops at the first match.
        /// </summary>
        public static bool PortExists(string pid)
        {
            bool rt_bool = false;

            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", Environment.MachineName));
            ObjectQuery query = new ObjectQuery("Select * from Win32_PnPEntity");
            EnumerationOptions rdoOptions = new EnumerationOptions
            {
                Timeout = new TimeSpan(0, 0, 1),
                ReturnImmediately = false
            };

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query, rdoOptions);

            foreach (ManagementObject obj in searcher.Get().Cast<ManagementObject>())
            {
                string pnpID = obj["PNPDeviceID"]?.ToString() ?? string.Empty;
                Match pidMatch = Regex.Match(pnpID, "PID_([^\\\\]+)");

                if (pidMatch.Success)
                {
                    string pidValue = pidMatch.Groups[1].Value;
                    if (pidValue == pid)
                    {
                        rt_bool = true;
                        break;
                    }
                }
            }
            
            return rt_bool;
        }

        /// <summary>
        /// Extension for use inside a RunIO delegate on an open port. A timeout of 0 means both
        /// read and write wait indefinitely. The packet is written, then 64-byte chunks are read
        /// until at least Marshal.SizeOf&lt;T&gt;() bytes are buffered. For example, with a 10-byte
        /// T and reads of 6 then 8 bytes, all 14 bytes are passed to the conversion.
        /// </summary>
        public static async Task<T> SendReceive<T>(this SerialPort port, Byte[] packetData, int millisecondsTimeout = 0)
            where T : struct
        {
            byte[] readBuffer = new byte[64];
            List<byte> completeBuffer = new List<byte>();

            // Uses the unmanaged marshaled size of T, which can differ from its managed layout.
            int expectedDataSize = Marshal.SizeOf<T>();

            // The blocking Write and Read calls run on a thread-pool thread, so the awaiting
            // caller's thread stays free.
            await Task.Run(() =>
            {
                try
                {
                    // Only rejects a null port; an unopened port fails later, inside Write.
                    if (!IsPortValid(port)) throw new Exception("Port is invalid");
                    port.WriteTimeout = millisecondsTimeout == 0 ? SerialPort.InfiniteTimeout : millisecondsTimeout;
                    port.ReadTimeout = millisecondsTimeout == 0 ? SerialPort.InfiniteTimeout : millisecondsTimeout;

                    port.Write(packetData, 0, packetData.Length);
                    do 
                    {
                        int readSize = port.Read(readBuffer, 0, readBuffer.Length); // Blocking Read, no need to await since it's already in a separate thread
                        completeBuffer.AddRange(readBuffer.Take(readSize));
                    } while (completeBuffer.Count < expectedDataSize);
                }
                catch (TimeoutException)
                {
                    // A read or write timeout becomes a plain Exception with a fixed message.
                    // Callers therefore cannot catch TimeoutException here.
                    throw new Exception("The operation timed out.");
                }
                catch (Exception) { throw; }
            });
            // Conversion happens only after the background task has finished filling
            // completeBuffer.
            return completeBuffer.ToStrucure<T>();
        }
        /// <summary>
        /// Write-only counterpart of SendReceive, with the same timeout rule. Every failure,
        /// including a null port or a timeout, is rethrown as one generic Exception with a fixed
        /// message.
        /// </summary>
        public static async Task Send(SerialPort port, Byte[] packetData, int millisecondsTimeout = 0)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (!IsPortValid(port)) throw new Exception("Port is invalid");
                    port.WriteTimeout = millisecondsTimeout == 0 ? SerialPort.InfiniteTimeout : millisecondsTimeout;

                    port.Write(packetData, 0, packetData.Length);
                }
                catch (Exception) { throw new Exception("An error occurred sending data"); }
            });
        }

        //this async wrapper method allows us to await an inner method's result
        private static async Task<T> ExecuteActionsAsync<T>(Func<Task<T>> action)
        {
            return await ExecuteInternalAsync<T>(action);
        }

        /// <summary>
        /// Wraps the untyped delegate as one that returns true, so both ExecuteActionsAsync
        /// overloads share ExecuteInternalAsync.
        /// </summary>
        private static async Task ExecuteActionsAsync(Func<Task> action)
        {
            await ExecuteInternalAsync(async () =>
            {
                await action();
                return true;
            });
        }

        /// <summary>
        /// Delegates compiled as async methods are awaited. Others are awaited as well, so the
        /// calling thread is not blocked while the task runs.
        /// </summary>
        private static async Task<T> ExecuteInternalAsync<T>(Func<Task<T>> action)
        {
            // Either way the delegate is invoked once and its task awaited, so exceptions from the
            // action surface to RunIO.
            return action.GetMethodInfo().GetCustomAttribute<AsyncStateMachineAttribute>() != null
                ? await action()
                : await action();
        }

        /// <summary>
        /// True for any non-null port, whether or not it is open.
        /// </summary>
        private static bool IsPortValid(SerialPort port)
        {
            bool retvalue = false;
            if (port != null) retvalue = true;

            return retvalue;
        }

    }

    public class SerialMutex
    {
        /// <summary>
        /// Held only while RunCriticalCode runs its action; TryAcquire uses it merely to wait for
        /// that action to finish.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// The acquire flag handed out by TryAcquire and cleared by Release.
        /// </summary>
        public bool IsAcquired { get; private set; }
        /// <summary>
        /// Counts TryAcquire calls currently waiting for a critical section to end.
        /// </summary>
        public int RequestsPending { get; private set; }
        private bool _criticalSectionRunning = false;

        public SerialMutex() { _semaphore = new SemaphoreSlim(1, 1); }

        /// <summary>
        /// If a critical section is running, the caller waits on the semaphore and then gives it
        /// straight back, just to wait for the section to end. It then returns false when the flag
        /// is already set, otherwise sets it and returns true.
        /// </summary>
        public async Task<bool> TryAcquire()
        {

            if (_criticalSectionRunning == true)
            {
                RequestsPending++;
                await _semaphore.WaitAsync();
                _semaphore.Release();
                RequestsPending--;
            }

            if (IsAcquired) return false;

            IsAcquired = true;
            return true;
        }

        /// <summary>
        /// Clears the flag unconditionally; the next TryAcquire will succeed.
        /// </summary>
        public void Release()
        {
            IsAcquired = false;
        }

        /// <summary>
        /// The running flag is set before the semaphore attempt, so TryAcquire calls arriving now
        /// will wait. A second concurrent RunCriticalCode fails immediately instead of queueing.
        /// </summary>
        public async Task RunCriticalCode(Func<Task> action)
        {
            _criticalSectionRunning = true;

            if (_semaphore.Wait(0) == false) throw new Exception("Could not acquire semaphore for critical code");

            try
            {
                await action();
            }
            finally
            {
                // The semaphore is released before the flag is cleared, so waiters in TryAcquire
                // are freed first.
                _semaphore.Release();
                _criticalSectionRunning = false;
            }
        }
    }
}
