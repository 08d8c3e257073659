/*
 * Fills combo boxes with serial port choices: the Parity and StopBits member names and the port
 * names currently present on the machine.
 */
using System;
using SerialComms;
using System.Timers;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace DraveZa.ViewModel
{
    class SerialMonitorVM
    {
        /// <summary>
        /// Created in the constructor; the methods shown here do not use it.
        /// </summary>
        private SerialComms.SerialComms comms;
        private Color[] MessageColor = { Colors.Blue, Colors.Green, Colors.Black, Colors.Orange, Colors.Red };
        public SerialMonitorVM()
        {
            comms = new SerialComms.SerialComms();
        }
        /// <summary>
        /// obj must be a ComboBox or the cast throws; items are appended without clearing, so
        /// repeated calls add duplicates.
        /// </summary>
        public void SetParityValues(Object obj)
        {
            foreach (string str in Enum.GetNames(typeof(System.IO.Ports.Parity)))
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }
        public void SetStopBitValues(Object obj)
        {
            foreach (string str in Enum.GetNames(typeof(System.IO.Ports.StopBits)))
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }
        public void SetPortNameValues(Object obj)
        {
            // Port names are read once when the method is called; a port attached later appears
            // only after calling this again.
            foreach (string str in System.IO.Ports.SerialPort.GetPortNames())
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }
    }
}
