/*
 * Moves an FSC device's configuration over a serial Modbus link. WriteConfiguration pushes every
 * section of an FSCConfiguration to the device, and ReadConfiguration pulls the same sections back
 * into a new FSCConfiguration. ReadBlockwareAreaSegment reads a run of registers. Each method
 * opens its own connection through FSC1Connection.CreateAsync and passes its device I/O to
 * Serial.RunIO together with that connection's port. The two transfer methods step a PopUpProgress
 * bar as each section moves, and each request names its section by a ModbusCustomFunction code.
 * Writing is wrapped in enter and exit config mode commands; reading sends neither.
 */
using System;
using System.Threading.Tasks;
using USBSerial;
using VelvaVio.NewFileStructure.Connections;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;
using BelviLia;
using VelvaVio.View;
using static VelvaVio.NewFileStructure.Connections.FSC1Connection;

namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller
{
    /// <summary>
    /// Holds no state of its own: a call works only from its arguments, a fresh connection and, for
    /// reads, the global CompareVariables.LoadedItemSet.
    /// </summary>
    public static class FSCController
    {
        /// <summary>
        /// Sends the sections in a fixed order between the enter and exit commands. The first step
        /// whose write returns false throws an Exception naming that section, and nothing after it
        /// is sent by this call, not even the exit command. A null section throws
        /// NullReferenceException when its step is reached, after the earlier sections have already
        /// gone out.
        /// </summary>
        public static async Task WriteConfiguration(FSCConfiguration configuration, PopUpProgress progressReporter)
        {
            // A new connection is made on each call, and its ProtocolVersion decides below whether
            // anything is written at all.
            var connection = await FSC1Connection.CreateAsync();

            progressReporter.pbStatus.Maximum = 16;

            // The whole enter, send and exit sequence runs inside one RunIO call that is given the
            // connection's port.
            await USBSerial.Serial.RunIO(async () =>
            {
                // Only protocol version 1 is handled. For any other version the lambda does
                // nothing and raises no exception, so the returned task completes normally.
                if (connection.ProtocolVersion == 1)
                {

                    progressReporter.Update(1, "Entering Config Mode");
                    // Every later send depends on the device accepting this command. If it returns
                    // false, the else branch throws and no section is sent.
                    if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.EnterConfigMode))
                    {
                        progressReporter.Update(2, "Writing Config Data");
                        // The configuration information is the only section converted to bytes at
                        // send time, and the only one sent with the NonStandard variant of the
                        // custom-function write. Every other section passes its Data array to
                        // WriteToCustomModbusFunction.
                        if (Protocol.WriteToCustomModbusFunctionNonStandard(connection.Port, (int)ModbusCustomFunction.SendConfigInfo, configuration.ConfigurationInfo.ConvertConfigurationInformationToBytes()) == false)
                        {
                            throw new Exception("Could not send configuration data");
                        }

                        // From here each section follows the same pattern: update the progress,
                        // send one custom function code with that section's Data, and throw if the
                        // write returns false.
                        progressReporter.Update(3, "Writing Blockware Name");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendBlockwareName, configuration.BlockwareName.Data) == false)
                        { 
                            throw new Exception("Could not send blockware name");
                        }

                        progressReporter.Update(4, "Writing Block Sequence");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendBlockInfo, configuration.BlockSequence.Data) == false)
                        {
                            throw new Exception("Could not send block sequence");
                        }

                        progressReporter.Update(5, "Writing Analog Retentive");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendAnalogRetentive, configuration.AnalogRetentive.Data) == false)
                        {
                            throw new Exception("Could not send analog retentive");
                        }

                        progressReporter.Update(6, "Writing Discrete Retentive");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendDiscreteRetentive, configuration.DiscreteRetentive.Data) == false)
                        {
                            throw new Exception("Could not send discrete retentive");
                        }

                        progressReporter.Update(7, "Writing Analog Retentive Volatile");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendAnalogRetentiveVolatile, configuration.AnalogRetentiveVolatile.Data) == false)
                        {
                            throw new Exception("Could not send analog retentive volatile");
                        }

                        progressReporter.Update(8, "Writing Discrete Retentive Volatile");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendDiscreteRetentiveVolatile, configuration.DiscreteRetentiveVolatile.Data) == false)
                        {
                            throw new Exception("Could not send discrete retentive volatile");
                        }

                        progressReporter.Update(9, "Writing Remote Analog Start Offsets");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendRemoteAnalogNodeStartOffsets, configuration.RemoteAnalogStartOffsets.Data) == false)
                        {
                            throw new Exception("Could not send remote analog start offsets");
                        }

                        progressReporter.Update(10, "Writing Remote Discrete Start Offsets");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendRemoteDiscreteNodeStartOffsets, configuration.RemoteDiscreteStartOffsets.Data) == false)
                        {
                            throw new Exception("Could not send remote discrete start offsets");
                        }

                        progressReporter.Update(11, "Writing Analog Broadcast List");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendAnalogBroadcastList, configuration.AnalogBroadcastList.Data) == false)
                        {
                            throw new Exception("Could not send analog broadcast list");
                        }

                        progressReporter.Update(12, "Writing Discrete Broadcast List");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendDiscreteBroadcastList, configuration.DiscreteBroadcastList.Data) == false)
                        {
                            throw new Exception("Could not send discrete broadcast list");
                        }

                        progressReporter.Update(13, "Writing System Parameters");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendSystemParameters, configuration.SystemParameters.Data) == false)
                        {
                            throw new Exception("Could not send system parameters");
                        }

                        progressReporter.Update(14, "Writing Input Connections");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendInputConnections, configuration.InputConnections.Data) == false)
                        {
                            throw new Exception("Could not send input connections");
                        }

                        progressReporter.Update(15, "Writing Modbus Registers");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendModbusRegisters, configuration.ModbusRegisters.Data) == false)
                        {
                            throw new Exception("Could not send modbus registers");
                        }

                        progressReporter.Update(16, "Writing Modbus Coils");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.SendModbusCoils, configuration.ModbusCoils.Data) == false)
                        {
                            throw new Exception("Could not send modbus coils");
                        }

                        // The exit command carries no payload and is reached only after all
                        // fifteen sections have been written successfully.
                        progressReporter.Update(17, "Exiting Config Mode");
                        if (Protocol.WriteToCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ExitConfigMode) == false)
                        {
                            throw new Exception("Could not exit config mode");
                        }
                    }
                    else 
                    {
                        throw new Exception("Could not enter config mode");
                    }
                }

            }, connection.Port);

        }

        /// <summary>
        /// Reads the sections in a different order from WriteConfiguration. It then passes them to
        /// the FSCConfiguration constructor in that constructor's own argument order, so any change
        /// here must keep each array in its matching parameter position. No config mode command is
        /// sent, and the read results are not checked in this method: whatever
        /// ReadFromCustomModbusFunction returns is stored as it is.
        /// </summary>
        public static async Task<FSCConfiguration> ReadConfiguration(FSCNodeManager nodeManager, PopUpProgress progressReporter)
        {
            var connection = await FSC1Connection.CreateAsync();

            progressReporter.pbStatus.Maximum = 15;

            return await Serial.RunIO(() =>
            {
                // Runs before any size is read from nodeManager.ItemDef below. It is given the
                // first item of the connection's BlockwareVersion tuple and the connection's
                // MemoryMapVersion.
                nodeManager.PrepareBlockwareVersion(connection.BlockwareVersion.Item1, connection.MemoryMapVersion);

                // Each size comes from nodeManager.ItemDef cast to FSCItemSet, so an ItemDef of
                // any other type throws InvalidCastException. The configuration information asks
                // for two bytes per CONFIG_INFO_FORMAT entry: for example, 12 entries request 24
                // bytes.
                byte[] configurationInformation = new byte[((FSCItemSet)nodeManager.ItemDef).CONFIG_INFO_FORMAT.Length * 2]; //Configuration information
                byte[] blockwareName = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_CHARS_BLOCKWARE_NAME];                  //Blockware name, maximum length
                byte[] blockSequence = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_NUM_BLOCKS];                            //Block sequence
                // The two discrete sizes are multiplied as doubles and converted back with
                // Convert.ToInt16. That call rounds to the nearest whole number, with ties going
                // to the even one, and throws OverflowException above 32767. For example, a count
                // of 100 at 0.125 bytes each gives 12.5, which becomes 12.
                byte[] discreteRetentive = new byte[Convert.ToInt16(Convert.ToDouble(((FSCItemSet)nodeManager.ItemDef).MAX_DISCRETE_RETENTIVE) * ((FSCItemSet)nodeManager.ItemDef).RETENTIVE_DISCRETE_BYTES)];                //Discrete Retentive, maximum length
                byte[] discreteRetentiveVolatile = new byte[Convert.ToInt16(Convert.ToDouble(((FSCItemSet)nodeManager.ItemDef).MAX_DISCRETE_RETENTIVE_VOLATILE) * ((FSCItemSet)nodeManager.ItemDef).VOLATILE_DISCRETE_BYTES)];       //Discrete Retentive Volatile, maximum length
                byte[] analogRetentive = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_ANALOG_RETENTIVE * ((FSCItemSet)nodeManager.ItemDef).RETENTIVE_ANALOG_BYTES];             //Analog Retentive, maximum length
                byte[] analogRetentiveVolatile = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_ANALOG_RETENTIVE_VOLATILE * ((FSCItemSet)nodeManager.ItemDef).VOLATILE_ANALOG_BYTES]; //Analog Retentive Volatile, maximum length
                byte[] inputConnections = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_BLOCK_INPUTS * ((FSCItemSet)nodeManager.ItemDef).INPUT_BYTES];                                 //Input Connections, maximum length
                // Registers and coils both ask for two bytes per item, so 50 coils request 100
                // bytes.
                byte[] modbusRegisters = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_MODBUS_REGISTERS * 2];                  //Modbus Registers, maximum length
                byte[] modbusCoils = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_MODBUS_COILS * 2];                        //Modbus Coils, maximum length
                byte[] analogBroadcast = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_ANALOG_BROADCAST_ITEMS_PER_NODE * ((FSCItemSet)nodeManager.ItemDef).BROADCAST_ITEM_BYTES]; //Analog Broadcast, maximum length
                byte[] discreteBroadcast = new byte[((FSCItemSet)nodeManager.ItemDef).MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE * ((FSCItemSet)nodeManager.ItemDef).BROADCAST_ITEM_BYTES]; //Discrete Broadcast, maximum length
                // These three sections use fixed request lengths instead of sizes taken from the
                // item set.
                byte[] remoteAnalogStart = new byte[20];                                    //Remote Analog Start, maximum length
                byte[] remoteDiscreteStart = new byte[20];                                  //Remote Discrete Start, maximum length
                byte[] systemParameters = new byte[16];                                     //System Parameters, maximum length
                progressReporter.Update(1, "Reading Configuration Data");
                // Each buffer above is used only for its Length, which becomes the byte count
                // asked for with one custom function code. The variable is then overwritten with
                // the returned array, so what gets stored is the read's result and not the buffer
                // allocated above.
                configurationInformation = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveConfigInfo, configurationInformation.Length);       //Get Configuration Information
                progressReporter.Update(2, "Reading Blockware Name");
                blockwareName = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveBlockwareName, blockwareName.Length);                //Get BlockWare Name
                progressReporter.Update(3, "Reading Block Sequence");
                blockSequence = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveBlockInfo, blockSequence.Length);                 //Get Block Sequence Information
                progressReporter.Update(4, "Reading Discrete Retentive");
                discreteRetentive = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveDiscreteRetentive, discreteRetentive.Length);       //Get Discrete Retentive Information
                progressReporter.Update(5, "Reading Discrete Retentive Volatile");
                discreteRetentiveVolatile = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveDiscreteRetentiveVolatile, discreteRetentiveVolatile.Length); //Get Discrete Retentive Volatile Information
                progressReporter.Update(6, "Reading Analog Retentive");
                analogRetentive = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveAnalogRetentive, analogRetentive.Length);             //Get Analog Retentive Information
                progressReporter.Update(7, "Reading Analog Retentive Volatile");
                analogRetentiveVolatile = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveAnalogRetentiveVolatile, analogRetentiveVolatile.Length);//Get Analog Retentive Volatile Information
                progressReporter.Update(8, "Reading Input Connections");
                inputConnections = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveInputConnections, inputConnections.Length);           //Get Input Connections Information
                progressReporter.Update(9, "Reading Modbus Registers");
                modbusRegisters = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveModbusRegisters, modbusRegisters.Length);             //Get Modbus Registers Information
                progressReporter.Update(10, "Reading Modbus Coils");
                modbusCoils = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveModbusCoils, modbusCoils.Length);                     //Get Modbus Coils Information
                progressReporter.Update(11, "Reading Analog Broadcast");
                analogBroadcast = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveAnalogBroadcastList, analogBroadcast.Length);           //Get Analog Broadcast Information
                progressReporter.Update(12, "Reading Discrete Broadcast");
                discreteBroadcast = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveDiscreteBroadcastList, discreteBroadcast.Length);       //Get Discrete Broadcast Information
                progressReporter.Update(13, "Reading Remote Analog Start");
                remoteAnalogStart = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveRemoteAnalogNodeStartOffsets, remoteAnalogStart.Length);     //Get Remote Analog Start Information
                progressReporter.Update(14, "Reading Remote Discrete Start");
                remoteDiscreteStart = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveRemoteDiscreteNodeStartOffsets, remoteDiscreteStart.Length); //Get Remote Discrete Start Information
                progressReporter.Update(15, "Reading System Parameters");
                systemParameters = Protocol.ReadFromCustomModbusFunction(connection.Port, (int)ModbusCustomFunction.ReceiveSystemParameters, systemParameters.Length);        //Get System Parameters Information

                // The lambda is synchronous and wraps its result in Task.FromResult for RunIO. The
                // item set given to the constructor is the global CompareVariables.LoadedItemSet,
                // not the nodeManager.ItemDef that set the request sizes above.
                return Task.FromResult(new FSCConfiguration(configurationInformation, blockwareName, blockSequence, discreteRetentive, discreteRetentiveVolatile, analogRetentive, analogRetentiveVolatile, inputConnections, modbusRegisters,
                                                            modbusCoils, analogBroadcast, discreteBroadcast, remoteAnalogStart, remoteDiscreteStart, systemParameters, BelviLia.CompareVariables.LoadedItemSet));
            }, connection.Port);
        }

        /// <summary>
        /// Reads count registers starting at the given block-area address. It reports no progress
        /// and returns the ushort array exactly as ReadRegisters produces it.
        /// </summary>
        public static async Task<ushort[]> ReadBlockwareAreaSegment(BlockwareAreaModbusAddress address, int count)
        {
            var connection = await FSC1Connection.CreateAsync();

            return await Serial.RunIO(async() =>
            {
               // The enum's numeric value is offset by 40000 before the read, so an address whose
               // value is 12 is requested as register 40012.
               return await Task.FromResult(Protocol.ReadRegisters(connection.Port, (int)address + 40000, count));
            }, connection.Port);

        }

    }
}
