/*
 * Builds a configuration header from fixed values under a memory map whose CONFIG_INFO_FORMAT
 * lists the header keys. It turns the header into bytes and parses those bytes back. WithFormat
 * writes the map file for version 71 and loads blockware 1 against it, and Header fills the fields
 * in the order Load takes them. Each test clears the item definitions in finally, whether or not
 * its asserts pass.
 */
using System;
using System.Linq;
using BelviLia;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;

namespace VelvaVio.Tests.FSC
{
    /// <summary>
    /// The configuration header: what the FSC1 write sends on function 48
    /// (ConvertConfigurationInformationToBytes) and what both reads parse back to check the CRCs.
    /// </summary>
    [Collection("BelviLia ItemDefs")]
    public class ConfigurationInformationTests
    {
        /// <summary>
        /// Twenty-two keys at two bytes each give the 44-byte header checked below. ConfigCRC is
        /// listed first, so the CRC sits in bytes 0 and 1.
        /// </summary>
        const string Keys = "ConfigCRC,ConfigBlockwareMajorVersion,ConfigBlockwareMinorVersion,ConfigMemoryMapVersion,ConfigProductCode," +
            "ConfigNumberOfNodes,ConfigNodeNumber,ConfigGlobalID,NameCRC,BlockListCRC,ModbusRegistersCRC,ModbusCoilsCRC,AnalogRetentiveCRC," +
            "AnalogRetentiveVolatileCRC,DiscreteRetentiveCRC,DiscreteRetentiveVolatileCRC,InputsCRC,SystemParametersCRC," +
            "AnalogBroadcastListCRC,DiscreteBroadcastListCRC,RemoteAnalogStartsCRC,RemoteDiscreteStartsCRC";

        public ConfigurationInformationTests() { FSCDataFiles.Ensure(); }

        static FSCItemDef WithFormat(string keys)
        {
            // The map file holds only a release name and the CONFIG_INFO_FORMAT limit, so the
            // header layout comes from the keys passed in.
            DraveZaLibrary.BlockwareFixture.Write("fscmap71A", "<FSCMemoryMap><ReleaseName>Map 71</ReleaseName><GlobalLimits id=\"CONFIG_INFO_FORMAT\"><Value>"
                + keys + "</Value></GlobalLimits></FSCMemoryMap>");
            return FSCItemDef.GetMemAdjustedItemDef(FSCDataFiles.Blockware, new FSCMemoryMap(71));
        }

        static ConfigurationInformation Header(FSCItemDef def)
        {
            // The arguments follow the keys after ConfigCRC: version 1.2, map 71, product 31, 2
            // nodes, node 1, global ID 4321, NameCRC 0x1111, BlockListCRC 0xB10C, then 3 to 14 for
            // the twelve remaining CRCs.
            return ConfigurationInformation.Load(1, 2, 71, 31, 2, 1, 4321, 0x1111, 0xB10C, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, def);
        }

        [Fact]
        public void HeaderIsTwoBytesAKeyWithItsCrcFirstAndParsesBack()
        {
            try
            {
                FSCItemDef def = WithFormat(Keys);

                byte[] bytes = Header(def).ConvertConfigurationInformationToBytes();
                ConfigurationInformation parsed = ConfigurationInformation.Parse(bytes, def);

                Assert.Equal(44, bytes.Length);
                // The stored CRC is CRCrev16 over every byte after the first two, read as a
                // little-endian ushort at offset 0.
                Assert.Equal(CRC16.CRCrev16(bytes.Skip(2).ToArray()), BitConverter.ToUInt16(bytes, 0));
                // Bytes 14 and 15 hold the eighth key, ConfigGlobalID. 4321 is 0x10E1, so it is
                // written low byte first as E1 10.
                Assert.Equal(new byte[] { 0xE1, 0x10 }, bytes.Skip(14).Take(2));
                Assert.Equal(new[] { 1, 4321, 0xB10C, 14 }, new int[] { parsed.NodeNumber, parsed.GlobalID, parsed.BlockListCRC, parsed.RemoteDiscreteStartsCRC });
                // Writing the parsed header again must give the same bytes, CRC included, so Parse
                // and the write agree on every key.
                Assert.Equal(bytes, parsed.ConvertConfigurationInformationToBytes());
            }
            finally
            {
                FSCItemDef.clearItemDefs();
            }
        }

        [Fact]
        public void FormatKeyTheHeaderDoesNotHoldIsRefused()
        {
            try
            {
                FSCItemDef def = WithFormat(Keys + ",ConfigHardwareVersion");

                // Throws<Exception> passes only when the thrown type is exactly Exception, not a
                // subclass of it.
                Assert.Throws<Exception>(() => Header(def).ConvertConfigurationInformationToBytes());
            }
            finally
            {
                FSCItemDef.clearItemDefs();
            }
        }
    }
}
