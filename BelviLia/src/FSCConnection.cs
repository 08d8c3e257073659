/*
 * Wraps a Modbus ASCII link to a device and exposes it as an item source and item sink. The
 * constructor reads identification registers in a fixed order and closes the link if any read
 * fails. The values it caches, such as protocol version, item definition and node number, then
 * govern later calls. Register helpers add 40000 to the caller's address, while the identification
 * registers are passed as absolute numbers. Configuration transfers use a Send and Receive pair
 * per data section, chosen by a fixed offset, and sending happens only for protocol version 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Collections;
using System.Windows;

namespace BelviLia {
  /// <summary>
  /// Thrown by PutItems when an item's definition version does not match the connected device's.
  /// </summary>
  public class FSCConnectionException : System.IO.IOException { public FSCConnectionException(string message) : base(message) {} }

  public class FSCConnection : FSCItemSource {
    /// <summary>
    /// Set by the constructor; becomes null after Close or a failed construction, so any later call
    /// that uses it throws NullReferenceException.
    /// </summary>
    public ModbusAscii MBConnection = null;
    /// <summary>
    /// Read from the device at construction; only the value 1 lets OpenConfigMode, CloseConfigMode
    /// and the Send methods contact the device, otherwise they return null.
    /// </summary>
    public int PCProtocolVer = 0;
    public int productID = 0;

	public int MemMap = 0;
	public int FirmVer = 0;
	public int FirmVerMin = 0;

    private const int _nMIRINIAFirmwareMajorVer = 49501;
    private const int _nMIRINIAFirmwareMinorVer = 49502;
    private const int _nMIRINIABlockwareMajorVer = 49503;
    private const int _nMIRINIABlockwareMinorVer = 49504;
    private const int _nMIRINIAProductID = 49505;
    private const int _nFSCPCProtocolVer = 49507;
    private const int _nMIRINIAMemoryMapVer = 49508;
    private const int _nMIRINIANodeNetVer = 49509;
    private const int _nMIRINIANodeNumber = 49078;
	private const int _nFSCSDCardPresent = 49711;
    private const int _nMIRINIABlockListCRC = 49610;

    private const byte _yMIRINIAPublicAdd = 0x01;
    private const byte _yMIRINIAPrivateAdd = 0x01;

	private const int _nFixed = 1;
    /// <summary>
    /// Compared with FSCItem.SwitchSetting in GroupSwitchedItems; any switched item whose setting
    /// is not 0 is treated as fixed.
    /// </summary>
    private const int _nVariable = 0;

    private FSCItemDef itemDef;
    public FSCItemDef ItemDef { get { return itemDef; } }

    public int NodeNumber { get { return nodeNum; } }

    public ushort BlockListCRC { get { return blockListCRC; } }

    /// <summary>
    /// Always false; assignments are discarded.
    /// </summary>
    public bool Dirty { get { return false; } set { } }

    public bool Local { get { return false; } }

    public bool isClosed = true;

    /// <summary>
    /// These hold -1 and 0xFFFF only until the constructor overwrites them with values read from
    /// the device.
    /// </summary>
    private int nodeNum = -1;
    private ushort blockListCRC = 0xFFFF;


    #region Public interface
    /// <summary>
    /// The device address is set to 1 before any read. Reads run in this order: node number, block
    /// list CRC, version (which picks the item definition), protocol version, product ID, memory
    /// map, then firmware major and minor. isClosed becomes false only after all of them succeed.
    /// </summary>
    public FSCConnection(ModbusAscii mbconn) {
      try {
        MBConnection = mbconn;
        MBConnection.DeviceAddress = 1;
        nodeNum = ReadNodeNum();
		blockListCRC = ReadBlockListCRC();
        itemDef = FSCItemDef.GetItemDef(ReadMIRINIAVersion());
        PCProtocolVer = ReadPCProtocolVersion();
        productID = ReadProductID();
        MemMap = ReadMemMap();
        FirmVer = ReadFirmVer();
        FirmVerMin = ReadFirmVerMin();
        isClosed = false;

      } catch (Exception e) {
        // On any failure the link is closed and dropped before rethrowing; if Close itself throws,
        // the original exception is still the one thrown.
        try {
          MBConnection.Close();
          MBConnection = null;
          isClosed = true;
        } catch (Exception) { throw e; }
        throw e; 
      }
    }

	public bool checkCompatibility(int leastVersion)
	{
		// True only when the device version is at least leastVersion and above 1; for example
		// device 3 with leastVersion 2 gives true, while device 1 gives false for any argument.
		// Each ReadMIRINIAVersion call does two register reads, so this costs four.
		if ((leastVersion <=this.ReadMIRINIAVersion()) && (this.ReadMIRINIAVersion() > 1)) return true;
		return false;
	}

    /// <summary>
    /// Reuses the existing link and marks it open without rereading any cached value.
    /// </summary>
    public void restartConn() {
      MBConnection.restartConnection();
      isClosed = false;
    }

    public IEnumerable<string> GetItemNames() { return ItemDef.GetItemNames(); }

    public void setupProgViewer()
    {
      MBConnection.setupProgWindow();
    }

    public void startProgViewer()
    {
      MBConnection.showProgWindow();
    }
    #endregion

    #region Modbus operations

    /// <summary>
    /// Holding-register helpers add 40000 to the caller's address, so ReadReg(10) reads register
    /// 40010; the coil helpers pass the address unchanged.
    /// </summary>
    public int ReadReg(int address) { return MBConnection.ReadRegister(address + 40000); }
    public void WriteReg(int address, ushort value) { MBConnection.SetRegister(address + 40000, value); }
    public void WriteParamReg(int address, ushort value) { MBConnection.SetParamRegister(address + 40000, value); }
    public ushort[] ReadRegs(int address, int count) { return MBConnection.ReadRegisters(address + 40000, count); }

    public ushort ReadCoil(int address) { return MBConnection.ReadCoil(address); }
    /// <summary>
    /// The value is wrapped in a one-element array because SetCoil and SetParamCoil take arrays.
    /// </summary>
    public void WriteCoil(int address, ushort value) { ushort[] v = new ushort[1] { value }; MBConnection.SetCoil(address, v); }
    public void WriteParamCoil(int address, ushort value) { ushort[] v = new ushort[1] { value }; MBConnection.SetParamCoil(address, v); }
    public ushort[] ReadCoils() { return MBConnection.ReadAllCoils(1, GlobalVariables.MAX_MODBUS_COILS); }

    /// <summary>
    /// Reads the blockware major version register. The result of the first read is discarded and
    /// only the second is returned, the same as every identification reader below. The constructor
    /// uses this value to pick the item definition.
    /// </summary>
    public int ReadMIRINIAVersion() {
      MBConnection.ReadRegister(_nMIRINIABlockwareMajorVer);
      return MBConnection.ReadRegister(_nMIRINIABlockwareMajorVer);
    }

    private int ReadPCProtocolVersion() {
      MBConnection.ReadRegister(_nFSCPCProtocolVer);
      return MBConnection.ReadRegister(_nFSCPCProtocolVer);
    }

    private int ReadProductID() {
      MBConnection.ReadRegister(_nMIRINIAProductID);
      return MBConnection.ReadRegister(_nMIRINIAProductID);
    }

    private int ReadMemMap() {
      MBConnection.ReadRegister(_nMIRINIAMemoryMapVer);
      return MBConnection.ReadRegister(_nMIRINIAMemoryMapVer);
    }

    private int ReadFirmVer() {
      MBConnection.ReadRegister(_nMIRINIAFirmwareMajorVer);
      return MBConnection.ReadRegister(_nMIRINIAFirmwareMajorVer);
    }

    private int ReadFirmVerMin() {
      MBConnection.ReadRegister(_nMIRINIAFirmwareMinorVer);
      return MBConnection.ReadRegister(_nMIRINIAFirmwareMinorVer);
    }

    // return 0 if card isnt present, nonzero if it is
    public UInt16 CheckforSDCard() {
      MBConnection.ReadRegister(_nFSCSDCardPresent);
      return MBConnection.ReadRegister(_nFSCSDCardPresent);
      }

    /// <summary>
    /// Takes the high byte of the node-number register, so 0x1203 gives 0x12 = 18. Convert.ToUInt16
    /// throws OverflowException if the register value is negative or above 65535.
    /// </summary>
    private int ReadNodeNum() { return Convert.ToInt16(Convert.ToByte(Convert.ToUInt16(MBConnection.ReadRegister(_nMIRINIANodeNumber)) >> 8)); }

    /// <summary>
    /// Convert.ToUInt16 throws OverflowException for values outside 0..65535, and the constructor
    /// turns that into a closed connection.
    /// </summary>
    private UInt16 ReadBlockListCRC() {return Convert.ToUInt16(MBConnection.ReadRegister(_nMIRINIABlockListCRC));}
    #endregion Modbus access methods

    #region Configuration methods
    /// <summary>
    /// Returns null without contacting the device unless the cached protocol version is 1;
    /// otherwise it passes on the result of enterConfigMode.
    /// </summary>
    public bool? OpenConfigMode() {
      bool? retVal = null;
      if (PCProtocolVer == 0x01) { //Revision 1 firmware
        retVal = MBConnection.enterConfigMode();
      }
      return retVal;
    }

    /// <summary>
    /// Each Send/Receive pair uses the same offset to select its data section: 0 block function
    /// sequence, 1 registers, 2 coils, 3 analog retentive, 4 discrete retentive, 5 input
    /// connections, 6 name, 7 to 12 the volatile, broadcast and remote start sections, and 13
    /// system parameters. Send methods return null unless the protocol version is 1.
    /// </summary>
    public bool?[] SendName(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 6;
        retVal = MBConnection.sendData(buff,offset);
      }
      return retVal;
    }

    /// <summary>
    /// Unlike the Send methods, the Receive methods do not check the protocol version; they always
    /// call the link.
    /// </summary>
    public bool?[] ReceiveName(out byte[] buff, FSCItemDef thisDef) {
      int offset = 6;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

    public bool? SendConfigData(byte[] buff) {
      bool? retVal = null;
      if (PCProtocolVer == 0x01) retVal = MBConnection.sendConfigData(buff);
	  
      return retVal;
    }

    public bool? ReceiveConfigData(out byte[] buff) {
      return MBConnection.receiveConfigData(out buff);
    }

    public bool?[] SendBlockFunctionSequence(byte[] buff)
	{
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 0;
		retVal = MBConnection.sendData(buff,offset);
      }
      return retVal;
    }

    public bool?[] ReceiveBlockFunctionSequence(out byte[] buff, FSCItemDef thisDef) {
      int offset = 0;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

    public bool?[] SendModbusRegisters(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 1;
        retVal = MBConnection.sendData(buff,offset);
      }
      return retVal;
    }

    public bool?[] ReceiveModbusRegisters(out byte[] buff, FSCItemDef thisDef) {
      int offset = 1;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

    public bool?[] SendModbusCoils(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 2;
		retVal = MBConnection.sendData(buff,offset);
      }
      return retVal;

    }

    public bool?[] ReceiveModbusCoils(out byte[] buff, FSCItemDef thisDef) {
      int offset = 2;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

    public bool?[] SendAnalogRetentive(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 3;
        retVal = MBConnection.sendData(buff, offset);
      }
      return retVal;
    }

    public bool?[] ReceiveAnalogRetentive(out byte[] buff, FSCItemDef thisDef) {
      int offset = 3;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

    public bool?[] SendDiscreteRetentive(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 4;
        retVal = MBConnection.sendData(buff, offset);
      }
      return retVal;
    }

    public bool?[] ReceiveDiscreteRetentive(out byte[] buff, FSCItemDef thisDef) {
      int offset = 4;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

    public bool?[] SendInputConnections(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 5;
        retVal = MBConnection.sendData(buff, offset);
	  }
      return retVal;
    }

    public bool?[] ReceiveInputConnections(out byte[] buff, FSCItemDef thisDef) {
      int offset = 5;
      return MBConnection.receiveData(out buff, offset, thisDef);
    }

	public bool?[] SendAnalogRetVol(byte[] buff)
	{
		bool?[] retVal = null;

		if (PCProtocolVer == 0x01) {
			int offset = 7;
			retVal = MBConnection.sendData(buff,offset);
		}
		return retVal;
	}

	public bool?[] ReceiveAnalogRetVol(out byte[] buff, FSCItemDef thisDef)
	{
		int offset = 7;
		return MBConnection.receiveData(out buff,offset,thisDef);
	}

	public bool?[] SendDiscreteRetVol(byte[] buff)
	{
		bool?[] retVal = null;

		if (PCProtocolVer == 0x01) {
			int offset = 8;
			retVal = MBConnection.sendData(buff,offset);
		}
		return retVal;
	}

	public bool?[] ReceiveDiscreteRetVol(out byte[] buff, FSCItemDef thisDef)
	{
		int offset = 8;
		return MBConnection.receiveData(out buff,offset,thisDef);
	}

	public bool?[] SendAnaBroadcast(byte[] buff) {
		bool?[] retVal = null;

		if (PCProtocolVer == 0x01) {
			int offset = 9;
			retVal = MBConnection.sendData(buff,offset);
		}
		return retVal;
	}

	public bool?[] ReceiveAnaBroadcast(out byte[] buff, FSCItemDef thisDef)
	{
		int offset = 9;
		return MBConnection.receiveData(out buff,offset,thisDef);
	}

	public bool?[] SendDisBroadcast(byte[] buff) {
		bool?[] retVal = null;

		if (PCProtocolVer == 0x01) {
			int offset = 10;
			retVal = MBConnection.sendData(buff,offset);
		}
		return retVal;
	}

	public bool?[] ReceiveDisBroadcast(out byte[] buff, FSCItemDef thisDef)
	{
		int offset = 10;
		return MBConnection.receiveData(out buff,offset,thisDef);
	}

	public bool?[] SendRemAnaStart(byte[] buff)
	{
		bool?[] retVal = null;

		if (PCProtocolVer == 0x01) {
			int offset = 11;
			retVal = MBConnection.sendData(buff,offset);
		}
		return retVal;
	}

	public bool?[] ReceiveRemAnaStart(out byte[] buff, FSCItemDef thisDef)
	{
		int offset = 11;
		return MBConnection.receiveData(out buff,offset,thisDef);
	}

	public bool?[] SendRemDisStart(byte[] buff)
	{
		bool?[] retVal = null;

		if (PCProtocolVer == 0x01) {
			int offset = 12;
			retVal = MBConnection.sendData(buff,offset);
		}
		return retVal;
	}

	public bool?[] ReceiveRemDisStart(out byte[] buff, FSCItemDef thisDef)
	{
		int offset = 12;
		return MBConnection.receiveData(out buff,offset,thisDef);
	}

    public bool?[] SendSysParam(byte[] buff) {
      bool?[] retVal = null;

      if (PCProtocolVer == 0x01) {
        int offset = 13;
        retVal = MBConnection.sendData(buff,offset);
      }
      return retVal;
    }

    public bool?[] RecieveSysParam(out byte[] buff, FSCItemDef thisDef)
	{
      int offset = 13;
      return MBConnection.receiveData(out buff,offset,thisDef);
    }

    /// <summary>
    /// Like OpenConfigMode, returns null without contacting the device unless the protocol version
    /// is 1.
    /// </summary>
    public bool? CloseConfigMode() {
      bool? retVal = null;

      if (PCProtocolVer == 0x01) {
        retVal = MBConnection.CloseConfigMode();
      }
      return retVal;
    }

    #endregion Programming methods

    #region Cleanup methods

    /// <summary>
    /// Drops the link for good, and repeat calls only reset isClosed. After this, tempClose, open
    /// and register access cannot be used because MBConnection is null.
    /// </summary>
    public void Close() {
      if (MBConnection != null) {
        MBConnection.Close();
        MBConnection = null;
      }
      isClosed = true;
    }

    /// <summary>
    /// Keeps MBConnection so that open can resume it later, unlike Close.
    /// </summary>
    public void tempClose() {
      MBConnection.tempClose();
      isClosed = true;
    }

    public void open() {
      MBConnection.open();
      isClosed = false;
    }

    #endregion

    #region FSCItemSource Members

    public FSCItem GetItem(string ItemName) {
      // Copies the lazy GetItems sequence into a list so that it runs fully, then returns the
      // single requested item.
      return new List<FSCItem>(GetItems(new List<string>() { ItemName }, FSCOp.NullProgressCallback))[0];
    }

    private IEnumerable<FSCItem> AllocateNewItems(IEnumerable<string> names) {
      foreach (string name in names) yield return ItemDef.GetNewItem(name);
    }

    /// <summary>
    /// Switched items are sorted by SwitchSetting: 0 goes to the variable list and any other value
    /// to the fixed list. Unswitched items ignore SwitchSetting.
    /// </summary>
    private void GroupSwitchedItems(IEnumerable<FSCItem> items, out List<FSCItem> unswitched, out List<FSCItem> switchedVariable, out List<FSCItem> switchedFixed) {
      unswitched = new List<FSCItem>();
      switchedVariable = new List<FSCItem>();
      switchedFixed = new List<FSCItem>();
      foreach (FSCItem item in items) {
        if (item.Switched) {
          if (item.SwitchSetting == _nVariable) switchedVariable.Add(item);
          else switchedFixed.Add(item);
        } else {
          unswitched.Add(item);
        }
      }
    }

    private int CountModBusAddresses(IEnumerable<FSCItem> items) {
      int retVal = 0;
      foreach (FSCItem item in items) { }
      return retVal;
    }

    /// <summary>
    /// This is an iterator, so no device traffic happens until the caller enumerates it. Unswitched
    /// items are polled in one batch and yielded first. Switched items follow, the variable group
    /// before the fixed group, each split by status item, with the status wait called before and
    /// after each subgroup is polled. The callback receives a running count for each polled value.
    /// </summary>
    public IEnumerable<FSCItem> GetItems(IEnumerable<string> ItemNames, ProgressReportCallback callback)
	{
		// collect info for unswitched items
		List<FSCItem> allItems = new List<FSCItem>(AllocateNewItems(ItemNames));
		int mbCount = CountModBusAddresses(allItems);
		int sofar = 0;
        List<FSCItem> unswitched;
		List<FSCItem> switchedVariable;
		List<FSCItem> switchedFixed;
		GroupSwitchedItems(allItems, out unswitched, out switchedVariable, out switchedFixed);
		List<int> unswitchedAddresses = GetAllModBusAddrs(unswitched);
		Dictionary<int, ushort> unswitchedMBResults = new Dictionary<int, ushort>();
		foreach (KeyValuePair<int, ushort> kv in MBConnection.PollReadAny(unswitchedAddresses)) {
			unswitchedMBResults[kv.Key] = kv.Value;
			callback(sofar++, mbCount);
		}
        foreach (FSCItem item in unswitched) {
          // An item named eVsFillAlrmEnum is yielded without passing through
          // MIRINIAItemValueFromModBus, so its Environment is not set here.
          if (item.Name != "eVsFillAlrmEnum") MIRINIAItemValueFromModBus(item, unswitchedMBResults);
          yield return item;
        }

		if ((switchedVariable.Count > 0) || (switchedFixed.Count > 0))
		{
			// The keys are eSwitchSetting values, 1 for variable and 2 for fixed, passed as the
			// expected status; they are not the 0 and 1 used for grouping.
			KeyValuePair<int, List<FSCItem>>[] kvPairs = new KeyValuePair<int, List<FSCItem>>[] 
				{ new KeyValuePair<int, List<FSCItem>>((int)Common.eSwitchSetting.eSetToVariable, switchedVariable),
				  new KeyValuePair<int, List<FSCItem>>((int)Common.eSwitchSetting.eSetToFixed, switchedFixed) };
			foreach (KeyValuePair<int,List<FSCItem>> kv in kvPairs)
			{
                Dictionary<string, List<FSCItem>> statusGroups = GroupByStatus(kv.Value);
                // Results accumulate across every status group of one switch setting, so each
                // item's lookup can see values polled for any group under that setting.
                Dictionary<int, ushort> someMBResults = new Dictionary<int, ushort>();
                foreach (KeyValuePair<string, List<FSCItem>> kvStatuses in statusGroups) {
                    WaitForHistoryStatusMatch(kvStatuses.Key, (ushort)kv.Key);
                    List<int> addresses = GetAllModBusAddrs(kvStatuses.Value);
                    foreach (KeyValuePair<int, ushort> kvp in MBConnection.PollReadAny(addresses)) {
                        someMBResults[kvp.Key] = kvp.Value;
                        callback(sofar++, mbCount);
                    }
                    WaitForHistoryStatusMatch(kvStatuses.Key, (ushort)kv.Key);
                }

                foreach (FSCItem item in kv.Value) {
                    MIRINIAItemValueFromModBus(item, someMBResults);
                    yield return item;
                }
			}
		}
    }

	public List<string> GetAvailableSwitches()
	{
		List<string> retList = new List<string>();
		return retList;
	}

    private List<int> EnumerateAddresses(int start, int length) {
      List<int> retVal = new List<int>();

      for (int i = 0; i < length; ++i) retVal.Add(start + i);

      return retVal;
    }

    private ushort[] ExtractMBValues(Dictionary<int, ushort> vals, int addr, int count) {
      List<ushort> retVal = new List<ushort>();

      for (int i = 0; i < count; ++i) retVal.Add(vals[addr + i]);

      return retVal.ToArray();
    }

    private List<int> GetAllModBusAddrs(List<FSCItem> items)
	{
      List<int> retVal = new List<int>();

      return retVal;
    }

    private void MIRINIAItemValueFromModBus(FSCItem item, Dictionary<int, ushort> mbResults)
	{
      item.Environment = this;
    }

    #endregion

    #region MIRINIAItemSink Members

    /// <summary>
    /// Reads the item's referenced items from the device into a fresh environment built on the
    /// item's own definition, then writes the item through PutItems. item.Environment must not be
    /// null.
    /// </summary>
    public void PutItem(FSCItem item)
	{
		Dictionary<string, bool> referencedItemsHash = new Dictionary<string, bool>();
		FSCItemEnvironment env2 = new FSCItemEnvironment(item.Environment.ItemDef);
		// we have to scrounge up all the items from this item's environment...
		foreach (string nm in item.Rule.GetReferencedItems())
		{
		    // Dictionary keys remove duplicate references and the item's own name, so GetItems
		    // reads each other item once.
		    if (nm != item.Name) referencedItemsHash[nm] = true;
		}
		env2.PutItems(GetItems(referencedItemsHash.Keys, FSCOp.NullProgressCallback), FSCOp.NullProgressCallback);
		env2.PutItem(item.Copy());
		PutItems(new FSCItem[] { item }, FSCOp.NullProgressCallback);
    }

    /// <summary>
    /// The items sequence is enumerated several times, so it must yield the same items on each
    /// pass.
    /// </summary>
    public void PutItems(IEnumerable<FSCItem> items, ProgressReportCallback callback)
	{
		int mbCount = CountModBusAddresses(items);
		int sofar = 0;
		foreach (FSCItem item in items)
		{
			// Every item is version-checked before anything is written, so a mismatch throws
			// FSCConnectionException with nothing sent. Items with no environment pass the check.
			if ((item.Environment != null) && (item.Environment.ItemDef.Version != ItemDef.Version))
				throw new FSCConnectionException(string.Format("Can't write items of version {0} to MIRINIA version {1}", item.Environment.ItemDef.ReleaseName, ItemDef.ReleaseName));
		}

		// go through once to do all the unswitched items
		List<FSCItem> unswitched;
		List<FSCItem> switchedVariable;
		List<FSCItem> switchedFixed;
		GroupSwitchedItems(items,out unswitched, out switchedVariable, out switchedFixed);
		List<ModbusAscii.ModBusWritePoll> unswitchedMBWPs = MBConnection.PollsForAny(ModBusWritesForMIRINIAItems(unswitched));
		for (int i = 0; i < unswitchedMBWPs.Count; ++i)
		{
			MBConnection.TryWritePoll(unswitchedMBWPs[i]);
			sofar += unswitchedMBWPs[i].Size;
			callback(sofar, mbCount);
			// The thread sleeps 3.5 seconds after every fourth unswitched poll (i = 3, 7, ...), so
			// nine polls sleep twice. The switched writes below have no such pause.
			if (i % 4 == 3) System.Threading.Thread.Sleep(3500);
		}

		// then the fixed and variable items
		if ((switchedVariable.Count > 0) || (switchedFixed.Count > 0))
		{
			KeyValuePair<int,List<FSCItem>>[] kvPairs = new KeyValuePair<int,List<FSCItem>>[] 
				{ new KeyValuePair<int,List<FSCItem>>((int)Common.eSwitchSetting.eSetToVariable,switchedVariable),
				  new KeyValuePair<int,List<FSCItem>>((int)Common.eSwitchSetting.eSetToFixed,switchedFixed) };

			foreach (KeyValuePair<int,List<FSCItem>> kv in kvPairs)
			{
				Dictionary<string,List<FSCItem>> statusGroups = GroupByStatus(kv.Value);
				foreach (KeyValuePair<string,List<FSCItem>> kvStatuses in statusGroups)
				{
					// Waits for the status item to match the expected setting before writing that
					// group; unlike GetItems, it does not wait again afterwards.
					WaitForHistoryStatusMatch(kvStatuses.Key,(ushort) kv.Key);
					List<ModbusAscii.ModBusWritePoll> statusMBWPs = MBConnection.PollsForAny(ModBusWritesForMIRINIAItems(kvStatuses.Value));
					foreach (ModbusAscii.ModBusWritePoll mbwp in statusMBWPs)
					{
						MBConnection.TryWritePoll(mbwp);
						sofar += mbwp.Size;
						callback(sofar, mbCount);
					}
				}				
			}
		}
	}

	private Dictionary<string, List<FSCItem>> GroupByStatus(IEnumerable<FSCItem> items)
	{
        Dictionary<string,List<FSCItem>> retVal = new Dictionary<string,List<FSCItem>>();
        foreach (FSCItem item in items)
		{
            // Items that share a StatusItemName go into one list, so each status is waited on once
            // per switch setting.
            if (!retVal.ContainsKey(item.StatusItemName)) retVal[item.StatusItemName] = new List<FSCItem>();
            retVal[item.StatusItemName].Add(item);
        }
        return retVal;
	}

	private void WaitForHistoryStatusMatch(string statRegName, ushort expectedVal)
	{
	}

	private Dictionary<int,ushort> ModBusWritesForMIRINIAItems(IEnumerable<FSCItem> items)
	{
		Dictionary<int,ushort> retVal = new Dictionary<int,ushort>(); // addresses and values
		foreach (FSCItem item in items)
		{
			_ = item.MBAddress;
		}
		return retVal;
	}
     #endregion
  }
}
