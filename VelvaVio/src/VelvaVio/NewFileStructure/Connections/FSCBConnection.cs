/*
 * Finds the USB serial port whose PID is "B115", opened at 115200 baud, and reads the device's
 * identity over the FCP protocol. CreateAsync is the only way to get an instance: it refreshes the
 * port list first, and only when that succeeds does it query the device. The query sends a
 * protocol-version packet, then an ID packet, then a system-info request. Port enumeration takes
 * Serial.IOSemaphore without waiting, and the query runs through Serial.RunIO on the chosen Port.
 * IsValid is true only when both steps report success.
 */
using BelviLia;
using LinqExtensions;
using VelvaVio.NewFileStructure.Communication.Protocols.FCP;
using static VelvaVio.NewFileStructure.Communication.Protocols.FCP.FCPVersion1;
using static VelvaVio.NewFileStructure.Communication.Protocols.FCP.FCPVersion1.Responses;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using USBSerial;

namespace VelvaVio.NewFileStructure.Connections
{
	public class FSCBConnection
	{
		#region Public Properties

		/// <summary>
		/// The baud rate used to open the port
		/// </summary>
		private const int _BAUDRate = 115200;

		public static string PID => "B115";

		/// <summary>
		/// The time in ms to wait for a packet response when a connection is made
		/// </summary>
		public int PacketTimeout => 2000;

		/// <summary>
		/// Set from the protocol-version reply. The ID and system-info properties are filled only
		/// when this equals FCPVersion1.ProtocolVersion.
		/// </summary>
		public int ProtocolVersion { get; private set; }

		public string ModelFullName { get; private set; }
		public int ItemMapVersion { get; private set; }

		public (int Major, int Minor) FirmwareVersion { get; private set; }

		public HardwareIDs FirmwareHardwareID { get; private set; }
		public AppCodeModelIDs FirmwareModelID { get; private set; }

		public (int Major, int Minor) BootloaderVersion { get; private set; }

		public HardwareIDs BootloaderHardwareID { get; private set; }
		public BootloaderModelIDs BootloaderModelID { get; private set; }

		public BinaryTypes RunningBinaryType { get; private set; }

		public int NodeNumber { get; private set; }
		public int NodeNetVersion { get; private set; }

		public int MemoryMapVersion { get; private set; }
		public bool IsSDCardPresent { get; private set; }

		public ushort BlockListCRC { get; private set; }

		public (int Major, int Minor) BlockwareVersion { get; private set; }


		/// <summary>
		/// Valid if a physical port is found with the correct PID and the packet with model info is valid
		/// </summary>
		public bool IsValid { get; private set; }

		/// <summary>
		/// The connected serial port
		/// </summary>
		public List<SerialPort> SerialPorts { get; private set; }
		public SerialPort Port { get; private set; }
		#endregion Public Properties

		private FSCBConnection()
		{

		}

		/// <summary>
		/// Every exception in the body is caught, so a failure returns the connection with IsValid
		/// still false rather than throwing.
		/// </summary>
		public static async Task<FSCBConnection> CreateAsync()
		{
			FSCBConnection connection = new FSCBConnection();
			try
			{

				bool successFullyRequeriedPorts = await connection.RequeryPorts();

				bool successfullyRefreshedPortInfo = false;

				// RequeryPorts returns false when another operation holds the IO semaphore; in
				// that case the device is not queried and IsValid ends up false.
				if (successFullyRequeriedPorts)
				{
					successfullyRefreshedPortInfo = await connection.GetConnectionInfoAsync();
				}

				connection.IsValid = successFullyRequeriedPorts && successfullyRefreshedPortInfo;
			}
			catch
			{
				return connection;
			}

			return connection;
		}

		/// <summary>
		/// Attempts to verify that there is a device attached to the com port. NOTE: This method is operating sycronously.
		/// </summary>
		/// <returns>Returns true if a port with the PID exists</returns>
		public static bool PhysicalConnectionExists()
		{  
			// The check only asks Serial.PortExists about the PID; no port is opened and no packet
			// is exchanged here.
			return Serial.PortExists(PID);
		}

		private async Task<bool> GetConnectionInfoAsync(bool isBlocking = false)
		{
			return await Serial.RunIO(async () =>
			{  
				try
				{
					Packet protocolVersionPacketRequest = Packet.Create();
					protocolVersionPacketRequest.PacketType = PacketTypes.ProtocolVersionPacket;
					protocolVersionPacketRequest.ProtocolVersion = FCPVersion1.ProtocolVersion;
					// The CRC covers the first 62 bytes of the serialized packet, so the packet
					// type and protocol version must be set before it is computed.
					protocolVersionPacketRequest.CRC = CRC16.CRCrev16(protocolVersionPacketRequest.ToBytes().Take(62).ToArray());
					Packet protocolVersionPacketResponse = await Port.SendReceive<Packet>(protocolVersionPacketRequest.ToBytes(), PacketTimeout);

					// The reply is accepted only when its CRC matches the CRC computed over its own
					// first 62 bytes. A mismatch throws and ends in false.
					if (CRC16.CRCrev16(protocolVersionPacketResponse.ToBytes().Take(62).ToArray()) == protocolVersionPacketResponse.CRC)
					{
						ProtocolVersion = protocolVersionPacketResponse.ProtocolVersion;
					}
					else
					{
						throw new Exception("Protocol version packet response CRC did not match");
					}

					// If the device reports another protocol version, no ID or system-info
					// requests are sent and the method still returns true, leaving those
					// properties at their defaults.
					if (ProtocolVersion == FCPVersion1.ProtocolVersion)
					{
						Packet idPacketRequest = Packet.Create();
						idPacketRequest.PacketType = PacketTypes.IDRequestPacket;
						idPacketRequest.ProtocolVersion = FCPVersion1.ProtocolVersion;
						idPacketRequest.CRC = CRC16.CRCrev16(idPacketRequest.ToBytes().Take(62).ToArray());
						// If SendReceive fails, task.Result throws inside the continuation; the
						// await rethrows it and the catch turns it into false.
						IDPacket idPacketResponse = await Port.SendReceive<Packet>(idPacketRequest.ToBytes(), PacketTimeout).ContinueWith((task) =>
						{
							return task.Result.Data.ToStrucure<IDPacket>();
						});

						// The model name is read from the ID bytes up to the null terminator.
						ModelFullName = idPacketResponse.ModelIDString.ToNullTerminatedString();
						ItemMapVersion = idPacketResponse.AppModelItemMapVersion;

						FirmwareVersion = (idPacketResponse.AppModelMajorVersion, idPacketResponse.AppModelMinorVersion);
						FirmwareHardwareID = idPacketResponse.AppFirmwareHardwareID;
						FirmwareModelID = idPacketResponse.AppModelID;

						BootloaderVersion = (idPacketResponse.BootloaderFirmwareMajorVer, idPacketResponse.BootloaderFirmwareMinorVer);
						BootloaderHardwareID = idPacketResponse.BootloaderHardwareID;
						BootloaderModelID = idPacketResponse.BootloaderModelID;

						RunningBinaryType = idPacketResponse.RunningBinaryType;

						Packet fscbReadSystemInfoPacketRequest = Packet.Create();
						fscbReadSystemInfoPacketRequest.PacketType = PacketTypes.FSCBReadSystemInfoRequestPacket;
						fscbReadSystemInfoPacketRequest.ProtocolVersion = FCPVersion1.ProtocolVersion;
						fscbReadSystemInfoPacketRequest.CRC = CRC16.CRCrev16(fscbReadSystemInfoPacketRequest.ToBytes().Take(62).ToArray());
						FSCBReadSystemInfoResponse response = await Port.SendReceive<Packet>(fscbReadSystemInfoPacketRequest.ToBytes(), PacketTimeout).ContinueWith((task) =>
						{
							return task.Result.Data.ToStrucure<FSCBReadSystemInfoResponse>();
						});

						NodeNumber = response.NodeNumber;
						NodeNetVersion = response.NodeNetVersion;
						MemoryMapVersion = response.BlockwareMemoryMapVersion;
						// Only a flag value of exactly 1 counts as a card being present.
						IsSDCardPresent = response.IsSDCardPresent == 1;
						BlockListCRC = response.BlockListCRC;
						BlockwareVersion = (response.BlockwareMajorVersion, response.BlockwareMinorVersion);
					}
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}, Port, isBlocking);
		}

		/// <summary>
		/// Wait(0) tries the semaphore without blocking. If another operation holds it, nothing
		/// changes and false is returned at once.
		/// </summary>
		private async Task<bool> RequeryPorts(bool isBlocking = false)
		{
			bool isAcquired = Serial.IOSemaphore.Wait(0);

			if (isAcquired)
			{
				await Task.Run(() =>
				{
					try
					{
						// Port and the list are cleared before enumeration, so a failing
						// GetSerialPorts leaves Port null. That exception is swallowed and the
						// method still returns true.
						SerialPorts?.Clear();
						Port = null;
						SerialPorts = Serial.GetSerialPorts(PID, _BAUDRate);

						// The first port with the matching PID is used; Port is null when none was
						// found.
						Port = SerialPorts.FirstOrDefault();

					}
					catch (Exception)
					{
					}
				});
				// Runs after the awaited task finishes. The task swallows its own exceptions, so
				// the semaphore is always released once it was acquired.
				Serial.IOSemaphore.Release();
			}

			return isAcquired;
		}
	}
}
