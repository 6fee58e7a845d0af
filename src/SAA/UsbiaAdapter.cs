using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections;
using EVTARIX.Misc;
using System.IO;

namespace EVTARIX.SAA {
    using EVTARIX.UsbHid;

    /// The Stellaris USB-TO-GPIO adapter, aka Serial Automation Adapter or SAA. The SAA
    /// communicates over USB with a standard HID class driver in the host OS, and is 
    /// able to manipulate quite a few signals through a general purpose I/O connector.
    /// 
    /// SAAs protocol is well documented in SAA_API_Specification.pdf, from which this
    /// class is almost entirely derived.
    public class UsbiaAdapter : IDisposable {

        internal const string Latest_Firmware_Resource_Name = "EVTARIX.SAA.UsbiaAdapter.usb_saa_v2.0.17.bin";

        /// Whether a failed request throws a RequestException in addition to returning its status.
        public static bool Exceptions_On_Error = false;

        /// static initializer
        static UsbiaAdapter() {
            // Captures the synchronization context of whichever thread first touches the class;
            // Fire_Event later uses it.
            Context = SynchronizationContext.Current;
        }

        public static event EventHandler<USBDetachedEventArgs> USBDetached;
        public static event EventHandler<USBReattachedEventArgs> USBReattached;

        public static event EventHandler<SMBusAlertLineUpdatedEventArgs> SMBusAlertLineUpdated;

        public static event EventHandler<WarningEventArgs> Warning;

        public static event EventHandler<RequestCompleteEventArgs> RequestComplete;

        public event EventHandler<FirmwareBackupProgressEventArgs> FirmwareBackupProgress;
        public event EventHandler<FirmwareDownloadProgressEventArgs> FirmwareDownloadProgress;
        public event EventHandler<FirmwareVerifyProgressEventArgs> FirmwareVerifyProgress;

        /// The plug-and-play handle to the SAA's device driver. Will be null after
        /// a call to releaseDrivers(). Will not be closed after a detach notification;
        /// it will be closed by a call to releaseDrivers(). Should be at state 
        /// INVALID_HANDLE_VALUE after a call to undiscover().
        internal  UsbHid Hid;

        // saa hardware properties
        public bool Is_Offline { get { return false; } }

        // adapter registry
        static List<UsbiaAdapter> _Adapters = new List<UsbiaAdapter>();
        public static List<UsbiaAdapter> Adapters { get { return _Adapters; } }

        public static UsbiaAdapter Adapter { 
            get { 
                // Returns null when nothing has been discovered, so callers must check before use.
                if(_Adapters.Count == 0) return null; 
                return _Adapters[0]; 
            } 
        }


        /// statistic-gathering code, useful for debug
        private StatsBlock _Statistics;

        /// Sorts Adapters by serial number.
        public static void SortAdapters() {
            Sorter<UsbiaAdapter> s = new Sorter<UsbiaAdapter>();
            s.SortString = "SerialNumber ASC";
            Adapters.Sort(s);
        }

        /// 1-based index for this SAA.
        /// Beware that renumbering happens whenever Discover() is called
        private int _Number;
        public int Number { get { return _Number; } }

        /// This adapter's USB pathname, ideally unique per adapter.
        public string USB_Pathname {
            get { return Hid.MyDevicePathName; }
        }

        /// Whether or not this SAA is still attached to the PC.
        public bool Is_Attached {    
            get { return !Hid.MyDeviceHasBeenDetached; }
        }

        /// The number of adapters found by Discover().
        public static int Num_Adapters { get { return Adapters.Count; } }


        /// Version.
        private Version _Version = null;
        public Version Version { 
            get {
                // The version is fetched lazily once; assigning any value through the setter
                // clears the cache, so the next read asks the adapter again. A failed fetch is not
                // cached, so it is retried on the next read.
                if(_Version == null) { _Version = getVersion(); }
                return _Version; 
            } 
            set { _Version = null; }
        }
        public bool Firmware_Upgrade_Required { 
            get { 
                // An unreadable version counts as needing an upgrade.
                return Version == null || 
                    Version < Version_Acceptable;
            } 
        }
        /// as of Jan5, 2012, major save bug fixed in version 2.0.17. bug could cause major settings 
        /// e.g. bus speed (100K/400K) and PEC (yes/no) to switch back to defaults
        /// but setMajorSettings() still works since it always sets new major settings despite the
        /// outdated stored/cached values on the adapter

        public bool Firmware_Upgrade_Recommended {
            get {
                return Version != null && Version < Version_Recommended;
            }
        }

        public static Version Version_Acceptable = new Version(2, 0, 17);
        public static Version Version_Recommended = new Version(2, 0, 17);

        /// Statistics on communications on this adapter since the adapter was open or 
        /// clear_statistics() was last called.
        public StatsBlock Statistics { get { return _Statistics; } }
        public int SerialNumber { get { return mSerialNumber; } }
        int mSerialNumber;
        /// <summary>
        /// Requests are serialized per device through a named mutex keyed by the hash of the USB
        /// pathname, so two adapters can run in parallel but one adapter is never driven by two
        /// requests at once.
        /// </summary>
        string SAA_Mutex_Key { get { return USB_Pathname.GetHashCode().ToString(); } }
        int GetSerialNumber() {
            byte [] data = new byte[2];

            SAAStatus status = SAAStatus.Success;
            // The serial number is the big-endian 16-bit value in the last two EEPROM bytes,
            // 0x1FFE and 0x1FFF; for bytes 0x01, 0x2C it is 300.
            status = this.readEeprom(0x1FFE,2, ref data);

            if (status == SAAStatus.Success)
                return (data[0] << 8) | data[1];
            else
                return -1;
        }
        public SAAStatus GetSerialNumber(ref UInt16 id) {
            byte[] data = new byte[2];

            SAAStatus status = SAAStatus.Success;
            status = this.readEeprom(0x1FFE, 2, ref data);

            // The value is built even when the read failed, in which case it comes from the zeroed
            // buffer and only the returned status shows the failure.
            id = Convert.ToUInt16((data[0] << 8) | data[1]);

            return status;
        }

        public SAAStatus SetSerialNumber(UInt16 id) {
            byte[] data = new byte[2];
            SAAStatus status = SAAStatus.Success;

            data[0] = (byte)(id >> 8);
            data[1] = (byte)(id & 0xFF);

            status = this.writeEeprom(0x1FFE, 2, data);

            if (status == SAAStatus.Success)
                this.mSerialNumber = id;

            return status;
        }
        #region ctors

        /// Do not use this constructor; invoke UsbiaAdapter.Discover(),
        public UsbiaAdapter() {
            // Instances come only from Discover, which numbers them and wires up their USB events.
            throw new Exception("Do not call a constructor; invoke UsbiaAdapter.Discover()");
        }

        /// Not to be called directly; called by Discover().
        private UsbiaAdapter(UsbHid usb_hid, int number) {
            // Clear_Statistics must run before any request because the counters are incremented on
            // success.
            _Number = number;
            Hid = usb_hid;
            Clear_Statistics();
            mSerialNumber = GetSerialNumber();
            UsbHid.DeviceAttached += new UsbHid.DeviceAttachedEventHandler(UsbHid_DeviceAttached);
            UsbHid.DeviceDetached += new UsbHid.DeviceDetachedEventHandler(UsbHid_DeviceDetached);
        }
        #endregion

        #region common methods
        public override string ToString() {
            return "SAA " + " # " + "[ " + Number.ToString() + USB_Pathname + " ]";
        }

        /// Opens all adapters and stores them internally, so that users can call methods on 
        /// an opened adapter without the overhead of opening and closing around every method.
        public static int Discover() { return Discover(false); }
        public static int Discover(bool SortBySerialNumber) {
            try {
                // The "discover" lock keeps concurrent Discover calls from disposing and
                // rebuilding the shared adapter list at the same time.
                Lock("discover");
                // Every existing adapter is disposed and removed first, so references held from an
                // earlier Discover no longer work, and Number is assigned again from 1.
                Undiscover();
                int number = 1;
                foreach (UsbHid hid in UsbHid.FindHids("")) {
                    // Each construction reads the serial number over USB and subscribes this
                    // instance to the static attach and detach events.
                    Adapters.Add(new UsbiaAdapter(hid, number));
                    number++;
                }
                // Sorting happens after numbering, so Number keeps the discovery order even when
                // the list is sorted by serial number.
                if (SortBySerialNumber) {
                    Sorter<UsbiaAdapter> s = new Sorter<UsbiaAdapter>();
                    s.SortString = "SerialNumber ASC";
                    Adapters.Sort(s);
                }
                return Adapters.Count;
            }
            finally {
                Release("discover");
            }
        }
        /// Closes all adapters and clears our internal tracking of open adapters.
        public static void Undiscover() {
            if(Adapters != null) {
                foreach (UsbiaAdapter adapter in Adapters) { adapter.Dispose(); }
                Adapters.Clear();
            }
        }
        #endregion

        #region generic-bus methods

        /// SMBus receive byte: sends the address plus read bit, and the slave drives a
        /// single data byte back. This is most often used with a device that generates
        /// an alert or error and simply drives the slave for a single byte.
        public ByteEncodedResult receiveByte(byte addr) {
            ByteEncodedResult result = new ByteEncodedResult();
            result.SAA_Status = receiveByte(addr, out result.Data.Byte);
            return result;
        }

        /// Overload that uses a by-ref return var.
        public SAAStatus receiveByte(byte addr, out byte data) {
            data = 0;
            Lock();
            Current_Request = new SAAWithAddressRequest(SAARequestID.smbusReceiveByte, SAAResponseID.smbusReceiveByteResponse, true, addr);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }
            //get the response
            data = rxBuffer[2];
            Current_Request.Set_Received(data);

            _Statistics.numReceiveByte++;
            return Release(SAAStatus.Success);
        }



        /// only allows access to NON paged, i.e first 255
        public ByteEncodedResult readByte(byte addr, byte cmd_code) {
            ByteEncodedResult result = new ByteEncodedResult();
            result.SAA_Status = readByte(addr, cmd_code, out result.Data.Byte);
            return result;
        }

        /// Overload that uses a by-ref return var
        public SAAStatus readByte(byte addr, byte cmd_code, out byte data) {
            data = 0;
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusReadByte, SAAResponseID.smbusReadByteResponse, true, addr, cmd_code);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = cmd_code;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }
            //get the response
            data = rxBuffer[2];
            Current_Request.Set_Received(data);
            _Statistics.numReadByte++;
            return Release(SAAStatus.Success);
        }


        /// only allows NON paged access at this time
        public WordEncodedResult readWord(byte addr, byte cmd_code) {
            WordEncodedResult result = new WordEncodedResult(true);
            result.SAA_Status = readWord(addr, cmd_code, out result.Data.Bytes[0], out result.Data.Bytes[1]);
            return result;
        }

        public SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte) {
            lo_byte = hi_byte = 0;
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusReadWord, SAAResponseID.smbusReadWordResponse, true, addr, cmd_code);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = cmd_code;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }
            //get the response
            hi_byte = rxBuffer[3];
            lo_byte = rxBuffer[2];
            Current_Request.Set_Received(hi_byte, lo_byte);

            _Statistics.numReadWord++;
            return Release(SAAStatus.Success);
        }


        public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data) {
            data = new byte[0];
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusBlockRead, SAAResponseID.smbusBlockReadResponse, true, addr, cmd_code);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = cmd_code;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }
            //get the response length
            int len = rxBuffer[2];
            data = new byte[len];

            //max length per transaction is 60 bytes from SAA
            if (len < 60) {
                Array.Copy(rxBuffer, 3, data, 0, len);

                Current_Request.Set_Received(data);
                _Statistics.numReadBlock++;
                return Release(SAAStatus.Success);
            }
            //else we have more than 1 transaction
            double attempts = Math.Ceiling((len - 60) / 60.0);
            int copy_counter = 0;
            Array.Copy(rxBuffer, 3, data, 0, 60);
            copy_counter += 60;
            inBuf[1] = addr;      //i2c addr
            inBuf[2] = cmd_code;  //cmd code
            for (int k = 0; k < attempts; k++) {
                ok = sendAndReceive(inBuf);
                if (ok != SAAStatus.Success) {
                    return Release(ok);
                }
                //get the response length
                int chunk_len = rxBuffer[2];
                Array.Copy(rxBuffer, 3, data, copy_counter, chunk_len);
                // The offset advances by a full 60 even when the last transfer returns fewer
                // bytes, which is harmless only because that transfer is the final one.
                copy_counter += 60;
            }

            Current_Request.Set_Received(data);
            _Statistics.numReadBlock++;
            return Release(SAAStatus.Success);
        }



        /// SMBus send byte: sends the address plus write bit, followed by a single
        /// command byte.
        public SAAStatus sendByte(byte addr, byte cmd_code) {
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusSendByte, SAAResponseID.smbusSendByteResponse, true, addr, cmd_code);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = cmd_code;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            _Statistics.numSendByte++;
            return Release(SAAStatus.Success);
        }

        /// hex_data here
        public SAAStatus writeByte(byte addr, byte cmd_code, string hex_data) {
            return writeByte(addr, cmd_code, EVTARIX.Misc.BitUtils.Parse_Hex_Byte(hex_data));
        }


        /// Only NON page access at this time
        public SAAStatus writeByte(byte addr, byte cmd_code, byte data) {
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusWriteByte, SAAResponseID.smbusWriteByteResponse, true, addr, cmd_code);
            Current_Request.Set_Written(data);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = cmd_code;
            inBuf[3] = data;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            _Statistics.numWriteByte++;
            return Release(SAAStatus.Success);
        }


        /// hex_word here
        public SAAStatus writeWord(byte addr, byte cmd_code, string hex_word) {
            return writeWord(addr, cmd_code, EVTARIX.Misc.BitUtils.Parse_Hex_Bytes(hex_word, false, false));
        }

        /// hi_byte, lo_byte here
        public SAAStatus writeWord(byte addr, byte cmd_code, byte[] word) {
            return writeWord(addr, cmd_code, word[0], word[1]);
        }

        /// Only NON paged access at this time
        public SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte) {
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusWriteWord, SAAResponseID.smbusWriteWordResponse, true, addr, cmd_code);
            Current_Request.Set_Written(hi_byte, lo_byte);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            //send the message
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = cmd_code;
            // The word goes on the wire low byte first, the reverse of the hi/lo parameter order;
            // readWord likewise takes the low byte from rxBuffer[2] and the high byte from
            // rxBuffer[3].
            inBuf[3] = lo_byte;
            inBuf[4] = hi_byte;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            _Statistics.numWriteWord++;
            return Release(SAAStatus.Success);
        }


        /// Only NON paged access at this time
        public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data) {
            Lock();
            Current_Request = new SAASMBusRequest(SAARequestID.smbusBlockWrite, SAAResponseID.smbusBlockWriteResponse, true, addr, cmd_code);
            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }
            if (len < 0)
                return Release(SAAStatus.InvalidLength);

            //max length per transaction is 60 bytes from SAA
            if (len > 240)
                return Release(SAAStatus.InvalidLength);

            //send the message
            Current_Request.Set_Written(len, data);
            int remaining_len = len;
            int data_offset = 0;
            byte[] inBuf = new byte[65];
            inBuf[1] = addr;      //i2c addr
            inBuf[2] = cmd_code;  //cmd code
            while (remaining_len > 0) {
                // The length byte carries the bytes still remaining, not the size of this chunk;
                // for 150 bytes the three transfers send 150, 90 and 30, each with at most 60 data
                // bytes at inBuf[4].
                inBuf[3] = (byte)(remaining_len);
                int block_len = remaining_len;
                if (remaining_len > 60) block_len = 60;
                Array.Copy(data, data_offset, inBuf, 4, block_len);
                data_offset += block_len;
                ok = sendAndReceive(inBuf);
                if (ok != SAAStatus.Success) {
                    return Release(ok);
                }
                remaining_len -= block_len;
            }

            _Statistics.numWriteBlock++;
            return Release(SAAStatus.Success);
        }

        #endregion

        #region control signals

        // underlying values
        private bool? mPecEnabled = null;
        private BusSpeed? mBusSpeed = null;


        /// Returns yes if PEC is enabled, no if it is not, and a null value if PEC is un-known.
        /// PEC settings can not be known to the adaptor driver.
        public bool? pecEnabled() {
            return mPecEnabled;
        }


        ///Enables or disables packet error checking. PEC, or the Packet Error Checking byte, is 
        ///an extra CRC byte embedded into every platform. PEC is extremely simple; it is a CRC 
        ///of the wire contents that, unlike other platforms' CRC implementations, has no padding
        ///for the CRC calculation. By default, the emulated platform does NOT send or 
        ///receive a PEC byte; therefore, only use PEC if your slave device has instructed you to.
        ///Custom CRC is not supported; if you need custom CRC, please contact us with your
        ///requirements.
        public SAAStatus setPecEnabled(bool enabled) {
            Lock();
            Current_Request = new SAARequest(SAARequestID.enableDisablePec, SAAResponseID.enableDisablePecResponse, true);
            Current_Request.Set_Written(enabled ? "PEC" : "No PEC");

            byte[] inBuf = new byte[65];
            if (enabled)
                inBuf[1] = 1;
            else
                inBuf[1] = 0;

            Current_Request.Set_Written(inBuf[1]);
            SAAStatus ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            mPecEnabled = enabled;
            return Release(SAAStatus.Success);
        }

        /// Issue an I2C write transaction. The SPI-TO-GPIO adapter supports I2C slaves at
        /// 7-bit addresses only; 10-bit addresses are not supported.
        public SAAStatus i2cWrite(byte addr, int dataLen, byte[] data) {
            Lock();
            Current_Request = new SAAWithAddressRequest(SAARequestID.i2cWrite, SAAResponseID.i2cWriteResponse, true, addr);
            Current_Request.Set_Written(dataLen, data);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success)
                return Release(ok);

            // 61 data bytes plus the command, address and length bytes fill the 64-byte report.
            if (dataLen < 1 || dataLen > 61)
                return Release(SAAStatus.InvalidLength);

            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = (byte)dataLen;

            for (int i = 0; i < dataLen; i++)
                inBuf[i + 3] = data[i];

            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success)
                return Release(ok);

            _Statistics.numI2cWrite++;
            return Release(SAAStatus.Success);
        }

        /// Issue an I2C read transaction. The SPI-TO-GPIO adapter supports I2C slaves at
        /// 7-bit addresses only; 10-bit addresses are not supported.
        public SAAStatus i2cRead(byte addr, int numBytesToWrite, byte[] data_in, int numBytesToRead, out byte[] data) {
            data = new byte[0];
            Lock();
            Current_Request = new SAAWithAddressRequest(SAARequestID.i2cRead, SAAResponseID.i2cReadResponse, true, addr);

            SAAStatus ok = validateAddress(addr);
            if (ok != SAAStatus.Success)
                return Release(ok);

            // The same 61-byte limit applies to the read data returned after the response ID and
            // status bytes, which start at rxBuffer[2].
            if (numBytesToRead < 1 || numBytesToRead > 61)
                return Release(SAAStatus.InvalidLength);

            byte[] inBuf = new byte[65];
            inBuf[1] = addr;
            inBuf[2] = (byte)numBytesToWrite;
            inBuf[3] = (byte)numBytesToRead;

            data = new byte[numBytesToWrite];

            for (int i = 0; i < numBytesToWrite; i++)
                inBuf[i + 4] = data_in[i];

            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success)
                return Release(ok);

            data = new byte[numBytesToRead];

            for (int i = 0; i < numBytesToRead; i++)
                data[i] = rxBuffer[i + 2];

            Current_Request.Set_Received(data);
            _Statistics.numI2cRead++;
            return Release(SAAStatus.Success);
        }

        ///To set an output, first clear the output enable bit for the given GPIO bit.
        ///
        ///Once the corresponding output drive bit has been cleared, the GPIO bit will be
        ///driven high or low when the output enable bit for that GPIO bit is set. To drive a
        ///0, simply clear the output enable bit for the selected GPIO bit. Setting or clearing
        ///individual bits do not affect the state of the other bits at the register.
        ///
        ///To write a GPIO bit, use the mask byte to indicate which bit you want to set or
        ///clear. For example, to set GPIO bit G0 and clear GPIO bits G1 (all others remain
        ///unchanged), you could use the following parameters:
        ///<example>
        ///<code>inBuf[1] = 0x03;
        ///inBuf[2] = 0x1;
        ///</code>
        ///</example>
        ///
        ///Perform the same steps as above but invert the value in the output byte to set
        ///the output instead of the output enable.
        ///
        ///The default drive state for the SAA Adapter is low. Therefore, it is recommended
        ///to set the outputs low first with mask and output bytes, and then set individual bits
        ///using mask and output enable bytes.
        public SAAStatus gpioWrite(GpioBits mask, GpioBits output) {
            return gpioWrite((byte)mask, (byte)output);
        }
        public SAAStatus gpioWrite(byte mask, byte output) {
            Lock();
            Current_Request = new SAARequest(SAARequestID.gpioWrite, SAAResponseID.gpioWriteResponse, false);
            Current_Request.Set_Written("GPIO Write Mask: " + mask + " " + output);

            byte[] inBuf = new byte[65];
            inBuf[1] = mask;
            inBuf[2] = output;
            SAAStatus ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success)
                return Release(ok);

            _Statistics.numGpioWrite++;
            return Release(SAAStatus.Success);
        }

        public SAAStatus gpioRead(GpioBits mask, ref byte input) {
            return gpioRead((byte)mask, ref input);
        }
        public SAAStatus gpioRead(byte mask, ref byte input) {
            // The masked lines are first written high through gpioWrite with output equal to mask,
            // and only then read. That first call takes and releases the lock by itself, so the
            // two steps are not atomic.
            SAAStatus ok = gpioWrite(mask, mask);
            if (ok != SAAStatus.Success)
                return ok;

            Lock();
            Current_Request = new SAARequest(SAARequestID.gpioRead, SAAResponseID.gpioReadResponse, false);
            Current_Request.Set_Written("GPIO Read Mask: " + mask + " " + input);

            byte[] inBuf = new byte[65];
            inBuf[1] = mask;
            ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success)
                return Release(ok);

            input = rxBuffer[2];

            _Statistics.numGpioRead++;
            return Release(SAAStatus.Success);
        }

        /// Writes 1 to 32 bytes to the adapter's 8 KB EEPROM, starting at address.
        public SAAStatus writeEeprom(int address, int numBytes, byte[] data) {
            Lock();
            Current_Request = new SAARequest(SAARequestID.eepromWrite, SAAResponseID.eepromWriteResponse, true);
            Current_Request.Set_Written("Address " + address + "d, " + BitUtils.Format_Hex(numBytes, data));

            if (address < 0 || address >= 8192)
                return Release(SAAStatus.InvalidAddress);
            if (numBytes < 1 || numBytes > 32)
                return Release(SAAStatus.InvalidLength);
            // Keeps the transfer inside the 8192-byte EEPROM; for address 8180, at most 12 bytes
            // are allowed.
            if (numBytes > 8192 - address)
                return Release(SAAStatus.InvalidLength);

            byte[] inBuf = new byte[65];
            // The EEPROM address goes big-endian in bytes 1 and 2, for example 0x1FFE as 0x1F then
            // 0xFE.
            inBuf[1] = Convert.ToByte((address >> 8) & 0xFF);
            inBuf[2] = Convert.ToByte(address & 0xFF);
            inBuf[3] = Convert.ToByte(numBytes);

            for (int i = 0; i < numBytes; i++)
                inBuf[i + 4] = data[i];

            return Release(sendAndReceive(inBuf));
        }

        /// Reads 1 to 32 bytes from the adapter's 8 KB EEPROM, starting at address.
        public SAAStatus readEeprom(int address, int numBytes, ref byte[] data) {
            Lock();
            Current_Request = new SAARequest(SAARequestID.eepromRead, SAAResponseID.eepromReadResponse, true);
            Current_Request.Set_Written("Address " + address + "d");

            if (address < 0 || address >= 8192)
                return Release(SAAStatus.InvalidAddress);
            if (numBytes < 1 || numBytes > 32)
                return Release(SAAStatus.InvalidLength);
            if (numBytes > 8192 - address)
                return Release(SAAStatus.InvalidLength);

            byte[] inBuf = new byte[65];
            inBuf[1] = Convert.ToByte((address >> 8) & 0xFF);
            inBuf[2] = Convert.ToByte(address & 0xFF);
            inBuf[3] = Convert.ToByte(numBytes);
            SAAStatus ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success)
                return Release(ok);

            for (int i = 0; i < numBytes; i++)
                data[i] = rxBuffer[i + 2];

            Current_Request.Set_Received(data);
            return Release(SAAStatus.Success);
        }

        /// The major settings as last set through this adapter object.
        public MajorSettings getMajorSettings() {
            MajorSettings settings = new MajorSettings();
            settings.PEC = pecEnabled();
            settings.Speed = getBusSpeed();
            return settings;
        }

        /// Sets the given major settings; null arguments are left alone. A setting that
        /// already has the requested value is only sent again when force is true.
        public SetMajorResult setMajorSettings(BusSpeed? speed, bool? enable_pec, bool force) {
            SetMajorResult result = new SetMajorResult();
            result.Orig = getMajorSettings();
            bool had_error = false;

            // A setting equal to the cached value is skipped unless force is true. An unknown
            // cached value, null, never matches, so the first set always goes to the adapter.
            if (speed.HasValue && (speed != mBusSpeed || force))
                had_error |= setBusSpeed(speed.Value) != SAAStatus.Success;

            if (enable_pec.HasValue && (enable_pec != mPecEnabled || force))
                had_error |= setPecEnabled(enable_pec.Value) != SAAStatus.Success;

            result.Had_Set_Error = had_error;
            result.New = getMajorSettings();
            return result;
        }

        /// Sets the given major settings, returning the last failing status, if any.
        public SAAStatus setMajorSettings(MajorSettings settings, bool force) {
            SAAStatus? error = null;
            SAAStatus ok;

            if (settings.Speed.HasValue && (settings.Speed != mBusSpeed || force)) {
                ok = setBusSpeed(settings.Speed.Value);
                if (ok != SAAStatus.Success)
                    error = ok;
            }

            if (settings.PEC.HasValue && (settings.PEC != mPecEnabled || force)) {
                ok = setPecEnabled(settings.PEC.Value);
                if (ok != SAAStatus.Success)
                    error = ok;
            }

            // When both sets fail, the PEC status is the one returned.
            if (!error.HasValue)
                return SAAStatus.Success;
            return error.Value;
        }

        /// Sets the pull-up resistors on the SDA, SCL and SMBALERT# lines.
        public SAAStatus setPullUps(ResistorValue sdaValue, ResistorValue sclValue, ResistorValue alertValue) {
            Lock();
            Current_Request = new SAARequest(SAARequestID.setPullUpResistors, SAAResponseID.setPullUpResistorsResponse, true);

            byte[] inBuf = new byte[65];
            inBuf[1] = (byte)sdaValue;
            inBuf[2] = (byte)sclValue;
            inBuf[3] = (byte)alertValue;
            SAAStatus ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success)
                return Release(ok);

            return Release(SAAStatus.Success);
        }

        /// Runs the adapter's board test program.
        public SAAStatus runTestProgram() {
            Lock();
            Current_Request = new SAARequest(SAARequestID.boardTest, SAAResponseID.boardTestResponse, true);

            byte[] inBuf = new byte[65];
            return Release(sendAndReceive(inBuf));
        }

        /// The Get Version call returns version information for the firmware the SAA Adapter 
        /// is currently running, built as major.minor.build from the first three bytes
        /// of the response. Returns null if the request fails.
        public Version getVersion() {
            Lock();
            Current_Request = new SAARequest(SAARequestID.getVersion, SAAResponseID.getVersionResponse, false);

            // Create a place to store the received data
            byte[] inBuf = new byte[65];  // Dummy. Ignores input from PC.

            SAAStatus ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                Release(ok);
                return null;
            }

            // The version comes from response bytes 1 to 3 as major, minor and build; this request
            // has no ack byte. They are read before the mutex is released.
            Version version = new Version(rxBuffer[1], rxBuffer[2], rxBuffer[3]);
            Current_Request.Set_Received(version);
            Release(SAAStatus.Success);

            return version;
        }

        /// Returns yes if bus speed is fast, no if it is slow, and a null value if bus 
        /// speed is un-known. Bus speeds can not be known to the adaptor driver.
        public BusSpeed? getBusSpeed() {
            return mBusSpeed;
        }


        /// Sets the SMBus bus speed.
        public SAAStatus setBusSpeed(BusSpeed speed) {
            Lock();
            Current_Request = new SAARequest(SAARequestID.setBusSpeed, SAAResponseID.setBusSpeedResponse, false);
            Current_Request.Set_Written(speed);

            byte[] inBuf = new byte[65];
            // Any speed other than 100 kHz is sent as 1, 400 kHz.
            if (speed == BusSpeed.Speed100KHz)
                inBuf[1] = 0;
            else
                inBuf[1] = 1;

            SAAStatus ok = sendAndReceive(inBuf);
            if (ok != SAAStatus.Success) {
                return Release(ok);
            }

            mBusSpeed = speed;
            return Release(SAAStatus.Success);
        }

        /// Result of setMajorSettings(): the settings before and after, and whether any set failed.
        public class SetMajorResult {
            public MajorSettings Orig;
            public MajorSettings New;
            public bool Modified { get { return !Orig.Equals(New); } }
            public bool Had_Set_Error;
        }

        public struct MajorSettings {
            public bool? PEC;
            public UsbiaAdapter.BusSpeed? Speed;
        }
        #endregion

        #region Simple device access

        /// clear all stats counters
        public void Clear_Statistics() {
            _Statistics.numReceiveByte = 0;
            _Statistics.numReadByte = 0;
            _Statistics.numReadWord = 0;
            _Statistics.numReadBlock = 0;
            _Statistics.numSendByte = 0;
            _Statistics.numWriteByte = 0;
            _Statistics.numWriteWord = 0;
            _Statistics.numWriteBlock = 0;
            _Statistics.numI2cWrite = 0;
            _Statistics.numI2cRead = 0;
            _Statistics.numGpioRead = 0;
            _Statistics.numGpioWrite = 0;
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

        /// Reads a binary firmware image file (8 KB at most), returning the
        /// image as a byte[] for further use, e.g. passing to Download_Firmware().
        public byte[] Read_Firmware_Image(string filename) {
            try {
                return Read_Firmware_Image(new FileStream(filename, FileMode.Open));
            }
            catch (Exception e) {
                throw new Exception("Error reading or parsing USB-TO-GPIO firmware file " + filename, e);
            }
        }

        /// Downloads the firmware image in the given file to the USB-TO-GPIO's eeprom,
        /// optionally reading it back to verify it.
        /// 
        /// \note This operation can take about 30 seconds.
        public void Download_Firmware(string filename, bool read_back_validate) {
            byte[] image = Read_Firmware_Image(filename);
            Download_Firmware(image);
            if (read_back_validate)
                Verify_Firmware_On_SAA(image);
        }

        /// Downloads the firmware image embedded in this library's resources, also
        /// known as the factory firmware image, optionally reading it back to verify it.
        public void Download_Latest_Firmware(bool read_back_validate) {
            byte[] image = Properties.Resources.usb_saa_v2_0_17;
            Download_Firmware(image);
            if (read_back_validate)
                Verify_Firmware_On_SAA(image);
        }

        /// Writes the firmware image to the USB-TO-GPIO's eeprom in 32-byte chunks,
        /// raising FirmwareDownloadProgress along the way.
        public void Download_Firmware(byte[] firmware_data) {
            int address = 0;
            int length = 0;
            byte[] buffer = new byte[32];
            int toWrite = firmware_data.Length;
            while (toWrite > 0) {
                // Copy 32 bytes (or fewer) into our buffer
                int i = 0;
                if (toWrite >= 32)
                    length = 32;
                else
                    length = toWrite;

                for (i = 0; i < length; i++) {
                    buffer[i] = firmware_data[i + address];
                }

                // Progress is raised before each write, so the first event reports 0 percent.
                OnFirmwareDownloadProgress(address, firmware_data.Length);

                // Write to the device.
                SAAStatus ok = writeEeprom(address, length, buffer);

                // If we get an error, abort.
                if (ok != SAAStatus.Success)
                    throw new Exception("Error writing USB-TO-GPIO EEPROM at address " + address + ", offset " + length + ": " + ok);

                // Advance our address counter by how many bytes we wrote.
                address += length;
                toWrite -= length;

                // Don't flood the SAA, wait 25 ms.
                System.Threading.Thread.Sleep(25);
            }
        }

        /// Compares the firmware image in the given file with the USB-TO-GPIO's eeprom.
        public void Verify_Firmware_On_SAA(string filename) {
            Verify_Firmware_On_SAA(Read_Firmware_Image(filename));
        }

        /// Compares the firmware image with the USB-TO-GPIO's eeprom, throwing on the
        /// first difference and raising FirmwareVerifyProgress along the way.
        public void Verify_Firmware_On_SAA(byte[] firmware_data) {
            int address = 0;
            int length = 0;
            byte[] eepromBuffer = new byte[32];
            int remaining = firmware_data.Length;
            while (remaining > 0) {
                int i = 0;
                if (remaining >= 32)
                    length = 32;
                else
                    length = remaining;

                OnFirmwareVerifyProgress(address, firmware_data.Length);

                // Load the data buffer from the EEPROM at the current address.
                SAAStatus ok = readEeprom(address, length, ref eepromBuffer);
                if (ok != SAAStatus.Success) {
                    throw new Exception("Error reading USB-TO-GPIO EEPROM at address " + address + ", offset " + length + ": " + ok);
                }
                // Loop through compare each element
                for (i = 0; i < length; i++) {
                    // firmware_data is indexed at address + i while eepromBuffer is indexed at i,
                    // because each read fills the buffer from index 0.
                    if (firmware_data[i + address] != eepromBuffer[i]) {
                        throw new Exception("USB-TO-GPIO EEPROM validation failed: " + "at address " + address + ", offset " + i + " the EEPROM contained 0x" + eepromBuffer[i].ToString("X2") + " but we expected to find " + firmware_data[i + address].ToString("X2"));
                    }
                }

                address += length;
                remaining -= length;
            };
        }

        /// Returns true if the file is written ok
        public bool Backup_Firmware(String fileName) {
            // Create local variables to count our data and loop it.
            int address = 0;
            int length = 0;
            byte[] eepromBuffer = new byte[32];
            // The backup always reads the whole 8 KB EEPROM in 256 reads of 32 bytes, whatever
            // size the image was.
            int remaining = 8192;
            byte[] firmwareBackup = new byte[8192];
            SAAStatus status = SAAStatus.Success;
            while (remaining > 0) {
                if (remaining >= 32)
                    length = 32;
                else
                    length = remaining;

                OnFirmwareBackupProgress(address, firmwareBackup.Length);


                // Read the data buffer from the EEPROM at the current address.
                status = readEeprom(address, length, ref eepromBuffer);

                // Error checking.
                if (status != SAAStatus.Success) {
                    throw new Exception("Error reading USB-TO-GPIO EEPROM at address " + address + ", offset " + length + ": " + status);
                }

                // The whole 32-byte buffer is copied, which matches the chunk length because 8192
                // is a multiple of 32.
                Array.Copy(eepromBuffer, 0, firmwareBackup, address, eepromBuffer.Length);

                address += length;
                remaining -= length;
            };

            // A throwaway .tmp file is created and deleted to test write access to the target
            // folder before the real file is written.
            if (CanCreateFile(Path.GetDirectoryName(fileName))) {
                using FileStream fs = new FileStream(fileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(firmwareBackup);
                bw.Flush();
                bw.Close();
                fs.Close();
            } else
                throw new Exception("Can't create file. Possible permissions policy");

            return true;
        }

        private bool CanCreateFile(string dir) {
            // The random GUID name keeps the probe file from clashing with an existing file.
            string file = Path.Combine(dir, Guid.NewGuid().ToString() + ".tmp");
            try {
                using (File.Create(file)) { }
                File.Delete(file);
                return true;
            }
            catch {
                return false;
            }
        }
        #endregion

        #region Events

        public abstract class SAAEventEventArgs : EventArgs {
            public UsbiaAdapter Adapter;
            public int SerialNumber;

            protected SAAEventEventArgs() {
            }
        }

        public class SignalLineUpdatedEventArgs : SAAEventEventArgs {
            public LogicLevel Value;
            public bool Is_Low { get { return Value == LogicLevel.Low; } }
            public bool Is_High { get { return Value == LogicLevel.High; } }
        }

        public class SMBusAlertLineUpdatedEventArgs : SignalLineUpdatedEventArgs {
            public string Msg { get { return "SMBALERT# now " + Value; } }
        }

        public class USBDetachedEventArgs : SAAEventEventArgs {
            public string Msg { get { return "USB SAA detached"; } }
        }

        public class USBReattachedEventArgs : SAAEventEventArgs {
            public string Msg { get { return "USB SAA re-attached"; } }
        }

        [Serializable]
        [ComVisible(true)]
        [Guid("027F15C3-D193-4951-A9B0-E1E52C5EA141")]
        public enum WarningType {
            USB, Request
        }

        public class WarningEventArgs : SAAEventEventArgs {
            public WarningType Warning_Type;
            public string Message;
        }

        public class RequestCompleteEventArgs : SAAEventEventArgs {
            public SAARequestID Request;
            public byte? SMBus_Address;
            public byte? SMBus_Command;
            public byte[] SMBus_Data;
            public SAAStatus Status;
            public string Received;
            public string Message;

            public bool Is_SAA_Settings_Request { get { return this.Request == SAARequestID.setBusSpeed || this.Request == SAARequestID.enableDisablePec; } }
            public bool Is_SMBus_Block_Write { get { return this.Request == SAARequestID.smbusBlockWrite; } }
            public bool Is_Success { get { return Status == SAAStatus.Success; } }
            public string Status_String { get { return SAA.Status(Status); } }
        }
        #endregion

        #region Firmware update

        public abstract class FirmwareProgressEventArgs : EventArgs {
            public int Percent_Complete;

            public bool Is_Starting { get { return Percent_Complete == 0; } }

            public FirmwareProgressEventArgs(int address, int length) {
                // Percent is measured from the start address of the chunk about to be processed;
                // for an 8192-byte image, address 4096 gives 50. The last report is below 100, and
                // the 0 report at the start makes Is_Starting true.
                Percent_Complete = (int)(address * 100.0 / length);
            }
        }

        public class FirmwareBackupProgressEventArgs : FirmwareProgressEventArgs {
            public FirmwareBackupProgressEventArgs(int address, int length)
                : base(address, length) {
            }
        }

        public class FirmwareVerifyProgressEventArgs : FirmwareProgressEventArgs {
            public FirmwareVerifyProgressEventArgs(int address, int length)
                : base(address, length) {
            }
        }

        public class FirmwareDownloadProgressEventArgs : FirmwareProgressEventArgs {
            public FirmwareDownloadProgressEventArgs(int address, int length)
                : base(address, length) {
            }
        }
        #endregion

        protected class MutexLocks {
            protected class MutexHash : System.Collections.Concurrent.ConcurrentDictionary<string, System.Threading.Mutex> { }
            MutexHash Mutexes = new MutexHash();

            public void Lock(string key) {
                // Mutex names carry a fixed prefix plus the key, so any process that uses the same
                // key waits on the same system mutex.
                if (!Mutexes.ContainsKey(key))
                    Mutexes.TryAdd(key, new Mutex(false, "EVTARIX-Dallas-DP-SAA-" + key));

                try {
                    // The 1 ms wait-and-sleep loop blocks indefinitely until the mutex is gained;
                    // there is no timeout.
                    while (true) {
                        if (Mutexes[key].WaitOne(1, false)) { break; }
                        System.Threading.Thread.Sleep(1);
                    }
                }
                catch (AbandonedMutexException) {
                    // this occurs when another process has claimed
                    // our mutex, but done so abnormally, e.g. dies
                    // while holding the mutex. Just claim the mutex
                    // as normal and continue on.
                }
            }
            public void Release(string key) {
                if (!Mutexes.ContainsKey(key)) {
                    // Release needs a Mutex object made by an earlier Lock with the same key in
                    // this MutexLocks instance.
                    throw new Exception("Can not call Release(\"" + key + "\") before first caling Lock(\"" + key + "\")");
                }

                Mutexes[key].ReleaseMutex();
            }
        }

        [Serializable]
        [ComVisible(true)]
        [Guid("3E1D0CB2-AAB0-4e7a-A969-3724D4943A22")]
        [Flags]
        public enum GpioBits : byte {
            GPIO0 = 0x01,  // SCL
            GPIO1 = 0x02,  // SDA
            GPIO2 = 0x04,  // not connected
            GPIO3 = 0x08,  // not connected
            GPIO4 = 0x10,  // STDIO RESET
            GPIO5 = 0x20,  // STDIO INATTN
            GPIO6 = 0x40,  // SMBUS ALERT 
            GPIO7 = 0x80   // HW Protect
        }

        /// pull up settings
        [Serializable]
        public enum ResistorValue {
            OpenDrain, Ohm2k2, Ohm1k, Ohm688
        }

        //bus speed
        [ComVisible(true)]
        [Guid("64D92254-7874-427e-80F1-CEA04836B952")]
        [Serializable]
        public enum BusSpeed {
            Speed100KHz = 0, Speed400KHz = 1
        };


        #region internal

        ///SAA command values. We use [ComVisible(true), Guid("....")] to "force" the declaration into the TLB
        [ComVisible(true)]
        [Guid("F7920949-D7B1-47e0-AC02-B18E13440CF4")]
        [Serializable]
        public enum SAARequestID : byte {
            getCapabliities = 0x00,
            getVersion = 0x01,
            setBusSpeed = 0x02,
            setPullUpResistors = 0x03,
            eepromWrite = 0x04,
            eepromRead = 0x05,
            enableDisablePec = 0x06,
            boardTest = 0x07,
            i2cWrite = 0x20,
            i2cRead = 0x21,
            smbusSendByte = 0x22,
            smbusWriteByte = 0x23,
            smbusWriteWord = 0x24,
            smbusBlockWrite = 0x25,
            smbusReceiveByte = 0x26,
            smbusReadByte = 0x27,
            smbusReadWord = 0x28,
            smbusBlockRead = 0x29,
            gpioWrite = 0x2A,
            gpioRead = 0x2B
        }


        ///response from SAA
        internal enum SAAResponseID {
            getCapabilitiesResponse = 0x80,
            getVersionResponse = 0x81,
            setBusSpeedResponse = 0x82,
            setPullUpResistorsResponse = 0x83,
            eepromWriteResponse = 0x84,
            eepromReadResponse = 0x85,
            enableDisablePecResponse = 0x86,
            boardTestResponse = 0x87,
            i2cWriteResponse = 0xA0,
            i2cReadResponse = 0xA1,
            smbusSendByteResponse = 0xA2,
            smbusWriteByteResponse = 0xA3,
            smbusWriteWordResponse = 0xA4,
            smbusBlockWriteResponse = 0xA5,
            smbusReceiveByteResponse = 0xA6,
            smbusReadByteResponse = 0xA7,
            smbusReadWordResponse = 0xA8,
            smbusBlockReadResponse = 0xA9,
            gpioWriteResponse = 0xAA,
            gpioReadResponse = 0xAB,
            spiWriteReadResponse = 0xAC,
            dqWriteResponse = 0xAD,
            dqReadResponse = 0xAE,
            uartWriteResponse = 0xAF,
            uartReadResponse = 0xB0
        }


        public enum RequestType {
            Read, Write, WriteRead
        }


        public struct StatsBlock {
            public int numReceiveByte;
            public int numReadByte;
            public int numReadWord;
            public int numReadBlock;
            public int numSendByte;
            public int numWriteByte;
            public int numWriteWord;
            public int numWriteBlock;
            public int numI2cWrite;
            public int numI2cRead;
            public int numGpioRead;
            public int numGpioWrite;
            public int numSendEZScale;
            public int numI2cReadAddrErrors;
            public int numI2cReadStartErrors;
            public int numI2cReadWriteByte1Errors;
            public int numI2cReadRestartErrors;
            public int numI2cReadWriteByte2Errors;
            public int numI2cReadReadByteErrors;
            public int numI2cReadStopErrors;
            public int numI2cBusBusyErrors;
        }

        /// Error class.
        public class RequestException : Exception {
            public SAAStatus Status;
            public SAARequestID Request;
            private string _Message;
            public string Status_String {
                get {
                    return SAA.Status(Status);
                }
            }

            public override string Message { get { return _Message; } }

            public RequestException(SAAStatus status, SAARequestID request, string message) {
                Status = status;
                Request = request;
                _Message = message;
            }
        }


        [Serializable]
        public enum AdapterType {
            Stub,
            UsbHid,
            Ev2300
        }

        #endregion

        #region internal


        /// Structure to hold buffer for all of the USBIA API functions. It made sense to
        /// make this a field of each adapter instead of a return value simply because of the number
        /// 	of function calls. Whereas a return value only be hold the error code (i.e. int),
        /// 	this can hold all data.
        internal byte[] rxBuffer = new byte[128];

        #region saa-requests.h database structures

        /// A request to the adapter firmware, with its expected response and debug annotations
        internal class SAARequest {
            public SAARequestID SAA_Request;
            public SAAResponseID SAA_Response;
            public bool SAA_Response_Byte_1_Is_Ack_Nack;
            public bool Is_Wire_Request { get { return UsbiaAdapter.Is_Wire_Request(SAA_Request); } }

            public SAARequest() {
            }

            public SAARequest(SAARequestID saa_cmd, SAAResponseID saa_response, bool byte_1_is_ack_nack) {
                SAA_Request = saa_cmd;
                SAA_Response = saa_response;
                SAA_Response_Byte_1_Is_Ack_Nack = byte_1_is_ack_nack;
            }

            public override string ToString() {
                return Debug_Prefix;
            }

            public string Debug_Prefix {
                get {
                    string s = SAA_Request.ToString();
                    if (Debug_Sent != "")
                        s += " (" + Debug_Sent + ")";
                    return s;
                }
            }

            /// Debug annotations
            public string Debug_Sent = "";
            public string Debug_Received = "";

            public void Set_Received(params byte[] data) {
                Debug_Received = BitUtils.Format_Hex(data);
            }

            public void Set_Received(object obj) {
                Debug_Received = obj.ToString();
            }

            public void Set_Written(params byte[] data) {
                Set_Written(BitUtils.Format_Hex(data));
            }

            public void Set_Written(int length, byte[] data) {
                Set_Written(BitUtils.Format_Hex(length, data));
            }

            public void Set_Written(int start_i, int end_i, byte[] data) {
                Set_Written(BitUtils.Format_Hex(start_i, end_i, data));
            }

            public void Set_Written(object obj) {
                if (Debug_Sent != "")
                    Debug_Sent += ", ";
                Debug_Sent += obj.ToString();
            }
        }

        internal class SAAWithAddressRequest : SAARequest {
            public byte Address;

            public SAAWithAddressRequest() {
            }

            public SAAWithAddressRequest(SAARequestID saa_cmd, SAAResponseID saa_response, bool byte_1_is_ack_nack, byte addr)
                : base(saa_cmd, saa_response, byte_1_is_ack_nack) {
                Address = addr;
                Debug_Sent = "Address " + addr + "d";
            }
        }

        internal class SAASMBusRequest : SAAWithAddressRequest {
            public byte Code;
            public byte[] Data;

            public SAASMBusRequest(SAARequestID saa_cmd, SAAResponseID saa_response, bool byte_1_is_ack_nack, byte addr, byte cmd_code, params byte[] data)
                : base(saa_cmd, saa_response, byte_1_is_ack_nack, addr) {
                Code = cmd_code;
                Data = data;
                Debug_Sent += ", Cmd 0x" + cmd_code.ToString("X2");
            }
        }
        #endregion

        /// The last request made, so we know what sequence of bytes to send back to
        /// that module in order to implement a request/response cycle
        SAARequest Current_Request;

        #endregion internal

        #region device fields and properties

        /// mutex locks on sync'ed API calls
        static MutexLocks Mutexes = new MutexLocks();


        #endregion device fields and properties

        #region class util methods

        /// <summary>
        /// Adapter-local requests return false; every other request, bus and GPIO requests
        /// included, counts as a wire request.
        /// </summary>
        public static bool Is_Wire_Request(SAARequestID request_id) {
            switch(request_id) {
                case SAARequestID.getVersion:
                case SAARequestID.setBusSpeed:
                case SAARequestID.setPullUpResistors:
                case SAARequestID.eepromWrite:
                case SAARequestID.eepromRead:
                case SAARequestID.enableDisablePec:
                case SAARequestID.boardTest:
                    return false;
                default:
                    return true;
            }
        }
        #endregion class util methods

        #region dispose and locks

        /// <summary>
        /// Disposes the HID handle and removes the static attach and detach subscriptions.
        /// </summary>
        public void Dispose() {
            Hid.Dispose();
            UsbHid.DeviceAttached -= new UsbHid.DeviceAttachedEventHandler(UsbHid_DeviceAttached);
            UsbHid.DeviceDetached -= new UsbHid.DeviceDetachedEventHandler(UsbHid_DeviceDetached);
        }

        public static void Lock(string lock_name) {
            Mutexes.Lock(lock_name);
        }
        public static void Release(string lock_name) {
            Mutexes.Release(lock_name);
        }
        #endregion dispose and locks

        #region hid event handling

        void UsbHid_DeviceDetached(UsbHid.DeviceDetachedEventArgs e) {
            if (e.Pathname_Matches(USB_Pathname)) {
                OnUSBDetached(this);
            }
        }
        void UsbHid_DeviceAttached(UsbHid.DeviceAttachedEventArgs e) {
            if (e.Pathname_Matches(USB_Pathname)) {
                // The adapter picks up the new HID handle and then resends the bus speed and PEC
                // last set through it, because re-attached hardware may have lost them.
                Recreate();
                OnUSBReattached(this);
            }
        }

        /// This code is used by this class's methods to ensure I/O works across
        /// disconnect and reconnect events.
        internal bool Recreate() {
            ArrayList new_hids_with_same_pathname = UsbHid.FindHids(USB_Pathname);
            // Zero matches means the device is not ready yet and nothing changes; more than one
            // match under the same pathname throws.
            if(new_hids_with_same_pathname.Count == 1) {
                Hid.Dispose();
                Hid = (UsbHid)new_hids_with_same_pathname[0];
                if(mBusSpeed.HasValue)
                    this.setBusSpeed(mBusSpeed.Value);
                if(mPecEnabled.HasValue)
                    this.setPecEnabled(mPecEnabled.Value);
                return true;
            }
            else if(new_hids_with_same_pathname.Count == 0) {
                // Can't recreate yet.
                return false;
            }
            else {
                // This should definitely never happen.
                throw new Exception("expected 0 or 1 USB-HID adapters to be found under the old pathname " + USB_Pathname + ", but found " + new_hids_with_same_pathname.Count + " instead");
            }
        }
        #endregion hid event handling

        #region internal methods

        private SAAStatus sendAndReceiveSimple(byte[] inBuf) {
            // A detached adapter fails fast without touching the HID handle.
            if (!Is_Attached) return SAAStatus.AdapterDetached;

            // Clear the receive buffer
            for (int i = 0; i <= 63; i++) rxBuffer[i] = 0;

            // Send the output report and read back the input report
            if (Hid.ExchangeInputAndOutputReports(inBuf, 64, ref rxBuffer) == false)
                return SAAStatus.DriverError;

            // Drop the first byte of the received report
            Array.Reverse(rxBuffer);
            // The HID exchange leaves the report ID in byte 0; reversing, trimming the last byte
            // and reversing again drops that first byte, so rxBuffer[0] becomes the response ID.
            // Each call shrinks the buffer by one byte, so it starts at 128 to leave room
            // for repeated exchanges.
            Array.Resize(ref rxBuffer, rxBuffer.Length - 1);
            Array.Reverse(rxBuffer);

            return SAAStatus.Success;
        }

        private SAAStatus sendAndReceive(byte[] inBuf) {
            // Byte 0 of every output report is the request ID taken from Current_Request, so
            // callers fill only bytes 1 and up and must set Current_Request before calling.
            inBuf[0] = (byte)Current_Request.SAA_Request;
            SAAStatus status = sendAndReceiveSimple(inBuf);

            if (status != SAAStatus.Success)
                return status;
            // A response whose ID does not match the request's expected response ID is reported as
            // a driver error and not as a bus error.
            if (rxBuffer[0] != (byte)Current_Request.SAA_Response)
                return SAAStatus.DriverError;
            // For requests built with byte_1_is_ack_nack set, any nonzero byte 1 means the slave
            // or adapter did not acknowledge, and the data bytes are not read.
            if (Current_Request.SAA_Response_Byte_1_Is_Ack_Nack && rxBuffer[1] != 0)
                return SAAStatus.InvalidResponse;

            return SAAStatus.Success;
        }

        protected void Lock() {
            Mutexes.Lock(SAA_Mutex_Key);
        }
        /// <summary>
        /// Every Lock() must be paired with exactly one Release(), including on early returns,
        /// because the named mutex is held across the whole request. OnRequest fires before the
        /// mutex is freed, so RequestComplete handlers still run inside the lock.
        /// </summary>
        protected SAAStatus Release(SAAStatus status) {
            OnRequest(status);
            // Kept before the mutex is freed, since another caller may then replace Current_Request.
            SAARequest request = Current_Request;

            Mutexes.Release(SAA_Mutex_Key);

            if (status != SAAStatus.Success) {
                string msg = request.ToString() + " error: " + SAA.Status(status);
                OnWarning(this, WarningType.Request, msg);
                // The mutex is already released before this throw, so an exception here does not
                // leave the adapter locked.
                if (Exceptions_On_Error) {
                    throw new RequestException(status, request.SAA_Request, msg);
                }
            }

            return status;
        }
        #endregion

        #region response handling

        static LogicLevel Logic_Level(bool bool_level) {
            if (bool_level)
                return LogicLevel.High;
            else
                return LogicLevel.Low;
        }

        private SAAStatus validateAddress(byte addr) {
            //address validation...
            if (addr < 0 || addr > 127) return SAAStatus.InvalidAddress;

            return SAAStatus.Success;
        }
        #endregion
        #region event firers

        private byte[] Read_Firmware_Image(Stream stream) {
            BinaryReader reader = null;
            try {
                reader = new BinaryReader(stream);
                // Images over 8192 bytes are rejected because they would not fit in the EEPROM.
                // Any failure, this one included, is rethrown wrapped, and the stream is always
                // closed.
                if (stream.Length > 8192)
                    throw new Exception("Firmware hex file too large; expected 8*1024 or less bytes in file");

                byte[] firmware_bin = new byte[stream.Length];
                int ii = 0;
                while (reader.BaseStream.Position != reader.BaseStream.Length) {
                    firmware_bin[ii] = reader.ReadByte();
                    ii++;
                }

                return firmware_bin;
            }
            catch (Exception e) {
                throw new Exception("Error reading or parsing USB-TO-GPIO firmware image ", e);
            }
            finally {
                if (reader != null) reader.Close();
                if (stream != null) stream.Close();
            }
        }

        static void OnSMBusAlertLineUpdated(UsbiaAdapter adapter, LogicLevel level) {
            if (SMBusAlertLineUpdated != null) {
                SMBusAlertLineUpdatedEventArgs e = new SMBusAlertLineUpdatedEventArgs();
                e.Adapter = adapter;
                e.SerialNumber = adapter.SerialNumber;
                e.Value = level;
                SMBusAlertLineUpdated(null, e);
            }
        }


        static void OnUSBDetached(UsbiaAdapter adapter) {
            if (USBDetached != null) {
                USBDetachedEventArgs e = new USBDetachedEventArgs();
                e.Adapter = adapter;
                e.SerialNumber = adapter.SerialNumber;
                USBDetached(null, e);
            }
        }
        static void OnUSBReattached(UsbiaAdapter adapter) {
            if (USBReattached != null) {
                USBReattachedEventArgs e = new USBReattachedEventArgs();
                e.Adapter = adapter;
                e.SerialNumber = adapter.SerialNumber;
                USBReattached(null, e);
            }
        }
        static void OnWarning(UsbiaAdapter adapter, WarningType warning_type, string msg) {
            if (Warning != null) {
                WarningEventArgs e = new WarningEventArgs();
                e.Adapter = adapter;
                e.SerialNumber = adapter.SerialNumber;
                e.Warning_Type = warning_type;
                e.Message = msg;
                Warning(null, e);
            }
        }
        protected virtual void OnRequest(SAAStatus status) {
            try {
            // Exceptions thrown by RequestComplete handlers are written to debug output and never
            // reach the request caller, so a faulty handler cannot skip the mutex release that
            // follows.
            if (RequestComplete != null) {
                RequestCompleteEventArgs h = new RequestCompleteEventArgs();
                h.Adapter = this;
                h.SerialNumber = h.Adapter.SerialNumber;
                h.Request = Current_Request.SAA_Request;
                h.Status = status;
                h.Received = Current_Request.Debug_Received;
                h.Message = Current_Request.Debug_Prefix + ": " + h.Status_String;
                if (Current_Request.Debug_Received != "")
                    h.Message += " " + Current_Request.Debug_Received;

                // The address and command fields are filled only for request types that carry them
                // and otherwise stay null.
                SAAWithAddressRequest address_request = Current_Request as SAAWithAddressRequest;

                if (address_request != null) h.SMBus_Address = address_request.Address;

                SAASMBusRequest smbus_request = Current_Request as SAASMBusRequest;
                if (smbus_request != null) {
                    h.SMBus_Command = smbus_request.Code;
                    h.SMBus_Data = smbus_request.Data;
                }
                RequestComplete(this, h);
            }
                } catch (Exception e) {
                    System.Diagnostics.Debug.WriteLine("error firing Request event: " + e.Message);
                    System.Diagnostics.Debug.WriteLine("full exception: " + e.ToString());
                }
        }

        protected void Trace_RxBuffer() {
            System.Diagnostics.Trace.WriteLine("UsbiaAdapter rxbuffer=" + BitUtils.Format_Hex(HexFormat.DashUpper, rxBuffer));
        }


        protected virtual void OnFirmwareBackupProgress(int address, int length) {
            if (FirmwareBackupProgress != null) {
                FirmwareBackupProgressEventArgs e = new FirmwareBackupProgressEventArgs(address, length);
                FirmwareBackupProgress(this, e);
            }
        }

        protected virtual void OnFirmwareDownloadProgress(int address, int length) {
            if (FirmwareDownloadProgress != null) {
                FirmwareDownloadProgressEventArgs e = new FirmwareDownloadProgressEventArgs(address, length);
                FirmwareDownloadProgress(this, e);
            }
        }

        protected virtual void OnFirmwareVerifyProgress(int address, int length) {
            if (FirmwareVerifyProgress != null) {
                FirmwareVerifyProgressEventArgs e = new FirmwareVerifyProgressEventArgs(address, length);
                FirmwareVerifyProgress(this, e);
            }
        }

        static SynchronizationContext Context = null;

        /// Use in case firing threads differ from receiving threads, or to avoid blocking by
        /// updating events in a background thread.
        internal static void Fire_Event<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs e)
            where TEventArgs : EventArgs {
            // Handlers run synchronously on the context captured when the class was first used, if
            // there was one, and otherwise on the calling thread.
            if (Context != null)
                Context.Send((state) => handler(null, e), null);
            else
                handler(null, e);
        }
        #endregion
    }
}
