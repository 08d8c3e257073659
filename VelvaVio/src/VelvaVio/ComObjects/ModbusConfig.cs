/*
 * Builds the text that lists the Modbus registers and coils assigned to one node, reading the node
 * manager's MDBList dictionaries. Each dictionary entry is a row of fields: field 0 holds the
 * owning node number, and the other fields are copied into one comma-separated line per address.
 * The register text begins with a count line and an IDs line; the coil text has no header. Both
 * walk addresses in ascending order, so the output is sorted by address.
 */
using System;
using System.Collections.Generic;
using Fluent;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.ComObjects
{
	public static class ModbusConfig
	{		
        public static string getModbusSettingString(PCCIV_NodeManager thisNodeManager, PCCIV_Node thisNode)
        {
            return null;
        }

        /// <summary>
        /// Register keys are looked up as 400000 plus the loop counter, so only keys 400001 through
        /// 465535 can appear in the output.
        /// </summary>
        public static string modbusRegisterBuffer(PCCIV_NodeManager thisNodeManager, PCCIV_Node thisNode)
        {
            // read/write modbus index
            byte[] exampleBuffer = new byte[0];
            string outputString = null;
            List<string> modbusRegisters = new List<string>();

            int maxRegs = thisNodeManager.loadedSpecs.MAX_MODBUS_REGISTERS;


            UInt16[] intBuffer1 = new UInt16[65536];

            var allRegs = thisNodeManager.MDBList.modbusRegisters;

            // The count covers every register and coil held by the manager, not just this node's,
            // plus one. For example, 10 registers and 5 coils give "<16>".
            modbusRegisters.Add("<" + (allRegs.Count + thisNodeManager.MDBList.modbusCoils.Count+1).ToString() + ">");

            // Gives the tagspace version, the system tag layout ID and the tags layout ID, in that
            // order, inside square brackets.
            modbusRegisters.Add("IDs[" + thisNodeManager.loadedSpecs.TAGSPACE_VERSION + "," + thisNodeManager.SystemTagLayoutID + "," + thisNodeManager.TagsLayoutID + "]");

            for (uint i = 1; i <= 65535; i++) //check for if there is a value for this number in the dictionary, add string to List
            {
                uint index = 400000 + i;

                if (allRegs.ContainsKey(index))
                {
                    // Convert.ToInt16 throws if field 0 can't be turned into a 16-bit integer, and
                    // that ends the whole call.
                    if (Convert.ToInt16(allRegs[index][0]) == thisNode.NodeNumber)
                    {
                        // Each line holds the address, fields 5 to 12, field 4, and then fields 2
                        // and 3 joined by a dot, for example "400001,…,f4,f2.f3".
                        modbusRegisters.Add(index.ToString() + ","
                            + allRegs[index][5] + ","
                            + allRegs[index][6] + ","
                            + allRegs[index][7] + ","
                            + allRegs[index][8] + ","
                            + allRegs[index][9] + ","
                            + allRegs[index][10] + ","
                            + allRegs[index][11] + ","
                            + allRegs[index][12] + ","
                            + allRegs[index][4] + ","
                            + allRegs[index][2] + "." + allRegs[index][3]);
                    }
                }
                else
                {
                    // make sure old indexes don't hold onto old values
                    intBuffer1[i] = 0;
                }
            }

            // convert from 16 bit integer to 8 bit
            List<byte> modbusRegistersBytes = new List<byte>();
            // Reads slots 1 to 65535 through i + 1, so slot 0 is skipped; each slot adds its low
            // byte and then its high byte, giving 131070 bytes.
            for (int i = 0; i < intBuffer1.Length - 1; i++)
            {
                modbusRegistersBytes.Add((byte)(intBuffer1[i + 1] & 0xFF));
                modbusRegistersBytes.Add((byte)(intBuffer1[i + 1] >> 8));
            }

            modbusRegistersBytes.ToArray();

            // outputString starts as null, and appending to null gives just the joined text, with
            // lines separated by "\n" and no trailing newline.
            outputString += (String.Join("\n", modbusRegisters.ToArray()));
            return outputString;
        }

        /// <summary>
        /// Coil keys are the loop counter itself (1 to 65535), and lines use the same field layout
        /// as registers, with no count or IDs header.
        /// </summary>
        public static string modbusCoilBuffer(PCCIV_NodeManager thisNodeManager, PCCIV_Node thisNode)
        {
            // read/write modbus index
            byte[] exampleBuffer = new byte[0];
            string outputString = null;
            List<string> modbusCoils = new List<string>();

            int maxCoils = thisNodeManager.loadedSpecs.MAX_MODBUS_COILS;

            var allCoils = thisNodeManager.MDBList.modbusCoils;

            UInt16[] intBuffer2 = new ushort[65536];

            for (uint i = 1; i <= 65535; i++) //check for if there is a value for this number in the dictionary, add string to List
            {
                uint index = i;
                if (allCoils.ContainsKey(index))
                {
                    // Only coils whose field 0 matches this node's number are listed; a coil owned
                    // by any other node is skipped.
                    if (Convert.ToInt16(allCoils[index][0]) == thisNode.NodeNumber)
                    {
                        modbusCoils.Add(index.ToString() + ","
                            + allCoils[index][5] + ","
                            + allCoils[index][6] + ","
                            + allCoils[index][7] + ","
                            + allCoils[index][8] + ","
                            + allCoils[index][9] + ","
                            + allCoils[index][10] + ","
                            + allCoils[index][11] + ","
                            + allCoils[index][12] + ","
                            + allCoils[index][4] + ","
                            + allCoils[index][2] + "." + allCoils[index][3]);
                    }
                     
                }else
                {
                    // make sure old indexes don't hold onto old values
                    intBuffer2[i] = 0;
                }
            }

            // convert from 16 bit integer to 8 bit
            List<byte> modbusCoilsBytes = new List<byte>();
            for (int i = 0; i < intBuffer2.Length - 1; i++)
            {
                modbusCoilsBytes.Add((byte)(intBuffer2[i + 1] & 0xFF));
                modbusCoilsBytes.Add((byte)(intBuffer2[i + 1] >> 8));
            }

            modbusCoilsBytes.ToArray();
            // When no coil belongs to this node, the result is an empty string rather than null.
            outputString += (String.Join("\n", modbusCoils.ToArray()));

            return outputString;
        }

    }
}
