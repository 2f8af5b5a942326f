using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable once CheckNamespace
namespace JalleRel.IO.Spf
{
    /// <summary>
    /// SPF communication
    /// </summary>
    public class Spf
    {
        #region Fields

        /// <summary>
        /// Both handles are created together in the constructor and released together in the
        /// finalizer. Every call below passes _spfptr to the native driver, and the SL functions
        /// also pass _slptr.
        /// </summary>
        private IntPtr _spfptr = IntPtr.Zero, _slptr = IntPtr.Zero;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Spf"/> class. This software uses the SpfService.dll to communicate with the SPF bus. The selection of the SPF Controller is not done by by this class. Use the selection methods provided by the <see cref="SpfTransaction"/>
        /// </summary>
        public Spf()
        {
            // Create software handles
            _spfptr = UnsafeSpf.Create();
            // The SL handle is only used by SLAutoInit and SLSaveLogin. Those calls also receive
            // the main handle, so both must stay alive together.
            _slptr = UnsafeSpf.CreateSL();
        }

        /// <summary>
        /// Destroys the software handles
        /// </summary>
        ~Spf()
        {
            // Destroy the SL-Handle
            UnsafeSpf.Destroy(_spfptr);
            // The finalizer runs on the GC thread at an unspecified time. Both handles are
            // released here, so nothing may use this instance once it has become unreachable.
            UnsafeSpf.DestroySL(_slptr);

            // Zeroing the fields marks the handles as released once the native destroy calls have
            // returned.
            _spfptr = IntPtr.Zero;
            _slptr = IntPtr.Zero;
        }

        #endregion

        #region Base functions

        /// <summary>
        /// Sets the COM port
        /// </summary>
        /// <param name="comPort">COM port number (1-99)</param>
        /// <param name="baudRate">COM port number baud rate</param>
        /// <param name="timeOut">COM port number communication time out (ms)</param>
        /// <exception cref="SpfDllException">COM port not found = NoisPort error code, invalid COM port settings = InvalidAct error code</exception>
        public virtual void SetComPort(int comPort, int baudRate, int timeOut)
        {
            // Only the port number, baud rate and receive timeout are filled in. Any other fields
            // of the settings struct keep their default values.
            UnsafeSpf.TSettingsCOM settings = new UnsafeSpf.TSettingsCOM { Baud = baudRate, ComPort = comPort, RecTimeout = timeOut };
            // The same native entry point serves COM and TCP. The port type tells the driver which
            // settings struct the reference points to.
            SpfResultCode result = UnsafeSpf.SetKomPort(_spfptr, UnsafeSpf.TPortTyp.eCOMport, ref settings);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Sets the TCP/IP port
        /// </summary>
        /// <param name="host">Host name</param>
        /// <param name="port">Port number</param>
        /// <param name="timeOut">TCP port number communication time out</param>
        /// <exception cref="SpfDllException">No server found = NoisPort error code, invalid TCP port settings = InvalidAct error code</exception>
        public virtual void SetTcpIp(string host, uint port, int timeOut)
        {
            UnsafeSpf.TSettingsTCP settings = new UnsafeSpf.TSettingsTCP { Host = host, Port = port, RecTimeout = timeOut };
            SpfResultCode result = UnsafeSpf.SetKomPort(_spfptr, UnsafeSpf.TPortTyp.eTCPIPport, ref settings);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Sets the controller data format
        /// </summary>
        /// <param name="format">Data format (LittleEndian or BigEndian)</param>
        /// <exception cref="SpfDllException">Software handle not created = NoHandle error code</exception>
		public virtual void SetControllerDataFormat(SpfControllerDataFormat format)
		{
			// Values other than LittleEndian and BigEndian fall through to automatic format
			// detection.
			UnsafeSpf.TContrFormat eFormat = UnsafeSpf.TContrFormat.eCDF_Auto;
			switch (format)
			{
				case SpfControllerDataFormat.LittleEndian:
					eFormat = UnsafeSpf.TContrFormat.eCDF_LittleEndian;
					break;
				case SpfControllerDataFormat.BigEndian:
					eFormat = UnsafeSpf.TContrFormat.eCDF_BigEndian;
					break;
			}

			SpfResultCode eResult = UnsafeSpf.SetContrDataFormat(_spfptr, eFormat);

			if ((eResult != SpfResultCode.Ok))
			{
				throw new SpfDllException(eResult, GetErrorString(eResult));
			}
		}

        /// <summary>
        /// Sets the bus address type
        /// </summary>
        /// <param name="addressType">Bus address type</param>
        /// <param name="address">Address</param>
        /// <exception cref="SpfDllException">Software handle not created = NoHandle error code, invalid data format = InvalidFormat error code</exception>
        /// <exception cref="System.ArgumentException">Not enough bytes for selected bus-address type</exception>
        public virtual void SetBusAddress(SpfBusAddressType addressType, byte[] address)
        {
            // SpfBusAddressType.None, or any unlisted value, sends no address type. The array is
            // still copied into the 4-byte buffer below.
            UnsafeSpf.TBusAdrType eAddressType = UnsafeSpf.TBusAdrType.eBA_NoAdr;
            switch (addressType)
            {
                case SpfBusAddressType.None:
                    eAddressType = UnsafeSpf.TBusAdrType.eBA_NoAdr;
                    break;
                case SpfBusAddressType.OneByte:
                    eAddressType = UnsafeSpf.TBusAdrType.eBA_1Byte;

                    // Each case checks only the minimum length for its type. Extra bytes are not
                    // rejected here.
                    if (address.Length < 1)
                    {
                        throw new ArgumentException("Not enough address bytes for selected bus-address-type.");
                    }
                    break;
                case SpfBusAddressType.TwoBytes:
                    eAddressType = UnsafeSpf.TBusAdrType.eBA_2Byte;

                    if (address.Length < 2)
                    {
                        throw new ArgumentException("Not enough address bytes for selected bus-address-type.");
                    }
                    break;
                case SpfBusAddressType.FourBytes:
                    eAddressType = UnsafeSpf.TBusAdrType.eBA_4Byte;

                    if (address.Length < 4)
                    {
                        throw new ArgumentException("Not enough address bytes for selected bus-address-type.");
                    }
                    break;
            }


            // The driver always receives a fixed 4-byte buffer. Unused trailing bytes stay zero,
            // so a 1-byte address 0x12 is sent as {0x12, 0, 0, 0}.
            byte[] pAdress = new byte[4];
            // The loop runs over the caller's length, not 4. An array longer than 4 bytes throws
            // IndexOutOfRangeException before the driver is called.
            for (int i = 0; i < address.Length; i++)
            {
                pAdress[i] = address[i];
            }

            SpfResultCode result = UnsafeSpf.SetBusAdr(_spfptr, eAddressType, pAdress);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Level change of the current connection by using the password
        /// </summary>
        /// <param name="password">Password</param>
        /// <exception cref="SpfDllException">Transmission error or level change not possible = Failed error code</exception>
        public virtual void Login(string password)
        {
            SpfResultCode result = UnsafeSpf.Login(_spfptr, password);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Activation or deactivation of the auto-online
        /// </summary>
        /// <param name="on">True = activate the auto-online before each communication (new connection), False = deactivate the auto-online</param>
        /// <exception cref="SpfDllException">Software handle not created = NoHandle error code, communication is active = InUse error code</exception>
        public virtual void AutoOnline(bool on)
        {
            SpfResultCode result = UnsafeSpf.AutoOnline(_spfptr, on);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Manually start the connection
        /// </summary>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void Online()
        {
            SpfResultCode result = UnsafeSpf.Online(_spfptr);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Manually stop the communication
        /// </summary>
        /// <exception cref="SpfDllException">Could not close the connection = CannotClose error code</exception>
        public virtual void Offline()
        {
            SpfResultCode result = UnsafeSpf.Offline(_spfptr);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Checks if the Spf connection is online
        /// </summary>
        /// <returns>True = connection is online</returns>
        public virtual bool IsOnline()
        {
            return UnsafeSpf.IsOnline(_spfptr);
        }


        /// <summary>
        /// Transmits a message
        /// </summary>
        /// <param name="inMsg">Input message</param>
        /// <param name="outMsg">Output message</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void TransmitMessage(SpfMsg inMsg, out SpfMsg outMsg)
        {
            // New() prepares the native message struct, including its Data buffer, before it is
            // indexed below.
            UnsafeSpf.TspfMsg msg = UnsafeSpf.TspfMsg.New();

            msg.Cmd = inMsg.Command;
            msg.DataLen = inMsg.Length;
            // The counter is a byte to match SpfMsg's byte indexer, so it can never address more
            // than 255 payload bytes.
            for (byte i = 0; i < inMsg.Length; i++)
            {
                msg.Data[i] = inMsg[i];
            }
            // The driver sends the request and writes the reply into the same struct. After this
            // call, msg holds the response command, length and data.
            SpfResultCode result = UnsafeSpf.SendRecMsg(_spfptr, ref msg);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
            // The reply is copied into a new managed SpfMsg sized from the driver's DataLen, so
            // the caller never sees the native buffer.
            outMsg = new SpfMsg(msg.DataLen) { Command = msg.Cmd };
            for (byte i = 0; i < msg.DataLen; i++)
            {
                outMsg[i] = msg.Data[i];
            }
        }



        /// <summary>
        /// Reads a byte array
        /// </summary>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address on the page</param>
        /// <param name="length">Number of bytes to read</param>
        /// <returns>Byte array</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual byte[] ReadMemory(SpfMemoryPage page, byte adr, byte length)
        {
            // Layout of command 0x00: byte 0 holds the 8-bit address, byte 1 holds the page flags
            // ORed with (length - 1).
            SpfMsg paraMsg = new SpfMsg(2) { Command = 0x00 }; // Read Area
            paraMsg[0] = adr;
            // Length is sent minus one. For example, reading 4 bytes from a page sends page | 3.
            // If length is 0, (length - 1) is -1, which ORs to 0xFF.
            paraMsg[1] = (byte)((byte)page | (length - 1));
            SpfMsg respMsg;

            TransmitMessage(paraMsg, out respMsg);

            // A shorter reply is reported as NoAnswer, which SpfTransaction treats as retryable. A
            // longer reply is trimmed to length.
            if (respMsg.Length < length)
            {
                throw new SpfDllException(SpfResultCode.NoAnswer, GetErrorString(SpfResultCode.NoAnswer));
            }

            byte[] byteArray = new byte[respMsg.Length];
            respMsg.CopyTo(byteArray, 0);
            Array.Resize(ref byteArray, length);

            return byteArray;
        }

        /// <summary>
        /// Reads a byte array
        /// </summary>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address on the page</param>
        /// <param name="length">Number of bytes to read</param>
        /// <returns>Byte array</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual byte[] ReadMemory(SpfMemoryPage page, ushort adr, byte length)
        {
            // Layout of command 0x04: a 16-bit address sent high byte first, then the page flags
            // ORed with (length - 1). For example, adr 0x1234 sends 0x12, 0x34.
            SpfMsg paraMsg = new SpfMsg(3) { Command = 0x04 }; // Read Area16
            paraMsg[0] = (byte)(adr >> 8);
            paraMsg[1] = (byte)adr;
            paraMsg[2] = (byte)((byte)page | (length - 1));
            SpfMsg respMsg;

            TransmitMessage(paraMsg, out respMsg);

            if (respMsg.Length < length)
            {
                throw new SpfDllException(SpfResultCode.NoAnswer, GetErrorString(SpfResultCode.NoAnswer));
            }

            byte[] byteArray = new byte[respMsg.Length];
            respMsg.CopyTo(byteArray, 0);
            Array.Resize(ref byteArray, length);

            return byteArray;
        }

        /// <summary>
        /// Reads a struct
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address on the page</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual T ReadMemory<T>(SpfMemoryPage page, byte adr)
        {
            // The struct's marshalled size is cast to byte, so a struct of 256 bytes or more wraps
            // to a smaller length.
            byte length = (byte)Marshal.SizeOf(typeof(T));
            // ConvertByteArrayToStruct requires an exact size match, which ReadMemory's trimmed
            // reply gives.
            byte[] byteArray = ReadMemory(page, adr, length);
            return SpfTools.ConvertByteArrayToStruct<T>(byteArray);
        }

        /// <summary>
        /// Reads a struct
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address on the page</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual T ReadMemory<T>(SpfMemoryPage page, ushort adr)
        {
            byte length = (byte)Marshal.SizeOf(typeof(T));
            byte[] byteArray = ReadMemory(page, adr, length);
            return SpfTools.ConvertByteArrayToStruct<T>(byteArray);
        }

        /// <summary>
        /// Writes a byte array
        /// </summary>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address</param>
        /// <param name="data">Data to write</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void WriteMemory(SpfMemoryPage page, byte adr, byte[] data)
        {
            // Command 0x01 carries two header bytes followed by the payload. Total length is cast
            // to byte, so payloads over 253 bytes wrap.
            SpfMsg paraMsg = new SpfMsg((byte)(2 + data.Length)) { Command = 0x01 }; // Write Area
            paraMsg[0] = adr;
            // The byte count is encoded the same way as in ReadMemory: page flags ORed with (count
            // - 1).
            paraMsg[1] = (byte)((byte)page | (data.Length - 1));
            for (byte i = 0; i < data.Length; i++)
            {
                paraMsg[(byte)(2 + i)] = data[i];
            }
            SpfMsg respMsg;

            // The reply is discarded. Only driver errors raised inside TransmitMessage are
            // reported.
            TransmitMessage(paraMsg, out respMsg);
        }

        /// <summary>
        /// Writes a byte array
        /// </summary>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address</param>
        /// <param name="data">Data to write</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void WriteMemory(SpfMemoryPage page, ushort adr, byte[] data)
        {
            // Command 0x05 carries a three-byte header: address high byte, address low byte, then
            // page flags with (count - 1).
            SpfMsg paraMsg = new SpfMsg((byte)(3 + data.Length)) { Command = 0x05 }; // Write Area16
            paraMsg[0] = (byte)(adr >> 8);
            paraMsg[1] = (byte)adr;
            paraMsg[2] = (byte)((byte)page | (data.Length - 1));
            for (byte i = 0; i < data.Length; i++)
            {
                paraMsg[(byte)(3 + i)] = data[i];
            }
            SpfMsg respMsg;

            TransmitMessage(paraMsg, out respMsg);
        }

        /// <summary>
        /// Writes a struct
        /// </summary>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address</param>
        /// <param name="data">Struct to write</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void WriteMemory(SpfMemoryPage page, byte adr, object data)
        {
            // A byte[] passed here is used as is. Any other object is marshalled as a struct.
            WriteMemory(page, adr, SpfTools.ConvertStructToByteArray(data));
        }

        /// <summary>
        /// Writes a struct
        /// </summary>
        /// <param name="page">Memory page</param>
        /// <param name="adr">Address</param>
        /// <param name="data">Struct to write</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void WriteMemory(SpfMemoryPage page, ushort adr, object data)
        {
            WriteMemory(page, adr, SpfTools.ConvertStructToByteArray(data));
        }


        /// <summary>
        /// Reads a byte array
        /// </summary>
        /// <param name="index">Table index</param>
        /// <returns>Byte array</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual byte[] ReadTable(ushort index)
        {
            // The 16-bit table index is handled inside the driver. The byte-index overload further
            // down builds a raw command 0x02 message instead.
            UnsafeSpf.TspfData inMsg = UnsafeSpf.TspfData.New();
            SpfResultCode result = UnsafeSpf.RdTable(_spfptr, index, ref inMsg);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
            // Exactly DataLen bytes are returned, with no padding to the size of the native
            // buffer.
            byte[] outMsg = new byte[inMsg.DataLen];
            Array.Copy(inMsg.Data, 0, outMsg, 0, inMsg.DataLen);

            return outMsg;
        }

        /// <summary>
        /// Reads a byte array
        /// </summary>
        /// <param name="index">Table index</param>
        /// <param name="data">Input data</param>
        /// <returns>Byte array</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual byte[] ReadTable(byte index, byte[] data)
        {
            // Command 0x02 sends the table index followed by the caller's input bytes. The whole
            // reply payload is returned.
            SpfMsg inMsg = new SpfMsg((byte)(1 + data.Length)) { Command = 0x02 };
            inMsg[0] = index;
            for (byte i = 0; i < data.Length; i++)
            {
                inMsg[(byte)(i + 1)] = data[i];
            }

            SpfMsg outMsg;
            TransmitMessage(inMsg, out outMsg);

            byte[] byteArray = new byte[outMsg.Length];
            outMsg.CopyTo(byteArray, 0);
            return byteArray;
        }

        /// <summary>
        /// Writes a byte array
        /// </summary>
        /// <param name="index">Table index</param>
        /// <param name="data">Data to write</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void WriteTable(ushort index, byte[] data)
        {
            UnsafeSpf.TspfData inMsg = UnsafeSpf.TspfData.New();
            // The length is cast to byte. Array.Copy uses the full array length, so data must fit
            // the native Data buffer.
            inMsg.DataLen = (byte)data.Length;
            Array.Copy(data, 0, inMsg.Data, 0, data.Length);

            SpfResultCode result = UnsafeSpf.WrTable(_spfptr, index, ref inMsg);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }
        }

        /// <summary>
        /// Read/write a byte array
        /// </summary>
        /// <param name="index">Table index</param>
        /// <param name="data">Data to write/read</param>
        /// <returns>Byte array</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual byte[] ReadWriteTable(ushort index, byte[] data)
        {
            UnsafeSpf.TspfData inMsg = UnsafeSpf.TspfData.New();
            inMsg.DataLen = (byte)data.Length;
            Array.Copy(data, 0, inMsg.Data, 0, data.Length);

            SpfResultCode result = UnsafeSpf.RdWrTable(_spfptr, index, ref inMsg);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }

            // The parameter is reused to hold the reply, which may differ in length from the data
            // sent.
            data = new byte[inMsg.DataLen];
            Array.Copy(inMsg.Data, 0, data, 0, inMsg.DataLen);
            return data;
        }

        /// <summary>
        /// Writes/reads a byte array
        /// </summary>
        /// <param name="index">Table index</param>
        /// <param name="data">Data to write/read</param>
        /// <returns>Byte array</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual byte[] WriteReadTable(ushort index, byte[] data)
        {
            UnsafeSpf.TspfData inMsg = UnsafeSpf.TspfData.New();
            inMsg.DataLen = (byte)data.Length;
            Array.Copy(data, 0, inMsg.Data, 0, data.Length);

            SpfResultCode result = UnsafeSpf.WrRdTable(_spfptr, index, ref inMsg);

            if ((result != SpfResultCode.Ok))
            {
                throw new SpfDllException(result, GetErrorString(result));
            }

            data = new byte[inMsg.DataLen];
            Array.Copy(inMsg.Data, 0, data, 0, inMsg.DataLen);
            return data;
        }

        /// <summary>
        /// Reads a struct
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="index">Table index</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual T ReadTable<T>(ushort index)
        {
            byte[] byteArray = ReadTable(index);
            int iLength = Marshal.SizeOf(typeof(T));
            // An exact-size reply converts directly. A longer reply is cut to the struct size,
            // keeping its leading bytes. A shorter reply is a FormatDataMismatch.
            if (byteArray.Length == iLength)
            {
                return SpfTools.ConvertByteArrayToStruct<T>(byteArray);
            }
            if (byteArray.Length > iLength)
            {
                byte[] tempArray = new byte[iLength];
                Array.Copy(byteArray, 0, tempArray, 0, iLength);
                return SpfTools.ConvertByteArrayToStruct<T>(tempArray);
            }
            throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
        }

        /// <summary>
        /// Reads a struct
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="index">Table index</param>
        /// <param name="data">Input data</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual T ReadTable<T>(byte index, object data)
        {
            byte[] byteArray = ReadTable(index, SpfTools.ConvertStructToByteArray(data));
            int iLength = Marshal.SizeOf(typeof(T));
            if (byteArray.Length == iLength)
            {
                return SpfTools.ConvertByteArrayToStruct<T>(byteArray);
            }
            if (byteArray.Length > iLength)
            {
                byte[] tempArray = new byte[iLength];
                Array.Copy(byteArray, 0, tempArray, 0, iLength);
                return SpfTools.ConvertByteArrayToStruct<T>(tempArray);
            }
            throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
        }
        
        /// <summary>
        /// Writes a struct
        /// </summary>
        /// <param name="index">Table index</param>
        /// <param name="data">Data to write</param>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual void WriteTable(ushort index, object data)
        {
            WriteTable(index, SpfTools.ConvertStructToByteArray(data));
        }
        
        /// <summary>
        /// Read/write a struct
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="index">Table index</param>
        /// <param name="data">Data to write/read</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual T ReadWriteTable<T>(ushort index, object data)
        {
            byte[] byteArray = ReadWriteTable(index, SpfTools.ConvertStructToByteArray(data));
            int iLength = Marshal.SizeOf(typeof(T));
            if (byteArray.Length == iLength)
            {
                return SpfTools.ConvertByteArrayToStruct<T>(byteArray);
            }
            if (byteArray.Length > iLength)
            {
                byte[] tempArray = new byte[iLength];
                Array.Copy(byteArray, 0, tempArray, 0, iLength);
                return SpfTools.ConvertByteArrayToStruct<T>(tempArray);
            }
            throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
        }
        
        /// <summary>
        /// Writes/reads a struct
        /// </summary>
        /// <typeparam name="T">Struct type</typeparam>
        /// <param name="index">Table index</param>
        /// <param name="data">Data to write/read</param>
        /// <returns>Struct</returns>
        /// <exception cref="SpfDllException">Transmission error, bus address or data format incorrect = Failed error code</exception>
        public virtual T WriteReadTable<T>(ushort index, object data)
        {
            byte[] byteArray = WriteReadTable(index, SpfTools.ConvertStructToByteArray(data));
            int iLength = Marshal.SizeOf(typeof(T));
            if (byteArray.Length == iLength)
            {
                return SpfTools.ConvertByteArrayToStruct<T>(byteArray);
            }
            if (byteArray.Length > iLength)
            {
                byte[] tempArray = new byte[iLength];
                Array.Copy(byteArray, 0, tempArray, 0, iLength);
                return SpfTools.ConvertByteArrayToStruct<T>(tempArray);
            }
            throw new SpfDllException(SpfResultCode.FormatDataMismatch, GetErrorString(SpfResultCode.FormatDataMismatch));
        }

        /// <summary>
        /// Translates the result codes in to string
        /// </summary>
        /// <param name="err">Error code</param>
        /// <returns>String</returns>
        public string GetErrorString(SpfResultCode err)
        {
            // The error text is read into a 50-character buffer supplied to the driver.
            StringBuilder message = new StringBuilder(50);
            UnsafeSpf.GetErrStr(_spfptr, err, message);
            return message.ToString();
        }

        #endregion

        #region SL functions

        /// <summary>
        /// Automatic parameter setting for serial and TCP/IP connections
        /// </summary>
        /// <exception cref="SpfDllException">No root directory found = SLRootDirNotFound error code, no INI file in root directory = SLSettingsNotFound error code</exception>
        public virtual void SLAutoInit()
        {
            // Both handles are passed. SL settings are read and then applied to the main
            // connection handle.
            SpfResultCode err = UnsafeSpf.SLAutoInit(_slptr, _spfptr);
            if (err != SpfResultCode.Ok)
            {
                throw new SpfDllException(err, GetErrorString(err));
            }
        }

        /// <summary>
        /// Saves the parameter of the current communication (address and password)
        /// </summary>
        /// <param name="controller">Controller selection (Controller, Controller2, Controller3)</param>
        /// <param name="level">Password level (User, Service, Key)</param>
        /// <param name="address">Address</param>
        /// <exception cref="SpfDllException">No active connection = NotOnline error code, information missing = Failed error code</exception>
        public virtual void SLSaveLogin(SpfController controller, SpfLoginLevel level, byte[] address)
        {
            // The enums are cast straight to the native types, so their numeric values must match.
            SpfResultCode err = UnsafeSpf.SLSaveLogin(_slptr, _spfptr, (UnsafeSpf.TWR_uc)controller, (UnsafeSpf.TWR_LoginLevel)level, address);
            if (err != SpfResultCode.Ok)
            {
                throw new SpfDllException(err, GetErrorString(err));
            }
        }

        #endregion



    }
}
