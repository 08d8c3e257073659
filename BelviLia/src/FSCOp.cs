using System.Collections.Generic;

namespace BelviLia
{
    public class FSCOp
    {
        /// <summary>
        /// A do-nothing callback for callers that must pass a ProgressReportCallback but don't need
        /// progress reports.
        /// </summary>
        public static ProgressReportCallback NullProgressCallback = new ProgressReportCallback((int soFar, int Total) => { });

        /// <summary>
        /// Reads the named items from the controller into a new environment of the connection's
        /// item definition.
        /// </summary>
        public static FSCItemEnvironment ReadEnvironmentFromFSC(IEnumerable<string> names, FSCConnection connection, ProgressReportCallback callback)
        {
            FSCItemEnvironment env = new FSCItemEnvironment(connection.ItemDef);
            env.PutItems(connection.GetItems(names, callback), NullProgressCallback);
            return env;
        }

        /// <summary>
        /// The serial number of the USB device the connection talks through, as
        /// UsbCsWrapper.ListAttachedFSCsByUSBSN lists it; null for a connection over another port.
        /// </summary>
        public static string GetSerialNumber(FSCConnection connection)
        {
            UsbCsWrapper usb = connection.MBConnection.Port as UsbCsWrapper;
            return (usb == null) ? null : usb.SerialNumber;
        }
    }
}
