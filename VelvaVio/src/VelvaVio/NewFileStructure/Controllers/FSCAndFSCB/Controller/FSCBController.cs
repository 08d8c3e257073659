/*
 * Moves a controller's blockware configuration over a serial packet protocol, either writing every
 * area from an FSCConfiguration or reading every area back into one. Each public entry point opens
 * a new FSCBConnection and builds an FSCMemoryMap from that connection's memory map version. The
 * builder methods use the map to split one area into numbered byte chunks, and the request methods
 * send one packet per chunk, addressing each by item count and item offset worked out through
 * GetItemByteSize. Writing is wrapped in enter and exit config mode commands, while a full read is
 * checked against the CRCs held in the configuration information. Progress advances one step per
 * packet sent.
 */
using BelviLia;
using InteropTest;
using LinqExtensions;
using Modbus;
using VelvaVio.NewFileStructure.Communication.Protocols.FCP;
using static VelvaVio.NewFileStructure.Communication.Protocols.FCP.FCPVersion1;
using static VelvaVio.NewFileStructure.Communication.Protocols.FCP.FCPVersion1.Commands;
using static VelvaVio.NewFileStructure.Communication.Protocols.FCP.FCPVersion1.Requests;
using VelvaVio.NewFileStructure.Connections;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;
using VelvaVio.View;
using USBSerial;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller
{
    /// <summary>
    /// Stateless helpers. Every public method opens its own connection, so calls share no state
    /// beyond what the device holds.
    /// </summary>
    public static class FSCBController
    {
        /// <summary>
        /// Writes fifteen areas in a fixed order, from configuration information through system
        /// parameters. All chunk dictionaries are built before the first area write so the progress
        /// bar maximum can be set from their counts. Throws when no valid connection can be made.
        /// </summary>
        public static async Task WriteFSCBBlockware(FSCConfiguration configuration, PopUpProgress progressReporter)
        {
            // A connection is created on every call, and its memory map version and port are used
            // for the rest of the method.
            FSCBConnection connection = await FSCBConnection.CreateAsync();

            if (connection.IsValid)
            {
                // Config mode is entered before any area is written. This command advances
                // progress by one step, which is counted in the maximum below.
                await InternalEnterConfigModeCommand(connection, progressReporter);

                // The same map must reach both the builder and the sender for an area, because
                // both derive item sizes from it.
                FSCMemoryMap memoryMap = new FSCMemoryMap(connection.MemoryMapVersion);

                // The write builder takes its bytes from the configuration and cuts them into
                // chunks holding whole items only. Keys run from 0 and are later turned into item
                // offsets.
                Dictionary<int, IEnumerable<byte>> configurationInformationDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.ConfigInfo, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> blockwareNameDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.BlockwareName, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> blockSequenceDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.BlockList, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> modbusRegistersDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.ModbusRegisters, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> modbusCoilsDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.ModbusCoils, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> analogRetentiveDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.AnalogRetentive, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> discreteRetentiveDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.DiscreteRetentive, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> inputConnectionsDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.BlockInputs, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> analogRetentiveVolatileDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.AnalogRetentiveVolatile, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> discreteRetentiveVolatileDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.DiscreteRetentiveVolatile, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> analogBroadcastListDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.AnalogBroadcastList, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> discreteBroadcastListDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.DiscreteBroadcastList, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> remoteAnalogStartOffsetsDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.RemoteAnalogNodeStartOffsets, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> remoteDiscreteStartOffsetsDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets, configuration, memoryMap);
                Dictionary<int, IEnumerable<byte>> systemParametersDataByPacketNumber = InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea.SystemParameters, configuration, memoryMap);


                // The leading and trailing 1 count the single steps taken by the enter and exit
                // config mode commands. Every chunk adds one more step when its packet is sent.
                progressReporter.pbStatus.Maximum = 1 + configurationInformationDataByPacketNumber.Count() + blockwareNameDataByPacketNumber.Count() 
                    + blockSequenceDataByPacketNumber.Count() + modbusRegistersDataByPacketNumber.Count() 
                    + modbusCoilsDataByPacketNumber.Count() + analogRetentiveDataByPacketNumber.Count() 
                    + discreteRetentiveDataByPacketNumber.Count() + inputConnectionsDataByPacketNumber.Count() 
                    + analogRetentiveVolatileDataByPacketNumber.Count() + discreteRetentiveVolatileDataByPacketNumber.Count() 
                    + analogBroadcastListDataByPacketNumber.Count() + discreteBroadcastListDataByPacketNumber.Count() 
                    + remoteAnalogStartOffsetsDataByPacketNumber.Count() + remoteDiscreteStartOffsetsDataByPacketNumber.Count() 
                    + systemParametersDataByPacketNumber.Count() + 1;

                // Each area write is awaited before the next status is set, so areas reach the
                // device strictly in this sequence and one packet at a time.
                progressReporter.Status = "Writing Configuration Information";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.ConfigInfo, memoryMap, configurationInformationDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Blockware Name";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.BlockwareName, memoryMap, blockwareNameDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Block Sequence";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.BlockList, memoryMap, blockSequenceDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Modbus Registers";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.ModbusRegisters, memoryMap, modbusRegistersDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Modbus Coils";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.ModbusCoils, memoryMap, modbusCoilsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Analog Retentive";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.AnalogRetentive, memoryMap, analogRetentiveDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Discrete Retentive";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.DiscreteRetentive, memoryMap, discreteRetentiveDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Block Inputs";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.BlockInputs, memoryMap, inputConnectionsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Analog Retentive Volatile";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.AnalogRetentiveVolatile, memoryMap, analogRetentiveVolatileDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Discrete Retentive Volatile";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.DiscreteRetentiveVolatile, memoryMap, discreteRetentiveVolatileDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Analog Broadcast List";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.AnalogBroadcastList, memoryMap, analogBroadcastListDataByPacketNumber, connection, progressReporter);

                // The status text is shown to the user as written here.
                progressReporter.Status = "Writing Discrete Broadast List";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.DiscreteBroadcastList, memoryMap, discreteBroadcastListDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Remote Analog Node Start Offsets";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.RemoteAnalogNodeStartOffsets, memoryMap, remoteAnalogStartOffsetsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing Remote Discrete Node Start Offsets";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets, memoryMap, remoteDiscreteStartOffsetsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Writing System Parameters";
                await InternalWriteBlockwareAreaCommand(FSCBBlockwareArea.SystemParameters, memoryMap, systemParametersDataByPacketNumber, connection, progressReporter);

                // Reached only if every area write above finished without throwing, so config mode
                // is left after the system parameters have been sent.
                await InternalExitConfigModeCommand(connection, progressReporter);

            }
            else
            {
                // An invalid connection fails the whole write before any packet is sent.
                throw new Exception("Could not establish a connection");
            }
        }

        /// <summary>
        /// Reads all fifteen areas without entering config mode, builds an FSCConfiguration from
        /// the raw bytes, and returns it only if ten stored CRCs agree with the data read. Any
        /// failed response CRC or CRC mismatch surfaces as an exception rather than a partial
        /// result.
        /// </summary>
        public static async Task<FSCConfiguration> ReadConfiguration(FSCNodeManager nodeManager, PopUpProgress progressReporter)
        {
            FSCBConnection connection = await FSCBConnection.CreateAsync();

            if (connection.IsValid)
            {
                // The item definition is chosen by the first element of the connection's blockware
                // version tuple. It is then replaced by one adjusted to the memory map that
                // matches the connection's memory map version.
                FSCItemDef itemDef = FSCItemDef.GetItemDef(connection.BlockwareVersion.Item1);
                var fSCMemModifier = new FSCMemModifier(itemDef);
                // getAvailableMaps is called on the modifier before GetMemMap is asked for the map
                // of this connection's version.
                fSCMemModifier.getAvailableMaps();
                itemDef = FSCItemDef.GetMemAdjustedItemDef(connection.BlockwareVersion.Item1, fSCMemModifier.GetMemMap(connection.MemoryMapVersion));
                // This map supplies the item counts and item sizes used to size every read.
                FSCMemoryMap memoryMap = new FSCMemoryMap(connection.MemoryMapVersion);

                // Read chunks are zero-filled placeholders whose lengths come from the memory
                // map's item counts. Only their sizes and keys matter, and they also serve as the
                // request payload.
                Dictionary<int, IEnumerable<byte>> configurationInformationDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.ConfigInfo, memoryMap);
                Dictionary<int, IEnumerable<byte>> blockwareNameDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.BlockwareName, memoryMap);
                Dictionary<int, IEnumerable<byte>> blockSequenceDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.BlockList, memoryMap);
                Dictionary<int, IEnumerable<byte>> modbusRegistersDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.ModbusRegisters, memoryMap);
                Dictionary<int, IEnumerable<byte>> modbusCoilsDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.ModbusCoils, memoryMap);
                Dictionary<int, IEnumerable<byte>> analogRetentiveDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.AnalogRetentive, memoryMap);
                Dictionary<int, IEnumerable<byte>> discreteRetentiveDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.DiscreteRetentive, memoryMap);
                Dictionary<int, IEnumerable<byte>> inputConnectionsDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.BlockInputs, memoryMap);
                Dictionary<int, IEnumerable<byte>> analogRetentiveVolatileDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.AnalogRetentiveVolatile, memoryMap);
                Dictionary<int, IEnumerable<byte>> discreteRetentiveVolatileDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.DiscreteRetentiveVolatile, memoryMap);
                Dictionary<int, IEnumerable<byte>> analogBroadcastListDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.AnalogBroadcastList, memoryMap);
                Dictionary<int, IEnumerable<byte>> discreteBroadcastListDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.DiscreteBroadcastList, memoryMap);
                Dictionary<int, IEnumerable<byte>> remoteAnalogStartOffsetsDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.RemoteAnalogNodeStartOffsets, memoryMap);
                Dictionary<int, IEnumerable<byte>> remoteDiscreteStartOffsetsDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets, memoryMap);
                Dictionary<int, IEnumerable<byte>> systemParametersDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea.SystemParameters, memoryMap);


                // Unlike the write, no extra steps are added, because this path sends no config
                // mode commands.
                progressReporter.pbStatus.Maximum = configurationInformationDataByPacketNumber.Count() + blockwareNameDataByPacketNumber.Count() 
                    + blockSequenceDataByPacketNumber.Count() + modbusRegistersDataByPacketNumber.Count() 
                    + modbusCoilsDataByPacketNumber.Count() + analogRetentiveDataByPacketNumber.Count() 
                    + discreteRetentiveDataByPacketNumber.Count() + inputConnectionsDataByPacketNumber.Count() 
                    + analogRetentiveVolatileDataByPacketNumber.Count() + discreteRetentiveVolatileDataByPacketNumber.Count() 
                    + analogBroadcastListDataByPacketNumber.Count() + discreteBroadcastListDataByPacketNumber.Count() 
                    + remoteAnalogStartOffsetsDataByPacketNumber.Count() + remoteDiscreteStartOffsetsDataByPacketNumber.Count() 
                    + systemParametersDataByPacketNumber.Count();

                // Each call returns the area's bytes reassembled in chunk order. Areas are read
                // one after another.
                progressReporter.Status = "Reading Configuration Information";
                byte[] configurationInformation = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.ConfigInfo, memoryMap, configurationInformationDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Blockware Name";
                byte[] blockwareName = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.BlockwareName, memoryMap, blockwareNameDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Block Sequence";
                byte[] blockSequence = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.BlockList, memoryMap, blockSequenceDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Modbus Registers";
                byte[] modbusRegisters = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.ModbusRegisters, memoryMap, modbusRegistersDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Modbus Coils";
                byte[] modbusCoils = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.ModbusCoils, memoryMap, modbusCoilsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Analog Retentive";
                byte[] analogRetentive = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.AnalogRetentive, memoryMap, analogRetentiveDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Discrete Retentive";
                byte[] discreteRetentive = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.DiscreteRetentive, memoryMap, discreteRetentiveDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Block Inputs";
                byte[] inputConnections = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.BlockInputs, memoryMap, inputConnectionsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Analog Retentive Volatile";
                byte[] analogRetentiveVolatile = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.AnalogRetentiveVolatile, memoryMap, analogRetentiveVolatileDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Discrete Retentive Volatile";
                byte[] discreteRetentiveVolatile = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.DiscreteRetentiveVolatile, memoryMap, discreteRetentiveVolatileDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Analog Broadcast List";
                byte[] analogBroadcastList = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.AnalogBroadcastList, memoryMap, analogBroadcastListDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Discrete Broadast List";
                byte[] discreteBroadcastList = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.DiscreteBroadcastList, memoryMap, discreteBroadcastListDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Remote Analog Node Start Offsets";
                byte[] remoteAnalogStartOffsets = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.RemoteAnalogNodeStartOffsets, memoryMap, remoteAnalogStartOffsetsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading Remote Discrete Node Start Offsets";
                byte[] remoteDiscreteStartOffsets = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets, memoryMap, remoteDiscreteStartOffsetsDataByPacketNumber, connection, progressReporter);

                progressReporter.Status = "Reading System Parameters";
                byte[] systemParameters = await InternalReadBlockwareAreaRequest(FSCBBlockwareArea.SystemParameters, memoryMap, systemParametersDataByPacketNumber, connection, progressReporter);

                // The arguments are passed in a different order from the order the areas were read
                // (discrete retentive comes before analog retentive here), so each byte array must
                // line up with its constructor parameter.
                FSCConfiguration config = new FSCConfiguration(configurationInformation, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive,
                    analogRetentiveVolatile, inputConnections, modbusRegisters, modbusCoils, analogBroadcastList, discreteBroadcastList, remoteAnalogStartOffsets, remoteDiscreteStartOffsets, systemParameters, itemDef);

                // The configuration CRC is recomputed over the configuration information minus its
                // first two bytes. The other nine stored CRCs are compared with the CRC properties
                // of the parsed areas. Analog and discrete retentive, their volatile forms and the
                // system parameters are not part of this check.
                if (((config.ConfigurationInfo.ConfigurationCRC != CRC16.CRCrev16(configurationInformation.Skip(2).ToArray())) || (config.ConfigurationInfo.BlockwareNameCRC != config.BlockwareName.CRC) ||
                    (config.ConfigurationInfo.BlockListCRC != config.BlockSequence.CRC) || (config.ConfigurationInfo.ModbusRegistersCRC != config.ModbusRegisters.CRC) || (config.ConfigurationInfo.ModbusCoilsCRC != config.ModbusCoils.CRC) || (config.ConfigurationInfo.InputsCRC != config.InputConnections.CRC) ||
                    (config.ConfigurationInfo.AnalogBroadcastListCRC != config.AnalogBroadcastList.CRC) || (config.ConfigurationInfo.DiscreteBroadcastListCRC != config.DiscreteBroadcastList.CRC) || (config.ConfigurationInfo.RemoteAnalogStartsCRC != config.RemoteAnalogStartOffsets.CRC) || 
                    (config.ConfigurationInfo.RemoteDiscreteStartsCRC != config.RemoteDiscreteStartOffsets.CRC)))
                {
                    throw new Exception("At least one of the CRCs did not match configuration read was unsuccessful");
                }
                
                // Returned only after every listed CRC matched.
                return config;
            }
            else
            {
                throw new Exception("Could not establish a connection");
            }
        }

        /// <summary>
        /// Reads one area from a new connection and returns its raw bytes with no CRC comparison
        /// and no FSCConfiguration parsing. It accepts the AnalogOutputs and DiscreteOutputs areas,
        /// which the write builder does not handle. The progress reporter may be null here, because
        /// the read sender guards its update with a null check.
        /// </summary>
        public static async Task<byte[]> ReadBlockwareArea(FSCBBlockwareArea blockwareArea, PopUpProgress progressReporter = null)
        {
            FSCBConnection connection = await FSCBConnection.CreateAsync();

            if (connection.IsValid)
            {
                FSCMemoryMap memoryMap = new FSCMemoryMap(connection.MemoryMapVersion);

                // The placeholders give the number and size of the requests; their zero bytes
                // become the starting content of the returned array.
                Dictionary<int, IEnumerable<byte>> blockwareAreaDataByPacketNumber = InternalBuildReadBlockwareAreaPackets(blockwareArea, memoryMap);

                return await InternalReadBlockwareAreaRequest(blockwareArea, memoryMap, blockwareAreaDataByPacketNumber, connection, progressReporter);
            }
            else
            {
                throw new Exception("Could not establish a connection");
            }
        }

        /// <summary>
        /// Sends one FSCBWriteBlockware packet per chunk, rebuilding the command payload, the
        /// packet data and the CRC each time, and waits for each reply before sending the next. The
        /// progress reporter must not be null on this path, because it is updated without a null
        /// check.
        /// </summary>
        private static async Task InternalWriteBlockwareAreaCommand(FSCBBlockwareArea blockwareArea, FSCMemoryMap memoryMap, Dictionary<int, IEnumerable<byte>> packetDataByPacketNumber, FSCBConnection connection, PopUpProgress progressReporter)
        {
            await Serial.RunIO(async () =>
            {
                // The item size turns byte counts into the item counts and item offsets that the
                // command carries.
                float itemByteSize = GetItemByteSize(blockwareArea, memoryMap);
                byte maxBytes;

                // The chunk width must match the segment size used by
                // InternalBuildWriteBlockwareAreaPackets, because offsets below are computed from
                // the chunk key times this width. Both use 31 for the two discrete retentive
                // areas.
                if (blockwareArea == FSCBBlockwareArea.DiscreteRetentive || blockwareArea == FSCBBlockwareArea.DiscreteRetentiveVolatile)
                {
                    maxBytes = 31;
                }
                else
                {
                    maxBytes = WriteFSCBBlockwareDataMaxSize;
                }

                // One packet and one command object are reused for every chunk. The type and
                // protocol version are set once, and data and CRC are overwritten each time
                // through the loop.
                Packet writeBlockwarePacket = Packet.Create();

                writeBlockwarePacket.PacketType = PacketTypes.FSCBWriteBlockware;
                writeBlockwarePacket.ProtocolVersion = FCPVersion1.ProtocolVersion;

                WriteFSCBlockware writeBlockwareAreaCommand = WriteFSCBlockware.Create();

                foreach (var packetData in packetDataByPacketNumber)
                {
                    // The final chunk may be shorter than the others, so the length is taken from
                    // the chunk itself.
                    int bytesToWrite = packetData.Value.Count();

                    writeBlockwareAreaCommand.Area = (byte)blockwareArea;
                    // Example: with an item size of 0.125, a 31-byte chunk gives 31 / 0.125 = 248
                    // items, which still fits the byte field.
                    writeBlockwareAreaCommand.NumItems = (byte)(bytesToWrite / itemByteSize);
                    // Offsets come from the chunk key. Example with width 31 and item size 0.125:
                    // key 0 gives offset 0, and key 1 gives 31 / 0.125 = 248, which is where the
                    // first chunk's 248 items end.
                    writeBlockwareAreaCommand.Offset = (ushort)(packetData.Key * maxBytes / itemByteSize);

                    // Only the final chunk gets padding. Earlier chunks fill their whole width and
                    // overwrite what the reused buffer held.
                    if (packetData.Key == packetDataByPacketNumber.Last().Key)
                    {
                        // The length is rounded up to whole 16-byte rows. Example: 20 bytes gives
                        // 1 row plus a remainder of 4, so 2 rows and 32 bytes set to 0xFF. After
                        // the copy below, bytes 20 to 31 stay 0xFF instead of holding bytes left
                        // from the previous chunk.
                        int numberOfRows = bytesToWrite / 16;

                        if ((bytesToWrite % 16) != 0)
                        {
                            numberOfRows++;
                        }

                        int maxSize = numberOfRows * 16;

                        for (int i = 0; i < maxSize; i++)
                        {
                            writeBlockwareAreaCommand.Bytes[i] = 0xFF;
                        }
                    }

                    // The copy comes after the padding, so the data overwrites the 0xFF bytes at
                    // the front and only the tail stays padded.
                    Buffer.BlockCopy(packetData.Value.ToArray(), 0, writeBlockwareAreaCommand.Bytes, 0, bytesToWrite);
                    byte[] writeBlockwareCommandBytes = writeBlockwareAreaCommand.ToBytes();

                    // The serialized command becomes the packet's data area, and the packet is
                    // serialized again below for the CRC and for sending.
                    Buffer.BlockCopy(writeBlockwareCommandBytes, 0, writeBlockwarePacket.Data, 0, writeBlockwareCommandBytes.Length);

                    // The CRC is taken over the first 62 bytes of the serialized packet after the
                    // data has been copied in. Computing it any earlier would cover the previous
                    // chunk's data.
                    ushort crcResult = CRC16.CRCrev16(writeBlockwarePacket.ToBytes().Take(62).ToArray());

                    writeBlockwarePacket.CRC = crcResult;

                    // Progress advances before the send, so a send that fails still leaves this
                    // chunk counted.
                    progressReporter.Update(progressReporter.Value + 1);

                    // The reply is awaited before the next chunk is built, so chunks go out
                    // strictly one at a time and in dictionary order.
                    await Serial.SendReceive<Packet>(connection.Port, writeBlockwarePacket.ToBytes(), connection.PacketTimeout);
                }
            }, connection.Port);
        }

        /// <summary>
        /// Sends one FSCBReadBlockware request per placeholder chunk, checks each reply's CRC, and
        /// copies the returned bytes into one array at the running byte offset. The result has the
        /// same total length as the placeholders. A reply with a bad CRC throws and the whole area
        /// is abandoned.
        /// </summary>
        private static async Task<byte[]> InternalReadBlockwareAreaRequest(FSCBBlockwareArea blockwareArea, FSCMemoryMap memoryMap, Dictionary<int, IEnumerable<byte>> packetDataByPacketNumber, 
            FSCBConnection connection, PopUpProgress progressReporter = null)
        {
            return await Serial.RunIO(async () =>
            {
                float itemByteSize = GetItemByteSize(blockwareArea, memoryMap);
                Packet readBlockwarePacket = Packet.Create();

                readBlockwarePacket.PacketType = PacketTypes.FSCBReadBlockware;
                readBlockwarePacket.ProtocolVersion = FCPVersion1.ProtocolVersion;

                // Running count of bytes requested so far. It sets each request's item offset and
                // where that chunk's reply lands in the result.
                int bytesSentOffset = 0;
                // The result starts as a concatenation of the zero placeholders, so its length
                // equals the area size and each chunk's slot is filled as its reply arrives.
                byte[] responseData = packetDataByPacketNumber.SelectMany(packetData => packetData.Value).ToArray();

                ReadFSCBBlockware readBlockwareAreaRequest = ReadFSCBBlockware.Create();
                foreach (var packetData in packetDataByPacketNumber)
                {
                    int curentPacketSize = packetData.Value.Count();

                    readBlockwareAreaRequest.Area = (byte)blockwareArea;
                    // Example with width 31, item size 0.125 and a 40-byte area: the chunks are 31
                    // and 9 bytes, asking for 248 and then 72 items.
                    readBlockwareAreaRequest.NumItems = (byte)(curentPacketSize / itemByteSize);
                    // Here the offset comes from the running byte total, not the chunk key. In the
                    // 40-byte example the second request starts at 31 / 0.125 = 248.
                    readBlockwareAreaRequest.Offset = (ushort)(bytesSentOffset / itemByteSize);

                    // Same 16-byte-row 0xFF padding as the write path. It is applied only to the
                    // final chunk of the area.
                    if (packetData.Key == packetDataByPacketNumber.Last().Key)
                    {
                        int numberOfRows = curentPacketSize / 16;

                        if ((curentPacketSize % 16) != 0)
                        {
                            numberOfRows++;
                        }

                        int maxSize = numberOfRows * 16;

                        for (int i = 0; i < maxSize; i++)
                        {
                            readBlockwareAreaRequest.Bytes[i] = 0xFF;
                        }
                    }

                    // The zero placeholder bytes are copied into the request, so the front of the
                    // payload is zeros and only the rounded-up tail keeps 0xFF.
                    Buffer.BlockCopy(packetData.Value.ToArray(), 0, readBlockwareAreaRequest.Bytes, 0, curentPacketSize);

                    byte[] readBlockwareAreaRequestBytes = readBlockwareAreaRequest.ToBytes();

                    Buffer.BlockCopy(readBlockwareAreaRequestBytes, 0, readBlockwarePacket.Data, 0, readBlockwareAreaRequestBytes.Length);

                    // The CRC covers the first 62 bytes of the serialized packet and is recomputed
                    // for every chunk, because the command data changes each time.
                    ushort crcResult = CRC16.CRCrev16(readBlockwarePacket.ToBytes().Take(62).ToArray());

                    readBlockwarePacket.CRC = crcResult;

                    // The null-conditional call lets ReadBlockwareArea pass no progress reporter.
                    progressReporter?.Update(progressReporter.Value + 1);

                    Packet responsePacket = await Serial.SendReceive<Packet>(connection.Port, readBlockwarePacket.ToBytes(), connection.PacketTimeout);

                    // Each reply is validated the same way requests are signed, with a CRC over
                    // its first 62 bytes, before its data is trusted.
                    if (responsePacket.CRC != CRC16.CRCrev16(responsePacket.ToBytes().Take(62).ToArray()))
                    {
                        throw new Exception("Invalid response");
                    }

                    // The packet's data area is mapped onto the response layout, whose Bytes field
                    // holds the values the device returned.
                    Communication.Protocols.FCP.FCPVersion1.Responses.ReadFSCBBlockware response = responsePacket.Data.ToStrucure<Communication.Protocols.FCP.FCPVersion1.Responses.ReadFSCBBlockware>();

                    // The counter advances first, so bytesSentOffset minus the chunk size is this
                    // chunk's starting index. Example: the second 9-byte chunk of a 40-byte area
                    // lands at 40 - 9 = 31.
                    bytesSentOffset += curentPacketSize;
                    Buffer.BlockCopy(response.Bytes, 0, responseData, bytesSentOffset - curentPacketSize, curentPacketSize);
                }

                // Chunks never answered leave no gap, because any failure throws before this
                // return.
                return responseData;
            }, connection.Port);
        }

        /// <summary>
        /// Sends a packet carrying only the enter config mode type, version and CRC, and waits for
        /// the reply, whose content is not examined. It advances progress by one step, which is why
        /// the write maximum starts with 1.
        /// </summary>
        private static async Task InternalEnterConfigModeCommand(FSCBConnection connection, PopUpProgress progressReporter)
        {
            await Serial.RunIO(async () =>
            {
                Packet enterConfigPacket = Packet.Create();
                enterConfigPacket.PacketType = PacketTypes.FSCBEnterConfigMode;
                enterConfigPacket.ProtocolVersion = FCPVersion1.ProtocolVersion;

                ushort crcResult = CRC16.CRCrev16(enterConfigPacket.ToBytes().Take(62).ToArray());

                enterConfigPacket.CRC = crcResult;

                // The reporter is dereferenced directly, so this command needs a non-null progress
                // reporter.
                progressReporter.Update(progressReporter.Value + 1);

                Packet enterConfigResponsePacket = await Serial.SendReceive<Packet>(connection.Port, enterConfigPacket.ToBytes(), connection.PacketTimeout);
            }, connection.Port);
        }

        /// <summary>
        /// Mirrors the enter command with the exit config mode type. Its single progress step is
        /// the trailing 1 in the write maximum.
        /// </summary>
        private static async Task InternalExitConfigModeCommand(FSCBConnection connection, PopUpProgress progressReporter)
        {
            await Serial.RunIO(async () =>
            {
                Packet exitConfigModePacket = Packet.Create();
                exitConfigModePacket.PacketType = PacketTypes.FSCBExitConfigMode;
                exitConfigModePacket.ProtocolVersion = FCPVersion1.ProtocolVersion;

                ushort crcResult = CRC16.CRCrev16(exitConfigModePacket.ToBytes().Take(62).ToArray());

                exitConfigModePacket.CRC = crcResult;

                progressReporter.Update(progressReporter.Value + 1);

                Packet exitConfigModeResponsePacket = await Serial.SendReceive<Packet>(connection.Port, exitConfigModePacket.ToBytes(), connection.PacketTimeout);
            }, connection.Port);
        }

        /// <summary>
        /// Cuts one area's configuration bytes into chunks keyed 0, 1, 2 and so on. Each chunk
        /// holds the largest whole number of items that fits in the segment width. Areas without a
        /// case here, including AnalogOutputs and DiscreteOutputs, throw NotImplementedException.
        /// </summary>
        private static Dictionary<int, IEnumerable<byte>> InternalBuildWriteBlockwareAreaPackets(FSCBBlockwareArea blockwareArea, FSCConfiguration configuration, FSCMemoryMap memoryMap)
        {
            byte[] data = new byte[0];
            float itemByteSize = GetItemByteSize(blockwareArea, memoryMap);
            // The default width must equal the maxBytes chosen in
            // InternalWriteBlockwareAreaCommand for the same area, since that method turns keys
            // back into offsets with it.
            int segmentSize = WriteFSCBBlockwareDataMaxSize;

            switch (blockwareArea)
            {
                case FSCBBlockwareArea.ConfigInfo:
                    // The configuration information is taken from ConfigData, while every other
                    // area comes from the Data of its own section object.
                    data = configuration.ConfigData;
                    break;
                case FSCBBlockwareArea.BlockwareName:
                    data = configuration.BlockwareName.Data;
                    break;
                case FSCBBlockwareArea.BlockList:
                    data = configuration.BlockSequence.Data;
                    break;
                case FSCBBlockwareArea.ModbusRegisters:
                    data = configuration.ModbusRegisters.Data;
                    break;
                case FSCBBlockwareArea.ModbusCoils:
                    data = configuration.ModbusCoils.Data;
                    break;
                case FSCBBlockwareArea.AnalogRetentive:
                    data = configuration.AnalogRetentive.Data;
                    break;
                case FSCBBlockwareArea.DiscreteRetentive:
                    data = configuration.DiscreteRetentive.Data;
                    // The discrete areas use a 31-byte width here, and the same value is
                    // hard-coded in the write sender.
                    segmentSize = 31;
                    break;
                case FSCBBlockwareArea.BlockInputs:
                    data = configuration.InputConnections.Data;
                    break;
                case FSCBBlockwareArea.AnalogRetentiveVolatile:
                    data = configuration.AnalogRetentiveVolatile.Data;
                    break;
                case FSCBBlockwareArea.DiscreteRetentiveVolatile:
                    data = configuration.DiscreteRetentiveVolatile.Data;
                    segmentSize = 31;
                    break;
                case FSCBBlockwareArea.AnalogBroadcastList:
                    data = configuration.AnalogBroadcastList.Data;
                    break;
                case FSCBBlockwareArea.DiscreteBroadcastList:
                    data = configuration.DiscreteBroadcastList.Data;
                    break;
                case FSCBBlockwareArea.RemoteAnalogNodeStartOffsets:
                    data = configuration.RemoteAnalogStartOffsets.Data;
                    break;
                case FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets:
                    data = configuration.RemoteDiscreteStartOffsets.Data;
                    break;
                case FSCBBlockwareArea.SystemParameters:
                    data = configuration.SystemParameters.Data;
                    break;
                default:
                    throw new NotImplementedException();
            }
            // The width is rounded down to whole items. Example: width 31 with an item size of 4
            // gives 7 items, so 28-byte chunks. With an item size of 0.125 it gives 248 items, so
            // 31 bytes. Each chunk's index in the sequence becomes its dictionary key.
            return data.Segment((int)(((int)(segmentSize / itemByteSize)) * itemByteSize)).Select((bytes, index) => (index, bytes)).ToDictionary(entry => entry.Item1, entry => entry.Item2);
        }

        /// <summary>
        /// Builds zero-filled placeholder chunks for a read. The total length is the area's item
        /// count from the memory map times its item size, and the chunks are cut to the read
        /// segment width. Unlike the write builder, this one also handles AnalogOutputs and
        /// DiscreteOutputs.
        /// </summary>
        private static Dictionary<int, IEnumerable<byte>> InternalBuildReadBlockwareAreaPackets(FSCBBlockwareArea blockwareArea, FSCMemoryMap memoryMap)
        {
            float itemByteSize = GetItemByteSize(blockwareArea, memoryMap);
            int numberOfItems = 0;
            // Reads use their own default width, except that the 31-byte width is used for the
            // discrete retentive areas and for DiscreteOutputs.
            int segmentSize = ReadFSCBBlockwareDataMaxSize;

            switch (blockwareArea)
            {
                case FSCBBlockwareArea.ConfigInfo:
                    // The item count for the configuration information is the length of the map's
                    // format description rather than a maximum constant.
                    numberOfItems = memoryMap.CONFIG_INFO_FORMAT.Length;
                    break;
                case FSCBBlockwareArea.BlockwareName:
                    numberOfItems = memoryMap.MAX_CHARS_BLOCKWARE_NAME;
                    break;
                case FSCBBlockwareArea.BlockList:
                    numberOfItems = memoryMap.MAX_NUM_BLOCKS;
                    break;
                case FSCBBlockwareArea.ModbusRegisters:
                    numberOfItems = memoryMap.MAX_MODBUS_REGISTERS;
                    break;
                case FSCBBlockwareArea.ModbusCoils:
                    numberOfItems = memoryMap.MAX_MODBUS_COILS;
                    break;
                case FSCBBlockwareArea.AnalogRetentive:
                    numberOfItems = memoryMap.MAX_ANALOG_RETENTIVE;
                    break;
                case FSCBBlockwareArea.DiscreteRetentive:
                    numberOfItems = memoryMap.MAX_DISCRETE_RETENTIVE;
                    segmentSize = 31;
                    break;
                case FSCBBlockwareArea.BlockInputs:
                    numberOfItems = memoryMap.MAX_BLOCK_INPUTS;
                    break;
                case FSCBBlockwareArea.AnalogRetentiveVolatile:
                    numberOfItems = memoryMap.MAX_ANALOG_RETENTIVE_VOLATILE;
                    break;
                case FSCBBlockwareArea.DiscreteRetentiveVolatile:
                    numberOfItems = memoryMap.MAX_DISCRETE_RETENTIVE_VOLATILE;
                    segmentSize = 31;
                    break;
                case FSCBBlockwareArea.AnalogBroadcastList:
                    numberOfItems = memoryMap.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE;
                    break;
                case FSCBBlockwareArea.DiscreteBroadcastList:
                    numberOfItems = memoryMap.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE;
                    break;
                case FSCBBlockwareArea.RemoteAnalogNodeStartOffsets:
                    // The two remote start offset areas always request 10 two-byte items, 20 bytes
                    // each, whatever the memory map version.
                    numberOfItems = 10;
                    break;
                case FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets:
                    numberOfItems = 10;
                    break;
                case FSCBBlockwareArea.SystemParameters:
                    // System parameters are fixed at 8 two-byte items, 16 bytes in all.
                    numberOfItems = 8;
                    break;
                case FSCBBlockwareArea.AnalogOutputs:
                    numberOfItems = memoryMap.MAX_ANALOG_OUTPUTS;
                    break;
                case FSCBBlockwareArea.DiscreteOutputs:
                    numberOfItems = memoryMap.MAX_DISCRETE_OUTPUTS;
                    segmentSize = 31;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Only this array's length is used. Example: 320 items at 0.125 bytes each gives 40
            // bytes.
            byte[] configData = new byte[(int)(numberOfItems * itemByteSize)];

            // Unlike the write builder, this segments by raw bytes rather than whole items.
            // Example: 40 bytes at width 31 gives chunk 0 of 31 bytes and chunk 1 of 9 bytes.
            return Enumerable.Repeat((byte)0x00, configData.Length).ToArray().Segment(segmentSize).Select((bytes, index) => (index, bytes)).ToDictionary(entry => entry.Item1, entry => entry.Item2);
        }

        /// <summary>
        /// Returns how many bytes one item of an area occupies. This is a float so that bit-packed
        /// areas can use fractions: 0.125 means eight items per byte. Values come either from
        /// constants here or from the memory map, and an unknown area throws
        /// NotImplementedException.
        /// </summary>
        private static float GetItemByteSize(FSCBBlockwareArea blockwareArea, FSCMemoryMap memoryMap)
        {
            float itemByteSize;
            switch (blockwareArea)
            {
                case FSCBBlockwareArea.ConfigInfo:
                    itemByteSize = 2;
                    break;
                case FSCBBlockwareArea.BlockwareName:
                    itemByteSize = 1;
                    break;
                case FSCBBlockwareArea.BlockList:
                    itemByteSize = 1;
                    break;
                case FSCBBlockwareArea.ModbusRegisters:
                    itemByteSize = 2;
                    break;
                case FSCBBlockwareArea.ModbusCoils:
                    itemByteSize = 2;
                    break;
                case FSCBBlockwareArea.AnalogRetentive:
                    // The analog retentive, discrete retentive, volatile, input and broadcast
                    // sizes depend on the memory map version rather than being fixed.
                    itemByteSize = memoryMap.RETENTIVE_ANALOG_BYTES;
                    break;
                case FSCBBlockwareArea.DiscreteRetentive:
                    // The discrete sizes are cast to float, so a fractional byte size from the map
                    // keeps its fraction here.
                    itemByteSize = (float)memoryMap.RETENTIVE_DISCRETE_BYTES;
                    break;
                case FSCBBlockwareArea.BlockInputs:
                    itemByteSize = memoryMap.INPUT_BYTES;
                    break;
                case FSCBBlockwareArea.AnalogRetentiveVolatile:
                    itemByteSize = memoryMap.VOLATILE_ANALOG_BYTES;
                    break;
                case FSCBBlockwareArea.DiscreteRetentiveVolatile:
                    itemByteSize = (float)memoryMap.VOLATILE_DISCRETE_BYTES;
                    break;
                case FSCBBlockwareArea.AnalogBroadcastList:
                    itemByteSize = memoryMap.BROADCAST_ITEM_BYTES;
                    break;
                case FSCBBlockwareArea.DiscreteBroadcastList:
                    itemByteSize = memoryMap.BROADCAST_ITEM_BYTES;
                    break;
                case FSCBBlockwareArea.RemoteAnalogNodeStartOffsets:
                    itemByteSize = 2;
                    break;
                case FSCBBlockwareArea.RemoteDiscreteNodeStartOffsets:
                    itemByteSize = 2;
                    break;
                case FSCBBlockwareArea.SystemParameters:
                    itemByteSize = 2;
                    break;
                case FSCBBlockwareArea.AnalogOutputs:
                    itemByteSize = 4;
                    break;
                case FSCBBlockwareArea.DiscreteOutputs:
                    // One bit per item. Example: 248 items occupy 248 × 0.125 = 31 bytes, exactly
                    // one discrete chunk.
                    itemByteSize = 0.125F;
                    break;
                default:
                    throw new NotImplementedException();
            }

            return itemByteSize;
        }
    }
}
