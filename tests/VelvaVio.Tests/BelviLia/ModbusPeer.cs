using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelviLia;
using VelvaVio.Tests.DraveZaLibrary;

namespace VelvaVio.Tests.BelviLiaTests
{
    /// <summary>
    /// The device side of a Modbus ASCII link, on the FSCSerial interface the library takes: each
    /// frame written is decoded (':', hex, LRC, CR LF checked), its PDU recorded, and Reply's answer
    /// framed for the next read (its LRC spoiled when BadLrc is set). Device address 1.
    /// </summary>
    class ModbusPeer : FSCSerial
    {
        public readonly List<byte[]> Requests = new List<byte[]>();
        public readonly List<string> Frames = new List<string>();
        public Func<byte[], byte[]> Reply = pdu => pdu;
        public int Opens, Closes;
        public bool BadLrc;
        private byte[] pending;

        public void OpenPort() { Opens++; }
        public void ClosePort() { Closes++; }
        public byte[] ReadFromPort() { return pending; }
        public byte[] ReadAllFromPort() { return pending; }

        public uint WriteToPort(byte[] yOut)
        {
            string frame = Encoding.ASCII.GetString(yOut);
            Frames.Add(frame);
            Assert.StartsWith(":", frame);
            Assert.EndsWith("\r\n", frame);
            byte[] raw = Convert.FromHexString(frame.Substring(1, frame.Length - 3));
            Assert.Equal(1, raw[0]);
            Assert.Equal(0, raw.Sum(b => b) & 0xFF);
            byte[] pdu = raw.Skip(1).Take(raw.Length - 2).ToArray();
            Requests.Add(pdu);
            pending = Frame(Reply(pdu));
            if (BadLrc)
                pending[pending.Length - 3] ^= 1;
            return (uint)yOut.Length;
        }

        public static byte[] Frame(byte[] pdu)
        {
            byte[] raw = new byte[] { 1 }.Concat(pdu).ToArray();
            byte lrc = (byte)(-raw.Sum(b => b));
            return Encoding.ASCII.GetBytes(":" + Convert.ToHexString(raw) + lrc.ToString("X2") + "\r\n");
        }

        /// <summary>
        /// A holding-register device: function 3 answers from regs (protocol address + 40001).
        /// </summary>
        public static ModbusPeer Registers(Dictionary<int, ushort> regs)
        {
            ModbusPeer peer = new ModbusPeer();
            peer.Reply = pdu =>
            {
                int addr = pdu[1] * 256 + pdu[2], count = pdu[3] * 256 + pdu[4];
                List<byte> reply = new List<byte> { 3, (byte)(count * 2) };
                for (int i = 0; i < count; i++)
                {
                    ushort v = regs.TryGetValue(addr + i + 40001, out ushort r) ? r : (ushort)0;
                    reply.Add((byte)(v >> 8));
                    reply.Add((byte)v);
                }
                return reply.ToArray();
            };
            return peer;
        }
    }

    /// <summary>
    /// Writes the definition and map fixtures FSCItemDef and FSCMemModifier read, under the names
    /// the code builds ("&lt;exe folder&gt;\ItemDefs\..."): on Linux both as files of a folder so
    /// named (listing) and as files literally so named (opening). Map 1 is the one the program ships.
    /// </summary>
    static class ItemDefFiles
    {
        public const int Blockware = 91;

        static ItemDefFiles()
        {
            BlockwareFixture.Write("fscdef91A", @"<?xml version=""1.0"" encoding=""utf-8""?>
<FSCItemDef>
  <ReleaseName>Test Blockware 91</ReleaseName>
  <GlobalLimits id=""MAX_NUM_BLOCKS""><Value>100</Value></GlobalLimits>
  <GlobalLimits id=""RETENTIVE_DISCRETE_BYTES""><Value>0.125</Value></GlobalLimits>
  <GlobalLimits id=""COMPATIBLE_FIRMWARE_MAJOR_VERSIONS""><Value>3,2</Value></GlobalLimits>
  <GlobalLimits id=""COMPATIBLE_MEMORY_MAP_VERSIONS""><Value>1,93</Value></GlobalLimits>
  <GlobalLimits id=""PRODUCT_CODE""><Value>0x1F</Value></GlobalLimits>
  <Enumeration id=""Mode""><Enum id=""Off"">Switched off</Enum><Enum id=""On""></Enum></Enumeration>
  <BlockInput id=""inA""><DisplayName>A</DisplayName><Limits min=""INT_MIN"" max=""UINT_MAX""/></BlockInput>
  <BlockInput id=""parP"" volatile=""true""><DisplayName>P</DisplayName><Default>7</Default></BlockInput>
  <BlockInput id=""inX"" persistent=""false""><ValueType>Bit</ValueType></BlockInput>
  <BlockOutput id=""outQ""><ValueType>Bit</ValueType></BlockOutput>
  <BlockOutput id=""outY""><ValueType>Analog</ValueType></BlockOutput>
  <Block id=""blckAdd""><DisplayName>Add</DisplayName><FunctionNumber>4</FunctionNumber>
    <BlockInputs>inA, parP
      inX</BlockInputs><BlockOutputs>outQ,outY</BlockOutputs></Block>
</FSCItemDef>");
            BlockwareFixture.Write("fscmap1A", BlockwareFixture.Shipped("fscmap1A"));
            BlockwareFixture.Write("fscmap92A", Map(92, "12"));
            BlockwareFixture.Write("fscmap93A", Map(93, "40"));
            FSCItemDef.clearItemDefs();
        }

        public static void Ensure() { }

        static string Map(int version, string blocks)
        {
            return @"<FSCMemoryMap><ReleaseName>Map " + version + @"</ReleaseName>
  <GlobalLimits id=""MAX_NUM_BLOCKS""><Value>" + blocks + @"</Value></GlobalLimits>
  <GlobalLimits id=""VOLATILE_DISCRETE_BYTES""><Value> 0.25 </Value></GlobalLimits>
  <GlobalLimits id=""SYSTEM_PARAMETER_FORMAT""><Value>COM1Baud,
    COM1Parity</Value></GlobalLimits>
  <GlobalLimits id=""tERROR""><Value>typedef int tERROR;</Value></GlobalLimits>
  <GlobalLimits id=""NOT_A_LIMIT""><Value>x</Value></GlobalLimits>
</FSCMemoryMap>";
        }
    }
}
