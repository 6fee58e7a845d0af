using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
	using EVTARIX.UsbHid;

	/// <summary>
	/// <para>Encapsulates the Fujitsu/Cypress SAA SMBus adapter and its SMBus
	/// pass-through and SMBus peripheral (non-pass-through commands such as
	/// "Read Temperature")</para>
	/// </summary>
	/// <key>SMBusAdapterKey</key>
	public class SMBusAdapter : ISMBusAdapter, IDisposable, ISMBusAdapter1
	{
		#region constants

		public static bool Exceptions_On_Error = false;

		public static Version Version_Acceptable = new Version(1, 0, 5);
		public static Version Version_Recommended = new Version(1, 0, 10);
		public static Version Version_With_Parallel_Mode = new Version(1, 0, 12);

		internal const string Latest_Firmware_Resource_Name = "EVTARIX.SAA.SMBusAdapter.usb_saa_v1.0.10.bin";

		internal byte[] rxBuffer = new byte[65];

		#endregion constants

		#region events

		/// <summary>
		/// <para>Event raised when user disconnects adapter from their
		/// computer</para>
		/// </summary>
		/// <key>SMBusAdapter.USBDetached</key>
		public static event EventHandler<USBDetachedEventArgs> USBDetached;

		/// <summary>
		/// <para>Event raised when user re-connects the adapter</para>
		/// </summary>
		/// <key>SMBusAdapter.USBReattached</key>
		public static event EventHandler<USBReattachedEventArgs> USBReattached;

		/// <summary>
		/// <para>Event raised when one of the adapter's control signals changes from
		/// low to high or high to low</para>
		/// </summary>
		/// <key>SMBusAdapter.ControlLineUpdated</key>
		public static event EventHandler<ControlLineUpdatedEventArgs> ControlLineUpdated;

		/// <summary>
		/// <para>Event raised when the SMBus Alert# signal changes levels</para>
		/// </summary>
		/// <key>SMBusAdapter.SMBusAlertLineUpdated</key>
		public static event EventHandler<SMBusAlertLineUpdatedEventArgs> SMBusAlertLineUpdated;

		/// <summary>
		/// <para>Event raised when there was some kind of warning on the adapter</para>
		/// </summary>
		/// <key>SMBusAdapter.Warning</key>
		public static event EventHandler<WarningEventArgs> Warning;

		/// <summary>
		/// <para>Event raised when an SMBus adapter request has been completed</para>
		/// </summary>
		/// <key>SMBusAdapter.RequestComplete</key>
		public static event EventHandler<RequestCompleteEventArgs> RequestComplete;


		/// <summary>
		/// <para>Event raised when an SMBusAdapter is backing up its firmware</para>
		/// </summary>
		/// <key>SMBusAdapter.FirmwareBackupProgress</key>
		public event EventHandler<FirmwareBackupProgressEventArgs> FirmwareBackupProgress;

		/// <summary>
		/// <para>Event raised when an SMBusAdapter is downloading firmware to the
		/// USB-TO-GPIO adapter</para>
		/// </summary>
		/// <key>SMBusAdapter.FirmwareDownloadProgress</key>
		public event EventHandler<FirmwareDownloadProgressEventArgs> FirmwareDownloadProgress;

		/// <summary>
		/// <para>Event raised when an SMBusAdapter is verifying firmware against the
		/// USB-TO-GPIO adapter</para>
		/// </summary>
		/// <key>SMBusAdapter.FirmwareVerifyProgress</key>
		public event EventHandler<FirmwareVerifyProgressEventArgs> FirmwareVerifyProgress;

		#endregion events

		#region public static definitions

		[Serializable]
		public enum AdapterType
		{
			/// <summary>
			/// <para>Undefined type of adapter, this is a type of psuedo 
			/// adapter that is here because EVTARIX.Firmware EVTARIX.DataStreamBrokers
			/// can be created without using an actual real adapter</para>
			/// </summary>
			Stub,
			/// <summary>
			/// <para>USB-HID adapter; implemented by this class</para>
			/// </summary>
			UsbHid,
			/// <summary>
			/// <para>Emulation (EV) 'EV2300' adapter that gets loaded by DS3 in
			/// debugmode. This is a kind of psuedo adapter that doesn't do any
			/// PMBus operations. It's purpose is to allow DeviceUtility applications
			/// to record PMBus operations for later playback with an SMBusAdapter 
			/// even when an actual SMBus adapter isn't present.)</para>
			/// </summary>
			Ev2300
		}

		[Serializable]
		public enum BusMode
		{
			Serial = 0,
			Parallel = 1
		}

		[Serializable]
		[Guid("B3776C44-1029-4db9-9F2C-98A0B0F2AFC7")]
		[ComVisible(true)]
		public enum BusSpeed
		{
			Speed100KHz = 0,
			Speed400KHz = 1
		}

		public enum ControlLine
		{
			CONTROL_1 = 0,
			CONTROL_2 = 1,
			CONTROL_3 = 2,
			CONTROL_4 = 3,
			CONTROL_5 = 4
		}

		public enum RequestType
		{
			Read = 0,
			Write = 1,
			WriteRead = 2
		}

		[Serializable]
		public enum ResistorValue
		{
			OpenDrain = 0,
			Ohm22k = 1,
			Ohm1k = 2,
			Ohm668 = 3
		}

		[Serializable]
		[ComVisible(true)]
		[Guid("362c07ff-c882-4e5b-b064-43657aa130fa")]
		public enum SAARequestID : byte
		{
			Version = 0,
			SendByte = 1,
			ReceiveByte = 2,
			WriteByte = 3,
			WriteWord = 4,
			ReadByte = 5,
			ReadWord = 6,
			ProcessCall = 7,
			BlockWrite = 8,
			BlockRead = 9,
			BlockProcessCall = 10,
			GroupCommand = 11,
			SetControl = 12,
			SetReset = 13,
			SetWriteProtect = 14,
			PollPmbusSignalLines = 15,
			SetPecMode = 17,
			BlockWrite96 = 18,
			BlockRead96 = 19,
			I2CWrite = 20,
			I2CRead = 21,
			GpioReadWrite = 22,
			EpromBlockWrite = 24,
			EepromBlockRead = 25,
			SetPullUps = 26,
			SetBusSpeed = 27,
			I2CWriteGeneric = 28,
			I2CReadGeneric = 29,
			RunTestProgram = 127,
			SetBusMode = 23
		}

		internal enum SAAResponseID
		{
			versionResponse = 128,
			sendByteResponse = 129,
			receiveByteResponse = 130,
			writeByteResponse = 131,
			writeWordResponse = 132,
			readByteResponse = 133,
			readWordResponse = 134,
			processCallResponse = 135,
			blockWriteResponse = 136,
			blockReadResponse = 137,
			blockReadProcessCallResponse = 138,
			groupCommandResponse = 139,
			setControlResponse = 140,
			setResetResponse = 141,
			setWriteProtectResponse = 142,
			pollPmbusSignalLinesResponse = 143,
			alertLineAction = 144,
			enablePecResponse = 145,
			blockWrite96Response = 146,
			blockRead96Response = 147,
			i2cWriteResponse = 148,
			i2cReadResponse = 149,
			gpioReadWriteResponse = 150,
			setParallelModeResponse = 151,
			eepromBlockWriteResponse = 152,
			eepromBlockReadResponse = 153,
			setPullUpsResponse = 154,
			setBusSpeedResponse = 155,
			i2cWriteGenericResponse = 156,
			i2cReadGenericResponse = 157,
			runTestProgramResponse = 255
		}

		#endregion public static definitions

		#region internal static variables

		/// <summary>
		/// <para>Gets a (but not guaranteed to be complete) list of
		/// available adapters</para>
		/// </summary>
		/// <return>An expandable list of discovered SMBusAdapter
		/// objects</return>
		/// <key>SMBusAdapter.Adapters</key>
		/// <keydecl>
		///		public List&lt;SMBusAdapter&gt; Adapters { get; }
		///	</keydecl>
		/// <keydecl lang="Visual Basic">
		///		Public ReadOnly Property Adapters() As List(Of SMBusAdapter)
		///	</keydecl>
		public static List<SMBusAdapter> Adapters
		{
			get { return _Adapters; }
		}

		/// <summary>
		/// <para>Gets the first SMBusAdapter or null if there is none</para>
		/// </summary>
		/// <return>A SMBusAdapter object</return>
		/// <key>SMBusAdapter.Adapter</key>
		/// <keydecl>
		///		public static SMBusAdapter Adapter { get; }
		///	</keydecl>
		/// <keydecl lang="Visual Basic">
		///		Public ReadOnly Property Adapter() As SMBusAdapter
		///	</keydecl>
		public static SMBusAdapter Adapter
		{
			get
			{
				if (_Adapters.Count == 0) return null;
				else return _Adapters[0];
			}
		}

		/// <summary>
		/// <para>Gets the number of discovered adapters</para>
		/// </summary>
		public static int Num_Adapters
		{
			get { return Adapters.Count; }
		}

		private static List<SMBusAdapter> _Adapters = new List<SMBusAdapter>();

		private static MutexLocks Mutexes = new MutexLocks();

		private static SynchronizationContext Context = SynchronizationContext.Current;

		#endregion internal static variables

		#region instance fields

		internal UsbHid Hid;
		private LogicLevel?[] Old_Signal_Lines = new LogicLevel?[7];

		private Version _Version = null;

		private bool? mPecEnabled = null;
		private BusSpeed? mBusSpeed = null;
		private bool? mParallelModeEnabled = null;

		private StatsBlock _Statistics;
		private int _Number;
		private SAARequest Current_Request = null;
		private byte mLastControl = 0xff;

		#endregion instance fields

		#region constructors


		/// <summary>
		/// <para>This constructor is not valid; SMBusAdapter.Discover() is the
		/// proper way to get an SMBusAdapter object</para>
		/// </summary>
		public SMBusAdapter()
		{
			// The public parameterless constructor only throws; adapters are created exclusively
			// by Discover.
			throw new Exception("Do not call a constructor; invoke SMBusAdapter.Discover()");
		}

		private SMBusAdapter(UsbHid usb_hid, int number)
		{
			_Number = number;
			Hid = usb_hid;
			Clear_Statistics();
			Clear_Signal_Cache();
			// Every adapter subscribes to the static attach and detach events and filters them by
			// its own pathname in the handlers.
			UsbHid.DeviceAttached += new UsbHid.DeviceAttachedEventHandler(UsbHid_DeviceAttached);
			UsbHid.DeviceDetached += new UsbHid.DeviceDetachedEventHandler(UsbHid_DeviceDetached);
		}

		#endregion constructors

		#region public instance properties

		/// <summary>
		/// <para>Position of this adapter in the discovered list, starting at 1</para>
		/// </summary>
		public int Number
		{
			get { return _Number; }
		}

		/// <summary>
		/// <para>USB device pathname of this adapter</para>
		/// </summary>
		public string USB_Pathname
		{
			get { return Hid.MyDevicePathName; }
		}

		/// <summary>
		/// <para>True while the adapter is plugged in</para>
		/// </summary>
		public bool Is_Attached
		{
			get { return !Hid.MyDeviceHasBeenDetached; }
		}

		/// <summary>
		/// <para>Firmware version of the adapter, read once and cached; setting
		/// any value clears the cache</para>
		/// </summary>
		public Version Version
		{
			get
			{
				// The version is read from the device only once. Assigning any value clears the
				// cache so that the next read queries the device again.
				if (_Version == null) _Version = getVersion();
				return _Version;
			}
			set { _Version = null; }
		}

		public bool Firmware_Upgrade_Required
		{
			// A version that cannot be read (null) counts as needing an upgrade, but not as a
			// recommended one.
			get { return Version == null || Version < Version_Acceptable; }
		}

		public bool Firmware_Upgrade_Recommended
		{
			get { return Version != null && Version < Version_Recommended; }
		}

		public bool Firmware_Supports_Parallel_Mode
		{
			get { return Version != null && Version >= Version_With_Parallel_Mode; }
		}

		/// <summary>
		/// <para>Counters of operations performed on this adapter</para>
		/// </summary>
		public StatsBlock Statistics
		{
			get { return _Statistics; }
		}

		#endregion public instance properties

		#region public instance methods

		/// <summary>
		/// <para>Gets description of object</para>
		/// </summary>
		/// <returns>A string</returns>
		public override string ToString()
		{
			return "SAA  # [ " + Number.ToString() + USB_Pathname + " ]";
		}

		#region general I/O

		/// <summary>
		/// <para>Implements ISMBusAdapter interface; a true return value is supposed to
		/// indicate that we weren't able to actually find a real SMBusAdapter but
		/// rather we are using a psuedo SMBusAdapter for the purpose of recording
		/// a DataStream in offline mode. But, since this SMBusAdapter is a 
		/// real adapter we always return false.</para>
		/// </summary>
		public bool Is_Offline
		{
			get { return false; }
		}

		/// <summary>
		/// <para>Find all recognized SMBus adapters currently plugged into
		/// the user's computer. Each adapter is uniquely referred to by its
		/// position in the list returned by this method, e.g., SMBus adapter
		/// number one is Number(1) or SMBusAdapter.Adapters[0]</para>
		/// </summary>
		/// <return>Number of adapters found</return>
		/// <key>SMBusAdapter.Discover</key>
		/// <keydecl>
		///		public static int Discover(); 
		/// </keydecl>		
		/// <keydecl lang="Visual Basic">
		///		Public Shared Function Discover() As Integer
		/// </keydecl>		
		public static int Discover()
		{
			try
			{
				Lock("discover");
				// Rediscovery disposes and clears the previous adapters first, so any references
				// kept from an earlier Discover become stale.
				Undiscover();

                // Adapter numbers start at 1, in the order FindHids returns the devices.
                int i = 1;
                foreach (UsbHid hid in UsbHid.FindHids(""))
                {
                    Adapters.Add(new SMBusAdapter(hid, i));
                    i++;
                }
				return SMBusAdapter.Num_Adapters;
			}
			finally
			{
				Release("discover");
			}
		}

		/// <summary>
		/// <para>Shutdown all of the objects in the SMBusAdapter </para>
		/// </summary>
		public static void Undiscover()
		{
			if (Adapters != null)
			{
				foreach (SMBusAdapter adapter in Adapters)
				{
					adapter.Dispose();
				}
				Adapters.Clear();
			}
		}
		#endregion general I/O

		#region SMBus operations

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to
		/// transfer buffer; after the attempted writeCommand (even if the attempt failed)
		/// address A0 will be required to write or read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.receiveByte</key>
		/// <overload>method receiveByte</overload>
		/// <keydecl>public ByteEncodedResult receiveByte(byte addr);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function receiveByte(ByVal addr As Byte) As ByteEncodedResult</keydecl>
		public ByteEncodedResult receiveByte(byte addr)
		{
			ByteEncodedResult res = new ByteEncodedResult();
			res.SAA_Status = receiveByte(addr, out res.Data.Byte);
			return res;
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write
		/// or read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.receiveByte(byte,byte)</key>
		/// <overload>method receiveByte</overload>
		/// <keydecl>public SAAStatus receiveByte(byte addr, out byte data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function receiveByte(ByVal addr As Byte, ByRef data As Byte) As SAAStatus</keydecl>
		public SAAStatus receiveByte(byte addr, out byte data)
		{
			data = 0;

			Lock();
			Current_Request = new SAAWithAddressRequest(SAARequestID.ReceiveByte, SAAResponseID.receiveByteResponse, true, addr);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			// SMBus sends the 7-bit address shifted left, with bit 0 set for a read. For example,
			// address 0x5A becomes 0xB4 | 1 = 0xB5.
			txBuffer[1] = Convert.ToByte(addr * 2 + 1);

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			data = rxBuffer[3];

			Current_Request.Set_Received(data);

			_Statistics.numReceiveByte++;
			return Release(SAAStatus.Success);
		}


		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or 
		/// read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.readByte(byte,byte)</key>
		/// <overload>method readByte</overload>
		/// <keydecl>public ByteEncodedResult readByte(byte addr, byte cmd_code);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readByte(ByVal addr As Byte, ByVal cmd_code As Byte) As ByteEncodedResult</keydecl>
		public ByteEncodedResult readByte(byte addr, byte cmd_code)
		{
			ByteEncodedResult res = new ByteEncodedResult();
			res.SAA_Status = readByte(addr, cmd_code, out res.Data.Byte);
			return res;
		}


		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or 
		/// read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.readByte(byte,byte,bytes)</key>
		/// <overload>method readByte</overload>
		/// <keydecl>public SAAStatus readByte(byte addr, byte cmd_code, out byte data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readByte(ByVal addr As Byte, ByVal cmd_code As Byte, ByRef data As Byte) As SAAStatus</keydecl>
		public SAAStatus readByte(byte addr, byte cmd_code, out byte data)
		{
			data = 0;

			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.ReadByte, SAAResponseID.readByteResponse, true, addr, cmd_code);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			// The layout is write address, command code, then read address, which lets the
			// firmware issue a repeated start between the command and the data phase.
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;
			txBuffer[3] = Convert.ToByte(addr * 2 + 1);

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			data = rxBuffer[3];

			Current_Request.Set_Received(data);

			_Statistics.numReadByte++;
			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or 
		/// read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.readWord</key>
		/// <overload>method readWord</overload>
		/// <keydecl>public WordEncodedResult readWord(byte addr, byte cmd_code);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readWord(ByVal addr As Byte, ByVal cmd_code As Byte) As WordEncodedResult</keydecl>
		public WordEncodedResult readWord(byte addr, byte cmd_code)
		{
			WordEncodedResult res = new WordEncodedResult(true);
			res.SAA_Status = readWord(addr, cmd_code, out res.Data.Bytes[0], out res.Data.Bytes[1]);
			return res;
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write
		/// or read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.readWord(byte,byte,bytes,bytes)</key>
		/// <overload>method readWord</overload>
		/// <keydecl>public SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readWord(ByVal addr As Byte, ByVal cmd_code As Byte, ByRef hi_byte As Byte, ByRef lo_byte As Byte) As SAAStatus</keydecl>
		public SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte)
		{
			lo_byte = hi_byte = 0;

			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.ReadWord, SAAResponseID.readWordResponse, true, addr, cmd_code);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;
			txBuffer[3] = Convert.ToByte(addr * 2 + 1);

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// The device returns the word low byte first, with the low byte at index 3 and the
			// high byte at index 4.
			hi_byte = rxBuffer[4];
			lo_byte = rxBuffer[3];

			Current_Request.Set_Received(hi_byte, lo_byte);

			_Statistics.numReadWord++;
			return Release(SAAStatus.Success);
		}

        /// <summary>
        /// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
        /// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write
        /// or read with EEPROM</para>
        /// </summary>
        /// <key>SMBusAdapter.readBlock(byte,byte)</key>
        /// <overload>method readBlock</overload>
        /// <keydecl>public BlockEncodedResult readBlock(byte addr, byte cmd_code);</keydecl>
        /// <keydecl lang="Visual Basic">Public Function readBlock(ByVal addr As Byte, ByVal cmd_code As Byte) As BlockEncodedResult</keydecl>
        public BlockEncodedResult readBlock(byte addr, byte cmd_code)
        {
            return readBlock(addr, cmd_code, false);
        }

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write
		/// or read with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.readBlock(byte,byte,bool)</key>
		/// <overload>method readBlock</overload>
		/// <keydecl>public BlockEncodedResult readBlock(byte addr, byte cmd_code, bool block96);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal block96 As Boolean) As BlockEncodedResult</keydecl>
		public BlockEncodedResult readBlock(byte addr, byte cmd_code, bool block96)
		{
            byte[] req_Data;
            SAAStatus status = readBlock(addr, cmd_code, out req_Data, block96);
            return new BlockEncodedResult(status, req_Data);
        }

        /// <summary>
        /// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
        /// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write
        /// or read with EEPROM</para>
        /// </summary>
        /// <key>SMBusAdapter.readBlock(byte,byte,bytes)</key>
        /// <overload>method readBlock</overload>
        /// <keydecl>public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data);</keydecl>
        /// <keydecl lang="Visual Basic">Public Function readBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByRef data As Byte()) As SAAStatus</keydecl>
        public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data)
        {
            return readBlock(addr, cmd_code, out data, false);
        }

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.readBlock(byte,byte,bytes)</key>
		/// <overload>method readBlock</overload>
		/// <keydecl>public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data, bool block96);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByRef data As Byte(), ByVal block96 As Boolean) As SAAStatus</keydecl>
		public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data, bool block96)
		{
			data = new byte[0];

			Lock();
			Current_Request = new SAASMBusRequest(block96 ? SAARequestID.BlockRead96 : SAARequestID.BlockRead, block96 ? SAAResponseID.blockRead96Response : SAAResponseID.blockReadResponse, true, addr, cmd_code);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			// The 96-byte read is done as two 48-byte requests. Byte 4 of each request selects the
			// chunk (1 or 2), and the device echoes that chunk number in response byte 3.
			if (!block96)
			{
				byte[] block_txBuffer = new byte[65];
				block_txBuffer[1] = Convert.ToByte(addr * 2);
				block_txBuffer[2] = cmd_code;
				block_txBuffer[3] = Convert.ToByte(addr * 2 + 1);

				status = sendAndReceive(block_txBuffer);
				if (status != SAAStatus.Success) return Release(status);

				// Byte 3 of the response holds the block byte count and the data follows from
				// index 4. A count above 32, the SMBus block maximum, is rejected rather than
				// copied.
				int numBytes = rxBuffer[3];
				if (numBytes > 32)
				{
					return Release(SAAStatus.InvalidLength);
				}
				else
				{
					int ii = 0;
					data = new byte[numBytes];
					for (ii = 0; ii < numBytes; ii++) data[ii] = rxBuffer[ii + 4];

					Current_Request.Set_Received(data);
					_Statistics.numReadBlock++;
					return Release(SAAStatus.Success);
				}
			}
			else
			{
				byte[] readblock96_txBuffer = new byte[99];
				readblock96_txBuffer[1] = Convert.ToByte(addr * 2);
				readblock96_txBuffer[2] = cmd_code;
				readblock96_txBuffer[3] = Convert.ToByte(addr * 2 + 1);
				readblock96_txBuffer[4] = 1;

				status = sendAndReceive(readblock96_txBuffer);
				if (status != SAAStatus.Success) return Release(status);
				// If the echoed chunk number does not match the one requested, the data belongs to
				// a different chunk and is discarded.
				if (rxBuffer[3] != 1)
				{
					return Release(SAAStatus.DriverError);
				}
				else
				{
					data = new byte[96];
					int ii;
					for (ii = 0; ii <= 47; ii++) data[ii] = rxBuffer[ii + 4];

					readblock96_txBuffer[1] = Convert.ToByte(addr * 2);
					readblock96_txBuffer[2] = cmd_code;
					readblock96_txBuffer[3] = Convert.ToByte(addr * 2 + 1);
					readblock96_txBuffer[4] = 2;

					status = sendAndReceive(readblock96_txBuffer);
					if (status != SAAStatus.Success) return Release(status);
					if (rxBuffer[3] != 2)
					{
						return Release(SAAStatus.DriverError);
					}
					else
					{
						// The second chunk fills data[48..95], completing the 96 bytes.
						for (ii = 0; ii <= 47; ii++) data[ii + 48] = rxBuffer[ii + 4];

							Current_Request.Set_Received(data);
						_Statistics.numReadBlock++;
						return Release(SAAStatus.Success);
					}
				}
			}
		}


		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.sendByte(byte,byte)</key>
		/// <overload>method sendByte</overload>
		/// <keydecl>public SAAStatus sendByte(byte addr, byte cmd_code);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function sendByte(ByVal addr As Byte, ByVal cmd_code As Byte) As SAAStatus</keydecl>
		public SAAStatus sendByte(byte addr, byte cmd_code)
		{
			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.SendByte, SAAResponseID.sendByteResponse, true, addr, cmd_code);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			_Statistics.numSendByte++;
			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeByte</key>
		/// <overload>method writeByte</overload>
		/// <keydecl>public SAAStatus writeByte(byte addr, byte cmd_code, string hex_data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeByte(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal hex_data As String) As SAAStatus</keydecl>
		public SAAStatus writeByte(byte addr, byte cmd_code, string hex_data)
		{
			return writeByte(addr, cmd_code, EVTARIX.Misc.BitUtils.Parse_Hex_Byte(hex_data));
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeByte(byte,byte,byte)</key>
		/// <overload>method writeByte</overload>
		/// <keydecl>public SAAStatus writeByte(byte addr, byte cmd_code, byte data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeByte(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal data As Byte) As SAAStatus</keydecl>
		public SAAStatus writeByte(byte addr, byte cmd_code, byte data)
		{
			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.WriteByte, SAAResponseID.writeByteResponse, true, addr, cmd_code);
			Current_Request.Set_Written(data);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;
			txBuffer[3] = data;

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			_Statistics.numWriteByte++;
			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeWord</key>
		/// <overload>method writeWord</overload>
		/// <keydecl>public SAAStatus writeWord(byte addr, byte cmd_code, string hex_word);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeWord(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal hex_word As String) As SAAStatus</keydecl>
		public SAAStatus writeWord(byte addr, byte cmd_code, string hex_word)
		{
			return writeWord(addr, cmd_code, EVTARIX.Misc.BitUtils.Parse_Hex_Bytes(hex_word, false, false));
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeWord</key>
		/// <overload>method writeWord</overload>
		/// <keydecl>public SAAStatus writeWord(byte addr, byte cmd_code, byte[] word);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeWord(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal word() As Byte) As SAAStatus</keydecl>
		public SAAStatus writeWord(byte addr, byte cmd_code, byte[] word)
		{
			return writeWord(addr, cmd_code, word[0], word[1]);
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeWord</key>
		/// <overload>method writeWord</overload>
		/// <keydecl>public SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeWord(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal hi_byte As Byte, ByVal lo_byte As Byte) As SAAStatus</keydecl>
		public SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte)
		{
			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.WriteWord, SAAResponseID.writeWordResponse, true, addr, cmd_code);
			Current_Request.Set_Written(hi_byte, lo_byte);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;
			txBuffer[3] = lo_byte;
			txBuffer[4] = hi_byte;

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			_Statistics.numWriteWord++;
			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM
		/// </para>
		/// <para>block shift up and down by byte register count information is not supported at this time.</para>
		/// </summary>
		/// <key>SMBusAdapter.writeBlock(byte,byte,bytes)</key>
		/// <overload>method writeBlock</overload>
		/// <keydecl>public SAAStatus writeBlock(byte addr, byte cmd_code, byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus writeBlock(byte addr, byte cmd_code, byte[] data)
		{
			return writeBlock(addr, cmd_code, data.Length, data, false);
		}

        /// <summary>
        /// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
        /// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
        /// EEPROM
        /// </para>
        /// <para>block shift up and down by byte register count information is not supported at this time.</para>
        /// </summary>
        /// <key>SMBusAdapter.writeBlock(byte,byte,bytes,bool)</key>
        /// <overload>method writeBlock</overload>
        /// <keydecl>public SAAStatus writeBlock(byte addr, byte cmd_code, byte[] data, bool block_workaround);</keydecl>
        /// <keydecl lang="Visual Basic">Public Function writeBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal data() As Byte, ByVal block_workaround As Boolean) As SAAStatus</keydecl>
        public SAAStatus writeBlock(byte addr, byte cmd_code, byte[] data, bool block_workaround)
        {
            return writeBlock(addr, cmd_code, data.Length, data, block_workaround);
        }

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeBlock(byte,byte,int,bytes)</key>
		/// <overload>method writeBlock</overload>
		/// <keydecl>public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal len As Integer, ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data)
		{
			return writeBlock(addr, cmd_code, len, data, false);
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.writeBlock(byte,byte,string)</key>
		/// <overload>writeBlock</overload>
		/// <keydecl>public SAAStatus writeBlock(byte addr, byte cmd_code, string hex_bytes);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal hex_bytes As String) As SAAStatus</keydecl>
		public SAAStatus writeBlock(byte addr, byte cmd_code, string hex_bytes)
		{
			return writeBlock(addr, cmd_code, EVTARIX.Misc.BitUtils.Parse_Hex_Bytes(hex_bytes, false, false));
		}


		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read with
		/// EEPROM</para>
		/// </summary>
		/// <key>SMBusAdaptor.writeBlock(byte,byte,int,bytes,bool)</key>
		/// <keydecl>public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data, bool block_workaround);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeBlock(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal len As Integer, ByVal data() As Byte, ByVal block_workaround As Boolean) As SAAStatus</keydecl>
		public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data, bool block_workaround)
		{
			Lock();
			Current_Request = new SAASMBusRequest(len < 96 ? SAARequestID.BlockWrite : SAARequestID.BlockWrite96, len < 96 ? SAAResponseID.blockWriteResponse : SAAResponseID.blockWrite96Response, true, addr, cmd_code);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

            // Accepted lengths are 0 through 32 for a normal block write, or exactly 192 or 194
            // for the chunked path. Every other length is refused before anything is sent.
            if( ( len < 0 || len > 32 ) && len != 192 && len != 194 )
                return Release(SAAStatus.InvalidLength);

			// Any accepted length below 96 is one of the 0–32 block writes. Lengths of 96 and
			// above can only be 192 or 194 here.
			if (len < 96)
			{
				Current_Request.Set_Written(len, data);

				byte[] txBuffer = new byte[65];
				txBuffer[1] = Convert.ToByte(addr * 2);
				txBuffer[2] = cmd_code;
				txBuffer[3] = Convert.ToByte(len);

                int ii = 0;
                for (ii = 0; ii < len; ii++) txBuffer[ii + 4] = data[ii];

				status = sendAndReceive(txBuffer);
				if (status != SAAStatus.Success) return Release(status);

				_Statistics.numWriteBlock++;
				return Release(SAAStatus.Success);
			}
			else
			{
				byte[] txBuffer = new byte[65];

				txBuffer[1] = Convert.ToByte(addr * 2);
				txBuffer[2] = cmd_code;
				// Byte 3 numbers the chunk. Chunks 1–3 carry 48 bytes each and chunk 4 carries 50,
				// so together they cover data[0..193] (48+48+48+50 = 194 bytes).
				txBuffer[3] = 1;

				Current_Request.Set_Written(0, 47, data);
				int ii;
				// The caller's array must hold at least 194 bytes on the full path, because chunk
				// 4 reads up to data[193].
				for (ii = 0; ii <= 47; ii++) txBuffer[ii + 4] = data[ii];
				
				status = sendAndReceive(txBuffer);
				if (status != SAAStatus.Success) return Release(status);

                // With block_workaround set, only two chunks are sent: 48 bytes, then 50 bytes
                // taken from data[48..97].
                if (!block_workaround)
                {
                    txBuffer[1] = Convert.ToByte(addr * 2);
                    txBuffer[2] = cmd_code;
                    txBuffer[3] = 2;

                    Current_Request.Set_Written(48, 95, data);
                    for (ii = 0; ii <= 47; ii++) txBuffer[ii + 4] = data[ii + 48];

                    status = sendAndReceive(txBuffer);
                    if (status != SAAStatus.Success) return Release(status);

                    txBuffer[1] = Convert.ToByte(addr * 2);
                    txBuffer[2] = cmd_code;
                    txBuffer[3] = 3;
                    for (ii = 0; ii <= 47; ii++) txBuffer[ii + 4] = data[ii + 96];

                    status = sendAndReceive(txBuffer);
                    if (status != SAAStatus.Success) return Release(status);

                    txBuffer[1] = Convert.ToByte(addr * 2);
                    txBuffer[2] = cmd_code;
                    txBuffer[3] = 4;

                    Current_Request.Set_Written(144, 193, data);
                    for (ii = 0; ii <= 49; ii++) txBuffer[ii + 4] = data[ii + 144];

                    status = sendAndReceive(txBuffer);
                    if (status != SAAStatus.Success) return Release(status);

                    // Pause to allow write to EEPROM to complete
                    Thread.Sleep(30);

                    _Statistics.numWriteBlock++;
                    return Release(SAAStatus.Success);
                }
                else
                {
                    // sequence to following the 'bad' I2C processor in the word state
                    txBuffer[1] = Convert.ToByte(addr * 2);
                    txBuffer[2] = cmd_code;
                    txBuffer[3] = 2;

                    Current_Request.Set_Written(48, 95, data);
                    for (ii = 0; ii <= 49; ii++) txBuffer[ii + 4] = data[ii + 48];

                    status = sendAndReceive(txBuffer);
                    if (status != SAAStatus.Success) return Release(status);
                    _Statistics.numWriteBlock++;
                    return Release(SAAStatus.Success);
                }
			}
		}

		#endregion SMBus operations

		#region SAA-specific non-SMBUS operations

		#region SMBus pass-through operations

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write
		/// or readWord with EEPROM</para>
		/// </summary>
		/// <key>SMBusAdapter.processCall(byte,byte,byte,byte)</key>
		/// <overload>method readWord</overload>
		/// <keydecl>public WordEncodedResult processCall(byte addr, byte cmd_code, byte writeHi, byte writeLo);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function processCall(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal hi_byte As Byte, ByVal lo_byte As Byte) As WordEncodedResult</keydecl>
		public WordEncodedResult processCall(byte addr, byte cmd_code, byte writeHi, byte writeLo)
		{
			// The result stores the high byte in Bytes[0] and the low byte in Bytes[1], as readWord
			// fills it.
			WordEncodedResult res = new WordEncodedResult(true);
			res.SAA_Status = processCall(addr, cmd_code, writeHi, writeLo, out res.Data.Bytes[0], out res.Data.Bytes[1]);
			return res;
		}

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read
		/// with EEPROM</para>
		/// </summary>
		/// <key>>SMBusAdapter.processCall</key>
		/// <overload>method processCall</overload>
		/// <keydecl>public SAAStatus processCall(byte addr, byte cmd_code, byte writeHi, byte writeLo, out byte readHi, out byte readLo);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function processCall(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal hi_byte As Byte, ByVal lo_byte As Byte, ByRef readHi As Byte, ByRef readLo As Byte) As SAAStatus</keydecl>
		public SAAStatus processCall(byte addr, byte cmd_code, byte writeHi, byte writeLo, out byte readHi, out byte readLo)
		{
			readLo = readHi = 0;

			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.ProcessCall, SAAResponseID.processCallResponse, true, addr, cmd_code);
			Current_Request.Set_Written(writeHi, writeLo);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;
			// The written word goes low byte first, and the read address follows at index 5 so the
			// read phase can start after a repeated start.
			txBuffer[3] = writeLo;
			txBuffer[4] = writeHi;
			txBuffer[5] = Convert.ToByte(addr * 2 + 1);

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			readLo = rxBuffer[3];
			readHi = rxBuffer[4];

			Current_Request.Set_Received(readHi, readLo);

			_Statistics.numProcessCall++;
			return Release(SAAStatus.Success);
		}

        /// <summary>
        /// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
        /// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read
        /// with EEPROM</para>
        /// </summary>
        /// <key>>SMBusAdapter.blockWriteBlockReadProcessCall</key>
        /// <overload>method blockWriteBlockReadProcessCall</overload>
        /// <keydecl>public BlockEncodedResult blockWriteBlockReadProcessCall(byte addr, byte cmd_code, byte[] writeBlock);</keydecl>
        /// <keydecl lang="Visual Basic">Public Function blockWriteBlockReadProcessCall(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal writeBlock() As Byte) As BlockEncodedResult</keydecl>
        public BlockEncodedResult blockWriteBlockReadProcessCall(byte addr, byte cmd_code, byte[] writeBlock)
        {
            BlockEncodedResult res = new BlockEncodedResult();            
            byte[] req_Data;
            res.SAA_Status = blockWriteBlockReadProcessCall(addr, cmd_code, writeBlock.Length, writeBlock, out req_Data);
            res.Data = new PMBusBlock(req_Data);
            return res;
        }

		/// <summary>
		/// <para>Bytes "pecEnabled" and "A0" must already have been written to transfer buffer; 
		/// after the attempted writeCommand (even if the attempt failed) address A0 will be required to write or read
		/// with EEPROM</para>
		/// </summary>
		/// <key>>SMBusAdapter.blockWriteBlockReadProcessCall</key>
		/// <overload>method blockWriteBlockReadProcessCall</overload>
		/// <keydecl>public SAAStatus blockWriteBlockReadProcessCall(byte addr, byte cmd_code, int byteCount, byte[] writeBlock, out byte[] readBlock);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function blockWriteBlockReadProcessCall(ByVal addr As Byte, ByVal cmd_code As Byte, ByVal byteCount As Integer, ByVal writeBlock() As Byte, ByRef readBlock() As Byte) As SAAStatus</keydecl>
		public SAAStatus blockWriteBlockReadProcessCall(byte addr, byte cmd_code, int byteCount, byte[] writeBlock, out byte[] readBlock)
		{
			readBlock = new byte[0];
			
			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.BlockProcessCall, SAAResponseID.blockReadProcessCallResponse, true, addr, cmd_code);
			Current_Request.Set_Written(byteCount, writeBlock);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			// At most 31 bytes may be written, because the count, read address and data have to
			// share the report with the reply's count byte.
			if (byteCount > 31) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = cmd_code;
			// Byte 3 is the write count and byte 4 is the read address, so the write data starts
			// at index 5.
			txBuffer[3] = Convert.ToByte(byteCount);
			txBuffer[4] = Convert.ToByte(addr * 2 + 1);

			int ii = 0;
			for (ii = 0; ii < byteCount; ii++) txBuffer[ii + 5] = writeBlock[ii];
			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// The length of the read block comes straight from the count the device returns at
			// index 3.
			readBlock = new byte[rxBuffer[3]];
			for (ii = 0; ii < readBlock.Length; ii++) readBlock[ii] = rxBuffer[ii + 4];

			Current_Request.Set_Received(readBlock);
			_Statistics.numBlockWriteBlockReadProcessCall++;
			return Release(SAAStatus.Success);
		}

		#endregion SMBus pass-through operations

		#region SAA-only peripheral operations

		#region PEC and parallel SMBus mode

		/// <summary>
		/// <para>Return true if PEC is enabled on this SMBusAdapter</para>
		/// </summary>
		/// <return>Is PEC enabled on this adapter?  Returns null if it
		/// has not been set yet.</return>
		/// <key>SMBusAdapter.pecEnabled</key>
		/// <keydecl>public bool? pecEnabled();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function pecEnabled() As Boolean?</keydecl>
		public bool? pecEnabled()
		{
			return this.mPecEnabled;
		}

		/// <summary>
		/// <para>Return true if parallel SMBus mode is enabled on this SMBusAdapter</para>
		/// </summary>
		/// <return>Is parallel mode enabled on this adapter?  Returns null if it
		/// has not been set yet.</return>
		/// <key>SMBusAdapter.parallelModelEnabled</key>
		/// <keydecl>public bool? parallelModeEnabled();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function parallelModeEnabled() As Boolean?</keydecl>
		public bool? parallelModeEnabled()
		{
			return this.mParallelModeEnabled;
		}

		/// <summary>
		/// <para>Enables or disables SMBus PEC (Packet Error Checking) on bus</para>
		/// </summary> 
		/// <key>SMBusAdapter.setPecEnabled(bool)</key>
		/// <overload>method setPecEnabled</overload>
		/// <keydecl>public SAAStatus setPecEnabled(bool enabled);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setPecEnabled(ByVal enabled As Boolean) As SAAStatus</keydecl>
		public SAAStatus setPecEnabled(bool enabled)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.SetPecMode, SAAResponseID.enablePecResponse, true);
			Current_Request.Set_Written(enabled ? "PEC" : "No PEC");

			byte[] txBuffer = new byte[65];
			if (enabled) txBuffer[1] = 1;
			else txBuffer[1] = 0;

			Current_Request.Set_Written(txBuffer[1]);

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// The PEC state is cached only on success, so pecEnabled() keeps returning the last
			// value the device accepted.
			this.mPecEnabled = enabled;

			return Release(SAAStatus.Success);
		}


		/// <summary>
		/// <para>Select serial or parallel SMBus operations mode, used by the
		/// TPA62531 UCD Hot Swap Controller and possibly others</para>
		/// </summary>
		/// <param name="bus_mode">The mode to operate the bus in</param>
		/// <return>Success or error code</return>
		/// <key>SMBusAdapter.setBusMode</key>
		/// <keydecl>public SAAStatus setBusMode(SMBusAdapter.BusMode bus_mode);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setBusMode(ByVal bus_mode As SMBusAdapter.BusMode) As SAAStatus</keydecl>
		public SAAStatus setBusMode(BusMode bus_mode)
		{
			return setParallelMode(bus_mode == BusMode.Parallel);
		}

		/// <summary>
		/// <para>Get serial or parallel mode status</para>
		/// </summary>
		/// <returns>Same as getParallelMode() but converted to a BusMode; null
		/// if the mode is unknown</returns>
		/// <key>SMBusAdapter.getBusMode</key>
		/// <keydecl>public SMBusAdapter.BusMode? getBusMode();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getBusMode() As Nullable(Of SMBusAdapter.BusMode)</keydecl>
		public BusMode? getBusMode()
		{
			if (getParallelMode() == null) return null;
			else return (bool)getParallelMode() ? BusMode.Parallel : BusMode.Serial;
		}

		/// <summary>
		///  <para><b>Experimental</b></para>
		/// </summary>
		/// <param name="enabled"></param>
		/// <returns></returns>
		public SAAStatus setParallelModeIfUpdate(bool enabled)
		{
			// When nothing has been cached yet (null), the comparison is false and the request is
			// always sent.
			if (this.parallelModeEnabled() == enabled) return SAAStatus.Success;
			return this.setParallelMode(enabled);
		}

		/// <summary>
		/// <para>Sets the SAA to parallel mode</para>
		/// </summary>
		/// <param name="enabled">True if you want to enable parallel mode</param>
		/// <returns>Status of the operation</returns>
		/// <key>SMBusAdapter.setParallelMode</key>
		/// <overload>method setParallelMode</overload>
		/// <keydecl>public SAAStatus setParallelMode(bool enabled);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setParallelMode(ByVal enabled As Boolean) As SAAStatus</keydecl>
		public SAAStatus setParallelMode(bool enabled)
		{
			// Firmware older than 1.0.12 rejects this request without contacting the device.
			// Reading Version here may itself trigger a version request on first use.
			if (!this.Firmware_Supports_Parallel_Mode) return SAAStatus.SAAFirmwareDoesNotSupportParallelMode;

			Lock();
			Current_Request = new SAARequest(SAARequestID.SetBusMode, SAAResponseID.setParallelModeResponse, true);
			Current_Request.Set_Written(enabled ? "Parallel" : "Serial");

			byte[] txBuffer = new byte[65];
			if (enabled) txBuffer[1] = 1;
			else txBuffer[1] = 0;

			Current_Request.Set_Written(txBuffer[1]);

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// The device cannot read this mode back, so this cache is the only record of it.
			this.mParallelModeEnabled = enabled;

			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Get status of parallel SMBus mode; the SAA has no way to read
		/// back this status and so returns null until it is set using
		/// 'setParallelMode' and from then on returns the last value set</para>
		/// </summary>
		/// <return>Returns true if parallel mode is enabled</return>
		/// <key>EVTARIX.SAA.SMBusAdapter.parallelMode</key>
		/// <keydecl>public bool? getParallelMode();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getParallelMode() As Boolean?</keydecl>
		public bool? getParallelMode()
		{
			return this.mParallelModeEnabled;
		}

		public MajorSettings getMajorSettings()
		{
			return new MajorSettings
			{
				Mode = this.getBusMode(),
				PEC = this.pecEnabled(),
				Speed = this.getBusSpeed()
			};
		}

		public SetMajorResult setMajorSettings(BusSpeed? speed, bool? enable_pec, BusMode? mode, bool force)
		{
			SetMajorResult res = new SetMajorResult();
			res.Orig = getMajorSettings();

			bool set_error = false;

			// A setting is sent only when it was provided and differs from the cached value,
			// unless force is set. Failures are combined into a single flag instead of stopping
			// the remaining steps.
			if (speed != null && (speed != this.mBusSpeed || force)) set_error |= setBusSpeed(speed.Value) != SAAStatus.Success;
			if (enable_pec != null && (enable_pec != this.mPecEnabled || force)) set_error |= setPecEnabled(enable_pec.Value) != SAAStatus.Success;
			// The bus mode is skipped silently on firmware that lacks parallel mode, so this does
			// not count as an error.
			if (this.Firmware_Supports_Parallel_Mode && mode != null && (mode != getBusMode() || force)) set_error |= setBusMode(mode.Value) != SAAStatus.Success;

			res.Had_Set_Error = set_error;
			res.New = getMajorSettings();

			return res;
		}

		/// <summary>
		/// <para>This method sets the SMBus settings to the settings we will
		/// want when reading or writing to any UCD/TPA62531's Rom, i.e., they
		/// reliably work on I2CMaster's UCD1100 and TPA62531; PEC is enabled
		/// and serial bus mode is selected</para>
		/// </summary>
		/// <returns></returns>
		public SetMajorResult setUCDRomSettings()
		{
			return setMajorSettings(null, true, BusMode.Serial, true);
		}

		/// <summary>
		/// <para>This method sets the SMBus settings to the settings we will
		/// want when reading or writing to any UCD/TPA62531's Rom, i.e., they
		/// reliably work on I2CMaster's UCD1100 and TPA62531.</para>
		/// </summary>
        /// <para>This method also allows you to define the exception behaviour</para>
		/// <returns>SetMajorResult</returns>
		public SetMajorResult setUCDRomSettings(bool never_throw_exceptions)
		{
            // The global exception flag is cleared only for the duration of this call and then
            // restored. Other threads see the cleared flag while the call runs.
            bool exceptions_orig = Exceptions_On_Error;
            if (never_throw_exceptions) Exceptions_On_Error = false;
            SetMajorResult res = setMajorSettings(null, true, BusMode.Serial, true);
            if (never_throw_exceptions) Exceptions_On_Error = exceptions_orig;
            return res;
		}

		public SAAStatus setMajorSettings(MajorSettings settings, bool force)
		{
			SAAStatus? res = null;
			SAAStatus tmp;

			if (settings.Speed != null && (settings.Speed != this.mBusSpeed || force))
			{
				tmp = this.setBusSpeed(settings.Speed.Value);
				// When several settings fail, the status of the last failure is the one returned.
				if (tmp != SAAStatus.Success) res = tmp;
			}

			if (settings.PEC != null && (settings.PEC != this.mPecEnabled || force))
			{
				tmp = this.setPecEnabled(settings.PEC.Value);
				if (tmp != SAAStatus.Success) res = tmp;
			}

			if (this.Firmware_Supports_Parallel_Mode && settings.Mode != null && (settings.Mode != getBusMode() || force))
			{
				tmp = this.setBusMode(settings.Mode.Value);
				if (tmp != SAAStatus.Success) res = tmp;
			}

			if (res == null) return SAAStatus.Success;
			else return res.Value;
		}

		/// <summary>
		/// <para>A "struct" containing several pieces of information about the attached
		/// SMBus hardware</para>
		/// </summary>
		public struct MajorSettings
		{
			/// <summary>
			/// <para>User may provide null to indicate they do not care, any
			/// provided values will be set</para>
			/// </summary>
			public bool? PEC;
			/// <summary>
			/// <para>User may provide null to indicate they do not care, any
			/// provided values will be set</para>
			/// </summary>
			public BusMode? Mode;
			/// <summary>
			/// <para>User may provide null to indicate they do not care, any
			/// provided values will be set</para>
			/// </summary>
			public BusSpeed? Speed;
		}

		#endregion PEC and parallel SMBus mode

		#region peripheral-only: send groupCommand

		/// <summary>
		/// <para>Send generic SMBus data buffer; caller provides packet contents
		/// unmolested</para>
		/// </summary>
		/// <key>SMBusAdapter.groupCommand</key>
		/// <overload>method groupCommand</overload>
		/// <keydecl>public SAAStatus groupCommand(byte[] buf);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function groupCommand(ByVal buf() As Byte) As SAAStatus</keydecl>
		public SAAStatus groupCommand(byte[] buf)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.GroupCommand, SAAResponseID.groupCommandResponse, true);

			// groupCommand sends the caller's buffer as-is without setting byte 0, so the caller
			// must supply the request ID there. The 64-byte limit matches the size of the
			// exchange.
			if (buf.Length > 64) return Release(SAAStatus.DriverError);

			SAAStatus status = sendAndReceiveSimple(buf);
			if (status != SAAStatus.Success) return Release(status);

			// The response ID is checked here by hand because this path bypasses sendAndReceive.
			if (rxBuffer[1] != (byte)SAAResponseID.groupCommandResponse) return Release(SAAStatus.DriverError);

			// A non-zero byte 2 means the group command was not acknowledged.
			if (rxBuffer[2] != 0) return Release(SAAStatus.InvalidResponse);

			return Release(SAAStatus.Success);
		}

		#endregion peripheral-only: send groupCommand

		#region peripheral-only: getSMBusAlert getControl, setControl, getWriteProtect, setWriteProtect

		/// <summary>
		/// <para>Get current level of SMBus Alert# signal</para>
		/// </summary>
		/// <key>SMBusAdapter.getSMBusAlert</key>
		/// <keydecl>public LogicLevelResult getSMBusAlert();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getSMBusAlert() As LogicLevelResult</keydecl>
		public LogicLevelResult getSMBusAlert()
		{
			// Index 5 is the bit of SMBus Alert# in the signal-line byte.
			return getSignal(5);
		}


		/// <summary>
		/// <para>Get current level of specified Control output, in range of [1:5]</para>
		/// </summary>
		/// <key>SMBusAdapter.getControl(int)</key>
		/// <overload>method getControl</overload>
		/// <keydecl>public LogicLevelResult getControl(int control_line_number);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getControl(ByVal control_line_number As Integer) As LogicLevelResult</keydecl>
		public LogicLevelResult getControl(int control_line_number)
		{
			// Control lines are numbered 1–5 for callers but stored as indices 0–4.
			return getSignal(control_line_number - 1);
		}

		/// <summary>
		/// <para>Get current level of Control output (1)</para>
		/// </summary>
		/// <key>SMBusAdapter.getControl()</key>
		/// <overload>method getControl</overload>
		/// <keydecl>public LogicLevelResult getControl();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getControl() As LogicLevelResult</keydecl>
		public LogicLevelResult getControl()
		{
			return getSignal(0);
		}

		/// <summary>
		/// <para>Get current level of the signal line with the given index; 0 to 4 are the
		/// control lines, 5 is SMBus Alert#</para>
		/// </summary>
		/// <key>SMBusAdapter.getSignal</key>
		/// <keydecl>public LogicLevelResult getSignal(int signal_line_index);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getSignal(ByVal signal_line_index As Integer) As LogicLevelResult</keydecl>
		public LogicLevelResult getSignal(int signal_line_index)
		{
			LogicLevelResult res = new LogicLevelResult();

			Lock();
			Current_Request = new SAARequest(SAARequestID.PollPmbusSignalLines, SAAResponseID.pollPmbusSignalLinesResponse, false);

			byte[] txBuffer = new byte[65];
			res.SAA_Status = sendAndReceive(txBuffer);
			if (!res.Success)
			{
				Release(res.SAA_Status);
				return res;
			}

			// Save the whole signal-lines buffer in the mLastControl so we don't
			// clobber any unmodified outputs in the mask
			mLastControl = rxBuffer[2];

			// Extract the signal level
			byte mask = Convert.ToByte(Math.Pow(2, signal_line_index));
			if ((rxBuffer[2] & mask) != 0) res.Level = LogicLevel.High;
			else res.Level = LogicLevel.Low;
			
			Current_Request.Set_Received("signal " + signal_line_index + " is " + res.Level.ToString());

			// Cache the signal's new value
			bool level_changed = false;
			// If the cache has no value yet, the level counts as changed, so the first poll of
			// each line always raises its event.
			if (Old_Signal_Lines[signal_line_index] == null) level_changed = true;
			else level_changed = (Old_Signal_Lines[signal_line_index].Value != res.Level);
			Old_Signal_Lines[signal_line_index] = res.Level;

			// Invoke callback if the level changed or was not known before
			if (level_changed)
			{
				// Alert# and the control lines raise different events, and the control-line event
				// reports the line as 1-based.
				if (signal_line_index == 5)
				{
					OnSMBusAlertLineUpdated(this, res.Level);
				}
				else if (signal_line_index >= (int)ControlLine.CONTROL_1 && signal_line_index <= (int)ControlLine.CONTROL_5)
				{
					OnControlLineUpdated(this, signal_line_index + 1, res.Level);
				}

			}
			Release(SAAStatus.Success);
			return res;
		}

		/// <summary>
		/// <para>Set control output 1 to level High or Low</para>
		/// </summary>
		/// <key>SMBusAdapter.setControl(LogicLevel)</key>
		/// <overload>method setControl</overload>
		/// <keydecl>public SAAStatus setControl(LogicLevel logic_level);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setControl(ByVal logic_level As LogicLevel) As SAAStatus</keydecl>
		public SAAStatus setControl(LogicLevel logic_level)
		{
			return setControl(1, logic_level);
		}

		/// <summary>
		/// <para>Set control output 1 to On (LogicLevel.High) or Off (LogicLevel.Low)</para>
		/// </summary>
		/// <key>SMBusAdapter.setControl(bool)</key>
		/// <overload>method setControl</overload>
		/// <keydecl>public SAAStatus setControl(bool control_on);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setControl(ByVal control_on As Boolean) As SAAStatus</keydecl>
		public SAAStatus setControl(bool control_on)
		{
			return setControl(Logic_Level(control_on));
		}

		/// <summary>
		/// <para>Set specified control output to On (LogicLevel.High) or Off (LogicLevel.Low)</para>
		/// </summary>
		/// <key>SMBusAdapter.setControl(int,bool)</key>
		/// <overload>method setControl</overload>
		/// <keydecl>public SAAStatus setControl(int control_line_number, bool control_on);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setControl(ByVal control_line_number As Integer, ByVal control_on As Boolean) As SAAStatus</keydecl>
		public SAAStatus setControl(int control_line_number, bool control_on)
		{
			return setControl(control_line_number, Logic_Level(control_on));
		}


		/// <summary>
		/// <para>Set specified control output (1-5) to level High or Low</para>
		/// </summary>
		/// <key>SMBusAdapter.setControl(int,LogicLevel)</key>
		/// <overload>method setControl</overload>
		/// <keydecl>public SAAStatus setControl(int control_line_number, LogicLevel logic_level);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setControl(ByVal control_line_number As Integer, ByVal logic_level As LogicLevel) As SAAStatus</keydecl>
		public SAAStatus setControl(int control_line_number, LogicLevel logic_level)
		{
			// 0xff in mLastControl means the output state is not yet known. The lines are polled
			// first, before this request is built, so that the lines not being changed keep their
			// current levels.
			if (mLastControl == 0xff) getControl();

			Lock();
			Current_Request = new SAARequest(SAARequestID.SetControl, SAAResponseID.setControlResponse, false);
			Current_Request.Set_Written("control #" + control_line_number + " " + logic_level.ToString());
			
			byte[] txBuffer = new byte[65];
			byte signalLineMask = Convert.ToByte(Math.Pow(2, control_line_number - 1));
			// The new byte is the last known output byte with only this line's bit changed. For
			// example, with 0x05 and line 2 set High, 0x05 | 0x02 = 0x07; with line 3 set Low,
			// 0x05 & ~0x04 = 0x01.
			if (logic_level == LogicLevel.High) txBuffer[1] = Convert.ToByte(mLastControl | signalLineMask);
			else txBuffer[1] = Convert.ToByte(mLastControl & ~signalLineMask);

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// Cache signal line, update mask for obscure future get_signal_lines
			mLastControl = txBuffer[1];

			bool level_changed = false;
			// control_line_number must be between 1 and 5 here. Values outside that range index
			// past the signal cache or produce a mask that does not fit in a byte.
			if (Old_Signal_Lines[control_line_number - 1] == null) level_changed = true;
			else level_changed = (Old_Signal_Lines[control_line_number - 1].Value != logic_level);
			Old_Signal_Lines[control_line_number - 1] = logic_level;

			if (level_changed) OnControlLineUpdated(this, control_line_number, logic_level);

			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Get current level of Write Protect input</para>
		/// </summary>
		/// <key>SMBusAdapter.getWriteProtect</key>
		/// <keydecl>public SAAStatus getWriteProtect(out LogicLevel level);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getWriteProtect(ByRef level As LogicLevel) As SAAStatus</keydecl>
		public SAAStatus getWriteProtect(out LogicLevel level)
		{
			// The out value defaults to High, and that default is what the caller sees if the
			// exchange fails.
			level = LogicLevel.High;

			Lock();
			Current_Request = new SAARequest(SAARequestID.PollPmbusSignalLines, SAAResponseID.pollPmbusSignalLinesResponse, false);

			byte[] txBuffer = new byte[65];
			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// Bit 7 (0x80) of the signal-line byte reports the Write Protect level.
			if ((rxBuffer[2] & 0x80) != 0) level = LogicLevel.High;
			else level = LogicLevel.Low;

			Current_Request.Set_Received(level);

			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Set Write Protect input to specified level</para>
		/// </summary>
		/// <key>SMBusAdapter.setWriteProtect</key>
		/// <keydecl>public SAAStatus setWriteProtect(LogicLevel level);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setWriteProtect(ByVal level As LogicLevel) As SAAStatus</keydecl>
		public SAAStatus setWriteProtect(LogicLevel level)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.SetWriteProtect, SAAResponseID.setWriteProtectResponse, true);
			Current_Request.Set_Written(level);

			byte[] txBuffer = new byte[65];
			if (level == LogicLevel.High) txBuffer[1] = 1;
			else txBuffer[1] = 0;
			return Release(sendAndReceive(txBuffer));
		}


		#endregion peripheral-only: getSMBusAlert getControl, setControl, getWriteProtect, setWriteProtect

		#region SAA Version 2 Commands

		/// <summary>
		/// <para>I2C Write command; generates I2C start, slave address, command
		/// code, data, and stop</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cWrite(byte,byte,bytes)</key>
		/// <overload>method i2cWrite</overload>
		/// <keydecl>public SAAStatus i2cWrite(byte addr, byte command, params byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cWrite(ByVal addr As Byte, ByVal command As Byte, ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus i2cWrite(byte addr, byte command, params byte[] data)
		{
			return i2cWrite(addr, command, data.Length, data);
		}

		/// <summary>
		/// <para>I2C Write command; generates I2C start, slave address, command
		/// code, data, and stop</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cWrite(byte,byte,int,bytes)</key>
		/// <overload>method i2cWrite</overload>
		/// <keydecl>public SAAStatus i2cWrite(byte addr, byte command, int dataLen, byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cWrite(ByVal addr As Byte, ByVal command As Byte, ByVal dataLen As Integer, ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus i2cWrite(byte addr, byte command, int dataLen, byte[] data)
		{
			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.I2CWrite, SAAResponseID.i2cWriteResponse, true, addr, command);
			Current_Request.Set_Written(dataLen, data);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			// The header takes indices 1–3, so data starts at index 4. Only indices 0–63 are
			// exchanged, so at most 60 bytes fit (4 + 60 = 64).
			if (dataLen < 1 || dataLen > 60) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];	
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = command;
			txBuffer[3] = Convert.ToByte(dataLen);
			int ii = 0;
			for (ii = 0; ii < dataLen; ii++) txBuffer[ii + 4] = data[ii];

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			_Statistics.numI2cWrite++;
			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>'Read' I2C command; generates I2C start, slave address, command code,
		/// data read, and stop (similar to SMBus Block Read)</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cRead(byte,byte,int)</key>
		/// <overload>method i2cRead</overload>
		/// <keydecl>public BlockEncodedResult i2cRead(byte addr, byte command, int dataLen);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cRead(ByVal addr As Byte, ByVal command As Byte, ByVal dataLen As Integer) As BlockEncodedResult</keydecl>
		public BlockEncodedResult i2cRead(byte addr, byte command, int dataLen)
		{			
            BlockEncodedResult res = new BlockEncodedResult();
            byte[] req_Data;
            res.SAA_Status = i2cRead(addr, command, dataLen, out req_Data);
            res.Data = new PMBusBlock(req_Data);
            return res;
        }

		/// <summary>
		/// <para>'Read' I2C command; generates I2C start, slave address, command code,
		/// data read, and stop (similar to SMBus Block Read)</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cRead(byte,byte,int,bytes)</key>
		/// <overload>method i2cRead</overload>
		/// <keydecl>public SAAStatus i2cRead(byte addr, byte command, int dataLen, out byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cRead(ByVal addr As Byte, ByVal command As Byte, ByVal dataLen As Integer, ByRef readBlock() As Byte) As SAAStatus</keydecl>
		public SAAStatus i2cRead(byte addr, byte command, int dataLen, out byte[] data)
		{
			data = new byte[0];

			Lock();
			Current_Request = new SAASMBusRequest(SAARequestID.I2CRead, SAAResponseID.i2cReadResponse, true, addr, command);

			SAAStatus status = validateAddress(addr);
			if (status != SAAStatus.Success) return Release(status);

			if (dataLen < 1 || dataLen > 61) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(addr * 2);
			txBuffer[2] = command;
			txBuffer[3] = Convert.ToByte(addr * 2 + 1);
			txBuffer[4] = Convert.ToByte(dataLen);

			status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			int ii = 0;
			data = new byte[dataLen];
			// The data read back starts at index 3 of the response, with no count byte in front of
			// it.
			for (ii = 0; ii < dataLen; ii++) data[ii] = rxBuffer[ii + 3];

			Current_Request.Set_Received(data);

			_Statistics.numI2cRead++;
			return Release(SAAStatus.Success);
		}


		#endregion SAA Version 2 Commands

		#region SAA Version 3 commands

		/// <summary>
		/// <para>Generic I2C (non-plus) write operation, similar to the previous I2C write method but
		/// generic; it is up to the caller to format the bytes in any pattern they desire.
		/// This command takes the entire TX Buffer and sends them to the I2C slaveaddress
		/// that is defined in the TX Buffer</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cWriteGeneric(bytes)</key>
		/// <overload>method i2cWriteGeneric</overload>
		/// <keydecl>public SAAStatus i2cWriteGeneric(params byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cWriteGeneric(ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus i2cWriteGeneric(params byte[] data)
		{
			return i2cWriteGeneric(data.Length, data);
		}

        public SAAStatus i2cWriteGeneric(string hex_bytes)
        {
            return i2cWriteGeneric(EVTARIX.Misc.BitUtils.Parse_Hex_Bytes(hex_bytes, false, false));
        }

		/// <summary>
		/// <para>Generic I2C (non-plus) write operation, similar to the previous I2C write method but
		/// generic; it is up to the caller to format the bytes in any pattern they desire.
		/// This command takes the entire TX Buffer and sends them to the I2C slaveaddress
		/// that is defined in the TX Buffer</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cWriteGeneric(int,byte[])</key>
		/// <overload>method i2cWriteGeneric</overload>
		/// <keydecl>public SAAStatus i2cWriteGeneric(int dataLen, params byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cWriteGeneric(ByVal dataLen As Integer, ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus i2cWriteGeneric(int dataLen, params byte[] data)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.I2CWriteGeneric, SAAResponseID.i2cWriteGenericResponse, true);
			Current_Request.Set_Written(dataLen, data);

			// Byte 1 holds the count and the caller's bytes follow from index 2. The caller's
			// bytes include the I2C address byte, so at least 2 are required and at most 62 fit.
			if (dataLen < 2 || dataLen > 62) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(dataLen);
			int ii = 0;
			for (ii = 0; ii < dataLen; ii++) txBuffer[ii + 2] = data[ii];

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			_Statistics.numI2cWrite++;
			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Generic I2C (non-plus) read operation, similar to the previous I2C read method; it is 
		/// up to the caller to format the write bytes in any pattern they desire.
		/// This command takes the entire TX Buffer and sends them to the I2C slave address that is defined
		/// in the TX Buffer</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cReadGeneric(int,byte[],byte,bytes)</key>
		/// <overload>method i2cReadGeneric</overload>
		/// <keydecl>public BlockEncodedResult i2cReadGeneric(int numBytesToWrite, byte[] dataWrite, byte lastWriteByte, int numBytesToRead);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cReadGeneric(ByVal numBytesToWrite As Integer, ByVal dataWrite As Byte(), ByVal lastWriteByte As Byte, ByVal numBytesToRead As Integer) As BlockEncodedResult</keydecl>
		public BlockEncodedResult i2cReadGeneric(int numBytesToWrite, byte[] dataWrite,
			byte lastWriteByte, int numBytesToRead)
		{
            byte[] req_Data = new byte[numBytesToRead];
            SAAStatus status = i2cReadGeneric(numBytesToWrite, dataWrite, lastWriteByte, numBytesToRead, ref req_Data);
            return new BlockEncodedResult(status, req_Data);
		}

		/// <summary>
		/// <para>Generic I2C (non-plus) read operation, similar to the previous I2C read method; it is 
		/// up to the caller to format the write bytes in any pattern they desire.
		/// This command takes the entire TX Buffer and sends them to the I2C slave address that is defined
		/// in the TX Buffer</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cReadGeneric(int,byte[],byte,bytes)</key>
		/// <overload>method i2cReadGeneric</overload>
		/// <keydecl>public SAAStatus i2cReadGeneric(int numBytesToWrite, byte[] dataWrite, byte lastWriteByte, int numBytesToRead, ref byte[] dataRead);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cReadGeneric(ByVal numBytesToWrite As Integer, ByVal dataWrite As Byte(), ByVal lastWriteByte As Byte, ByVal numBytesToRead As Integer, ByRef dataRead As Byte()) As SAAStatus</keydecl>
        public SAAStatus i2cReadGeneric(int numBytesToWrite, byte[] dataWrite,
            byte lastWriteByte, int numBytesToRead, ref byte[] dataRead)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.I2CReadGeneric, SAAResponseID.i2cReadGenericResponse, true);
			Current_Request.Set_Written(numBytesToWrite, dataWrite);

			if (numBytesToWrite < 2 || numBytesToWrite > 60) return Release(SAAStatus.InvalidLength);

			if (numBytesToRead < 1 || numBytesToRead > 62) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(numBytesToWrite);
			int ii = 0;
			for (ii = 0; ii <= numBytesToWrite - 1; ii++)
				txBuffer[ii + 2] = dataWrite[ii];

			// The last write byte and the read count sit at the fixed positions 62 and 63,
			// whatever the write length. That is why the write data is limited to 60 bytes
			// (indices 2–61).
			txBuffer[62] = lastWriteByte;
			txBuffer[63] = Convert.ToByte(numBytesToRead);

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// dataRead must already hold at least numBytesToRead bytes; this method fills it and
			// never allocates it.
			for (ii = 0; ii < numBytesToRead; ii++)
				dataRead[ii] = rxBuffer[ii + 3];

			Current_Request.Set_Received(dataRead);
			return Release(SAAStatus.Success);
		}


        /// <summary>
		/// <para>Generic I2C (non-plus) read operation without restart; reads the given
		/// number of bytes from the given I2C address</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cReadGenericNoRestart(byte,int)</key>
		/// <overload>method i2cReadGeneric</overload>
		/// <keydecl>public BlockEncodedResult i2cReadGenericNoRestart(byte address, int numBytesToRead);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cReadGenericNoRestart(ByVal address As Byte, ByVal numBytesToRead As Integer) As BlockEncodedResult</keydecl>
		public BlockEncodedResult i2cReadGenericNoRestart(byte address, int numBytesToRead)
		{
            byte[] req_Data = new byte[numBytesToRead];
            SAAStatus status = i2cReadGenericNoRestart(address, numBytesToRead, ref req_Data);
            return new BlockEncodedResult(status, req_Data);
		}

		/// <summary>
		/// <para>Generic I2C (non-plus) read operation without restart; reads the given
		/// number of bytes from the given I2C address</para>
		/// </summary>
		/// <key>SMBusAdapter.i2cReadGenericNoRestart(byte,int,bytes)</key>
		/// <overload>method i2cReadGeneric</overload>
		/// <keydecl>public SAAStatus i2cReadGenericNoRestart(byte address, int numBytesToRead, ref byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function i2cReadGenericNoRestart(ByVal address As Byte, ByVal numBytesToRead As Integer, ByRef data As Byte()) As SAAStatus</keydecl>
        public SAAStatus i2cReadGenericNoRestart(byte address, int numBytesToRead, ref byte[] data)
		{
			Lock();
			Current_Request = new SAAWithAddressRequest(SAARequestID.I2CReadGeneric, SAAResponseID.i2cReadGenericResponse, true, address);

			// A byte can never fall outside 0–255, so this check always passes. The address is
			// sent unshifted, as the caller gave it.
			if (address < 0 || address > 255) return Release(SAAStatus.InvalidAddress);

			if (numBytesToRead < 1 || numBytesToRead > 62) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			// The write count at index 1 is left at 0, which selects a read with no write phase
			// and so no repeated start.
			txBuffer[62] = address;
			txBuffer[63] = Convert.ToByte(numBytesToRead);

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			int ii = 0;
            // data must already hold at least numBytesToRead bytes.
            for (ii = 0; ii < numBytesToRead; ii++)
                data[ii] = rxBuffer[ii + 3];

			Current_Request.Set_Received(data);

			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>GPIO read/write function</para>
		/// </summary>
		/// <key>SMBusAdapter.gpioReadWrite</key>
		/// <keydecl>public SAAStatus gpioReadWrite(byte readMask, byte writeData, ref byte readData);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function gpioReadWrite(ByVal readMask As Byte, ByVal writeData As Byte, ByRef readData As Byte)</keydecl>
		public SAAStatus gpioReadWrite(byte readMask, byte writeData, ref byte readData)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.GpioReadWrite, SAAResponseID.gpioReadWriteResponse, true);
			Current_Request.Set_Written("readMask 0x" + readMask.ToString("X2") + ", writeData 0x" + writeData.ToString("X2"));

			byte[] txBuffer = new byte[65];
			txBuffer[1] = readMask;
			txBuffer[2] = writeData;

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			readData = rxBuffer[3];
			Current_Request.Set_Received(readData);

			_Statistics.numGpioReadWrite++;

			return Release(SAAStatus.Success);
		}

		#endregion SAA Version 3 commands

		#region SAA Version 5 commands
		
		/// <summary>
		/// <para>Get current status of SMBus reset control pin</para>
		/// </summary>
		/// <key>SMBusAdapter.getReset</key>
		/// <keydecl>public SAAStatus getReset(ref LogicLevel level);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getReset(ByRef level As LogicLevel) As SAAStatus</keydecl>
		public SAAStatus getReset(ref LogicLevel level)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.PollPmbusSignalLines, SAAResponseID.pollPmbusSignalLinesResponse, false);

			byte[] txBuffer = new byte[65];
			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// The reset state is bit 6 (0x40) of response byte 4. The bit is inverted: when it is
			// set, the line reads Low.
			if((rxBuffer[4] & 0x40) != 0) level = LogicLevel.Low;
			else level = LogicLevel.High;

			Current_Request.Set_Received(level);

			return Release(SAAStatus.Success);
		}


		/// <summary>
		/// <para>Set SMBus reset control pin to specified level</para>
		/// </summary>
		/// <key>SMBusAdapter.setReset</key>
		/// <keydecl>public SAAStatus setReset(LogicLevel level);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setReset(ByVal level As LogicLevel) As SAAStatus</keydecl>
		public SAAStatus setReset(LogicLevel level)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.SetReset, SAAResponseID.setResetResponse, true);
			Current_Request.Set_Written(level);

			byte[] txBuffer = new byte[65];
			if (level == LogicLevel.High) txBuffer[1] = 1;
			else txBuffer[1] = 0;

			return Release(sendAndReceive(txBuffer));
		}

		/// <summary>
		/// <para>Set I2C or SMBusAlert# pull-up values; not supported in EVM where these pull-ups are
		/// hard-wired</para>
		/// </summary>
		/// <param name="sdaValue">How much to pull-up SDA wire</param>
		/// <param name="sclValue">How much to pull-up SCL wire</param>
		/// <returns>SAA operation status</returns>
		/// <key>SMBusAdapter.setPullUps</key>
		/// <overload>method setPullUps</overload>
		/// <keydecl>public SAAStatus setPullUps(SMBusAdapter.ResistorValue sdaValue, SMBusAdapter.ResistorValue sclValue);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setPullUps(ByVal sdaValue As SMBusAdapter.ResistorValue, ByVal sclValue As SMBusAdapter.ResistorValue) As SAAStatus</keydecl>
		public SAAStatus setPullUps(ResistorValue sdaValue, ResistorValue sclValue)
		{
			return setPullUps(sdaValue, sclValue, ResistorValue.Ohm22k);
		}

		/// <summary>
		/// <para>Set I2C or SMBusAlert# pull-up values; not supported in EVM where these pull-ups are
		/// hard-wired</para>
		/// </summary>
		/// <param name="sdaValue">Value to pull-up SDA by</param>
		/// <param name="sclValue">Value to pull-up SCL by</param>
		/// <param name="alertValue">Value to pull SMBusAlert# up by</param>
		/// <returns>SAA operation status</returns>
		/// <key>SMBusAdapter.setPullUps(EVTARIX.SAA.SMBusAdapter.ResistorValue,EVTARIX.SAA.SMBusAdapter.ResistorValue,EVTARIX.SAA.SMBusAdapter.ResistorValue)</key>
		/// <overload>method setPullUps</overload>
		/// <keydecl>public SAAStatus setPullUps(SMBusAdapter.ResistorValue sdaValue, SMBusAdapter.ResistorValue sclValue, SMBusAdapter.ResistorValue alertValue);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setPullUps(ByVal sdaValue As SMBusAdapter.ResistorValue, ByVal sclValue As SMBusAdapter.ResistorValue, ByVal alertValue As SMBusAdapter.ResistorValue = ResistorValue.Ohm22k) As SAAStatus</keydecl>
		public SAAStatus setPullUps(ResistorValue sdaValue, ResistorValue sclValue, ResistorValue alertValue)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.SetPullUps, SAAResponseID.setPullUpsResponse, true);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte(sdaValue);
			txBuffer[2] = Convert.ToByte(sclValue);
			txBuffer[3] = Convert.ToByte(alertValue);

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			return Release(SAAStatus.Success);
		}

		/// <summary>
		/// <para>Runs engineering diagnostic</para>
		/// </summary>
		/// <key>SMBusAdapter.runTestProgram</key>
		/// <keydecl>public SAAStatus runTestProgram();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function runTestProgram() As SAAStatus</keydecl>
		public SAAStatus runTestProgram()
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.RunTestProgram, SAAResponseID.runTestProgramResponse, true);

			byte[] txBuffer = new byte[65];
			return Release(sendAndReceive(txBuffer));
		}

		/// <summary>
		/// <para>Get SAA firmware version</para>
		/// </summary>
		/// <key>SMBusAdapter.getVersion</key>
		/// <keydecl>public Version getVersion();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getVersion() As Version</keydecl>
		public Version getVersion()
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.Version, SAAResponseID.versionResponse, false);
			byte[] txBuffer = new byte[65];

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success)
			{
				Release(status);
				return null;
			}
			else
			{
				// Response bytes 2–4 are the major, minor and build numbers; for example, 1, 0, 10
				// gives 1.0.10. They are read before the mutex is released.
				Version v = new Version(rxBuffer[2], rxBuffer[3], rxBuffer[4]);
				Current_Request.Set_Received(v);
				Release(SAAStatus.Success);
				return v;
			}
		}

		/// <summary>
		/// <para>Get SMBus speed setting</para>
		/// </summary>
		/// <return>BusSpeed</return>
		/// <key>SMBusAdapter.getBusSpeed</key>
		/// <keydecl>public SMBusAdapter.BusSpeed? getBusSpeed();</keydecl>
		/// <keydecl lang="Visual Basic">Public Function getBusSpeed() As Nullable(Of SMBusAdapter.BusSpeed)</keydecl>
		public BusSpeed? getBusSpeed()
		{
			return this.mBusSpeed;
		}

		/// <summary>
		/// <para>Sets SMBus speed</para>
		/// </summary>
		/// <param name="speed">Either Speed100KHz or Speed400KHz</param>
		/// <returns>SAAStatus</returns>
		/// <key>SMBusAdapter.setBusSpeed</key>
		/// <keydecl>public SAAStatus setBusSpeed(SMBusAdapter.BusSpeed speed);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function setBusSpeed(ByVal speed As SMBusAdapter.BusSpeed) As SAAStatus</keydecl>
		public SAAStatus setBusSpeed(BusSpeed speed)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.SetBusSpeed, SAAResponseID.setBusSpeedResponse, false);
			Current_Request.Set_Written(speed);

			byte[] txBuffer = new byte[65];
			if (speed == BusSpeed.Speed100KHz) txBuffer[1] = 0;
			else txBuffer[1] = 1;

			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			// The speed is cached only after the device accepts it. The device cannot be queried
			// for it, so getBusSpeed returns null until the first successful set.
			this.mBusSpeed = speed;

			return Release(SAAStatus.Success);
		}

		#endregion SAA Version 5 commands

		#endregion SAA-only peripheral operations

		#endregion SAA-specific non-SMBUS operations

		#endregion public instance methods

		#region SAA statistics

		/// <summary>
		/// <para>Resets all operation and error counters to zero</para>
		/// </summary>
		/// <key>SMBusAdapter.Clear_Statistics</key>
		/// <keydecl>public void Clear_Statistics();</keydecl>
		/// <keydecl lang="Visual Basic">Public Sub Clear_Statistics()</keydecl>
		public void Clear_Statistics()
		{
			_Statistics.numReceiveByte = 0;
			_Statistics.numReadByte = 0;
			_Statistics.numReadWord = 0;
			_Statistics.numReadBlock = 0;
			_Statistics.numSendByte = 0;
			_Statistics.numWriteByte = 0;
			_Statistics.numWriteWord = 0;
			_Statistics.numWriteBlock = 0;
			_Statistics.numProcessCall = 0;
			_Statistics.numBlockWriteBlockReadProcessCall = 0;
			_Statistics.numGroupCommand = 0;
			_Statistics.numI2cWrite = 0;
			_Statistics.numI2cRead = 0;
			_Statistics.numGpioReadWrite = 0;
			_Statistics.numSendEZScale = 0;
			_Statistics.numI2cReadAddrErrors = 0;
			_Statistics.numI2cReadStartErrors = 0;
			_Statistics.numI2cReadWriteByte1Errors = 0;
			_Statistics.numI2cReadRestartErrors = 0;
			_Statistics.numI2cReadWriteByte2Errors = 0;
			_Statistics.numI2cReadReadByteErrors = 0;
			_Statistics.numI2cReadStopErrors = 0;
			_Statistics.numI2cBusBusyErrors = 0;
		}

		/// <summary>
		/// <para>Provides a container for counting various operations</para>
		/// </summary>
		public struct StatsBlock
		{
			/// <summary>
			/// <para>Count of successful SendReceive byte operations}</para>
			/// </summary>
			public int numReceiveByte;
			/// <summary>
			/// <para>Count of successful ReadByte operations</para>
			/// </summary>
			public int numReadByte;
			/// <summary>
			/// <para>Count of successful ReadWord operations</para>
			/// </summary>
			public int numReadWord;
			/// <summary>
			/// <para>Count of successful ReadBlock operations</para>
			/// </summary>
			public int numReadBlock;
			/// <summary>
			/// <para>Count of successful Send byte operations</para>
			/// </summary>
			public int numSendByte;
			/// <summary>
			/// <para>Count of successful WriteByte operations</para>
			/// </summary>
			public int numWriteByte;
			/// <summary>
			/// <para>Count of successful WriteWord operations</para>
			/// </summary>
			public int numWriteWord;
			/// <summary>
			/// <para>Count of successful WriteBlock operations</para>
			/// </summary>
			public int numWriteBlock;
			/// <summary>
			/// <para>Count of successful ProcessCall operations</para>
			/// </summary>
			public int numProcessCall;
			/// <summary>
			/// <para>Count of successful BlockWriteBlockReadProcessCall operations</para>
			/// </summary>
			public int numBlockWriteBlockReadProcessCall;
			/// <summary>
			/// <para>Count of successful GroupCommand operations</para>
			/// </summary>
			public int numGroupCommand;
			/// <summary>
			/// <para>Count of successful I2CWrite operations</para>
			/// </summary>
			public int numI2cWrite;
			/// <summary>
			/// <para>Count of successful I2CRead operations (doesn't include number of errors)</para>
			/// </summary>
			public int numI2cRead;
			/// <summary>
			/// <para>Count of successful GPIOReadWrite operations</para>
			/// </summary>
			public int numGpioReadWrite;
			/// <summary>
			/// <para>Count of successful SendEZScale operations</para>
			/// </summary>
			public int numSendEZScale;
			/// <summary>
			/// <para>Count of errors outputting I2C address in I2C Read operations</para>
			/// </summary>
			public int numI2cReadAddrErrors;
			/// <summary>
			/// <para>Count of errors outputting I2C start condition in I2C Read operations</para>
			/// </summary>
			public int numI2cReadStartErrors;
			/// <summary>
			/// <para>Count of errors outputting I2C byte 1 in I2C Read operations</para>
			/// </summary>
			public int numI2cReadWriteByte1Errors;
			/// <summary>
			/// <para>Count of errors outputting I2C restart in I2C Read operations</para>
			/// </summary>
			public int numI2cReadRestartErrors;
			/// <summary>
			/// <para>Count of errors outputting I2C byte 2 in I2C Read operations</para>
			/// </summary>
			public int numI2cReadWriteByte2Errors;
			/// <summary>
			/// <para>Count of errors outputting I2C read byte in I2C Read operations</para>
			/// </summary>
			public int numI2cReadReadByteErrors;
			/// <summary>
			/// <para>Count of errors outputting I2C stop in I2C Read operations</para>
			/// </summary>
			public int numI2cReadStopErrors;
			/// <summary>
			/// <para>Count of errors due to bus being busy in I2C Read operations</para>
			/// </summary>
			public int numI2cBusBusyErrors;
		};


		/// <summary>
		/// <para>Exception thrown when a request fails and Exceptions_On_Error is set;
		/// contains information about the failed request</para>
		/// </summary>
		public class RequestException : Exception
		{
			public SAAStatus Status;
			public SAARequestID Request;

			private string _Message;

			public RequestException(SAAStatus status, SAARequestID request, string message)
			{
				this.Status = status;
				this.Request = request;
				this._Message = message;
			}

			public string Status_String
			{
				get
				{
					// The status text comes from the SAA helper class so that it matches the text
					// used in the Warning messages.
					return SAA.Status(Status);
				}
			}

			public override string Message
			{
				get { return _Message; }
			}
		}
		#endregion SAA statistics

		#region Event Arguments

		/// <summary>
		/// <para>Base class of events generated by these drivers</para>
		/// </summary>
		public abstract class SAAEventEventArgs : EventArgs
		{
			/// <summary>
			/// <para>The SMBusAdapter that this event happened on</para>
			/// </summary>
			public SMBusAdapter Adapter;
			/// <summary>
			/// <para>Name is misleading; 'Is_Offline' really means that the 'SMBusAdapter'
			/// doesn't really exist and we are using a psuedo SMBusAdapter</para>
			/// </summary>
			public bool Is_Offline_Psuedo_Adapter { get { return false; } }
		}

		public class SignalLineUpdatedEventArgs : SAAEventEventArgs
		{
			public LogicLevel Value;

			public bool Is_Low { get { return Value == LogicLevel.Low; } }
			public bool Is_High { get { return Value == LogicLevel.High; } }
		}

		public class ControlLineUpdatedEventArgs : SignalLineUpdatedEventArgs
		{
			public int Line;

			public string Msg
			{
				get { return "CONTROL" + Line.ToString() + " now " + Value.ToString(); }
			}
		}

		public class SMBusAlertLineUpdatedEventArgs : SignalLineUpdatedEventArgs
		{
			public string Msg
			{
				get { return "SMBALERT# now " + Value.ToString(); }
			}
		}

		public class USBDetachedEventArgs : SAAEventEventArgs
		{
			public string Msg { get { return "USB SAA detached"; } }
		}

		public class USBReattachedEventArgs : SAAEventEventArgs
		{
			public string Msg { get { return "USB SAA re-attached"; } }
		}


		[Serializable]
		[ComVisible(true)]
		[Guid("b32a4fb2-d7a4-47e9-aa82-ad28505c3498")]
		public enum WarningType
		{
			USB,
			Request
		}

		public class WarningEventArgs : SAAEventEventArgs
		{
			public string Message;
			public WarningType Warning_Type;
		}

		/// <summary>
		/// <para>Event raised by SMBusAdapter after a request to SMBusAdapter, 
		/// contains information indicating whether or not the request was 
		/// processed by the SMBusAdapter hardware and, if so, whether or not
		/// nacks were received. An exception is thrown when a nack or SAA 
		/// hardware error is encountered, if exceptions are enabled.</para>
		/// </summary>
		public class RequestCompleteEventArgs : SAAEventEventArgs
		{
			public SAARequestID Request;

			public bool Is_SAA_Settings_Request
			{
				get
				{
					return (Request == SAARequestID.SetBusSpeed
						|| Request == SAARequestID.SetPecMode
						|| Request == SAARequestID.SetBusMode);
				}
			}
			public bool Is_SMBus_Block_Write
			{
				get { return (Request == SAARequestID.BlockWrite || Request == SAARequestID.BlockWrite96); }
			}

			public byte? SMBus_Address;
			public byte? SMBus_Command;
			public byte[] SMBus_Data;

			public SAAStatus Status;

			public bool Is_Success { get { return Status == SAAStatus.Success; } }
			public string Status_String
			{
				get { return SAA.Status(Status); }
			}

			public string Received;
			public string Message;
		}

		#region firmware event args

		public abstract class FirmwareProgressEventArgs : EventArgs
		{
			public int Percent_Complete = 0;
			public bool Is_Starting { get { return Percent_Complete == 0; } }

			public FirmwareProgressEventArgs(int address, int length)
			{
				// The percentage is derived from the start address of the current chunk; for
				// example, address 4096 of 8192 gives 50. It never reaches 100 because progress is
				// reported before each chunk.
				Percent_Complete = (int)(address * 100.0 / length);
			}
		}

		public class FirmwareBackupProgressEventArgs : FirmwareProgressEventArgs
		{
			public FirmwareBackupProgressEventArgs(int address, int length) : base(address, length) { }
		}
		public class FirmwareVerifyProgressEventArgs : FirmwareProgressEventArgs
		{
			public FirmwareVerifyProgressEventArgs(int address, int length) : base(address, length) { }
		}

		public class FirmwareDownloadProgressEventArgs : FirmwareProgressEventArgs
		{
			public FirmwareDownloadProgressEventArgs(int address, int length) : base(address, length) { }
		}

		#endregion firmware event args

		#endregion Event Arguments

		#region private Mutex lock

		/// <summary>
		///  <para>Named system mutexes, one per key, so that locks are shared
		///  between processes</para>
		/// </summary>
		protected class MutexLocks
		{
			private MutexHash Mutexes = new MutexHash();

			protected class MutexHash : System.Collections.Concurrent.ConcurrentDictionary<string, Mutex>
			{
			}

			public void Lock(string key)
			{
				// The mutex is a named system mutex, so processes that use this library on the
				// same key exclude one another. The Mutex object is created once per key and
				// cached for later calls.
				if (!Mutexes.ContainsKey(key)) Mutexes.TryAdd(key, new Mutex(false, "EVTARIX-Dallas-DP-SAA-" + key));
                while (true)
                {
                    try
                    {
                        // wait 1 millisecond
                        if (Mutexes[key].WaitOne(1, false)) break;
                        // no lock yet, sleep 1 ms
                        Thread.Sleep(1);
                    }
                    catch (AbandonedMutexException)
                    {
                        // let the system continue
                        return;
                    }
                }
			}

			public void Release(string key)
			{
				// Release needs the Mutex object that Lock created for this key. Calling Release
				// first has no object to release, so it throws.
				if (!Mutexes.ContainsKey(key)) throw new Exception("can not call Release(\"" + key + "\") before first caling Lock(\"" + key + "\")");
				// ReleaseMutex must be called on the same thread that acquired the mutex.
				Mutexes[key].ReleaseMutex();
			}
		}

		#endregion private Mutex lock

		#region private helper classes

		/// <summary>
		/// <para>Many requests will contain these fields</para>
		/// </summary>
		internal class SAARequest
		{
			public SAARequestID SAA_Request;

			public SAAResponseID SAA_Response;
			public bool SAA_Response_Byte_1_Is_Ack_Nack;

			public string Debug_Prefix
			{
				get
				{
					string ss = SAA_Request.ToString();
					if (Debug_Sent != "") ss += " (" + Debug_Sent + ")";
					return ss;
				}
			}
			public string Debug_Sent = "";
			public string Debug_Received = "";

			/// <summary>
			/// <para>Every request will be one of the standard SAARequest or SAASMBusRequest or
			/// SAAWithAddressRequest types</para>
			/// </summary>
			public SAARequest()
			{
			}

			public SAARequest(SAARequestID saa_cmd,
				SAAResponseID saa_response,
				bool byte_1_is_ack_nack)
			{
				SAA_Request = saa_cmd;
				SAA_Response = saa_response;
				SAA_Response_Byte_1_Is_Ack_Nack = byte_1_is_ack_nack;
			}
			public override string ToString() { return Debug_Prefix; }

			/// <summary>
			/// <para>Called after request has been sent, set what data was
			/// received from the request</para>
			/// </summary>
			/// <param name="data">Data to set 'received' to</param>
			public void Set_Received(params byte[] data)
			{
				Debug_Received = EVTARIX.Misc.BitUtils.Format_Hex(data);
			}

			public void Set_Received(Object obj)
			{
				Debug_Received = obj.ToString();
			}

			/// <summary>
			/// <para>Called before request is sent, set info about what the values the
			/// user is transmitting so we can debug it later</para>
			/// </summary>
			/// <param name="data">array of bytes to indicate that user wants to write</param>
			public void Set_Written(params byte[] data)
			{
				Set_Written(EVTARIX.Misc.BitUtils.Format_Hex(data));
			}

			/// <summary>
			/// <para>Called before request is sent, set info about what the values the
			/// user is transmitting so we can debug it later</para>
			/// </summary>
			/// <param name="length">Length of array pointed to by data</param>
			/// <param name="data">array of bytes to indicate that user wants to write</param>
			public void Set_Written(int length, byte[] data)
			{
				Set_Written(EVTARIX.Misc.BitUtils.Format_Hex(length, data));
			}
			/// <summary>
			/// <para>Called before request is sent, set info about what the values the
			/// user is transmitting so we can debug it later</para>
			/// </summary>
			/// <param name="start_i">Start index in array</param>
			/// <param name="end_i">End index in array</param>
			/// <param name="data">Data array</param>
			public void Set_Written(int start_i, int end_i, byte[] data)
			{
				Set_Written(EVTARIX.Misc.BitUtils.Format_Hex(start_i, end_i, data));
			}

			/// <summary>
			/// <para>Called before request is sent, set info about what the values the
			/// user is transmitting so we can debug it later</para>
			/// </summary>
			/// <param name="obj">Object to set 'written' as</param>
			public void Set_Written(Object obj)
			{
				// Successive Set_Written calls append to the debug text separated by commas
				// instead of replacing it, so one request can record several parts.
				if (Debug_Sent != "") Debug_Sent += ", ";
				Debug_Sent += obj.ToString();
			}

			/// <summary>
			/// <para>Wire requests require that the request is actually sent to the hardware
			/// over the I2C bus. Requests that only affect the state of the SMBusAdapter
			/// hardware are non-wire requests; for example 'setPec' is a non-wire request,
			/// 'sendByte' is a wire request</para>
			/// </summary>
			public bool Is_Wire_Request { get { return SMBusAdapter.Is_Wire_Request(SAA_Request); } }

		}

		internal class SAAWithAddressRequest : SAARequest
		{
			public byte Address;

			public SAAWithAddressRequest()
			{
			}

			public SAAWithAddressRequest(SAARequestID saa_cmd,
				SAAResponseID saa_response,
				bool byte_1_is_ack_nack,
				byte addr)
				: base(saa_cmd, saa_response, byte_1_is_ack_nack)
			{
				Address = addr;
				// The "d" suffix marks the address as decimal in the debug text.
				Debug_Sent = "Address " + addr + "d";
			}
		}

		internal class SAASMBusRequest : SAAWithAddressRequest
		{
			public byte Code;
			public byte[] Data;

			public SAASMBusRequest(SAARequestID saa_cmd,
				SAAResponseID saa_response,
				bool byte_1_is_ack_nack,
				byte addr,
				byte cmd_code,
				params byte[] data)
				: base(saa_cmd, saa_response, byte_1_is_ack_nack, addr)
			{
				Code = cmd_code;
				Data = data;
				Debug_Sent += ", Cmd 0x" + cmd_code.ToString("X2");
			}
		}


		#endregion private helper classes

		#region locks/close

		/// <summary>
		/// <para>Locks all adapters; this is provided because some adapters are
		/// really 'companion' adapters to one another and locking one must always
		/// cause 'lock_name'd operations on another to fail)</para>
		/// </summary>
		/// <param name="lock_name">lock name to lock on</param>
		public static void Lock(string lock_name)
		{
			Mutexes.Lock(lock_name);
		}

		/// <summary>
		/// <para>Releases the lock taken with Lock(lock_name)</para>
		/// </summary>
		/// <param name="lock_name"></param>
		public static void Release(string lock_name)
		{
			Mutexes.Release(lock_name);
		}

		#endregion locks/close

		#region IDisposable implementation

		public void Dispose()
		{
			Hid.Dispose();
			UsbHid.DeviceAttached -= new UsbHid.DeviceAttachedEventHandler(UsbHid_DeviceAttached);
			UsbHid.DeviceDetached -= new UsbHid.DeviceDetachedEventHandler(UsbHid_DeviceDetached);
		}

		#endregion IDisposable implementation

		#region Hid event handlers

		private void UsbHid_DeviceDetached(EVTARIX.UsbHid.UsbHid.DeviceDetachedEventArgs e)
		{
			if (e.Pathname_Matches(USB_Pathname))
			{
				OnUSBDetached(this);
			}
		}

		private void UsbHid_DeviceAttached(EVTARIX.UsbHid.UsbHid.DeviceAttachedEventArgs e)
		{
			if (e.Pathname_Matches(USB_Pathname))
			{
				// On reattach, the HID handle is reopened and the cached speed, PEC and mode are
				// sent again, so the device matches what this object reports.
				Recreate();
				OnUSBReattached(this);
			}
		}
		#endregion Hid event handlers

		#region private methods

        /// <summary>
        /// <para>Recreate this SMBusAdapter based on its old pathname, i.e., after
        /// we detect the user has re-attached it</para>
        /// </summary>
        /// <return>Should be true if we found the SMBusAdapter</return>
        internal bool Recreate()
        {
            ArrayList list = UsbHid.FindHids(USB_Pathname);
            if (list.Count == 1)
            {
                Hid.Dispose();
                Hid = (UsbHid)list[0];
                if (mBusSpeed != null) setBusSpeed((BusSpeed)mBusSpeed);
                if (mPecEnabled != null) setPecEnabled((bool)mPecEnabled);
                if (mParallelModeEnabled != null) setParallelMode((bool)mParallelModeEnabled);
                // The signal cache is cleared so the first poll after reattach raises change
                // events for every line.
                Clear_Signal_Cache();
                return true;
            }
            else if (list.Count == 0)
            {
                return false;
            }
            else
            {
                // Finding more than one device under a single pathname means the match is
                // ambiguous, so this throws instead of guessing.
                throw new Exception("Expected 0 or 1 USB-HID adapters to be found under the old pathname " + USB_Pathname + ", but found " + list.Count.ToString() + " instead");
            }
        }

		private void Clear_Signal_Cache()
		{
			// Entries 0–5 cover the five control lines and Alert#.
			for (int ii = 0; ii <= 5; ii++) Old_Signal_Lines[ii] = null;
		}

		private SAAStatus sendAndReceiveSimple(byte[] inBuf)
		{
			if (!Is_Attached) return SAAStatus.AdapterDetached;

            // Clearing the buffer first means that bytes the device does not fill read as zero
            // instead of holding data from an earlier response.
            for (int ii = 0; ii <= 63; ii++) rxBuffer[ii] = 0;
			// Only the first 64 bytes are exchanged with the device. Each adapter has its own
			// rxBuffer, and each response overwrites the previous one. Callers must read what they
			// need from it before they release the mutex.
			if (!Hid.ExchangeInputAndOutputReports(inBuf, 64, ref rxBuffer))
				return SAAStatus.DriverError;

			return SAAStatus.Success;
		}

		private SAAStatus sendAndReceive(byte[] inBuf)
		{
			// Byte 0 of every outgoing report carries the request ID. Callers therefore leave
			// index 0 empty and start their payload at index 1.
			inBuf[0] = (byte)Current_Request.SAA_Request;

			SAAStatus status = sendAndReceiveSimple(inBuf);
			if (status != SAAStatus.Success) return status;

			// Byte 1 of the response must echo the matching response ID, which is the request ID
			// plus 128 for most commands. Any other value is treated as a protocol mismatch.
			if (rxBuffer[1] != (byte)Current_Request.SAA_Response) return SAAStatus.DriverError;
			// For requests built with the ack/nack flag set, byte 2 is the bus status, and any
			// non-zero value is a NACK or other bus failure. Requests built with the flag clear
			// skip this check because their byte 2 carries data.
			if (Current_Request.SAA_Response_Byte_1_Is_Ack_Nack && rxBuffer[2] != 0)
				return SAAStatus.InvalidResponse;

			return SAAStatus.Success;

		}



		protected void Lock()
		{
			Mutexes.Lock(SAA_Mutex_Key);
		}

		protected SAAStatus Release(SAAStatus status)
		{
			// The RequestComplete event fires while the mutex is still held, so handlers see
			// Current_Request before another caller can replace it; the warning and exception use
			// the request kept here. The mutex is released before any exception is thrown, so a
			// throwing failure never leaves the adapter locked.
			OnRequest(status);
			SAARequest request = Current_Request;
			Mutexes.Release(SAA_Mutex_Key);

            if (status != SAAStatus.Success)
            {
                string msg = request.ToString() + " error: "
                  + SAA.Status(status);

                OnWarning(this, WarningType.Request, msg);

                // When Exceptions_On_Error is set, every non-success status turns into a
                // RequestException after the Warning event has been raised. The process-wide flag
                // therefore changes the contract of every public method that returns an SAAStatus.
                if (Exceptions_On_Error)
                {
                    throw new RequestException(status, request.SAA_Request, msg);
                }
            }

			return status;
		}

		private static LogicLevel Logic_Level(bool bool_level)
		{
			if (bool_level) return LogicLevel.High;
			else return LogicLevel.Low;
		}

		private string SAA_Mutex_Key
		{
			// Each adapter's mutex key comes from the hash of its USB pathname, so two operations
			// on the same device serialise while different devices can run in parallel.
			get { return USB_Pathname.GetHashCode().ToString(); }
		}

		private SAAStatus validateAddress(byte addr)
		{
			if (addr < 0 || addr > 127) return SAAStatus.InvalidAddress;
			return SAAStatus.Success;
		}


		#endregion private methods

		#region SAA private properties

		/// <summary>
		/// <para>Reads a firmware image from a file</para>
		/// </summary>
		/// <param name="filename">File to read</param>
		/// <returns>Firmware image bytes</returns>
		public byte[] Read_Firmware_Image(string filename)
		{
			try
			{
				return Read_Firmware_Image(new FileStream(filename, FileMode.Open, FileAccess.Read));
			}
			catch (Exception ex)
			{
				throw new Exception("Error reading or parsing USB-TO-GPIO firmware file " + filename, ex);
			}
		}

		/// <summary>
		/// <para>Reads a firmware image from a stream and closes the stream</para>
		/// </summary>
		private byte[] Read_Firmware_Image(System.IO.Stream stream)
		{
			System.IO.BinaryReader reader = null;


			try
			{
				reader = new System.IO.BinaryReader(stream);

				//read hex data
				if (stream.Length > 8 * 1024) throw new Exception("Firmware hex file too large; expected 8*1024 or less bytes in file");

				byte[] fileData = new byte[stream.Length];

				int index = 0;
				while (reader.BaseStream.Position != stream.Length)
				{
					fileData[index] = reader.ReadByte();
					index++;
				}

				return fileData;
			}
			catch (Exception ex)
			{
				throw new Exception("Error reading or parsing USB-TO-GPIO firmware image ", ex);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (stream != null)
					stream.Close();
			}
		}

		#endregion SAA private properties

		#region events - part2

		private static void OnControlLineUpdated(SMBusAdapter adapter, int line, LogicLevel level)
		{
			EventHandler<ControlLineUpdatedEventArgs> handler = ControlLineUpdated;
			if (handler != null)
			{
				ControlLineUpdatedEventArgs e = new ControlLineUpdatedEventArgs();
				e.Line = line;
				e.Adapter = adapter;
				e.Value = level;
				Fire_Event(handler, e);
			}
		}

		private static void OnSMBusAlertLineUpdated(SMBusAdapter adapter, LogicLevel level)
		{
			EventHandler<SMBusAlertLineUpdatedEventArgs> handler = SMBusAlertLineUpdated;
			if (handler != null)
			{
				SMBusAlertLineUpdatedEventArgs e = new SMBusAlertLineUpdatedEventArgs();
				e.Adapter = adapter;
				e.Value = level;
				// Unlike control-line events, these handlers run directly on the calling thread
				// and do not go through Fire_Event.
				handler(null, e);
			}
		}

		private static void OnUSBDetached(SMBusAdapter adapter)
		{
			EventHandler<USBDetachedEventArgs> handler = USBDetached;
			if (handler != null)
			{
				USBDetachedEventArgs e = new USBDetachedEventArgs();
				e.Adapter = adapter;
				handler(null, e);
			}
		}

		private static void OnUSBReattached(SMBusAdapter adapter)
		{
			EventHandler<USBReattachedEventArgs> handler = USBReattached;
			if (handler != null)
			{
				USBReattachedEventArgs e = new USBReattachedEventArgs();
				e.Adapter = adapter;
				handler(null, e);
			}
		}

		private static void OnWarning(SMBusAdapter adapter, WarningType warning_type, string msg)
		{
			EventHandler<WarningEventArgs> handler = Warning;
			if (handler != null)
			{
				WarningEventArgs e = new WarningEventArgs();
				e.Adapter = adapter;
				e.Warning_Type = warning_type;
				e.Message = msg;
				handler(null, e);
			}
		}
		protected virtual void OnRequest(SAAStatus status)
		{
			// an attempt to cover anything that goes wrong here; since this method is
			// also invoked just to trigger this event, it does affect any other real
			// operations. If the user's event code has some kind of error an exception
			// will be thrown with the stack dump mentioning this method, but it isn't
			// a real error with the SMBus operation the user is trying to perform.
			// For the sake of robustness, we hide all errors from the UI code here.
			try
			{
				// Copying the delegate first protects against a subscriber detaching between the
				// null check and the call.
				EventHandler<RequestCompleteEventArgs> handler = RequestComplete;
				if (handler != null)
				{
					RequestCompleteEventArgs e = new RequestCompleteEventArgs();
					e.Adapter = this;
					e.Request = Current_Request.SAA_Request;
					e.Status = status;
					e.Received = Current_Request.Debug_Received;

					e.Message = Current_Request.Debug_Prefix + ": " + e.Status_String;
					if (Current_Request.Debug_Received != "") e.Message += " " + Current_Request.Debug_Received;

					if (Current_Request is SAAWithAddressRequest) e.SMBus_Address = ((SAAWithAddressRequest)(Current_Request)).Address;
					if (Current_Request is SAASMBusRequest)
					{
						e.SMBus_Command = ((SAASMBusRequest)Current_Request).Code;
						e.SMBus_Data = ((SAASMBusRequest)Current_Request).Data;
					}

					handler(this, e);
				}
			}
			catch (Exception ex)
			{
				// For the sake of robustness, we hide all errors from the UI code here.
				System.Diagnostics.Debug.WriteLine("error firing Request event: " + ex.Message);
				System.Diagnostics.Debug.WriteLine("full exception: " + ex.ToString());

				// do nothing else
			}
		}

		protected virtual void OnFirmwareBackupProgress(int address, int length)
		{
			if (FirmwareBackupProgress != null)
			{
				FirmwareBackupProgressEventArgs e = new FirmwareBackupProgressEventArgs(address, length);
				FirmwareBackupProgress(this, e);
			}
		}
		protected virtual void OnFirmwareDownloadProgress(int address, int length)
		{
			if (FirmwareDownloadProgress != null)
			{
				FirmwareDownloadProgressEventArgs e = new FirmwareDownloadProgressEventArgs(address, length);
				FirmwareDownloadProgress(this, e);
			}
		}

		protected virtual void OnFirmwareVerifyProgress(int address, int length)
		{
			if (FirmwareVerifyProgress != null)
			{
				FirmwareVerifyProgressEventArgs e = new FirmwareVerifyProgressEventArgs(address, length);
				FirmwareVerifyProgress(this, e);
			}
		}

		/// <summary>
		/// <para>Invokes the handler on the synchronization context captured at startup,
		/// or directly if there is none</para>
		/// </summary>
		internal static void Fire_Event<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs e) where TEventArgs : EventArgs
		{
			// Handlers run synchronously through the SynchronizationContext captured when the
			// class was first initialised, so control-line events reach that thread. If no context
			// was present at that point, the handler runs on the calling thread.
			if (Context != null)
			{
				Context.Send(delegate(object state) { handler(null, e); }, null);
			}
			else handler(null, e);
		}

		#endregion events - part2

		#region debug tracing

		protected void Trace_RxBuffer()
		{
            System.Diagnostics.Trace.WriteLine("SMBusAdapter rxbuffer=" + EVTARIX.Misc.BitUtils.Format_Hex(EVTARIX.Misc.HexFormat.DashUpper, rxBuffer));
		}

		#endregion debug tracing

		#region SAA-specific methods

		#region EEPROM read/write

		/// <summary>
		/// <para>Write data to USB-TO-GPIO's EEPROM in 32-byte chunks</para>
		/// </summary>
		/// <param name="filename">File to write from</param>
		/// <param name="read_back_validate">True iff you want to verify written Rom after writing it</param>
		/// <key>SMBusAdapter.Download_Firmware(string,bool)</key>
		/// <overload>method Download_Firmware</overload>
		/// <keydecl>public void Download_Firmware(string filename, bool read_back_validate);</keydecl>
		/// <keydecl lang="Visual Basic">Public Sub Download_Firmware(ByVal filename As String, ByVal read_back_validate As Boolean)</keydecl>
		public void Download_Firmware(string filename, bool read_back_validate)
		{
			byte[] firmware_data = Read_Firmware_Image(filename);
			Download_Firmware(firmware_data);
			if (read_back_validate) Verify_Firmware_On_SAA(firmware_data);
		}

		/// <summary>
		/// <para>Download latest firmware</para>
		/// </summary>
		/// <param name="read_back_validate">Like Download_Firmware(fn,validate)</param>
		/// <key>SMBusAdapter.Download_Latest_Firmware</key>
		/// <keydecl>public void Download_Latest_Firmware(bool read_back_validate);</keydecl>
		/// <keydecl lang="Visual Basic">Public Sub Download_Latest_Firmware(ByVal read_back_validate As Boolean)</keydecl>
		public void Download_Latest_Firmware(bool read_back_validate)
		{
			byte[] firmware_data = Properties.Resources.usb_saa_v1_0_10_bin;
			Download_Firmware(firmware_data);
			if (read_back_validate) Verify_Firmware_On_SAA(firmware_data);
		}

		/// <summary>
		/// <para>Download firmware to USB-TO-GPIO</para>
		/// </summary>
		/// <param name="firmware_data">Byte array with firmware data in it</param>
		/// <key>SMBusAdapter.Download_Firmware(byte[])</key>
		/// <overload>method Download_Firmware</overload>
		/// <keydecl>public void Download_Firmware(byte[] firmware_data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Sub Download_Firmware(ByVal firmware_data() As Byte)</keydecl>
		public void Download_Firmware(byte[] firmware_data)
		{
			int writeAddress = 0;
			int bytesToWrite;
			byte[] fileData = new byte[0x20];

			// The image is written in 32-byte chunks, with the last one shorter; for example, 100
			// bytes go out as 32, 32, 32 and 4.
			int bytesRemaining = firmware_data.Length;
			while (bytesRemaining > 0)
			{
				int i = 0; // loop index
				if (bytesRemaining >= 32)
					bytesToWrite = 32;
				else
					bytesToWrite = bytesRemaining;

				for (i = 0; i < bytesToWrite; i++)
				{
					fileData[i] = firmware_data[i + writeAddress];
				}

				OnFirmwareDownloadProgress(writeAddress, firmware_data.Length);

				// The first failing chunk throws, which can leave the EEPROM partly written.
				SAAStatus status = writeEeprom(writeAddress, bytesToWrite, fileData);
				if (status != SAAStatus.Success)
					throw new Exception("Error writing USB-TO-GPIO EEPROM at address " + writeAddress + ", offset " + bytesToWrite + ": " + status);


				writeAddress += bytesToWrite;
				bytesRemaining -= bytesToWrite;
				// The 25 ms pause between chunks gives the EEPROM time to finish each write.
				Thread.Sleep(25);
			}
		}


		/// <summary>
		/// <para>Read back USB-TO-GPIO's contents</para>
		/// </summary>
		/// <param name="filename">To verify against</param>
		/// <key>SMBusAdapter.Verify_Firmware_On_SAA(string)</key>
		/// <overload>method Verify_Firmware_On_SAA</overload>
		/// <keydecl>public void Verify_Firmware_On_SAA(string filename);</keydecl>
		/// <keydecl lang="Visual Basic">Public Sub Verify_Firmware_On_SAA(ByVal filename As String)</keydecl>	
		public void Verify_Firmware_On_SAA(string filename)
		{
			Verify_Firmware_On_SAA(Read_Firmware_Image(filename));
		}

		/// <summary>
		/// <para>Read back USB-TO-GPIO's contents</para>
		/// </summary>
		/// <param name="firmware_data">Firmware data to verify</param>
		/// <key>SMBusAdapter.Verify_Firmware_On_SAA(byte[])</key>
		/// <overload>method Verify_Firmware_On_SAA</overload>
		/// <keydecl>public void Verify_Firmware_On_SAA(byte[] firmware_data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Sub Verify_Firmware_On_SAA(ByVal firmware_data As Byte())</keydecl>
		public void Verify_Firmware_On_SAA(byte[] firmware_data)
		{
			int verifyAddress = 0;
			int bytesToRead;
			byte[] eepromData = new byte[0x20];

			int bytesRemaining = firmware_data.Length;
			while (bytesRemaining > 0)
			{
				int i = 0; // loop index
				if (bytesRemaining >= 32)
					bytesToRead = 32;
				else
					bytesToRead = bytesRemaining;

				OnFirmwareVerifyProgress(verifyAddress, firmware_data.Length);

				SAAStatus status = readEeprom(verifyAddress, bytesToRead, ref eepromData);
				if (status != SAAStatus.Success)
					throw new Exception("Error reading USB-TO-GPIO EEPROM at address " + verifyAddress + ", offset " + bytesToRead + ": " + status);

				for (i = 0; i < bytesToRead; i++)
				{
					// Verification stops at the first byte that differs and reports that chunk's
					// address and the offset within it.
					if (firmware_data[i + verifyAddress] != eepromData[i])
						throw new Exception("USB-TO-GPIO EEPROM validation failed: at address " + verifyAddress + ", offset " + i
							+ " the EEPROM contained 0x" + eepromData[i].ToString("X2") + " but we expected to find "
							+ firmware_data[i + verifyAddress].ToString("X2"));
				}

				verifyAddress += bytesToRead;
				bytesRemaining -= bytesToRead;
			}

		}

		/// <summary>
		/// <para>Read back USB-TO-GPIO's contents</para>
		/// </summary>
		/// <param name="filename">File to read back Rom into</param>
		/// <return>TRUE or FALSE depending on sucess of operation</return>
		/// <key>SMBusAdapter.Backup_Firmware</key>
		/// <keydecl>public bool Backup_Firmware(string fileName);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function Backup_Firmware(ByVal fileName As String) As Boolean</keydecl>
		public bool Backup_Firmware(string fileName)
		{
			int backupAddress = 0;
			int bytesToRead;
			byte[] fileData = new byte[0x20];
			// The backup always reads the full 8192-byte EEPROM, whatever image size is in use.
			int bytesRemaining = 8192;
			byte[] eepromData = new byte[bytesRemaining];

			while (bytesRemaining > 0)
			{
				if (bytesRemaining >= 32)
					bytesToRead = 32;
				else
					bytesToRead = bytesRemaining;

				OnFirmwareBackupProgress(backupAddress, eepromData.Length);

				SAAStatus status = readEeprom(backupAddress, bytesToRead, ref fileData);
				if (status != SAAStatus.Success)
				{
					throw new Exception("Error reading USB-TO-GPIO EEPROM at address " + backupAddress + ", offset " + bytesToRead + ": " + status);
				}
				Array.Copy(fileData, 0, eepromData, backupAddress, fileData.Length);

				backupAddress += bytesToRead;
				bytesRemaining -= bytesToRead;
			} // while (bytesRemaining > 0)

			//create a file stream and connect it to a file to write the eeprom data to a file
			if (CanCreateFile(Path.GetDirectoryName(fileName)))
			{
				using FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);

				//create a binary writer object attached to the file stream
				BinaryWriter binWriter = new BinaryWriter(fileStream);

				//write the eeprom data to the binary file and close the file
				binWriter.Write(eepromData);
				binWriter.Flush();
				binWriter.Close();
				fileStream.Close();
			}
			else
			{
				throw new Exception("Can't create file. Possible permissions policy");
			}
			return true;
		}

		private bool CanCreateFile(string dir)
		{
			// A GUID name keeps the probe file from clashing with an existing file.
			string testfile = Path.Combine(dir, Guid.NewGuid().ToString() + ".tmp");
			try
			{
				using (FileStream stream = File.Create(testfile))
				{
				}

				File.Delete(testfile);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// <para>Send I2C EEPROM writeCommand/packet; required in SMBus Transfer Buffer bytes
		/// 2-n for specified data length; chunks are usually 32 bytes and Rom 
		/// routines usually call this method repeatedly with smaller chunks until
		/// all of  the requested content has been written</para>
		/// </summary>
		/// <key>SMBusAdapter.writeEeprom</key>
		/// <keydecl>public SAAStatus writeEeprom(int address, int numBytes, byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function writeEeprom(ByVal address As Integer, ByVal numBytes As Integer, ByVal data() As Byte) As SAAStatus</keydecl>
		public SAAStatus writeEeprom(int address, int numBytes, byte[] data)
		{
			Lock();
			Current_Request = new SAARequest(SAARequestID.EpromBlockWrite, SAAResponseID.eepromBlockWriteResponse, true);
			Current_Request.Set_Written("Address " + address.ToString() + "d, " + EVTARIX.Misc.BitUtils.Format_Hex(numBytes, data));

			// EEPROM addresses run from 0 to 8191, and one transfer carries 1–32 bytes.
			if (address < 0 || address >= 8192)
				return Release(SAAStatus.InvalidAddress);

			if (numBytes < 1 || numBytes > 32)
				return Release(SAAStatus.InvalidLength);

			// A chunk may not run past the end of the EEPROM; for example, address 8180 allows at
			// most 12 bytes.
			if (numBytes > (8192 - address)) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			// The address goes high byte first; for example, 0x1234 is sent as 0x12, 0x34.
			txBuffer[1] = Convert.ToByte((address >> 8) & 255); //high byte
			txBuffer[2] = Convert.ToByte(address & 255); //low byte
			txBuffer[3] = Convert.ToByte(numBytes);

			int ii = 0;
			for (ii = 0; ii < numBytes; ii++) txBuffer[ii + 4] = data[ii];

			return Release(sendAndReceive(txBuffer));
		}

		/// <summary>
		/// <para>Read I2C EEPROM from specified address SMBus TX Buffer will contain
		/// requested number of bytes from EEPROM if this method is successful</para>
		/// </summary>
		/// <key>SMBusAdapter.readEeprom</key>
		/// <keydecl>public SAAStatus readEeprom(int address, int numBytes, ref byte[] data);</keydecl>
		/// <keydecl lang="Visual Basic">Public Function readEeprom(ByVal address As Integer, ByVal numBytes As Integer, ByRef data() As Byte) As SAAStatus</keydecl>
		public SAAStatus readEeprom(int address, int numBytes, ref byte[] data)
		{
			this.Lock();
			Current_Request = new SAARequest(SAARequestID.EepromBlockRead, SAAResponseID.eepromBlockReadResponse, true);
			Current_Request.Set_Written("Address " + address.ToString() + "d");

			if (address < 0 || address >= 8192)
				return Release(SAAStatus.InvalidAddress);

			if (numBytes < 1 || numBytes > 32)
				return Release(SAAStatus.InvalidLength);

			if (numBytes > (8192 - address)) return Release(SAAStatus.InvalidLength);

			byte[] txBuffer = new byte[65];
			txBuffer[1] = Convert.ToByte((address >> 8) & 255); //high byte
			txBuffer[2] = Convert.ToByte(address & 255); //low byte
			txBuffer[3] = Convert.ToByte(numBytes);

			// Send packet and catch errors
			SAAStatus status = sendAndReceive(txBuffer);
			if (status != SAAStatus.Success) return Release(status);

			int ii = 0;
			// data must already hold at least numBytes bytes. The bytes start at response index 3.
			for (ii = 0; ii < numBytes; ii++) data[ii] = rxBuffer[ii + 3];
			Current_Request.Set_Received(data);

			return Release(SAAStatus.Success);
		}

		#endregion EEPROM read/write

		/// <summary>
		/// <para>Evaluates whether a request goes out on the bus; see the
		/// 'Is_Wire_Request' property of SAARequest</para>
		/// <param name="request_id">Request identifier to test</param>
		/// <key>SMBusAdapterKey.SMBusAdapter.Is_Wire_Request(SAARequestID)</key>
		/// </summary>
		public static bool Is_Wire_Request(SAARequestID request_id)
		{
			// The listed requests only configure or query the adapter itself. Every request not
			// listed, including any added to the enum later, counts as a wire request by default.
			switch (request_id)
			{
				case SAARequestID.Version:
				case SAARequestID.SetControl:
				case SAARequestID.SetReset:
				case SAARequestID.SetWriteProtect:
				case SAARequestID.PollPmbusSignalLines:
				case SAARequestID.SetPecMode:
				case SAARequestID.SetBusMode:
				case SAARequestID.EpromBlockWrite:
				case SAARequestID.EepromBlockRead:
				case SAARequestID.SetPullUps:
				case SAARequestID.SetBusSpeed:
				case SAARequestID.RunTestProgram:
					return false;

				case SAARequestID.BlockWrite96:		// is wire request
				case SAARequestID.BlockRead96:		// is wire request
				case SAARequestID.I2CWrite:     	// is wire request
				case SAARequestID.I2CRead:			// is wire request
				case SAARequestID.GpioReadWrite:	// is wire request
					return true;
			}

			return true;
		}

		#endregion SAA-specific methods

		#region ADAPTER-SPECIFIC STUFF (based on SAA)

		/// <summary>
		/// <para>A "struct" containing the before-and-after state of an adapter 
		/// that is being configured by setMajorSettings()</para>
		/// </summary>
		/// <key>SMBusAdapter.SetMajorResult</key>
		public class SetMajorResult
		{
			public SMBusAdapter.MajorSettings Orig;
			public SMBusAdapter.MajorSettings New;
			public bool Had_Set_Error;
			/// <summary>
			/// Orig and New are compared field by field, so this is true when any of speed, PEC or
			/// mode changed, including a change from null to a value.
			/// </summary>
			public bool Modified { get { return !Orig.Equals(New); } }
		};


		#endregion ADAPTER-SPECIFIC STUFF
	}
}
