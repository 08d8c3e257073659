/*
 * Fixed binary layouts for FCP packets and their payloads, laid out sequentially with Pack=1 so a
 * marshalled struct has no padding bytes. Every packet is a 64-byte Packet holding a type, a
 * protocol version, 60 data bytes and a CRC. The Commands, Requests and Responses structs are
 * payload layouts that fit inside those 60 data bytes. Each struct with an array field has a
 * Create method that allocates the array at its declared length.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
	public static class FCPVersion1
	{
		public const byte ProtocolVersion = 3;
		/// <summary>
		/// 1 type byte, 1 version byte, 60 data bytes and 2 CRC bytes add up to 64, matching the
		/// Packet layout below.
		/// </summary>
		public const byte PacketLength = 64;
		public const byte ModelIDStringLength = 16;
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct Packet
		{
			public PacketTypes PacketType;
			public byte ProtocolVersion;
			/// <summary>
			/// Must hold exactly 60 bytes when marshalled. Use Create, because new Packet() alone
			/// leaves Data null.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=60)]
			public byte[] Data;
			/// <summary>
			/// Takes the last two bytes of the packet, at offset 62.
			/// </summary>
			public UInt16 CRC;

			public static Packet Create()
			{
				Packet p = new Packet();
				p.Data = new byte[60];

				return p;
			}
		}

		public static class Commands
		{
			/// <summary>
			/// Area 1 byte, NumItems 1, Offset 2 and 56 data bytes add up to 60, exactly the size
			/// of Packet Data.
			/// </summary>
			public const byte WriteFSCBBlockwareDataMaxSize = 56; 

			[StructLayout(LayoutKind.Sequential, Pack=1)]
			public struct WriteFSCBlockware
			{
				public byte Area;
				public byte NumItems;
				public UInt16 Offset;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst=WriteFSCBBlockwareDataMaxSize)]
				public byte[] Bytes;

				public static WriteFSCBlockware Create()
				{
					WriteFSCBlockware w = new WriteFSCBlockware();
					w.Bytes = new byte[WriteFSCBBlockwareDataMaxSize];

					return w;
				}
			}
		}

		public static class Requests
		{
			/// <summary>
			/// Same 60-byte split as the write payload, and the request and response read structs
			/// share one layout.
			/// </summary>
			public const byte ReadFSCBBlockwareDataMaxSize = 56;

			[StructLayout(LayoutKind.Sequential, Pack=1)]
			public struct ReadFSCBBlockware
			{
				public byte Area;
                public byte NumItems;
				public UInt16 Offset;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst=ReadFSCBBlockwareDataMaxSize)]
				public byte[] Bytes;

				public static ReadFSCBBlockware Create()
				{
					ReadFSCBBlockware r = new ReadFSCBBlockware();
					r.Bytes = new byte[ReadFSCBBlockwareDataMaxSize];

					return r;
				}
			}
		}

		public static class Responses
		{
			public const byte ReadFSCBBlockwareDataMaxSize = 56;

			[StructLayout(LayoutKind.Sequential, Pack=1)]
			public struct ReadFSCBBlockware
			{
				public byte Area;
                public byte NumItems;
				public UInt16 Offset;
				[MarshalAs(UnmanagedType.ByValArray, SizeConst=ReadFSCBBlockwareDataMaxSize)]
				public byte[] Bytes;

				public static ReadFSCBBlockware Create()
				{
					ReadFSCBBlockware r = new ReadFSCBBlockware();
					r.Bytes = new byte[ReadFSCBBlockwareDataMaxSize];

					return r;
				}
			}

			/// <summary>
			/// Ten bytes: four single bytes, the two-byte BlockListCRC at offset 4, then four
			/// version bytes.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack=1)]
			public struct FSCBReadSystemInfoResponse
			{
				public byte NodeNumber;
				public byte NodeNetVersion;
				public byte BlockwareMemoryMapVersion;
				public byte IsSDCardPresent;
				public UInt16 BlockListCRC;
				public byte FSC1FirmwareMajorVersion;
				public byte FSC1FirmwareMinorVersion;
				public byte BlockwareMajorVersion;
				public byte BlockwareMinorVersion;

				public static FSCBReadSystemInfoResponse Create()
				{
					return new FSCBReadSystemInfoResponse();
				}
			}

			/// <summary>
			/// ID response packet
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack=1)]
			public struct IDPacket
			{
				public BinaryTypes RunningBinaryType;
				public HardwareIDs AppFirmwareHardwareID;
				public BinaryTypes AppFirmwareBinaryType;   // should always be FirmwareAppCode
				public byte AppFirmwareMajorVer;
				public byte AppFirmwareMinorVer;
				public AppCodeModelIDs AppModelID;
				public byte AppModelMajorVersion;
				public byte AppModelMinorVersion;
				public byte AppModelItemMapVersion;
				public byte AppMRAMMapVersion;
				public HardwareIDs BootloaderHardwareID;
				public BinaryTypes BootloaderBinaryType;     // should always be Bootloader
				public byte BootloaderFirmwareMajorVer;
				public byte BootloaderFirmwareMinorVer;
				public BootloaderModelIDs BootloaderModelID;
				public byte BootloaderModelMajorVer;
				public byte BootloaderModelMinorVer;

				/// <summary>
				/// Starts at offset 17, after seventeen one-byte fields, so the whole payload is 33
				/// bytes and fits in Packet Data.
				/// </summary>
				[MarshalAs(UnmanagedType.ByValArray, SizeConst = ModelIDStringLength)]
				public Byte[] ModelIDString;

				/// <summary>
				/// Create fills ModelIDString with 16 zero bytes. Every enum field starts at 0,
				/// which is the Invalid member of its type.
				/// </summary>
				public static IDPacket Create()
				{
					IDPacket i = new IDPacket();
					i.ModelIDString = new Byte[ModelIDStringLength];

					return i;
				}
			}

		}
	}
}
