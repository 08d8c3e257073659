/*
 * Verifies a received configuration by recomputing 16-bit CRCs and comparing them with those
 * stored in its config header. compareCRC first runs breakdownConfigDataCRC, which reads the
 * stored CRCs and node fields out of configData using the word layout in
 * thisSet.CONFIG_INFO_FORMAT. CalculateCRC then hashes each section with CRC16.CRCrev16 and passes
 * the results to findconfigInfoCRC, which rebuilds the header and hashes it to get the config CRC.
 * All state lives in static fields shared by these methods, so that call order matters and
 * concurrent calls share the same values.
 */
using System.Windows;
using BelviLia;

namespace VelvaVio.FSCBufferObjects.InBuffer
{
	static class InCRC
	{
        /// <summary>
        /// Values read from the header by breakdownConfigDataCRC. Nothing clears them between
        /// calls, so a field keeps its earlier value when the current format lacks its entry.
        /// </summary>
        static ushort readNumberofNodes;
        static ushort readGlobalID;
        static ushort readNodeNumber;
        static ushort readConfigCRC;
        static ushort readConfigBlockwareVersion;
        static ushort readnameCRC;
        static ushort readblockSeqCRC;
        static ushort readmodbusRegCRC;
        static ushort readmodbusCoilCRC;
        static ushort readanaRetCRC;
        static ushort readanaRetVoCRC;
        static ushort readdisRetCRC;
        static ushort readdisRetVoCRC;
        static ushort readinConCRC;
        static ushort readSysParCRC;
        static ushort readAnaBrCRC;
        static ushort readDisBrCRC;
        static ushort readRemAnStCRC;
        static ushort readRemDiStCRC;
        
        /// <summary>
        /// CRCs computed from the received sections by CalculateCRC, and for the header by
        /// findconfigInfoCRC. compareCRC tests each one against the read field of matching name.
        /// </summary>
        static ushort calcConfigCRC;
        static ushort calcConfigBlockwareVersion;
        static ushort calcnameCRC;
        static ushort calcblockSeqCRC;
        static ushort calcmodbusRegCRC;
        static ushort calcmodbusCoilCRC;
        static ushort calcanaRetCRC;
        static ushort calcanaRetVoCRC;
        static ushort calcdisRetCRC;
        static ushort calcdisRetVoCRC;
        static ushort calcinConCRC;
        static ushort calcSysParCRC;
        static ushort calcAnaBrCRC;
        static ushort calcDisBrCRC;
        static ushort calcRemAnStCRC;
        static ushort calcRemDiStCRC;

        /// <summary>
        /// Returns true only when none of the thirteen comparisons below differ. Every mismatch
        /// shows its own modal message box and checking continues, so a badly corrupted config can
        /// raise up to thirteen dialogs before false is returned. The two volatile retentive CRCs
        /// are not compared on their own; they only take part through the config CRC.
        /// </summary>
        public static bool compareCRC(byte[] configData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive,
                                    byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile,
                                    byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] AnalogBroadcastList, 
                                    byte[] DiscreteBroadcastList, byte[] RemoteAnalogStart, byte[] RemoteDiscreteStart,byte[] SystemParameters, FSCItemDef thisSet)
        {
            // Starts true and is only ever cleared, so one failed check anywhere decides the
            // result.
            bool isValid = true;
            // Must run before CalculateCRC. findconfigInfoCRC copies node count, node number and
            // global ID from the read fields into the header it hashes, so swapping these calls
            // would hash values left over from an earlier call, or zeros.
            breakdownConfigDataCRC(configData, thisSet);
            CalculateCRC( blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile, inputConnections,
                 modbusRegisters, modbusCoils, SystemParameters, AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, thisSet);

            // Each section check compares the CRC stored in the header with the one recomputed
            // from the received bytes of that section.
            if (readnameCRC != calcnameCRC)
            {
                MessageBox.Show("Blockware Name CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readblockSeqCRC != calcblockSeqCRC)
            {
                MessageBox.Show("Blockware Sequence CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readmodbusRegCRC != calcmodbusRegCRC)
            {
                MessageBox.Show("Modbus Register CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readmodbusCoilCRC != calcmodbusCoilCRC)
            {
                MessageBox.Show("Modbus Coils CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readanaRetCRC != calcanaRetCRC)
            {
                MessageBox.Show("Analog Retentive Value CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readdisRetCRC != calcdisRetCRC)
            {
                MessageBox.Show("Discrete Retentive Value CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readinConCRC != calcinConCRC)
            {
                MessageBox.Show("Input Connection CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readSysParCRC != calcSysParCRC)
            {
                MessageBox.Show("System Parameter CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readAnaBrCRC != calcAnaBrCRC)
            {
                MessageBox.Show("Analog Broadcast CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readDisBrCRC != calcDisBrCRC)
            {
                MessageBox.Show("Discrete Broadcast CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readRemAnStCRC != calcRemAnStCRC)
            {
                MessageBox.Show("Remote Analog Start CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            if (readRemDiStCRC != calcRemDiStCRC)
            {
                MessageBox.Show("Remote Discrete Start CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            // Checked last. calcConfigCRC is built from the calculated section CRCs plus version
            // and product values taken from thisSet, so a version difference in thisSet alone can
            // fail this check even when every section matches.
            if (readConfigCRC != calcConfigCRC)
            {
                MessageBox.Show("Config CRC didn't match", "crc mismatch", MessageBoxButton.OK);
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Hashes each section on its own and stores the results in the calc fields, then builds
        /// the config CRC from them. Every section parameter is byte[], so passing arguments in the
        /// wrong order still compiles and only shows up as CRC mismatches.
        /// </summary>
        public static void CalculateCRC( byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive,
                                    byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile,
                                    byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] SystemParameters, 
                                    byte[] AnalogBroadcastList, byte[] DiscreteBroadcastList, byte[] RemoteAnalogStart,
                                    byte[] RemoteDiscreteStart, FSCItemDef thisSet)
        {
            // A section CRC depends only on that section's bytes, so the order of these lines does
            // not matter. The argument order in the findconfigInfoCRC call below does matter.
            calcnameCRC = CRC16.CRCrev16(blockwareName);
            calcblockSeqCRC = CRC16.CRCrev16(blockSequence);
            calcdisRetCRC = CRC16.CRCrev16(discreteRetentive);
            calcdisRetVoCRC = CRC16.CRCrev16(discreteRetentiveVolatile);
            calcanaRetCRC = CRC16.CRCrev16(analogRetentive);
            calcanaRetVoCRC = CRC16.CRCrev16(analogRetentiveVolatile);
            calcinConCRC = CRC16.CRCrev16(inputConnections);
            calcmodbusRegCRC = CRC16.CRCrev16(modbusRegisters);
            calcmodbusCoilCRC = CRC16.CRCrev16(modbusCoils);
            calcSysParCRC = CRC16.CRCrev16(SystemParameters);
            calcAnaBrCRC = CRC16.CRCrev16(AnalogBroadcastList);
            calcDisBrCRC = CRC16.CRCrev16(DiscreteBroadcastList);
            calcRemAnStCRC = CRC16.CRCrev16(RemoteAnalogStart);
            calcRemDiStCRC = CRC16.CRCrev16(RemoteDiscreteStart);


            // Relies on readNumberofNodes, readGlobalID and readNodeNumber already holding this
            // config's values, as set by breakdownConfigDataCRC.
            findconfigInfoCRC(calcnameCRC, calcblockSeqCRC, calcmodbusRegCRC, calcmodbusCoilCRC, calcanaRetCRC,
                               calcanaRetVoCRC, calcdisRetCRC, calcdisRetVoCRC, calcinConCRC, calcSysParCRC, calcAnaBrCRC, 
                               calcDisBrCRC, calcRemAnStCRC, calcRemDiStCRC, thisSet);

        }
        /// <summary>
        /// Treats ConfigData as a run of 16-bit words, where word j is named by
        /// CONFIG_INFO_FORMAT[j]. Names the switch does not list, such as the version fields, are
        /// skipped. ConfigData needs at least twice as many bytes as the format has entries, or
        /// indexing throws. For example, if entry 3 is "NameCRC" and bytes 6 and 7 are 0x34 and
        /// 0x12, readnameCRC becomes 0x1234.
        /// </summary>
        public static void breakdownConfigDataCRC(byte[] ConfigData, FSCItemDef thisSet)
        {
            for (int j = 0; j < thisSet.CONFIG_INFO_FORMAT.Length; j++)
            {
                if (j < thisSet.CONFIG_INFO_FORMAT.Length)
                {
                    // Matching uses exact, case-sensitive strings. A misspelt format name falls to
                    // default, and the stored value in that slot is ignored.
                    switch (thisSet.CONFIG_INFO_FORMAT[j])
                    {
                        case "ConfigCRC":
                            // Each word is stored low byte first: ConfigData[j*2] is the low byte
                            // and ConfigData[j*2+1] is the high byte.
                            readConfigCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "ConfigNumberOfNodes":
                            readNumberofNodes = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "ConfigNodeNumber":
                            readNodeNumber = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "ConfigGlobalID":
                            readGlobalID = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "NameCRC":
                            readnameCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "BlockListCRC":
                            readblockSeqCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "ModbusRegistersCRC":
                            readmodbusRegCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "ModbusCoilsCRC":
                            readmodbusCoilCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "AnalogRetentiveCRC":
                            readanaRetCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "AnalogRetentiveVolatileCRC":
                            readanaRetVoCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "DiscreteRetentiveCRC":
                            readdisRetCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "DiscreteRetentiveVolatileCRC":
                            readdisRetVoCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "InputsCRC":
                            readinConCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "SystemParametersCRC":
                            readSysParCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "AnalogBroadcastListCRC":
                            readAnaBrCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "DiscreteBroadcastListCRC":
                            readDisBrCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "RemoteAnalogStartsCRC":
                            readRemAnStCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            readRemDiStCRC = (ushort)((ConfigData[j * 2 + 1] << 8) + ConfigData[j * 2]);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the config header in CONFIG_INFO_FORMAT order with the ConfigCRC word zeroed.
        /// The given section CRCs fill their slots, the version and product words come from
        /// thisSet, and the node fields come from the read fields. It then hashes every word except
        /// the ConfigCRC word and stores the result in calcConfigCRC.
        /// </summary>
        public static void findconfigInfoCRC(ushort NameCRC, ushort BlockListCRC, ushort ModbusRegistersCRC,
                                        ushort ModbusCoilsCRC, ushort AnalogRetentiveCRC, ushort AnalogRetentiveVolatileCRC,
                                        ushort DiscreteRetentiveCRC, ushort DiscreteRetentiveVolatileCRC, ushort InputsCRC, 
                                        ushort SystemParametersCRC, ushort AnalogBroadcastListCRC, ushort DiscreteBroadcastListCRC, 
                                        ushort RemoteAnalogStartsCRC, ushort RemoteDiscreteStartsCRC, FSCItemDef thisSet)
        {
            //calculate crc
            byte[] ConfigDataCRCOut = new byte[thisSet.CONFIG_INFO_FORMAT.Length * 2];

            ushort TempConfigFirmwareMajorVersion = (ushort)(thisSet.FIRMWARE_MAJOR_VERSION);
            ushort TempConfigFirmwareMinorVersion = (ushort)(thisSet.FIRMWARE_MINOR_VERSION);
            ushort TempConfigBlockwareMajorVersion = (ushort)(thisSet.BLOCKWARE_MAJOR_VERSION);
            ushort TempConfigBlockwareMinorVersion = (ushort)(thisSet.BLOCKWARE_MINOR_VERSION);
            // Only the first compatible hardware version enters the header, so that array must
            // hold at least one entry.
            ushort TempConfigHardwareVersion = (ushort)(thisSet.COMPATIBLE_HARDWARE_VERSIONS[0]);
            ushort TempConfigMemoryMapVersion = (ushort)(thisSet.MEMORY_MAP_VERSION);
            ushort TempConfigProductCode = (ushort)(thisSet.PRODUCT_CODE);
            // Node count, global ID and node number are not recomputed. They are copied from what
            // breakdownConfigDataCRC read, so the config CRC uses the received values for these
            // words.
            ushort TempConfigNumberOfNodes = readNumberofNodes;
            ushort TempGlobalID = readGlobalID;
            ushort TempConfigNodeNumber = readNodeNumber;
            // Stays 0 when the format has no ConfigCRC entry. In that case the first word,
            // whatever it holds, is the one cut out of the hash below.
            int tempconfigCRCOffset = 0;

            // Walks the same layout as breakdownConfigDataCRC, so each value lands at the byte
            // offset its stored counterpart was read from.
            for (int j = 0; j < thisSet.CONFIG_INFO_FORMAT.Length; j++)
            {
                if (j < thisSet.CONFIG_INFO_FORMAT.Length)
                {
                    switch (thisSet.CONFIG_INFO_FORMAT[j])
                    {
                        case "ConfigCRC":
                            // Records where the CRC word sits, so it can be cut out before hashing
                            // and filled in afterwards.
                            tempconfigCRCOffset = j * 2;
                            ConfigDataCRCOut[j * 2] = 0;
                            ConfigDataCRCOut[j * 2 + 1] = 0;
                            break;
                        case "ConfigFirmwareMajorVersion":
                            // Words are written low byte first, mirroring how
                            // breakdownConfigDataCRC reads them; for example, 0x0102 becomes bytes
                            // 0x02 then 0x01.
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigFirmwareMajorVersion & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigFirmwareMajorVersion >> 8);
                            break;
                        case "ConfigFirmwareMinorVersion":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigFirmwareMinorVersion & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigFirmwareMinorVersion >> 8);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigBlockwareMajorVersion & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigBlockwareMajorVersion >> 8);
                            break;
                        case "ConfigBlockwareMinorVersion":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigBlockwareMinorVersion & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigBlockwareMinorVersion >> 8);
                            break;
                        case "ConfigHardwareVersion":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigHardwareVersion & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigHardwareVersion >> 8);
                            break;
                        case "ConfigMemoryMapVersion":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigMemoryMapVersion & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigMemoryMapVersion >> 8);
                            break;
                        case "ConfigProductCode":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigProductCode & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigProductCode >> 8);
                            break;
                        case "ConfigNumberOfNodes":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigNumberOfNodes & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigNumberOfNodes >> 8);
                            break;
                        case "ConfigNodeNumber":
                            ConfigDataCRCOut[j * 2] = (byte)(TempConfigNodeNumber & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempConfigNodeNumber >> 8);
                            break;
                        case "ConfigGlobalID":
                            ConfigDataCRCOut[j * 2] = (byte)(TempGlobalID & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(TempGlobalID >> 8);
                            break;
                        case "NameCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(NameCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(NameCRC >> 8);
                            break;
                        case "BlockListCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(BlockListCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(BlockListCRC >> 8);
                            break;
                        case "ModbusRegistersCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(ModbusRegistersCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(ModbusRegistersCRC >> 8);
                            break;
                        case "ModbusCoilsCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(ModbusCoilsCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(ModbusCoilsCRC >> 8);
                            break;
                        case "AnalogRetentiveCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(AnalogRetentiveCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(AnalogRetentiveCRC >> 8);
                            break;
                        case "AnalogRetentiveVolatileCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(AnalogRetentiveVolatileCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(AnalogRetentiveVolatileCRC >> 8);
                            break;
                        case "DiscreteRetentiveCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(DiscreteRetentiveCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(DiscreteRetentiveCRC >> 8);
                            break;
                        case "DiscreteRetentiveVolatileCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(DiscreteRetentiveVolatileCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(DiscreteRetentiveVolatileCRC >> 8);
                            break;
                        case "InputsCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(InputsCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(InputsCRC >> 8);
                            break;
                        case "SystemParametersCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(SystemParametersCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(SystemParametersCRC >> 8);
                            break;
                        case "AnalogBroadcastListCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(AnalogBroadcastListCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(AnalogBroadcastListCRC >> 8);
                            break;
                        case "DiscreteBroadcastListCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(DiscreteBroadcastListCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(DiscreteBroadcastListCRC >> 8);
                            break;
                        case "RemoteAnalogStartsCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(RemoteAnalogStartsCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(RemoteAnalogStartsCRC >> 8);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            ConfigDataCRCOut[j * 2] = (byte)(RemoteDiscreteStartsCRC & 0xFF);
                            ConfigDataCRCOut[j * 2 + 1] = (byte)(RemoteDiscreteStartsCRC >> 8);
                            break;
                        // Unknown names leave their two bytes at the array's default of zero. They
                        // still take up space in the hashed buffer, so they affect the CRC as zero
                        // words.
                        default:
                            break;
                    }
                }
            }
            // Needs at least one format entry. With none, the length would be -2 and the
            // allocation would throw.
            byte[] ConfigDataCRCoutMinusCRCOut = new byte[ConfigDataCRCOut.Length - 2];

            // Copies the bytes before the CRC word, then shifts the rest down by two. For example,
            // the format NameCRC, ConfigCRC, BlockListCRC gives a 6-byte buffer with offset 2, and
            // the hashed bytes are 0, 1, then 4, 5.
            for (int j = 0; j < tempconfigCRCOffset; j++)
            {
                ConfigDataCRCoutMinusCRCOut[j] = ConfigDataCRCOut[j];
            }
            for (int j = tempconfigCRCOffset; j < ConfigDataCRCOut.Length - 2; j++)
            {
                ConfigDataCRCoutMinusCRCOut[j] = ConfigDataCRCOut[j + 2];
            }
            // The hash leaves out the CRC word itself, which is why zeroing that word above has no
            // effect on the result.
            ushort result = CRC16.CRCrev16(ConfigDataCRCoutMinusCRCOut);

            // This is the value compareCRC tests against readConfigCRC.
            calcConfigCRC = result;

            // Writes the CRC into its slot low byte first, completing the rebuilt header.
            ConfigDataCRCOut[tempconfigCRCOffset] = (byte)(result & 0xFF);
            ConfigDataCRCOut[tempconfigCRCOffset + 1] = (byte)(result >> 8);
        }
	}
}
