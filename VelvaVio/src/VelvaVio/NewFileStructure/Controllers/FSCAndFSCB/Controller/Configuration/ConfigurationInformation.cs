/*
 * Holds a configuration-information record: a list of 16-bit fields whose order and presence come
 * from the CONFIG_INFO_FORMAT key list of the FSCItemSet passed in. Parse fills the properties
 * from raw bytes, one Segment(2) piece per key. Load takes the values directly and then derives
 * ConfigurationCRC from the serialised form. ConvertConfigurationInformationToBytes writes the
 * fields back in the same key order, two bytes each, in host byte order via BitConverter. Every
 * path casts the item definition to FSCItemSet, so any other FSCItemDef type throws
 * InvalidCastException.
 */
using BelviLia;
using LinqExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration
{
    public class ConfigurationInformation
    {
        /// <summary>
        /// Definition whose CONFIG_INFO_FORMAT fixes the field order for parsing, loading and
        /// serialising; it must be an FSCItemSet.
        /// </summary>
        private readonly FSCItemDef _itemDef;

        #region Configuration Information Template

        /// <summary>
        /// Read from the record by Parse, or computed by Load over the serialised fields.
        /// </summary>
        public ushort ConfigurationCRC { get; private set; }

        /// <summary>
        /// Version, product, node and ID values are held as int but stored as 16 bits.
        /// ConvertToBytes casts them to ushort, so 65537 would be written as 1.
        /// </summary>
        public int BlockwareMajorVersion { get; private set; }

        public int BlockwareMinorVersion { get; private set; }

        public int MemoryMapVersion { get; private set; }

        public int ProductCode { get; private set; }

        public int NumberOfNodes { get; private set; }

        public int NodeNumber { get; private set; }

        public int GlobalID { get; private set; }

        public ushort BlockwareNameCRC { get; private set; }

        public ushort BlockListCRC { get; private set; }

        public ushort ModbusRegistersCRC { get; private set; }

        public ushort ModbusCoilsCRC { get; private set; }

        public ushort AnalogRetentiveCRC { get; private set; }

        public ushort AnalogRetentiveVolatileCRC { get; private set; }

        public ushort DiscreteRetentiveCRC { get; private set; }

        public ushort DiscreteRetentiveVolatileCRC { get; private set; }

        public ushort InputsCRC { get; private set; }

        public ushort SystemParametersCRC { get; private set; }

        public ushort AnalogBroadcastListCRC { get; private set; }

        public ushort DiscreteBroadcastListCRC { get; private set; }

        public ushort RemoteAnalogStartsCRC { get; private set; }

        public ushort RemoteDiscreteStartsCRC { get; private set; }

        #endregion

        private ConfigurationInformation(FSCItemDef itemDef)
        {
            _itemDef = itemDef;
        }

        /// <summary>
        /// Fields whose key is missing from the format or from the data stay 0.
        /// </summary>
        public static ConfigurationInformation Parse(byte[] configurationInformationBytes, FSCItemDef itemDef)
        {
            // Construction and parsing are separate steps so the item definition is stored before
            // ParseConfigurationInformationBytes reads its format.
            var result = new ConfigurationInformation(itemDef);
            result.ParseConfigurationInformationBytes(configurationInformationBytes);
            return result;
        }

        /// <summary>
        /// Each argument is stored only if its key appears in CONFIG_INFO_FORMAT; the rest stay 0.
        /// ConfigurationCRC is not an argument because it is computed from the others.
        /// </summary>
        public static ConfigurationInformation Load(
            int blockwareMajorVersion,
            int blockwareMinorVersion,
            int memoryMapVersion,
            int productCode,
            int numberOfNodes,
            int nodeNumber,
            int globalID,
            ushort blockwareNameCRC,
            ushort blockListCRC,
            ushort modbusRegistersCRC,
            ushort modbusCoilsCRC,
            ushort analogRetentiveCRC,
            ushort analogRetentiveVolatileCRC,
            ushort discreteRetentiveCRC,
            ushort discreteRetentiveVolatileCRC,
            ushort inputsCRC,
            ushort systemParametersCRC,
            ushort analogBroadcastListCRC,
            ushort discreteBroadcastListCRC,
            ushort remoteAnalogStartsCRC,
            ushort remoteDiscreteStartsCRC,
            FSCItemDef itemDef)
        {
            // As in Parse, the definition must be set before LoadConfigurationInformation looks up
            // the key list.
            var result = new ConfigurationInformation(itemDef);
            result.LoadConfigurationInformation(
                blockwareMajorVersion,
                blockwareMinorVersion,
                memoryMapVersion,
                productCode,
                numberOfNodes,
                nodeNumber,
                globalID,
                blockwareNameCRC,
                blockListCRC,
                modbusRegistersCRC,
                modbusCoilsCRC,
                analogRetentiveCRC,
                analogRetentiveVolatileCRC,
                discreteRetentiveCRC,
                discreteRetentiveVolatileCRC,
                inputsCRC,
                systemParametersCRC,
                analogBroadcastListCRC,
                discreteBroadcastListCRC,
                remoteAnalogStartsCRC,
                remoteDiscreteStartsCRC);
            return result;
        }

        /// <summary>
        /// Public entry to ConvertToBytes. It throws when the format holds a key the serialiser
        /// does not recognise.
        /// </summary>
        public byte[] ConvertConfigurationInformationToBytes()
        {
            return ConvertToBytes();
        }

        private void ParseConfigurationInformationBytes(byte[] configurationInformationBytes)
        {
            // The cast throws InvalidCastException if _itemDef is some other FSCItemDef.
            var arrayKeys = ((FSCItemSet)_itemDef).CONFIG_INFO_FORMAT;
            // Splits the bytes with Segment(2); each piece is then matched to the key at the same
            // position.
            var arrayValues = configurationInformationBytes.Segment(2);
            // Zip stops at the shorter sequence, so extra bytes are ignored and keys without bytes
            // are left out. ToDictionary throws ArgumentException if the format lists a key twice.
            var dict = arrayKeys.Zip(arrayValues, (key, value) => new { key, value }).ToDictionary(keyValueObject => keyValueObject.key, x => x.value);

            foreach (var keyValuePair in dict)
            {
                // Keys with no case are skipped silently. Each piece must hold at least two bytes
                // or ToUInt16 throws. BitConverter reads in host order, so on a little-endian host
                // the piece {0x34, 0x12} becomes 0x1234.
                switch (keyValuePair.Key)
                {
                    case "ConfigCRC":
                        // The stored checksum is copied as read and not compared with
                        // CalculateCRC, so a record with a wrong CRC still parses without error.
                        ConfigurationCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigBlockwareMajorVersion":
                        // The ToUInt16 result widens into the int property, so parsed values lie
                        // between 0 and 65535.
                        BlockwareMajorVersion = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigBlockwareMinorVersion":
                        BlockwareMinorVersion = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigMemoryMapVersion":
                        MemoryMapVersion = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigProductCode":
                        ProductCode = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigNumberOfNodes":
                        NumberOfNodes = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigNodeNumber":
                        NodeNumber = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ConfigGlobalID":
                        GlobalID = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "NameCRC":
                        BlockwareNameCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "BlockListCRC":
                        BlockListCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ModbusRegistersCRC":
                        ModbusRegistersCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "ModbusCoilsCRC":
                        ModbusCoilsCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "AnalogRetentiveCRC":
                        AnalogRetentiveCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "AnalogRetentiveVolatileCRC":
                        AnalogRetentiveVolatileCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "DiscreteRetentiveCRC":
                        DiscreteRetentiveCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "DiscreteRetentiveVolatileCRC":
                        DiscreteRetentiveVolatileCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "InputsCRC":
                        InputsCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "SystemParametersCRC":
                        SystemParametersCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "AnalogBroadcastListCRC":
                        AnalogBroadcastListCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "DiscreteBroadcastListCRC":
                        DiscreteBroadcastListCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "RemoteAnalogStartsCRC":
                        RemoteAnalogStartsCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                    case "RemoteDiscreteStartsCRC":
                        RemoteDiscreteStartsCRC = BitConverter.ToUInt16(keyValuePair.Value.ToArray(), 0);
                        break;
                }
            }
        }

        private void LoadConfigurationInformation(
            int blockwareMajorVersion,
            int blockwareMinorVersion,
            int memoryMapVersion,
            int productCode,
            int numberOfNodes,
            int nodeNumber,
            int globalID,
            ushort blockwareNameCRC,
            ushort blockListCRC,
            ushort modbusRegistersCRC,
            ushort modbusCoilsCRC,
            ushort analogRetentiveCRC,
            ushort analogRetentiveVolatileCRC,
            ushort discreteRetentiveCRC,
            ushort discreteRetentiveVolatileCRC,
            ushort inputsCRC,
            ushort systemParametersCRC,
            ushort analogBroadcastListCRC,
            ushort discreteBroadcastListCRC,
            ushort remoteAnalogStartsCRC,
            ushort remoteDiscreteStartsCRC)
        {
            // Same cast as in parsing; it throws for any definition that is not an FSCItemSet.
            var arrayKeys = ((FSCItemSet)_itemDef).CONFIG_INFO_FORMAT;
            foreach (var key in arrayKeys)
            {
                // Walking the format, rather than setting every property, leaves fields outside
                // the format at 0, the same as Parse would.
                switch (key)
                {
                    // The CRC is left for the end because it depends on every other field.
                    case "ConfigCRC":
                        break;
                    case "ConfigBlockwareMajorVersion":
                        BlockwareMajorVersion = blockwareMajorVersion;
                        break;
                    case "ConfigBlockwareMinorVersion":
                        BlockwareMinorVersion = blockwareMinorVersion;
                        break;
                    case "ConfigMemoryMapVersion":
                        MemoryMapVersion = memoryMapVersion;
                        break;
                    case "ConfigProductCode":
                        ProductCode = productCode;
                        break;
                    case "ConfigNumberOfNodes":
                        NumberOfNodes = numberOfNodes;
                        break;
                    case "ConfigNodeNumber":
                        NodeNumber = nodeNumber;
                        break;
                    case "ConfigGlobalID":
                        GlobalID = globalID;
                        break;
                    case "NameCRC":
                        BlockwareNameCRC = blockwareNameCRC;
                        break;
                    case "BlockListCRC":
                        BlockListCRC = blockListCRC;
                        break;
                    case "ModbusRegistersCRC":
                        ModbusRegistersCRC = modbusRegistersCRC;
                        break;
                    case "ModbusCoilsCRC":
                        ModbusCoilsCRC = modbusCoilsCRC;
                        break;
                    case "AnalogRetentiveCRC":
                        AnalogRetentiveCRC = analogRetentiveCRC;
                        break;
                    case "AnalogRetentiveVolatileCRC":
                        AnalogRetentiveVolatileCRC = analogRetentiveVolatileCRC;
                        break;
                    case "DiscreteRetentiveCRC":
                        DiscreteRetentiveCRC = discreteRetentiveCRC;
                        break;
                    case "DiscreteRetentiveVolatileCRC":
                        DiscreteRetentiveVolatileCRC = discreteRetentiveVolatileCRC;
                        break;
                    case "InputsCRC":
                        InputsCRC = inputsCRC;
                        break;
                    case "SystemParametersCRC":
                        SystemParametersCRC = systemParametersCRC;
                        break;
                    case "AnalogBroadcastListCRC":
                        AnalogBroadcastListCRC = analogBroadcastListCRC;
                        break;
                    case "DiscreteBroadcastListCRC":
                        DiscreteBroadcastListCRC = discreteBroadcastListCRC;
                        break;
                    case "RemoteAnalogStartsCRC":
                        RemoteAnalogStartsCRC = remoteAnalogStartsCRC;
                        break;
                    case "RemoteDiscreteStartsCRC":
                        RemoteDiscreteStartsCRC = remoteDiscreteStartsCRC;
                        break;
                }
            }

            // Must run after every field is set, because CalculateCRC serialises the current
            // properties. ConfigurationCRC is still 0 here, and Skip(2) drops its bytes when
            // ConfigCRC is the first key.
            ConfigurationCRC = CalculateCRC();
        }

        /// <summary>
        /// Builds the record in format order, two bytes for each recognised key.
        /// </summary>
        private byte[] ConvertToBytes()
        {
            var results = new List<byte>();

            var arrayKeys = ((FSCItemSet)_itemDef).CONFIG_INFO_FORMAT;
            foreach (var key in arrayKeys)
            {
                // A key without a case adds no bytes, and the length check after the loop turns
                // that into an exception.
                switch (key)
                {
                    case "ConfigCRC":
                        // Written as stored; during Load's CRC pass this is still 0.
                        results.AddRange(BitConverter.GetBytes(ConfigurationCRC));
                        break;
                    case "ConfigBlockwareMajorVersion":
                        results.AddRange(BitConverter.GetBytes((ushort)BlockwareMajorVersion));
                        break;
                    case "ConfigBlockwareMinorVersion":
                        results.AddRange(BitConverter.GetBytes((ushort)BlockwareMinorVersion));
                        break;
                    case "ConfigMemoryMapVersion":
                        results.AddRange(BitConverter.GetBytes((ushort)MemoryMapVersion));
                        break;
                    case "ConfigProductCode":
                        results.AddRange(BitConverter.GetBytes((ushort)ProductCode));
                        break;
                    case "ConfigNumberOfNodes":
                        results.AddRange(BitConverter.GetBytes((ushort)NumberOfNodes));
                        break;
                    case "ConfigNodeNumber":
                        results.AddRange(BitConverter.GetBytes((ushort)NodeNumber));
                        break;
                    case "ConfigGlobalID":
                        results.AddRange(BitConverter.GetBytes((ushort)GlobalID));
                        break;
                    case "NameCRC":
                        results.AddRange(BitConverter.GetBytes(BlockwareNameCRC));
                        break;
                    case "BlockListCRC":
                        results.AddRange(BitConverter.GetBytes(BlockListCRC));
                        break;
                    case "ModbusRegistersCRC":
                        results.AddRange(BitConverter.GetBytes(ModbusRegistersCRC));
                        break;
                    case "ModbusCoilsCRC":
                        results.AddRange(BitConverter.GetBytes(ModbusCoilsCRC));
                        break;
                    case "AnalogRetentiveCRC":
                        results.AddRange(BitConverter.GetBytes(AnalogRetentiveCRC));
                        break;
                    case "AnalogRetentiveVolatileCRC":
                        results.AddRange(BitConverter.GetBytes(AnalogRetentiveVolatileCRC));
                        break;
                    case "DiscreteRetentiveCRC":
                        results.AddRange(BitConverter.GetBytes(DiscreteRetentiveCRC));
                        break;
                    case "DiscreteRetentiveVolatileCRC":
                        results.AddRange(BitConverter.GetBytes(DiscreteRetentiveVolatileCRC));
                        break;
                    case "InputsCRC":
                        results.AddRange(BitConverter.GetBytes(InputsCRC));
                        break;
                    case "SystemParametersCRC":
                        results.AddRange(BitConverter.GetBytes(SystemParametersCRC));
                        break;
                    case "AnalogBroadcastListCRC":
                        results.AddRange(BitConverter.GetBytes(AnalogBroadcastListCRC));
                        break;
                    case "DiscreteBroadcastListCRC":
                        results.AddRange(BitConverter.GetBytes(DiscreteBroadcastListCRC));
                        break;
                    case "RemoteAnalogStartsCRC":
                        results.AddRange(BitConverter.GetBytes(RemoteAnalogStartsCRC));
                        break;
                    case "RemoteDiscreteStartsCRC":
                        results.AddRange(BitConverter.GetBytes(RemoteDiscreteStartsCRC));
                        break;
                }
            }

            // Each recognised key adds exactly two bytes, so a format of 22 keys must give 44
            // bytes; one unrecognised key gives 42 and throws. Duplicate keys pass this check and
            // are written twice.
            if (results.Count != arrayKeys.Length * 2)
            {
                throw new Exception("Configuration information bytes did not meet the expected size");
            }

            return results.ToArray();
        }

        /// <summary>
        /// Checksums the serialised record, minus its first two bytes, with CRC16.CRCrev16. The
        /// bytes left out are the stored CRC only when ConfigCRC leads the format.
        /// </summary>
        private ushort CalculateCRC()
        {
            return CRC16.CRCrev16(ConvertToBytes().Skip(2).ToArray());
        }
    }
}
