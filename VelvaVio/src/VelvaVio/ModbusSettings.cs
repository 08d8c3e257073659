/*
 * Holds one RS485 serial configuration and address settings for two Ethernet interfaces, starting
 * from fixed defaults. Serialize writes these values as an XML tree with RS485, Eth0 and Eth1
 * sections. DeSerialize reads the same tree back, overwriting only values whose element is
 * present, so a partial file keeps the defaults for the rest. getSettingsString renders the same
 * values as a sectioned text block, turning the parity and sign words into short codes through two
 * private lookup helpers. The properties and public fields share storage, so a change made through
 * either is seen by all three outputs.
 */
using System;
using System.Xml.Linq;
using System.Windows.Markup;
using System.Xml.XPath;
using System.IO;

namespace VelvaVio
{
    public class ModbusSettings
    {
        //Setting Variables
        public Byte deviceAddress = 17;
        /// <summary>
        /// Baud rate is kept as text and copied unchanged into both the XML and the text output.
        /// </summary>
        public string baudRate = "38400";
        /// <summary>
        /// getparity maps only "None", "Even" and "Odd" to a code; any other text is written as
        /// "N".
        /// </summary>
        public string parity = "None";
        public Byte dataBits = 8;
        public Byte stopBits = 1;
        public string format = "RTU";
        /// <summary>
        /// getSign maps "Signed" to 1 and everything else, including "Unsigned", to 0.
        /// </summary>
        public string sign = "Unsigned";

        //Add IP Addresses default set 000.000.000.000
        public string eth0address = "000.000.000.000";
        /// <summary>
        /// The address strings are never parsed or checked here, so any text stored in them is
        /// written out as is.
        /// </summary>
        public string eth0mask = "000.000.000.000";
        public string eth0gateway = "000.000.000.000";
        public string eth1address = "000.000.000.000";
        public string eth1mask = "000.000.000.000";
        public string eth1gateway = "000.000.000.000";

        /// <summary>
        /// Each property reads and writes its backing field directly, with no range or format
        /// checks.
        /// </summary>
        public Byte DeviceAddress { get { return deviceAddress; } set { deviceAddress = value; } }
        public string BaudRate { get { return baudRate; } set { baudRate = value; } }
        public string Parity { get { return parity; } set { parity = value; } }
        public Byte DataBits { get { return dataBits; } set { dataBits = value; } }
        public Byte StopBits { get { return stopBits; } set { stopBits = value; } }
        public string Format { get { return format; } set { format = value; } }
        public string Sign { get { return sign; } set { sign = value; } }
        public string Ethernet0Address { get { return eth0address; } set { eth0address = value; } }
        public string Ethernet0Mask { get { return eth0mask; } set { eth0mask = value; } }
        public string Ethernet0Gateway { get { return eth0gateway; } set { eth0gateway = value; } }
        public string Ethernet1Address { get { return eth1address; } set { eth1address = value; } }
        public string Ethernet1Mask { get { return eth1mask; } set { eth1mask = value; } }
        public string Ethernet1Gateway { get { return eth1gateway; } set { eth1gateway = value; } }

        //Serialize
        public XElement Serialize()
        {
            // These element names must match the names DeSerialize looks up, or the values will
            // not survive a save and load.
            XElement root = new XElement("ModbusSettings");
            XElement rs485 = new XElement("RS485");
            XElement eth0 = new XElement("Eth0");
            XElement eth1 = new XElement("Eth1");

            //Add Elements RS485 Settings
            rs485.Add(new XElement("DevAddress", deviceAddress));
            // Byte fields are written as decimal text, which Convert.ToByte reads back in
            // DeSerialize.
            rs485.Add(new XElement("BaudRate", baudRate));
            rs485.Add(new XElement("Parity", parity));
            rs485.Add(new XElement("DataBits", dataBits));
            rs485.Add(new XElement("StopBits", stopBits));
            rs485.Add(new XElement("Format", format));
            rs485.Add(new XElement("Sign", sign));

            //Add Elements ETH0 Settings
            eth0.Add(new XElement("Eth0Address", eth0address));
            eth0.Add(new XElement("Eth0Mask", eth0mask));
            eth0.Add(new XElement("Eth0Gateway", eth0gateway));

            //Add Elements ETH1 Settings
            eth1.Add(new XElement("Eth1Address", eth1address));
            eth1.Add(new XElement("Eth1Mask", eth1mask));
            eth1.Add(new XElement("Eth1Gateway", eth1gateway));

            root.Add(rs485);
            root.Add(eth0);
            root.Add(eth1);
            return root;
        }//End of Serialize Routine

        //DeSerialize
        public void DeSerialize(XElement root)
        {
            // The RS485, Eth0 and Eth1 children must all exist, because their child elements are
            // looked up without a null check on the section itself.
            XElement rs485 = root.Element("RS485");
            XElement eth0 = root.Element("Eth0");
            XElement eth1 = root.Element("Eth1");

            //Check XML for Additional Elements in XML
            if (rs485.Element("DevAddress") != null) //New Data Port Dev Address
                deviceAddress = Convert.ToByte(rs485.Element("DevAddress").Value);

            // A missing child element leaves the current field value, so a file without BaudRate
            // keeps "38400".
            if (rs485.Element("BaudRate") != null)
                baudRate = rs485.Element("BaudRate").Value;

            if (rs485.Element("Parity") != null)
                parity = rs485.Element("Parity").Value;

            if (rs485.Element("DataBits") != null)
                dataBits = Convert.ToByte(rs485.Element("DataBits").Value);

            if (rs485.Element("StopBits") != null)
                stopBits = Convert.ToByte(rs485.Element("StopBits").Value);

            if (rs485.Element("Format") != null)
                format = rs485.Element("Format").Value;

            if (rs485.Element("Sign") != null)
                sign = rs485.Element("Sign").Value;

            //Check if Ethernets are Null, in the File
            if (eth0.Element("Eth0Address") != null) //Eth0 IP Address
                eth0address = eth0.Element("Eth0Address").Value;

            // Convert.ToByte on the numeric elements above throws if the text is not a whole
            // number from 0 to 255, and any fields already assigned stay changed.
            if (eth0.Element("Eth0Mask") != null) //Eth0 Network Mask
                eth0mask = eth0.Element("Eth0Mask").Value;

            if (eth0.Element("Eth0Gateway") != null) //Eth0 Gateway
                eth0gateway = eth0.Element("Eth0Gateway").Value;
            
            if (eth1.Element("Eth1Address") != null) //Eth1 IP Address
                eth1address = eth1.Element("Eth1Address").Value;

            if (eth1.Element("Eth1Mask") != null) //Eth1 Network Mask
                eth1mask = eth1.Element("Eth1Mask").Value;

            if (eth1.Element("Eth1Gateway") != null) //Eth1 Gateway
                eth1gateway = eth1.Element("Eth1Gateway").Value;

        }//End of DeSerialize Routine

        /// <summary>
        /// Generate String Output of Modbus Settings
        /// </summary>
        /// <returns></returns>
        public string getSettingsString()
        {
            // With the defaults, the result starts "[RS485Settings]\n17,38400,N,8,1,RTU,0,\n" and
            // is followed by each Ethernet section's header and three address lines.
            string output = "";

            //Format String for Serial Settings
            output = "[RS485Settings]" + "\n" + deviceAddress + ",";
            output += baudRate + ",";
            // Parity is written as its single letter, not the word stored in the XML.
            output += getparity(parity) + ",";
            output += dataBits + ",";
            output += stopBits + ",";
            output += format + ",";
            // Each serial value, including this last one, is followed by a comma before the line
            // ends.
            output += getSign(sign) + ",";

            output += "\n";

            //Format String for ETH0
            output += "[Ethernet0Settings]" + "\n" + eth0address + "\n" + eth0mask + "\n" + eth0gateway;
            // Without this newline the Ethernet1 header would join the Eth0 gateway line; the
            // final gateway line gets no trailing newline.
            output += "\n";

            //Format String for ETH1
            output += "[Ethernet1Settings]" + "\n" + eth1address + "\n" + eth1mask + "\n" + eth1gateway;

            return output;
        }//End of getSettingsString

        /// <summary>
        /// Single letter code of the parity setting, None when unknown
        /// </summary>
        private string getparity(string parity)
        {
            // A null input also reaches the default case, so it yields "N".
            string code = "N";
            switch (parity)
            {
                case "None":
                    code = "N";
                    break;
                case "Even":
                    code = "E";
                    break;
                case "Odd":
                    code = "O";
                    break;
                default:
                    code = "N";
                    break;
            }
            return code;
        }

        /// <summary>
        /// Numeric code of the sign setting, Unsigned when unknown
        /// </summary>
        private string getSign(string sign)
        {
            // Returned as text so it can be joined directly into the comma-separated serial line.
            string code = "0";
            switch (sign)
            {
                case "Unsigned":
                    code = "0";
                    break;
                case "Signed":
                    code = "1";
                    break;
                default:
                    code = "0";
                    break;
            }
            return code;
        }
    }
}
