/*
 * Values count from 0 in declaration order, so each member's position is its byte code.
 * ProtocolVersionPacket is 0, IDResponsePacket is 2 and FSCBReadSystemInfoResponsePacket is 34.
 * Inserting or reordering members shifts every later code, and this byte is the first field of
 * FCPVersion1.Packet.
 */
namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
	/// <summary>
	/// This enum represents the packet types that can be transmitted or received
	/// </summary>
	public enum PacketTypes : byte
	{
		ProtocolVersionPacket,
		IDRequestPacket,
		IDResponsePacket,
		BootloaderRequest,
		Reboot,
		WriteAppDef,
		EraseFlashBlock,
		WriteFlashBuf,
		EraseApp,
		VerifyApp,
		WriteBootloaderDef,
		BeginBootloaderUpdate,
		EndBootloaderUpdate,
		WriteItem,
		WriteItemResponse,
		ReadItem,
		ReadItemResponse,
		ReadAlarmHistoryHeader,
		ReadAlarmHistory,
		ReadCalHistoryHeader,
		ReadCalHistory,
		ReadDeliveryHistoryHeader,
		ReadDeliveryHistory,
		ReadDailyConsumptionHistoryHeader,
		ReadDailyConsumptionHistory,
		ReadWeeklyConsumptionHistoryHeader,
		ReadWeeklyConsumptionHistory,
		ReadHDA2TestHistoryHeader,
		ReadHDA2TestHistory,
		FSCBEnterConfigMode,
		FSCBExitConfigMode,
		FSCBWriteBlockware,
		FSCBReadBlockware,
        FSCBReadSystemInfoRequestPacket,
        FSCBReadSystemInfoResponsePacket,
    }
}
