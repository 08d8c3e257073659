using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace BelviLia
{
    public class ModbusAscii
    {
			private FSCSerial SerialConnection;  //COM port class for serial comm

        #region Private Members
			private const int _nCoilAddAdj = -1;    //Function to adjust offset by 1 for all requests
			private const int _nRegAddAdj = -40001;	 //Function to adjust Controller offset by -1 for all requests
			private const int _ExtraRegAdjust = -400001; //Function to adjust Controller offset by -1 for all requests

			#region " Serial Modbus ASCII function codes: "
			private const byte _FuncReadCoils = 1;	//Serial Modbus function code for read coils in SFC
			private const byte _FuncReadRegs = 3;	//Serial Modbus function code for read registers in SFC

			private const byte _FuncWriteCoil = 5;	//Serial Modbus function code for write coil in SFC
			private const byte _FuncWriteReg = 6;	//Serial Modbus function code for write register in SFC
			private const byte _FuncWriteCoils = 15;	//Serial Modbus function code for write coil in SFC
			private const byte _FuncWriteRegs = 16;	//Serial Modbus function code for write register in SFC

            private const byte _FuncEnConfigMode = 47;
            private const byte _FuncSendConfigInfo = 48;
            private const byte _FuncSendBlockwareName = 49;
            private const byte _FuncSendBlockInfo = 50;
            private const byte _FuncSendModbusRegisters = 51;
            private const byte _FuncSendModbusCoils = 52;
            private const byte _FuncSendAnalogRetentive = 53;
            private const byte _FuncSendDiscreteRetentive = 54;
            private const byte _FuncSendInputConnections = 55;
            private const byte _FuncSendAnalogRetenVolat = 56;
            private const byte _FuncSendDiscreteRetenVolat = 57;
            private const byte _FuncSendAnalogBroadcastList = 73; //checked against SFC - is correct
            private const byte _FuncSendDiscreteBroadcastList = 74;//checked against SFC - is correct
            private const byte _FuncSendRemoteAnalogNodeStartOffsets = 75;//checked against SFC - is correct
            private const byte _FuncSendRemoteDiscreteNodeStartOffsets = 76;//checked against SFC - is correct
            private const byte _FuncSendSystemParameters = 77;//checked against SFC - is correct

            private const byte _FuncWriteParamReg = 78; 
            private const byte _FuncWriteParamCoil = 79; 

            private const byte _FuncReceiveConfigInfo = 58;
            private const byte _FuncReceiveBlockwareName = 59;
            private const byte _FuncReceiveBlockInfo = 60;
            private const byte _FuncReceiveModbusRegisters = 61;
            private const byte _FuncReceiveModbusCoils = 62;
            private const byte _FuncReceiveAnalogRetentive = 63;
            private const byte _FuncReceiveDiscreteRetentive = 64;
            private const byte _FuncReceiveInputConnections = 65;
            private const byte _FuncReceiveAnalogRetenVolat = 66;
            private const byte _FuncReceiveDiscreteRetenVolat = 67;
            private const byte _FuncReceiveAnalogBroadcastList = 68;//checked against SFC - is correct
            private const byte _FuncReceiveDiscreteBroadcastList = 69;//checked against SFC - is correct
            private const byte _FuncReceiveRemoteAnalogNodeStartOffsets = 70;//checked against SFC - is correct
            private const byte _FuncReceiveRemoteDiscreteNodeStartOffsets = 71;//checked against SFC - is correct
            private const byte _FuncReceiveSystemParameters = 72;//checked against SFC - is correct

            private const byte _FuncClConfigMode = 46;
			#endregion
        #endregion

#region constants
		// Modbus limits per Modbus specification

		/// <summary>
		/// Minimum permitted Modbus address for coils and discrete inputs
		/// </summary>
		private const int _nMinAdd = 0;
		
		/// <summary>
		/// Maximum permitted Modbus address for coils and discrete inputs
		/// </summary>
		private const int _nMaxAdd = 65535;

		/// <summary>
				/// Minimum accessible address for a Modbus coil
				/// </summary>
				private const int MinCoil = 1;

				/// <summary>
				/// Maximum accessible address for a Modbus coil
				/// </summary>
				private const int MaxCoil = 9999;

				/// <summary>
				/// Minimum accessible address for a Modbus input register
				/// </summary>
				private const int MinReg = 40001;

				/// <summary>
				/// Maximum accessible address for a Modbus input register
				/// </summary>
				private const int MaxReg = 49999;
#endregion

		#region Public Methods

		public ProgressWindow thisProg;

		private byte deviceAddress = 1;

		/// <summary>
		/// Class constructor for Modbus ASCII serial class
		/// </summary>
		/// <param name="serconn"></param>
		/// <returns></returns>
		public ModbusAscii(FSCSerial serconn)
		{
			// The port is opened as soon as the object is constructed.
			SerialConnection = serconn; //I initialized this class in the FSCSerial class because when created from FSCSerial, it needs to pass the serial
															//connection object that is auto-magically created there. Only I don't know why an automagic instance is created. If there was not one created
															//automatically in the FSCSerial class, then we could pass it an SPP.SerialPort object from here if an FSCSerial type were used for the
															//constructor of this class, ModbusAscii.
			SerialConnection.OpenPort();
		}

		public void open(){    //this handles those cases where the autoclose happens when no version mismatch
			SerialConnection.OpenPort();   //which normally will close the port, or when there is a version mismatch between browser and SFC.

		}

		public void restartConnection() //this method requires that the new FSCSerial object be sent to the FDK and it starts using that object
												//if a new one is not sent to the FDK, you could then just change the port and baud rate in the existing object and the FDK would be communicating
												//with the new port and baud rate
		{
			SerialConnection.ClosePort();    //because of the changes to the sfc browser the port needs to be reset after reading or writing to the SFC
			SerialConnection.OpenPort();     //It probably needs to be closed before writing or reading.
		}

	    internal void setupProgWindow()  //this method only creates the progress window, it does not open it, to avoid hanging issues for longer processes (done in a method prior to
        {                                //an actual write to device) - THIS IS A MODAL DIALOG
            // This only creates the window. showProgWindow must be called later to display it.
            thisProg = new ProgressWindow();
        }

        internal void showProgWindow()   //this method preceeds the actual device communication since a modal dialog locks process from execution after the dialog but before its closing
        {
            // ShowDialog blocks this thread until the window is closed.
            thisProg.ShowDialog();
        }

        //methods used for specific communications with the SFC browser
        public bool? enterConfigMode()      
        {
            try
            {
                bool? functionSuccess;
                List<byte> buff = new List<byte>();	//create buffer for data being sent
                buff.Add(_FuncEnConfigMode);						//set the buffer to the serial modbus function code.
                byte[] responseBuff;

                byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
                SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
                responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                // The controller confirms by echoing the function code as the first byte of the
                // reply. A bad frame or a failed LRC throws FormatException from ConvertFromAscii
                // instead of returning false.
                if (ConvertFromAscii(responseBuff)[0] != _FuncEnConfigMode) //if we got anything other than 47 then the function was unsuccessful and return false
                    functionSuccess = false;
                else
                    functionSuccess = true;


                return functionSuccess;
            }
            catch (Exception err)
            {
              throw err;
            }
        }

        /// <summary>
        /// Sends buff in one frame after the function code. There is no blocking, so its size is
        /// limited only by what the controller accepts.
        /// </summary>
        internal bool? sendConfigData(byte[] buff)
        {
            
            try
            {
                bool? functionSuccess;
                List<byte> buffer = new List<byte>();	//create buffer for data being sent
                buffer.Add(_FuncSendConfigInfo);						//set the buffer to the serial modbus function code.
                byte[] responseBuff;
                foreach (byte thisByte in buff)
                {
                    buffer.Add(thisByte);
                }
                

                byte[] asciiBuffer = FmtIntoAscii(buffer.ToArray()); //combine the data into an ASCII string
                SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
                responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                if (ConvertFromAscii(responseBuff)[0] != _FuncSendConfigInfo) //if we got anything other than 48 then the function was unsuccessful and return false
                    functionSuccess = false;
                else
                    functionSuccess = true;

                return functionSuccess;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        internal bool? sendModbusReg(byte[] buff)
        {

            try
            {
                bool? functionSuccess;
                List<byte> buffer = new List<byte>();   //create buffer for data being sent
                buffer.Add(_FuncSendModbusRegisters);   //set the buffer to the serial modbus function code.
                byte[] responseBuff;
                foreach (byte thisByte in buff)
                {
                    buffer.Add(thisByte);
                }


                byte[] asciiBuffer = FmtIntoAscii(buffer.ToArray()); //combine the data into an ASCII string
                SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
                responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                if (ConvertFromAscii(responseBuff)[0] != _FuncSendModbusRegisters) //if we got anything other than 51 then the function was unsuccessful and return false
                    functionSuccess = false;
                else
                    functionSuccess = true;

                return functionSuccess;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        internal bool? sendModbusCoil(byte[] buff)
        {

            try
            {
                bool? functionSuccess;
                List<byte> buffer = new List<byte>();   //create buffer for data being sent
                buffer.Add(_FuncSendModbusCoils);   //set the buffer to the serial modbus function code.
                byte[] responseBuff;
                foreach (byte thisByte in buff)
                {
                    buffer.Add(thisByte);
                }


                byte[] asciiBuffer = FmtIntoAscii(buffer.ToArray()); //combine the data into an ASCII string
                SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
                responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                if (ConvertFromAscii(responseBuff)[0] != _FuncSendModbusCoils) //if we got anything other than 52 then the function was unsuccessful and return false
                    functionSuccess = false;
                else
                    functionSuccess = true;

                return functionSuccess;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Sends buff to the controller in fixed 128-byte blocks under the send function chosen by
        /// functionIndex. It returns one success flag for each block.
        /// </summary>
        internal bool?[] sendData(byte[] buff, int functionIndex)
        {
            try
            {
                byte thisFunction = 0;
                // functionIndex selects the function code. An index outside 0 to 13 leaves
                // thisFunction at 0, and the blocks are then sent with function code 0.
                switch (functionIndex)
                {
                    case 0:
                        thisFunction = _FuncSendBlockInfo;
                        break;
                    case 1:
                        thisFunction = _FuncSendModbusRegisters;
                        break;
                    case 2:
                        thisFunction = _FuncSendModbusCoils;
                        break;
                    case 3:
                        thisFunction = _FuncSendAnalogRetentive;
                        break;
                    case 4:
                        thisFunction = _FuncSendDiscreteRetentive;
                        break;
                    case 5:
                        thisFunction = _FuncSendInputConnections;
                        break;
                    case 6:
                        thisFunction = _FuncSendBlockwareName;
                        break;
                    case 7:
                        thisFunction = _FuncSendAnalogRetenVolat;
                        break;
                    case 8:
                        thisFunction = _FuncSendDiscreteRetenVolat;
                        break;
                    case 9:
                        thisFunction = _FuncSendAnalogBroadcastList;
                        break;
                    case 10:
                        thisFunction = _FuncSendDiscreteBroadcastList;
                        break;
                    case 11:
                        thisFunction = _FuncSendRemoteAnalogNodeStartOffsets;
                        break;
                    case 12:
                        thisFunction = _FuncSendRemoteDiscreteNodeStartOffsets;
                        break;
                    case 13:
                        thisFunction = _FuncSendSystemParameters;
                        break;

                }
                return sendBlocks(SerialConnection, thisFunction, buff);
            }
            catch (Exception err)
            {
                throw err;
            }

        }

        /// <summary>
        /// The block framing of sendData on the given port: each frame carries the function code,
        /// the byte offset of the block (low byte first) and 128 data bytes.
        /// </summary>
        private bool?[] sendBlocks(FSCSerial port, byte thisFunction, byte[] buff)
        {
                int i = 0;
                byte[] asciiBuffer;
                byte[] responseBuff;

                // The data is split into 128-byte blocks, rounding up; for example, 300 bytes give
                // 3 blocks, and the last block carries 44 real bytes and 84 zero bytes. An empty
                // buff gives 0 blocks, so nothing is sent and an empty array is returned.
                int numBlocks = buff.Length / 128;
                if (buff.Length % 128 != 0)
                    numBlocks++;
                bool?[] functionSuccess = new bool?[numBlocks];
                int position = 0;
                for (int ii = 0; ii < numBlocks; ii++)
                {
                    List<byte> buffer = new List<byte>();	//create buffer for data being sent
                    buffer.Add(thisFunction);       //set the buffer to the block info function code
                    buffer.Add((byte)(i & 0xFF));   //add in lower 8 bits
                    buffer.Add((byte)(i >> 8));     //add in upper 8 bits
                    // Every block is always a full 128 bytes of data. When buff runs out, the rest
                    // of the block is padded with zeros.
                    for (int ev = 0; ev < 128; ev++)
                    {
                        if (i < buff.Length)
                        {
                            buffer.Add(buff[i]);
                            i++;
                        }
                        else
                        {
                            buffer.Add(0);
                            i++;
                        }

                    }

                    asciiBuffer = FmtIntoAscii(buffer.ToArray()); //combine the data into an ASCII string
                    port.WriteToPort(asciiBuffer);    //write the data to the serial port
                    responseBuff = port.ReadFromPort(); //receive the device response

                    // There is one result per block, in send order. A block whose reply does not
                    // echo the function code is marked false, but the remaining blocks are still
                    // sent.
                    if (ConvertFromAscii(responseBuff)[0] != thisFunction) //if we got anything other than the function code sent then the function was unsuccessful and return false
                    {
                        functionSuccess[position] = false;
                        position++;
                    }
                    else
                    {
                        functionSuccess[position] = true;
                        position++;
                    }
                }                  //end chunking loop
                return functionSuccess;
        }

        /// <summary>
        /// Asks the controller for its configuration info in a single request and returns the reply
        /// payload in buff.
        /// </summary>
        internal bool? receiveConfigData(out byte[] buff)
        {

            try
            {
                bool? functionSuccess;
                List<byte> buffer = new List<byte>();	//create buffer for data being sent
                buffer.Add(_FuncReceiveConfigInfo);						//set the buffer to the serial modbus function code.
                byte[] responseBuff;
                                

                byte[] asciiBuffer = FmtIntoAscii(buffer.ToArray()); //combine the data into an ASCII string
                SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
                responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                byte[] returnBuff = null ;

                returnBuff = ConvertFromAscii(responseBuff);
                // The output is the reply without its leading function code. buff is filled before
                // the function code is checked, so it is set even when the result is false.
                buff = new byte[returnBuff.Length - 1];
             
                for (int i = 0; i < returnBuff.Length - 1; i++)
                {
                    buff[i] = returnBuff[i+1];
				
                }

                if (returnBuff[0] != _FuncReceiveConfigInfo)
                {
                    functionSuccess = false;
                }
                else
                    functionSuccess = true;

                return functionSuccess;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Reads one configuration table from the controller in blocks. The size of buff comes from
        /// thisDef for the chosen functionIndex, and the result holds one success flag for each
        /// block.
        /// </summary>
        internal bool?[] receiveData(out byte[] buff, int functionIndex, FSCItemDef thisDef)
        {
            try
            {
                byte thisFunction = 0;
                buff = new byte[1]; //just making sure compiler knows this is set, these will be reset based on actual
                switch (functionIndex)
                {
                    case 0:
                        thisFunction = _FuncReceiveBlockInfo;
                        buff = new byte[thisDef.MAX_NUM_BLOCKS];
                        break;
                    case 1:
                        thisFunction = _FuncReceiveModbusRegisters;
                        buff = new byte[thisDef.MAX_MODBUS_REGISTERS * 2];
                        break;
                    case 2:
                        thisFunction = _FuncReceiveModbusCoils;
                        buff = new byte[thisDef.MAX_MODBUS_COILS * 2];
                        break;
                    case 3:
                        thisFunction = _FuncReceiveAnalogRetentive;
                        buff = new byte[thisDef.MAX_ANALOG_RETENTIVE * thisDef.RETENTIVE_ANALOG_BYTES];
                        break;
                    case 4:
                        thisFunction = _FuncReceiveDiscreteRetentive;
                        // The product goes through double and Int16, so it is rounded to the
                        // nearest whole number and must stay within 32767.
                        buff = new byte[Convert.ToInt16(Convert.ToDouble(thisDef.MAX_DISCRETE_RETENTIVE) * thisDef.RETENTIVE_DISCRETE_BYTES)];
                        break;
                    case 5:
                        thisFunction = _FuncReceiveInputConnections;
                        buff = new byte[thisDef.MAX_BLOCK_INPUTS * thisDef.INPUT_BYTES]; 
                        break;
                    case 6:
                        thisFunction = _FuncReceiveBlockwareName;
                        buff = new byte[thisDef.MAX_CHARS_BLOCKWARE_NAME];
                        break;
                    case 7:
                        thisFunction = _FuncReceiveAnalogRetenVolat;
                        buff = new byte[thisDef.MAX_ANALOG_RETENTIVE_VOLATILE * thisDef.VOLATILE_ANALOG_BYTES];
                        break;
                    case 8:
                        thisFunction = _FuncReceiveDiscreteRetenVolat;
                        buff = new byte[Convert.ToInt16(Convert.ToDouble(thisDef.MAX_DISCRETE_RETENTIVE_VOLATILE) * thisDef.VOLATILE_DISCRETE_BYTES)];
                        break;
                    case 9:
                        thisFunction = _FuncReceiveAnalogBroadcastList;
                        buff = new byte[thisDef.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE * thisDef.BROADCAST_ITEM_BYTES];        
                        break;
                    case 10:
                        thisFunction = _FuncReceiveDiscreteBroadcastList;
                        buff = new byte[thisDef.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE * thisDef.BROADCAST_ITEM_BYTES];
                        break;
                    case 11:
                        thisFunction = _FuncReceiveRemoteAnalogNodeStartOffsets;
                        // These three tables have fixed sizes rather than sizes taken from
                        // thisDef.
                        buff = new byte[20];
                        break;
                    case 12:
                        thisFunction = _FuncReceiveRemoteDiscreteNodeStartOffsets;
                        buff = new byte[20];
                        break;
                    case 13:
                        thisFunction = _FuncReceiveSystemParameters;
                        buff = new byte[16];
                        break;

                }
                return receiveBlocks(SerialConnection, thisFunction, buff);
            }
            catch(Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// The block framing of receiveData on the given port: each request carries the function
        /// code and the byte offset to read from (low byte first); the reply data fills buff.
        /// </summary>
        private bool?[] receiveBlocks(FSCSerial port, byte thisFunction, byte[] buff)
        {
                int c = 0;
                byte[] asciiBuffer;
                byte[] responseBuff;

                // The number of blocks is derived from the expected table size, 128 bytes per
                // block, rounded up; for example, a 300-byte table takes 3 requests.
                int numBlocks = buff.Length / 128;
                if (buff.Length % 128 != 0)
                    numBlocks++;
                
                bool?[] functionSuccess = new bool?[numBlocks];
                int position = 0;

                for (int i = 0; i < numBlocks; i++)
                {
                    List<byte> buffer = new List<byte>();	//create buffer for data being sent
                    buffer.Add(thisFunction);
                    // The request offset is position, which counts the data bytes actually
                    // received so far, not the block number times 128. A short reply therefore
                    // moves later requests back.
                    buffer.Add((byte)(position & 0xFF));   //add in lower 8 bits
                    buffer.Add((byte)(position >> 8));     //add in upper 8 bits
                    asciiBuffer = FmtIntoAscii(buffer.ToArray()); //combine the data into an ASCII string

                    port.WriteToPort(asciiBuffer);              //write the data to the serial port
                    responseBuff = port.ReadFromPort();         //receive the device response

                    byte[] returnBuff = null ;

                    returnBuff = ConvertFromAscii(responseBuff);

               
                    // Every data byte after the function code is copied into buff. A reply larger
                    // than the room left in buff throws IndexOutOfRangeException.
                    for (int ii = 0; ii < returnBuff.Length - 1; ii++)
                    {
                        buff[position] = returnBuff[ii + 1];

                        position++;
                    }
					
                    if (returnBuff[0] != thisFunction)
                    {
                        functionSuccess[c] = false;
                        c++;
                    }
                    else
                    {
                        functionSuccess[c] = true;
                        c++;
                    }

                } //end numbers of blocks

                    return functionSuccess;
        }

        /// <summary>
        /// Takes the controller out of configuration mode. The result is true only when the reply
        /// echoes the function code.
        /// </summary>
        internal bool? CloseConfigMode()
        {

            bool? functionSuccess;
            List<byte> buff = new List<byte>();	//create buffer for data being sent
            buff.Add(_FuncClConfigMode);						//set the buffer to the serial modbus function code.
            byte[] responseBuff;

            byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
            SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
           responseBuff = SerialConnection.ReadFromPort(); //receive the device response

            if (ConvertFromAscii(responseBuff)[0] != _FuncClConfigMode) //if we got anything other than 46 then the function was unsuccessful and return false
			{
				functionSuccess = false;
			}
			else
				functionSuccess = true;
			
			return functionSuccess;

        }
          //methods to end comm with device, two overloads to account for new port not yet known - using current port settings
        public void Close()
        {
            SerialConnection.ClosePort();
            // The instance cannot be used after this call, because every other call dereferences
            // SerialConnection.
            SerialConnection = null; //just closing the port here does not allow you to see new com ports, closing the class does as well as setting the serialconnection to null - 10/12
        }

        public void tempClose()  //required due to the fact that when on mobile device, connection is closed to avoid incomplete transfer of configuration file - 10/12
        {
            // This closes the port but keeps the connection object, so open() can reopen it.
            SerialConnection.ClosePort();
        }

        public byte DeviceAddress
        {
            get { return deviceAddress; }
            set { deviceAddress = value; }
        }

        /// <summary>
        /// The port this instance was made with.
        /// </summary>
        public FSCSerial Port
        {
            get { return SerialConnection; }
        }

        //custom function calls on a port the caller holds open (FSC1Connection and FSCController)
        /// <summary>
        /// Without data one frame carries the function code alone, as enterConfigMode (47) and
        /// CloseConfigMode (46) send it; with data the bytes go out in the 128-byte blocks of
        /// sendData. True when every reply echoes the function code.
        /// </summary>
        public bool WriteToCustomModbusFunction(FSCSerial port, int function, byte[] data = null)
        {
            if (data == null)
                return SendFrame(port, new byte[] { (byte)function });
            return Array.TrueForAll(sendBlocks(port, (byte)function, data), ok => ok == true);
        }

        /// <summary>
        /// One frame: the function code, then all of data with no block offset, as sendConfigData
        /// sends the configuration info (48). True when the reply echoes the function code.
        /// </summary>
        public bool WriteToCustomModbusFunctionNonStandard(FSCSerial port, int function, byte[] data)
        {
            List<byte> frame = new List<byte>();
            frame.Add((byte)function);
            frame.AddRange(data);
            return SendFrame(port, frame.ToArray());
        }

        /// <summary>
        /// Reads length bytes in the 128-byte blocks of receiveData. Throws IOException when a
        /// reply does not echo the function code.
        /// </summary>
        public byte[] ReadFromCustomModbusFunction(FSCSerial port, int function, int length)
        {
            byte[] buff = new byte[length];
            if (!Array.TrueForAll(receiveBlocks(port, (byte)function, buff), ok => ok == true))
                throw new IOException(string.Format("Controller refused custom function {0}", function));
            return buff;
        }

        private bool SendFrame(FSCSerial port, byte[] frame)
        {
            port.WriteToPort(FmtIntoAscii(frame));
            return ConvertFromAscii(port.ReadFromPort())[0] == frame[0];
        }
        #endregion         //end public methods region  

        #region private methods
        //methods for support of serial comm with device
        private byte[] FmtIntoAscii(byte[] yModbusReqBuf)
			{
				byte[] yAsciiReqBuf = null;
				try
				{
					// Add device address in front of request buffer

					byte[] yModbusRequestBufferWithAddress = new byte[yModbusReqBuf.Length + 1];

					yModbusRequestBufferWithAddress[0] = this.deviceAddress;
					Buffer.BlockCopy(yModbusReqBuf, 0, yModbusRequestBufferWithAddress, 1, yModbusReqBuf.Length);


					// 1. Append Longitudnal Redundancy Check to Modbus request buffer

					byte[] yModbusReqBufWithLRC = CalcAndAppendLRC(yModbusRequestBufferWithAddress);


					// 2. Convert Modbus request buffer into Acsii format		

					yAsciiReqBuf = new byte[(yModbusReqBufWithLRC.Length * 2) + 3];

					// The pointer starts at 0 and is pre-incremented, so the hex characters begin
					// at index 1 and index 0 is left for ':'.
					int yAsciiBufPtr = 0;
					foreach (byte b in yModbusReqBufWithLRC)
					{
						byte[] yACSIIBuf = new byte[2];
						yACSIIBuf = Helper.ByteToAcsiiHex(b);
						yAsciiReqBuf[++yAsciiBufPtr] = yACSIIBuf[0];
						yAsciiReqBuf[++yAsciiBufPtr] = yACSIIBuf[1];

					}


					// 3. Add 'start' character - 0x3A and two end characters - 0x0D and 0x0A to Ascii request buffer

					yAsciiReqBuf[0] = 0x3A;
					yAsciiReqBuf[++yAsciiBufPtr] = 0x0D;
					yAsciiReqBuf[++yAsciiBufPtr] = 0x0A;
				}
				catch
				{
					// If any step fails the frame becomes null, and the next line then throws
					// NullReferenceException.
					yAsciiReqBuf = null;
				}

                    string str = System.Text.Encoding.UTF8.GetString(yAsciiReqBuf, 0, yAsciiReqBuf.Length);
                    return yAsciiReqBuf;
			}

			/// <summary>
			/// Decodes a Modbus ASCII reply. The ':' and the two final characters are dropped, the
			/// hex pairs are decoded, and the LRC is checked. It returns the bytes between the
			/// address and the LRC, so index 0 is the function code.
			/// </summary>
			private byte[] ConvertFromAscii(byte[] ModbusRespBuf)
			{
				byte[] ModbusResponseBuf = null;

                //test if we actually got start code
                if (ModbusRespBuf[0] != 0x3A)
                    throw new FormatException("ModBus ASCII frame must start with a ':' character");

                // Extract actual modbus response frame by ignoring frame markers

                byte[] yAsciiFrameBuf = new byte[ModbusRespBuf.Length - 3];
				// The frame is assumed to end in exactly two terminator characters, which are CR
				// LF when sent by FmtIntoAscii. Any other trailing bytes are treated as hex.
				Buffer.BlockCopy(ModbusRespBuf, 1, yAsciiFrameBuf, 0, yAsciiFrameBuf.Length);

				// Decode Ascii frame into ASCII(Hex)
				byte[] yHexCodedBuf = new byte[(yAsciiFrameBuf.Length / 2)];

				int yHexCodedBufPtr = -1;
				for (int i = 0; i < yAsciiFrameBuf.Length; i += 2)
				{
					StringBuilder yStrBuilder = new StringBuilder();
					yStrBuilder.Append((char)yAsciiFrameBuf[i]);
					yStrBuilder.Append((char)yAsciiFrameBuf[i + 1]);
					yHexCodedBuf[++yHexCodedBufPtr] = Helper.AsciiHexToByte(yStrBuilder.ToString());
				}


				// check LRC - throw error if LRC fails
				if (Helper.CalcLRC(yHexCodedBuf) != 0)
				{
					throw new FormatException("ModBus ASCII LRC failure");
				}

				// strip device address and LRC byte
				ModbusResponseBuf = new byte[yHexCodedBuf.Length - 2];
				Buffer.BlockCopy(yHexCodedBuf, 1, ModbusResponseBuf, 0, ModbusResponseBuf.Length);

				return ModbusResponseBuf;
			}

        
			/// <summary>
			/// Returns a new array that is the input plus one LRC byte at the end. The input array
			/// is not changed.
			/// </summary>
			private static byte[] CalcAndAppendLRC(byte[] yBufIn)
			{
				byte[] yByteBufOut = new byte[yBufIn.Length + 1];

				// Copy input into output

				Buffer.BlockCopy(yBufIn, 0, yByteBufOut, 0, yBufIn.Length);

				// Calculate LRC and append into output

				yByteBufOut[yBufIn.Length] = Helper.CalcLRC(yBufIn);

				return yByteBufOut;
			}

        
         #region ModBus
        
        /// <summary>
        /// Helper method to determine if an address is a valid coil address
        /// </summary>
        /// <param name="addr">The address to test</param>
        /// <returns>true if the address is a valid coil address, false otherwise</returns>
        private bool IsCoilAddr(int addr)
        {
            return (addr >= MinCoil && addr <= MaxCoil);
        }

        /// <summary>
        /// Helper method to determine if an address is a valid register address
        /// </summary>
        /// <param name="addr">The address to test</param>
        /// <returns>true if the address is a valid register address, false otherwise</returns>
        private bool IsRegAddr(int addr)
        {
            return (addr >= MinReg && addr <= MaxReg);
        }

        /// <summary>
        /// Helper method to partition a list of ModBus addresses into registers and coils
        /// </summary>
        /// <param name="addrs">MUST BY INVARIANT AFTER ENUMERATION</param>
        /// <param name="regs">collection of valid register addresses found</param>
        /// <param name="coils">collection of valid coil addresses found</param>
        private void PartitionMBAddrs(List<int> addrs, out List<int> regs, out List<int> coils)
        {
            // temporary results
            regs = new List<int>();
            coils = new List<int>();

            // partition all the addresses passed in
            foreach (int val in addrs)
            {
                // Coil addresses are 1 to 9999 and register addresses are 40001 to 49999. Both 0
                // and -1 are skipped without error, and any other address throws
                // ArgumentException.
                if (IsCoilAddr(val))
                { coils.Add(val); }
                else if (IsRegAddr(val))
                { regs.Add(val); }
                else if (val != 0 && val != -1)
                { throw new ArgumentException("Must provide a valid register or coil addresses", "addrs"); }
            }
        }

        /// <summary>
        /// This class is used internaly to associate an address and a size for a polled interval
        /// </summary>
        public class ModBusPoll
        {
            public int Address;
            public int Size;

            public ModBusPoll(int addr, int size)
            {
                Address = addr;
                Size = size;
            }
        }

        /// <summary>
        /// This class is used internally to associate an address and a size for a polled write interval
        /// </summary>
        public class ModBusWritePoll : ModBusPoll
        {
            public ushort[] Values;

            public ModBusWritePoll(int addr, int size, ushort[] vals)
                : base(addr, size)
            { Values = vals; }
        }

        /// <summary>
        /// This function creates a ModBusPoll list from a list of addresses.
        /// It looks for contigous interval of roughly pollSize size.
        /// The number of polls can be minimized by careful selection of addresses
        /// </summary>
        /// <param name="addrs">the list of addresses to use to build the polls</param>
        /// <param name="pollSize">the maximum size of an individual poll</param>
        /// <returns>A list of polls</returns>
        private List<ModBusPoll> BuildReadPollList(List<int> addrs, int pollSize)
        {
            List<ModBusPoll> polls = new List<ModBusPoll>();
            addrs.Sort();
            int idx = 0;

            while (idx < addrs.Count)
            {
                int regStart = addrs[idx];
                int size = 0;

                for (; idx < addrs.Count && (addrs[idx] - regStart < pollSize); idx++)
                {
                    size = (addrs[idx] - regStart) + 1;
                }

                polls.Add(new ModBusPoll(regStart, size));
            }

            return polls;
        }

        /// <summary>
        /// Build a list of ModBusWritePolls from the provided addresses, and values for the addresses
        /// </summary>
        /// <param name="writes">a dictinoary of address/value pairs to write</param>
        /// <param name="pollSize">the size of each poll to generate</param>
        /// <returns>a list of ModBusWritePolls</returns>
        private List<ModBusWritePoll> BuildWritePollList(Dictionary<int, ushort> writes, int pollSize)
        {
            List<ModBusWritePoll> polls = new List<ModBusWritePoll>();
            List<int> addrs = new List<int>(writes.Keys);

            addrs.Sort();

            int idx = 0;

            while (idx < addrs.Count)
            {
                int rStart = addrs[idx++];
                int size = 1;

                // This extends the run only while the next address is exactly one higher and the
                // run is shorter than pollSize. For example, the addresses 3, 4, 5 and 9 with
                // pollSize 2 give (3,2), (5,1) and (9,1).
                for (; idx < addrs.Count && (size < pollSize) && ((addrs[idx - 1] + 1) == addrs[idx]); size++, idx++) ;

                ushort[] values = new ushort[size];

                for (int i = 0; i < size; i++)
                { values[i] = writes[rStart + i]; }

                polls.Add(new ModBusWritePoll(rStart, size, values));
            }

            return polls;
        }

        /// <summary>
        /// This method attempts a single poll with retry logic included.
        /// Any coils or register value found are returned.
        /// </summary>
        /// <param name="poll">a single poll to execute</param>
        /// <returns>an enumerable list of address/value pairs for the current poll request</returns>
        private IEnumerable<KeyValuePair<int, ushort>> TryReadPoll(ModBusPoll poll)
        {
            ushort[] response = null;
            bool success = false;
            int retry = 3;

            Exception except = null;
            // Tries up to 3 times, waiting 1 s after each failure. When all three fail, the last
            // exception is thrown again.
            while ((retry-- > 0) && !success)
            {
                try
                {
                    if (IsRegAddr(poll.Address))
                    { response = ReadRegisters(poll.Address, poll.Size); }
                    else
                    { response = ReadCoils(poll.Address, poll.Size); }

                    success = true;
                }
                catch (Exception e)
                {
                    except = e;
                    Thread.Sleep(1000);
                }
            }

            if (!success)
                throw except;

            for (int i = 0; i < response.Length; i++)
                yield return new KeyValuePair<int, ushort>(poll.Address + i, response[i]);
        }

        /// <summary>
        /// This function attempts to poll for all the addresses passed to it.
        /// If you pass in a mixed list of coil and register addresses, all the valid ones will be returned.
        /// </summary>
        /// <param name="addrs">The list of addresses to poll for</param>
        /// <returns>an enumeration of addresses and their values</returns>
        public IEnumerable<KeyValuePair<int, ushort>> PollReadAny(List<int> addrs)
        {
            Dictionary<int, bool> addrLookup = new Dictionary<int, bool>();

            foreach (int val in addrs)
            { addrLookup[val] = true; }

            List<int> regs;
            List<int> coils;

            // this check is done to make sure we only return the list of 
            // addresses that was passed in. This is useful for some devices
            // that don't behave properly if you read one address
            // in the middle or end of a range, when a range read is done.

            // seperate the list into the components of registers
            // and coils
            PartitionMBAddrs(addrs, out regs, out coils);

            // Poll size 1 makes every address its own request, so no address is ever read as part
            // of a range.
            List<ModBusPoll> polls = BuildReadPollList(regs, 1);
            polls.AddRange(BuildReadPollList(coils, 1));

            foreach (ModBusPoll poll in polls)
            {
                foreach (KeyValuePair<int, ushort> kvp in TryReadPoll(poll))
                {
                    // Only addresses the caller asked for are returned, because a poll may return
                    // more values than were requested.
                    if (addrLookup.ContainsKey(kvp.Key))
                    { yield return kvp; }
                    // I added this sleep for a previous customer, to try to fix communication errors,
                    // If this sleep passes some threshold, we'll need to make it an additional overload parameter
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// This function polls for a single value.
        /// </summary>
        /// <param name="addr">The address to poll</param>
        /// <returns></returns>
        public ushort PollReadSingle(int addr)
        {
            foreach (KeyValuePair<int, ushort> kvp in PollReadAny(new List<int>(new int[] { addr })))
            {
                if (kvp.Key == addr)
                { return kvp.Value; }
            }

            // This is reached only when the read returns no value for addr. Read errors propagate
            // from TryReadPoll instead.
            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Tries to execute a single ModBusWirtePoll
        /// </summary>
        /// <param name="poll">the ModBusWritePoll to execute</param>
        public void TryWritePoll(ModBusWritePoll poll)
        {
            bool success = false;
            Exception except = null;
            int retry = 3;

            while (retry-- > 0 && !success)
            {

                try
                {
                    // Only the first value is written for a register poll. Coil polls pass the
                    // whole array to SetCoil, which also uses only the first element.
                    if (IsRegAddr(poll.Address))
                    {
                        SetRegister(poll.Address, poll.Values[0]);
                        Thread.Sleep(500);
                    }
                    else
                    {
                        SetCoil(poll.Address, poll.Values);
                        Thread.Sleep(500);
                    }
                    success = true;
                }
                catch (Exception e)
                {
                    except = e;
                    Thread.Sleep(1000);
                }
            }

            if (!success)
                throw except;
        }

        /// <summary>
        /// This method converts the address/writeValue map in writes into a list of polls.
        /// Where each poll covers a contigous region of ModBus addresses.
        /// Each address that falls into a modbus register range will be written as and integer register.
        /// Each address that falls into a modbus coil range will be written as a coil.
        /// Any address not within one of these ranges will cause the method to fail with an ArgumentException.
        /// </summary>
        /// <param name="writes"></param>
        /// <returns></returns>
        public List<ModBusWritePoll> PollsForAny(Dictionary<int, ushort> writes)
        {
            Dictionary<int, ushort> regWrites = new Dictionary<int, ushort>();
            Dictionary<int, ushort> coilWrites = new Dictionary<int, ushort>();

            List<int> regs;
            List<int> coils;

            // Separate all our addresses into registers and coils
            PartitionMBAddrs(new List<int>(writes.Keys), out regs, out coils);

            // Create the register and coil write dictionaries
            foreach (int reg in regs)
            { regWrites[reg] = writes[reg]; }
            foreach (int coil in coils)
            { coilWrites[coil] = writes[coil]; }

            // Build the poll list.
            List<ModBusWritePoll> polls = BuildWritePollList(regWrites, 1);
            // Register and coil writes are built as polls of size 1 each. All registers are
            // written first, then the coils.
            polls.AddRange(BuildWritePollList(coilWrites, 1));

            return polls;
        }

        /// <summary>
        /// This overloaded method writes a dictionary of address and values using the list return by the PollsForAny(Dictionary<int, ushort> writes) method.
        /// </summary>
        /// <param name="writes">Dictionary of address/values to write</param>
        public void PollWriteAny(Dictionary<int, ushort> writes)
        {
            List<ModBusWritePoll> polls = PollsForAny(writes);

            foreach (ModBusWritePoll poll in polls)
            {
                TryWritePoll(poll);
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// This function writes the value val to the address addr.
        /// </summary>
        /// <param name="addr">the address to write to</param>
        /// <param name="val">the value to write</param>
        public void PollWriteSingle(int addr, ushort val)
        {
            Dictionary<int, ushort> writes = new Dictionary<int, ushort>();
            writes[addr] = val;

            PollWriteAny(writes);
        }
        #endregion


        #region Modbus ReadCoils Operations
        /// <summary>
        /// Read the status of a single coil from the server
        /// </summary>
        /// <param name="nCoilAdd">The address to read</param>
        /// <returns>the coil array.</returns>
        public ushort ReadCoil(int nCoilAdd)
        {
            // passthrough to the 2 param version
            return ReadCoils(nCoilAdd, 1)[0];
        }

        /// <summary>
        /// Read the status of more than 2000 consecutive coils from the server
        /// </summary>
        /// <remarks>
        /// Convert the result array as follows, for a read of n coils (0 &gt;= n &lt;= 2000)
        /// (result[n/16] &gt;&gt; n) &amp; 0x1 gives the value of coil #n
        /// </remarks>
        /// <param name="addr">the address to read from</param>
        /// <param name="count">the number of coils to read</param>
        /// <returns>an array, with a value of 1 or 0 for every index.</returns>
        public ushort[] ReadAllCoils(int addr, int count)
        {
            try
            {
                byte[] bResponse = new byte[0];
                byte[] dataStream;


                // Function 1 request format: {addr hi, addr lo, count hi, count lo}
                // Separate argument checking for clearer error messages


                List<byte> blockReply =  new List<byte>();

                // Coil addresses are 1-based at the API. For example, coil 1 is sent as protocol
                // address 0.
                addr += _nCoilAddAdj;

                if (count <= 0)
                {
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
                }

                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

                
                // Reads in requests of 128 coils. Each request always asks for 128 coils, even for
                // the last block, so it may read past the count.
                int numberOfBlocks = count / 128;
                if (count % 128 != 0)
                    numberOfBlocks++;
                int arrayIndex = 0;

                // 16 bytes for each 128-coil reply; ConvertCoils keeps the first count coils.
                int bResponseSize = numberOfBlocks * 16;

                bResponse = new byte[bResponseSize];

                for (int i = 0; i < numberOfBlocks; i++)
                {
		            List<byte> buff = new List<byte>();	//create buffer for data being sent
                    buff.Add(_FuncReadCoils);    
                    buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));
                    buff.AddRange(Helper.CvtUInt16ToByte2(128));

                	byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
            				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
                            byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response
                            dataStream = ConvertFromAscii(responseBuff);

                    // Process Received data

                    // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                    // Exception
                    if (dataStream[0] > 128)   
                        throw new ModBusException(dataStream[1]);

                    for (int k = 0; k < dataStream.Length; k++)
                        blockReply.Add(dataStream[k]);

                    // The address moves 128 coils forward for the next block.
                    addr = addr + 128;

				    // This skips the function code and byte count and copies the coil bytes to the
				    // end of the filled part of bResponse, which has room for every block's reply.
				    Array.ConstrainedCopy(blockReply.ToArray(), 2, bResponse, arrayIndex, (blockReply.ToArray().Length - 2));


			                arrayIndex = blockReply.ToArray().Length - 2 + arrayIndex;
                    blockReply = new List<byte>();


                }	// end of for (numberOfBlocks)
                
                return  Helper.ConvertCoils(bResponse, count);
            }


            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Read the status of consecutive coils from the server
        /// </summary>
        /// <remarks>
        /// Convert the result array as follows, for a read of n coils (0 &gt;= n &lt;= 2000)
        /// (result[n/16] &gt;&gt; n) &amp; 0x1 gives the value of coil #n
        /// </remarks>
        /// <param name="addr">the address to read from</param>
        /// <param name="count">the number of coils to read</param>
        /// <returns>an array, with a value of 1 or 0 for every index.</returns>
        public ushort[] ReadCoils(int addr, int count)
        {
            try
            {
		byte[] bResponse = new byte[0];

                
                // Function 1 request format: {addr hi, addr lo, count hi, count lo}
                // Separate argument checking for clearer error messages


                addr += _nCoilAddAdj;

                if (count <= 0)
                {
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
                }

                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

		        List<byte> buff = new List<byte>();	//create buffer for data being sent
		        buff.Add(_FuncReadCoils);						//set the buffer to the serial modbus function code.
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) count));

				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
			    byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response
			    byte[] dataStream = ConvertFromAscii(responseBuff);


			
			
                // Process Received data

                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                if (dataStream[0] > 128)   
                    throw new ModBusException(dataStream[1]);

                // Only the coil bytes are kept, after the function code and the byte count.
                bResponse = new byte[dataStream.Length - 2];
                Array.ConstrainedCopy(dataStream, 2, bResponse, 0, bResponse.Length);
				
                // Convert the single bit coils into an array of coil values
                return Helper.ConvertCoils(bResponse, count);
            }


            catch (Exception e)
            {
                throw e;
            }
        }

       
        /// <summary>
        /// Write a single coil to the server (only one coil)
        /// </summary>
        /// <param name="addr">The address to write</param>
        /// <param name="coils">The value to write, taken from the first element</param>
        /// <returns>Number of coils written. </returns>
        public int SetCoil(int addr, ushort[] coils)
        {
            try
            {
				int writeCount = 0;

                addr += _nCoilAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

		        List<byte> buff = new List<byte>();	//create buffer for data being sent
		        buff.Add(_FuncWriteCoil);						//set the buffer to the serial modbus function code.
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));

				// Only coils[0] is written. 1 maps to FF00, which turns the coil on, and any other
				// value maps to 0000.
				if (coils[0] == 1)
                {
				    buff.AddRange(new byte[] {0xFF, 0x00});
                }
				else if (coils[0] == 0)
				{
					buff.AddRange(new byte[] {0x00, 0x00});
                }
                else
                {
                    buff.AddRange(new byte[] {0x00, 0x00});
				}

				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
			   	byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                 byte[] dataStream = ConvertFromAscii(responseBuff);
                                
                // Process Received data

                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                if (dataStream[0] > 128) 
                    throw new ModBusException(dataStream[1]);

				writeCount = 1;

                return writeCount;
            }


            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Write a block of 1 to 2000 contiguous coils.
        /// function code: 0x0F
        /// </summary>
        /// <param name="addr">the address of the first coil being written</param>
        /// <param name="coils">the values of the coils being written. Each non-zero value written as a 1</param>
        /// <returns>the number of coils written.</returns>
        public int SetCoils(int addr, ushort[] coils)
        {
            try
            {
                int nvals = coils.Length;

                // Construct a byte MODBUS array for the input data
                byte[] sVals = Helper.ConvertToCoils(coils);

                addr += _nCoilAddAdj;

                // The count is checked after ConvertToCoils has already been called with the
                // array.
                if (nvals <= 0)
                {
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
                }

                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

                // build message
                List<byte> buff = new List<byte>();
                    buff.Add(_FuncWriteCoils);
                    buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));
                    buff.AddRange(Helper.CvtUInt16ToByte2((ushort) nvals));
                    // The byte count field is a single byte, so it overflows if more than 255
                    // bytes of packed coils are sent.
                    buff.Add((byte) sVals.Length);
                    buff.AddRange(sVals);
				
				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
			   	byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                byte[] dataStream = ConvertFromAscii(responseBuff);

                // Process Received data

                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                if (dataStream[0] > 128)    
                    throw new ModBusException(dataStream[1]);
				
				// The quantity echoed in the reply is at index 3 (high) and index 4 (low).
				int nresult = dataStream[3] * 256 + dataStream[4];
				
				if (nresult != nvals)
				    throw new IOException("Server set fewer than the requested number of coils");
				
				return nresult;
            }

            catch (Exception e)
            {
                throw e;
            }


       }
        #endregion


        #region Modbus Register ReadRegisters Operations


        /// <summary>
        /// Read the value of the holding register in the server
        /// </summary>
        /// <param name="addr">The address to read</param>
        /// <returns>the holding register value</returns>
        public ushort ReadRegister(int addr)
        {
            return ReadRegisters(addr, 1)[0];
        }

        /// <summary>
        /// Read the value of the contiguous holding registers in the server
        /// </summary>
        /// <param name="addr">address of the first holding register to read from</param>
        /// <param name="count">number of holding registers to read</param>
        /// <returns>an array of results for each holding register read</returns>
        public ushort[] ReadRegisters(int addr, int count)
        {
            return ReadRegisters(SerialConnection, addr, count);
        }

        /// <summary>
        /// ReadRegisters on the given port.
        /// </summary>
        public ushort[] ReadRegisters(FSCSerial port, int addr, int count)
        {
            //GDM - 4/23 - this function was modified to be able to iterate through the request in blocks of 122 registers

            try
            {
                ushort[] yModbusUINT16Buf = new ushort[count];


                // Function 3 request format: {addr hi, addr lo, count hi, count lo}
                // Separate argument checking for clearer error messages
                
				if (addr > 400000) 
				{
					addr += _ExtraRegAdjust;
				}
				else
				{
					addr += _nRegAddAdj;
				}

                if (count <= 0)
                {
                    throw new ArgumentOutOfRangeException("count", "Count must be a positive integer");
                }

                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }
				
				// Reads are split into blocks of 122 registers. For example, 300 registers take 3
				// requests of 122, 122 and 56.
				int numberOfBlocks = (count / 122);
				if (count % 122 != 0)
				{
				    numberOfBlocks ++;
				}
				
	            int k = 0;
                for (int i = 0; i < numberOfBlocks; i++)
                {
		            List<byte> buff = new List<byte>();	//create buffer for data being sent
                    buff.Add(_FuncReadRegs);   
                     
                    buff.AddRange(Helper.CvtUInt16ToByte2((ushort)addr));
                    int offSet = 0;
					// On the last block the quantity is whatever remains, count minus 122 for each
					// earlier block.
					if(numberOfBlocks - k <= 1)
						{
                    buff.AddRange(Helper.CvtUInt16ToByte2((ushort)(count - (k * 122))));
                    offSet = (count - (k * 122));
						}
						else
						{
                    buff.AddRange(Helper.CvtUInt16ToByte2(122));
                    offSet = 122;
						}
						
					addr = addr + 122;
					k ++;
				    byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
                    byte[] responseBuff;
                    byte[] dataStream = null;

                    port.WriteToPort(asciiBuffer);    //write the data to the serial port
					
					responseBuff = port.ReadFromPort(); //receive the device response
			        dataStream = ConvertFromAscii(responseBuff);
                

                    // Process Received data

                    // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                    // Exception
                    if (dataStream[0] > 128)   
					{
					    throw new ModBusException(dataStream[1]);
					}

                    // Regular response looks like this:
                    // func, size, data[0], data[1] ... data[size - 1] 

                    if (dataStream.Length < 4)
                        throw new IOException("Server responded with a truncated message");

                    // decode register array

                    
					byte[] thisByte = new byte[2];

					// Register data begins at index 2, after the function code and the byte count,
					// with 2 bytes for each register.
					for(int l = 0; l < offSet; l++)
						{
						thisByte[0] = dataStream[2 + (l * 2)];
						thisByte[1] = dataStream[2 + (l * 2) + 1];


                        yModbusUINT16Buf[l + (i * 122)] = Helper.CvtByte2ToUInt16(thisByte);
                    }

                }	// end of for (nummberOfRuns)

                return yModbusUINT16Buf;
            }


            catch (Exception e)
            {
                throw e;
            }
        }

       
        /// <summary>
        /// Write a Holding Register in a server device
        /// function code: 6
        /// </summary>
        /// <param name="addr">the address to write to</param>
        /// <param name="reg">the value to write</param>
        /// <returns>the number of holding registers written</returns>
        public int SetRegister(int addr, ushort reg)
        {
            try
            {
                int writeCount = 0;

				if (addr > 400000) 
				{
					addr += _ExtraRegAdjust;
				}
				else
				{
					addr += _nRegAddAdj;
				}


                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

				List<byte> buff = new List<byte>();	//create buffer for data being sent
				buff.Add(_FuncWriteReg);
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));
				buff.AddRange(Helper.CvtUInt16ToByte2(reg));

				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
				byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response
                byte[] dataStream = ConvertFromAscii(responseBuff);

                // Process Received data
                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                
                if (dataStream[0] > 128) 
					{
					    throw new ModBusException(dataStream[1]);
					}

                // The write is counted only when the reply echoes the address bytes that were
                // sent. Otherwise 0 is returned without an exception.
                if (dataStream[3] == buff[3] && dataStream[4] == buff[4])
					{
                    writeCount = 1;
					}
				
				

                return writeCount;
            }

            catch (Exception e)
            {
                throw e;
            }
        }

       
        /// <summary>
        /// Write a Holding Register in a server device
        /// function code: 78
        /// </summary>
        /// <param name="addr">the address to write to</param>
        /// <param name="reg">the value to write</param>
        /// <returns>the number of holding registers written</returns>
        public int SetParamRegister(int addr, ushort reg)
        {
            try
            {
                int writeCount = 0;

				// Only the 5-digit offset is applied here, unlike SetRegister, so 6-digit
				// addresses fall outside the range and throw.
				addr += _nRegAddAdj;
				


                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

				List<byte> buff = new List<byte>();	//create buffer for data being sent
				buff.Add(_FuncWriteParamReg);
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));
				buff.AddRange(Helper.CvtUInt16ToByte2(reg));

				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
				byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response
                byte[] dataStream = ConvertFromAscii(responseBuff);

                // Process Received data
                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                
                if (dataStream[0] > 128) 
					{
					    throw new ModBusException(dataStream[1]);
					}

                if (dataStream[3] == buff[3] && dataStream[4] == buff[4])
					{
                    writeCount = 1;
					}
				
				

                return writeCount;
            }

            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Write a single parameter coil to the server (only one coil)
        /// </summary>
        /// <param name="addr">The address to write</param>
        /// <param name="coils">The value to write, taken from the first element</param>
        /// <returns>Number of coils written. </returns>
        public int SetParamCoil(int addr, ushort[] coils)
        {
            try
            {
				int writeCount = 0;

                addr += _nCoilAddAdj;

                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

		        List<byte> buff = new List<byte>();	//create buffer for data being sent
		        buff.Add(_FuncWriteParamCoil);						//set the buffer to the serial modbus function code.
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));

				// Only coils[0] is used, in the same way as SetCoil. 1 is sent as FF00 and
				// anything else as 0000.
				if (coils[0] == 1)
                {
				    buff.AddRange(new byte[] {0xFF, 0x00});
                }
				else if (coils[0] == 0)
				{
					buff.AddRange(new byte[] {0x00, 0x00});
                }
                else
                {
                    buff.AddRange(new byte[] {0x00, 0x00});
				}

				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
			   	byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response

                 byte[] dataStream = ConvertFromAscii(responseBuff);

                // Process Received data

                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                if (dataStream[0] > 128) 
                    throw new ModBusException(dataStream[1]);

				writeCount = 1;

                return writeCount;
            }


            catch (Exception e)
            {
                throw e;
            }
        }

       
        /// <summary>
        /// Write multiple contiguous Holding Registers
        /// function code: 0x10
        /// </summary>
        /// <param name="addr">the address of the first holding register to write to</param>
        /// <param name="regs">the list of holding registers to write</param>
        public void SetRegisters(int addr, ushort[] regs)
        {
           int nvals = regs.Length;
				// Only the 5-digit offset is applied, so register 40001 maps to 0.
				addr += _nRegAddAdj;


           
          
            try
            {
                if (addr < _nMinAdd || addr > _nMaxAdd)
                {
                    throw new ArgumentOutOfRangeException("addr", "Address must be a within the legal range for ModBus addresses");
                }

				List<byte> buff = new List<byte>();	//create buffer for data being sent
				buff.Add(_FuncWriteRegs);
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) addr));
				buff.AddRange(Helper.CvtUInt16ToByte2((ushort) nvals));
				// The byte count is a single byte, so at most 127 registers fit before it wraps.
				buff.Add((byte) (nvals * 2));

				foreach(ushort yregs in regs)
				  buff.AddRange(Helper.CvtUInt16ToByte2(yregs));

				byte[] asciiBuffer = FmtIntoAscii(buff.ToArray()); //combine the data into an ASCII string
				SerialConnection.WriteToPort(asciiBuffer);    //write the data to the serial port
				byte[] responseBuff = SerialConnection.ReadFromPort(); //receive the device response

				byte[] dataStream = ConvertFromAscii(responseBuff);


                // Process Received data

                // Also, if the function code is > twice that of an expected value, it has to be a Modbus 
                // Exception
                if (dataStream[0] > 128) 
					{
					    throw new ModBusException(dataStream[1]);
					}

                // Test data for validity
                for (int i = 0; i < 5; i++)
                    if (dataStream[i] != buff[i])
                        throw new IOException("Server returned unexpected response");
            }

		    catch (Exception e)
            {
                throw e;
            }
        }
        #endregion Holding Registers ReadRegisters Methods
        #endregion
    }
}
