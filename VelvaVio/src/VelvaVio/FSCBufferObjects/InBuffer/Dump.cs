/*
 * Saves and loads a node's configuration as text. Fifteen byte arrays are written as uppercase hex
 * fields, each led by ':', and the header form adds /Key/value lines in front. GetDump and both
 * write methods all go through BuildDump, which fixes the field order, and SeparateDump reads the
 * fields back in that same order. ProcessDump takes the /BWMaj/ and /MMVer/ values from the
 * header, and SeparateDump uses them to build the FSCItemDef it returns. The write methods choose
 * the file with a save dialog and report any exception in a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using BelviLia;
using Microsoft.Win32;
using VelvaVio.FSCBufferObjects.OutBuffer;

namespace VelvaVio.FSCBufferObjects.InBuffer
{
    /// <summary>
    /// Holds no state; every method works only on its arguments and the named file.
    /// </summary>
    internal static class Dump
    {
        /// <summary>
        /// Returns the body text without any header; with a one-byte name {0x41} and config {0x01,
        /// 0x02}, it starts ":41:0102:".
        /// </summary>
        public static string GetDump(byte[] configData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections,
                    byte[] modbusRegisters, byte[] modbusCoils, byte[] AnalogBroadcastList, byte[] DiscreteBroadcastList, byte[] RemoteAnalogStart, byte[] RemoteDiscreteStart, byte[] SystemParameters)
        {
            return BuildDump(configData, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile, inputConnections, modbusRegisters, modbusCoils,
                AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
        }

        public static void WriteDumpToFile(int nodeNumber, byte[] configData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections,
                    byte[] modbusRegisters, byte[] modbusCoils, byte[] AnalogBroadcastList, byte[] DiscreteBroadcastList, byte[] RemoteAnalogStart, byte[] RemoteDiscreteStart, byte[] SystemParameters)
        {
            // The default name carries the node number, so node 3 gives Config_3. Cancelling the
            // dialog writes nothing.
            var saveDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Files (*.eep)|*.eep|All Files (*.*)|*.*",
                FileName = $"Config_{nodeNumber}",
            };

            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    var result = BuildDump(configData, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile, inputConnections, modbusRegisters, modbusCoils,
                        AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
                    // Only the body is written, so reading this file with ProcessDump finds no
                    // header and leaves both versions at 0.
                    System.IO.File.WriteAllText(saveDialog.FileName, result, System.Text.Encoding.UTF8);
                }
                catch (Exception e)
                {
                    // The stack trace is shown as the text and the message as the caption; nothing
                    // is rethrown, so the caller cannot tell that the save failed.
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Works like WriteDumpToFile, but puts a header built from thisDef and thisNode before the
        /// body and gives no default file name.
        /// </summary>
        public static void WriteDumpwBWMM(FSCNode thisNode, FSCItemDef thisDef, byte[] configData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections,
                    byte[] modbusRegisters, byte[] modbusCoils, byte[] AnalogBroadcastList, byte[] DiscreteBroadcastList, byte[] RemoteAnalogStart, byte[] RemoteDiscreteStart, byte[] SystemParameters)
        {
            var saveDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Files (*.pfscr)|*.pfscr|All Files (*.*)|*.*",
            };

            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    var result = BuildDump(configData, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile, inputConnections, modbusRegisters, modbusCoils,
                        AnalogBroadcastList, DiscreteBroadcastList, RemoteAnalogStart, RemoteDiscreteStart, SystemParameters);
                    // thisDef must be an FSCItemSet, or the cast throws inside the try and the
                    // error box is shown. Each header line is a five-letter key between slashes,
                    // then the value and \n, as in /MMVer/4. ProcessDump ends the header at the
                    // first ':', so no header value may contain a colon.
                    result = $"/FWMaj/{((FSCItemSet)thisDef).FIRMWARE_MAJOR_VERSION}\n" +
                            $"/FWMin/{((FSCItemSet)thisDef).FIRMWARE_MINOR_VERSION}\n" +
                            $"/BWMaj/{((FSCItemSet)thisDef).BLOCKWARE_MAJOR_VERSION}\n" +
                            $"/BWMin/{((FSCItemSet)thisDef).BLOCKWARE_MINOR_VERSION}\n" +
                            $"/HWVer/{((FSCItemSet)thisDef).HARDWARE_VERSION}\n" +
                            $"/MMVer/{((FSCItemSet)thisDef).MEMORY_MAP_VERSION}\n" +
                            $"/ProCo/{thisNode.CompProductCode}\n" +
                            $"/NumNo/{thisNode.CompNumberofNodes}\n" +
                            $"/GloID/{thisNode.CompGlobalID}\n" +
                            $"/NoNum/{thisNode.NodeNumber}\n" +
                            $"{result}";
                    System.IO.File.WriteAllText(saveDialog.FileName, result, System.Text.Encoding.UTF8);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public static FSCItemDef ReadDumpwBWMM(string filePath, out byte[] ConfigData, out byte[] BlockwareName, out byte[] BlockSequence, out byte[] DiscreteRetentive, out byte[] DiscreteRetentiveVolatile, out byte[] AnalogRetentive, out byte[] AnalogRetentiveVolatile, out byte[] InputConnections,
                    out byte[] ModbusRegisters, out byte[] ModbusCoils, out byte[] AnalogBroadcastList, out byte[] DiscreteBroadcastList, out byte[] RemoteAnalogStart, out byte[] RemoteDiscreteStart, out byte[] SystemParameters)
        {
            // Forwards unchanged to ProcessDump.
            return ProcessDump(filePath, out ConfigData, out BlockwareName, out BlockSequence, out DiscreteRetentive, out DiscreteRetentiveVolatile, out AnalogRetentive, out AnalogRetentiveVolatile, out InputConnections, out ModbusRegisters, out ModbusCoils,
                out AnalogBroadcastList, out DiscreteBroadcastList, out RemoteAnalogStart, out RemoteDiscreteStart, out SystemParameters);
        }

        private static string PrepareReadableDump(byte[] byteBuff, byte[] bnamebuff, byte[] funSeqBuff, byte[] disret, byte[] DiReVo, byte[] anaret, byte[] AnReVo, byte[] inpConn, byte[] modRefbuff, byte[] modCoilbuff, byte[] AnBrList, byte[] DiBrList, byte[] ReAnSt, byte[] ReDiSt
                    , byte[] SysParam)
        {
            // Labels each hex field in the same order that BuildDump writes them.
            return ""
                + "BlockwareName :" + "\n" + ByteArrayToString(bnamebuff) + "\n"
                + "ConfigData :" + "\n" + ByteArrayToString(byteBuff)
                + "FunctionSequence :" + "\n" + ByteArrayToString(funSeqBuff)
                + "AnalogRetentive :" + "\n" + ByteArrayToString(anaret)
                + "DiscreteRetentive :" + "\n" + ByteArrayToString(disret)
                + "AnalogRetentiveVolatile :" + "\n" + ByteArrayToString(AnReVo)
                + "DiscreteRetentiveVolatile :" + "\n" + ByteArrayToString(DiReVo)
                + "RemoteAnalogStart :" + "\n" + ByteArrayToString(ReAnSt)
                + "RemoteDiscreteStart :" + "\n" + ByteArrayToString(ReDiSt)
                + "AnalogBroadcastList :" + "\n" + ByteArrayToString(AnBrList)
                + "DiscreteBroadcastList :" + "\n" + ByteArrayToString(DiBrList)
                + "SystemParameters :" + "\n" + ByteArrayToString(SysParam)
                + "InputConnections :" + "\n" + ByteArrayToString(inpConn)
                + "ModbusRegisters :" + "\n" + ByteArrayToString(modRefbuff)
                + "ModbusCoils :" + "\n" + ByteArrayToString(modCoilbuff);
        }

        private static string BuildDump(byte[] byteBuff, byte[] bnamebuff, byte[] funSeqBuff, byte[] disret, byte[] DiReVo, byte[] anaret, byte[] AnReVo, byte[] inpConn, byte[] modRefbuff, byte[] modCoilbuff, byte[] AnBrList, byte[] DiBrList, byte[] ReAnSt, byte[] ReDiSt
                    , byte[] SysParam)
        {
            // This order is the file format. It differs from the parameter order (anaret before
            // disret, AnReVo before DiReVo), and SeparateDump must read the fields in exactly this
            // order. The text has 15 colons, one before each of the 15 fields, and an empty array
            // gives an empty field such as "::".
            return ""
                + ":" + ByteArrayToString(bnamebuff) + ":"
                + ByteArrayToString(byteBuff) + ":"
                + ByteArrayToString(funSeqBuff) + ":"
                + ByteArrayToString(anaret) + ":"
                + ByteArrayToString(disret) + ":"
                + ByteArrayToString(AnReVo) + ":"
                + ByteArrayToString(DiReVo) + ":"
                + ByteArrayToString(ReAnSt) + ":"
                + ByteArrayToString(ReDiSt) + ":"
                + ByteArrayToString(AnBrList) + ":"
                + ByteArrayToString(DiBrList) + ":"
                + ByteArrayToString(SysParam) + ":"
                + ByteArrayToString(inpConn) + ":"
                + ByteArrayToString(modRefbuff) + ":"
                + ByteArrayToString(modCoilbuff);
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF". An empty array
        /// gives an empty string, and null throws at ba.Length.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            var hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (var b in ba)
            {
                hex.AppendFormat("{0:X2}", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Reverses ByteArrayToString, reading two characters per byte with Convert.ToByte in base
        /// 16, which also accepts lower case. "0AFF" gives {0x0A, 0xFF} and an empty string gives
        /// an empty array. An odd length makes Substring throw on the last character, and a non-hex
        /// pair makes Convert throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int numberChars = hex.Length;
            byte[] bytes = new byte[numberChars / 2];

            for (int i = 0; i < numberChars; i += 2)
            {
                bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        public static FSCItemDef ProcessDump(string filename, out byte[] ConfigData, out byte[] BlockwareName, out byte[] BlockSequence, out byte[] DiscreteRetentive, out byte[] DiscreteRetentiveVolatile, out byte[] AnalogRetentive, out byte[] AnalogRetentiveVolatile, out byte[] InputConnections,
            out byte[] ModbusRegisters, out byte[] ModbusCoils, out byte[] AnalogBroadcastList, out byte[] DiscreteBroadcastList, out byte[] RemoteAnalogStart, out byte[] RemoteDiscreteStart, out byte[] SystemParameters)
        {
            // Every out array set here is overwritten by SeparateDump before this method returns.
            ConfigData = new byte[1];
            BlockwareName = new byte[1];
            BlockSequence = new byte[1];
            DiscreteRetentive = new byte[1];
            DiscreteRetentiveVolatile = new byte[1];
            AnalogRetentive = new byte[1];
            AnalogRetentiveVolatile = new byte[1];
            InputConnections = new byte[1];
            ModbusRegisters = new byte[1];
            ModbusCoils = new byte[1];
            AnalogBroadcastList = new byte[1];
            DiscreteBroadcastList = new byte[1];
            RemoteAnalogStart = new byte[1];
            RemoteDiscreteStart = new byte[1];
            SystemParameters = new byte[1];
            int BlockwareVersion = 0;
            int MemoryMapVersion = 0;
            var stringData = System.IO.File.ReadAllText(filename, System.Text.Encoding.UTF8);
            // The header ends at the first ':', which is the body's leading separator. The body
            // keeps that colon because SeparateDump skips to the first ':' itself, and a file with
            // no ':' makes Substring throw on index -1.
            var indexOfEndHeader = stringData.IndexOf(':');
            var header = stringData.Substring(0, indexOfEndHeader);
            var body = stringData.Substring(indexOfEndHeader, stringData.Length - indexOfEndHeader);

            // Only /BWMaj/ and /MMVer/ are used. Remove(0, 7) drops the seven-character tag, so
            // "/MMVer/4" gives 4, and a missing line leaves that version at 0.
            foreach (var headerLine in header.Split('\n'))
            {
                if (headerLine.Contains("/BWMaj/"))
                {
                    BlockwareVersion = Convert.ToInt16(headerLine.Remove(0, 7));
                }
                if (headerLine.Contains("/MMVer/"))
                {
                    MemoryMapVersion = Convert.ToInt16(headerLine.Remove(0, 7));
                }
            }
            return SeparateDump(body, BlockwareVersion, MemoryMapVersion, out ConfigData, out BlockwareName, out BlockSequence, out DiscreteRetentive, out DiscreteRetentiveVolatile, out AnalogRetentive, out AnalogRetentiveVolatile, out InputConnections,
            out ModbusRegisters, out ModbusCoils, out AnalogBroadcastList, out DiscreteBroadcastList, out RemoteAnalogStart, out RemoteDiscreteStart, out SystemParameters);
        }

        public static FSCItemDef SeparateDump(string dump, int BWVersion, int MMVersion, out byte[] ConfigData, out byte[] BlockwareName, out byte[] BlockSequence, out byte[] DiscreteRetentive, out byte[] DiscreteRetentiveVolatile, out byte[] AnalogRetentive, out byte[] AnalogRetentiveVolatile, out byte[] InputConnections,
            out byte[] ModbusRegisters, out byte[] ModbusCoils, out byte[] AnalogBroadcastList, out byte[] DiscreteBroadcastList, out byte[] RemoteAnalogStart, out byte[] RemoteDiscreteStart, out byte[] SystemParameters)
        {
            // The returned definition depends on both header versions. GetItemDef(BWVersion) feeds
            // the FSCMemModifier, getAvailableMaps runs before GetMemMap looks up MMVersion, and
            // GetMemAdjustedItemDef combines the two.
            var MemModifier = new FSCMemModifier(FSCItemDef.GetItemDef(BWVersion));
            MemModifier.getAvailableMaps();
            var mm = MemModifier.GetMemMap(MMVersion);
            var thisItemDef = FSCItemDef.GetMemAdjustedItemDef(BWVersion, mm);
            var indexOfSplit = dump.IndexOf(':');
            // Drops everything up to and including the first ':'. Each later step takes the text
            // before the next ':' as one field, then cuts past that colon.
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));
            indexOfSplit = dump.IndexOf(':');
            // These reads must follow the order of BuildDump; a field placed in the wrong order is
            // decoded into the wrong array.
            BlockwareName = StringToByteArray(dump.Substring(0, indexOfSplit));

            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));
            indexOfSplit = dump.IndexOf(':');
            ConfigData = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            BlockSequence = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            // The fourth field is anaret in BuildDump, so AnalogRetentive is read before
            // DiscreteRetentive.
            AnalogRetentive = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            DiscreteRetentive = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            AnalogRetentiveVolatile = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            DiscreteRetentiveVolatile = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            RemoteAnalogStart = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            RemoteDiscreteStart = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            AnalogBroadcastList = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            DiscreteBroadcastList = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            SystemParameters = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            InputConnections = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            indexOfSplit = dump.IndexOf(':');
            ModbusRegisters = StringToByteArray(dump.Substring(0, indexOfSplit));
            dump = dump.Substring(indexOfSplit + 1, dump.Length - (indexOfSplit + 1));

            // The last field has no colon after it, so ModbusCoils takes all the remaining text. A
            // dump with fewer separators makes an earlier IndexOf return -1 and Substring throw.
            ModbusCoils = StringToByteArray(dump.Substring(0, dump.Length));
            return thisItemDef;
        }
    }
}
