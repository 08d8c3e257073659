using System.Xml.Linq;

namespace VelvaVio.Tests.PCC4
{
    public class ModbusSettingsTests
    {
        // The Modbus settings window writes through the properties; the write to the controller
        // sends getSettingsString, and Save/Open carry the settings in the drawing file.
        [Fact]
        public void SettingsFromTheWindowReachTheControllerAndTheDrawingFile()
        {
            var settings = new ModbusSettings
            {
                DeviceAddress = 5,
                BaudRate = "19200",
                Parity = "Even",
                StopBits = 2,
                Sign = "Signed",
                Ethernet0Address = "192.168.0.10",
                Ethernet1Gateway = "10.0.0.1"
            };

            Assert.Equal("[RS485Settings]\n5,19200,E,8,2,RTU,1,\n"
                + "[Ethernet0Settings]\n192.168.0.10\n000.000.000.000\n000.000.000.000\n"
                + "[Ethernet1Settings]\n000.000.000.000\n000.000.000.000\n10.0.0.1", settings.getSettingsString());

            var opened = new ModbusSettings();
            opened.DeSerialize(XElement.Parse(settings.Serialize().ToString()));
            Assert.Equal(settings.getSettingsString(), opened.getSettingsString());
        }

        [Fact]
        public void UnknownParityAndSignFallBackToNoneAndUnsigned()
        {
            var settings = new ModbusSettings { Parity = "odd", Sign = "signed" };

            Assert.StartsWith("[RS485Settings]\n17,38400,N,8,1,RTU,0,\n", settings.getSettingsString());
        }

        // A drawing saved before a setting existed keeps that setting's default when opened.
        [Fact]
        public void MissingElementsKeepTheirDefaults()
        {
            var opened = new ModbusSettings();
            opened.DeSerialize(XElement.Parse("<ModbusSettings><RS485><BaudRate>9600</BaudRate></RS485><Eth0/><Eth1/></ModbusSettings>"));

            Assert.Equal((17, "9600", "000.000.000.000"), ((int)opened.DeviceAddress, opened.BaudRate, opened.Ethernet1Address));
        }
    }
}
