/*
 * Implements ISMBusAdapter with no device behind it. Every read returns SAAStatus.SimulatedError
 * with zeroed or empty data, control-line getters return null and control-line setters return
 * SimulatedError. Every write succeeds and, through OnRequest, raises RequestComplete with a
 * request record built from its arguments, so listeners can observe the traffic. Bus speed and PEC
 * exist only in two nullable fields that getMajorSettings reports back. Is_Offline and Is_Attached
 * are both constant true, and Version is fixed at 1.0.10.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

using EVTARIX.UsbHid;
using EVTARIX.Misc;

namespace EVTARIX.SAA
{
    public class SMBusOfflineAdapter2: ISMBusAdapter
    {
        #region IStatus Members

        /// <summary>
        /// Null means never set; setBusSpeed and setPecEnabled store what they are given.
        /// </summary>
        private Nullable<SMBusAdapter.BusSpeed> mBusSpeed = null;
        private Nullable<bool> mPecEnabled = null;
        /// <summary>
        /// Raised synchronously from OnRequest after each send or write call; reads and
        /// control-line calls never raise it.
        /// </summary>
        public event EventHandler<SMBusAdapter.RequestCompleteEventArgs> RequestComplete;

        public Version Version
        {
            // A new Version object is created on every access.
            get { return new Version(1, 0, 10); }
        }

        public bool Is_Offline
        {
            get { return true; }
        }

        public bool Is_Attached
        {
            get { return true; }
        }

        #endregion

        #region SMBus Blocking Commands

        public ByteEncodedResult readByte(byte addr, byte cmd_code)
        {
            var result = new ByteEncodedResult();
            result.SAA_Status = SAAStatus.SimulatedError;
            return result;
        }

        public WordEncodedResult readWord(byte addr, byte cmd_code)
        {
            // Unlike readByte and readBlock, the word result is built with explicit zero bytes
            // before being marked as an error.
            WordEncodedResult result = new WordEncodedResult(0x00, 0x00);
            result.SAA_Status = SAAStatus.SimulatedError;
            return result;
        }

        public BlockEncodedResult readBlock(byte addr, byte cmd_code)
        {
            var result = new BlockEncodedResult();
            result.SAA_Status = SAAStatus.SimulatedError;
            return result;
        }

        public LogicLevelResult getSMBusAlert()
        {
            // Null rather than a result object, so callers must check for null before reading a
            // logic level.
            return null;
        }
        public LogicLevelResult getControl(int control_line_number)
        {
            return null;
        }

        public LogicLevelResult getControl()
        {
            int control_line_number = 0;
            return getControl(control_line_number);
        }

        public LogicLevelResult getSignal(int signal_line_index)
        {
            return null;
        }
        public SAAStatus setControl(LogicLevel logic_level)
        {
            int control_line_number = 0;
            return setControl(control_line_number, logic_level);
        }

        public SAAStatus setControl(bool control_on)
        {
            int control_line_number = 0;
            return setControl(control_line_number, control_on);
        }

        public SAAStatus setControl(int control_line_number, bool control_on)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus setControl(int control_line_number, LogicLevel logic_level)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus sendByte(byte addr, byte cmd_code)
        {
            // The request is built and published with a Success status; no bus access happens, and
            // Success is returned whether or not anyone listens.
            var event_object = new SMBusAdapter.SAASMBusRequest(SMBusAdapter.SAARequestID.SendByte, SMBusAdapter.SAAResponseID.sendByteResponse, true, addr, cmd_code, null);
            OnRequest(event_object);
            return SAAStatus.Success;
        }

        public SAAStatus writeByte(byte addr, byte cmd_code, byte data_byte)
        {
            var event_object = new SMBusAdapter.SAASMBusRequest(SMBusAdapter.SAARequestID.WriteByte, SMBusAdapter.SAAResponseID.writeByteResponse, true, addr, cmd_code, data_byte);
            OnRequest(event_object);
            return SAAStatus.Success;
        }

        public SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte)
        {
            // The request receives lo_byte before hi_byte, the reverse of this method's parameter
            // order.
            var event_object = new SMBusAdapter.SAASMBusRequest(SMBusAdapter.SAARequestID.WriteWord, SMBusAdapter.SAAResponseID.writeWordResponse, true, addr, cmd_code, lo_byte, hi_byte);
            OnRequest(event_object);
            return SAAStatus.Success;
        }

        public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data)
        {
            // When len differs from data.Length only the first len bytes are sent: len 3 with a
            // five-byte array sends bytes 0 to 2. A len larger than the array makes the copy in
            // Shorten throw.
            if (len != data.Length) data = Shorten(len, data);
            var event_object = new SMBusAdapter.SAASMBusRequest(SMBusAdapter.SAARequestID.BlockWrite, SMBusAdapter.SAAResponseID.blockWriteResponse, true, addr, cmd_code, data);
            OnRequest(event_object);
            return SAAStatus.Success;
        }

        public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data, bool block_workaround)
        {
            // block_workaround is ignored.
            return writeBlock(addr, cmd_code, len, data);
        }



        #endregion

        #region SMBus Blocking Commands, C-Style

        public SAAStatus readByte(byte addr, byte cmd_code, out byte data)
        {
            data = 0;
            return SAAStatus.SimulatedError;
        }

        public SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte)
        {
            hi_byte = lo_byte = 0x00;
            return SAAStatus.SimulatedError;
        }

        public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data)
        {
            // An empty array rather than null, so data.Length reads as 0.
            data = new byte[0];
            return SAAStatus.SimulatedError;
        }
        public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data, bool block96)
        {
            // block96 is ignored.
            return readBlock(addr, cmd_code, out data);
        }
        #endregion
        #region Serial Port Settings

        public SMBusAdapter.MajorSettings getMajorSettings()
        {
            var settings = new SMBusAdapter.MajorSettings();
            // Mode is always reported as Serial; PEC and Speed stay null until set.
            settings.Mode = SMBusAdapter.BusMode.Serial;
            settings.PEC = mPecEnabled;
            settings.Speed = mBusSpeed;
            return settings;
        }
        public SMBusAdapter.SetMajorResult setMajorSettings(SMBusAdapter.BusSpeed? speed, bool? enable_pec, SMBusAdapter.BusMode? mode, bool force)
        {
            var result = new SMBusAdapter.SetMajorResult();
            // Orig is captured before any change and New after, so callers can compare the two.
            result.Orig = this.getMajorSettings();

            // A null argument leaves that setting alone; a non-null one is stored when it differs
            // from the current value or force is true. A never-set null field counts as different,
            // so the first value is always stored. The mode argument is never consulted.
            if (speed != null && (speed != mBusSpeed || force)) this.setBusSpeed((SMBusAdapter.BusSpeed)speed);
            if (enable_pec != null && (enable_pec != mPecEnabled || force)) this.setPecEnabled((bool)enable_pec);

            // Had_Set_Error is always false because the setters here only assign fields.
            result.Had_Set_Error = false;
            result.New = getMajorSettings();
            return result;
        }

        public SAAStatus setMajorSettings(SMBusAdapter.MajorSettings settings, bool force)
        {
            // Same rules as the overload above, but only a status is returned, and it is always
            // Success.
            if (settings.Speed != null && (settings.Speed != mBusSpeed || force)) this.setBusSpeed((SMBusAdapter.BusSpeed)settings.Speed);
            if (settings.PEC != null && (settings.PEC != mPecEnabled || force)) this.setPecEnabled((bool)settings.PEC);
            return SAAStatus.Success;
        }

        public SMBusAdapter.SetMajorResult setUCDRomSettings()
        {
            // Passes a null speed, PEC true and force, so the only effect is storing PEC as
            // enabled while speed keeps its previous value.
            return setMajorSettings(null, true, SMBusAdapter.BusMode.Serial, true);
        }
        public SMBusAdapter.SetMajorResult setUCDRomSettings(bool never_throw_exceptions)
        {
            // never_throw_exceptions is ignored.
            return this.setUCDRomSettings();
        }

        public SAAStatus setBusSpeed(SMBusAdapter.BusSpeed speed)
        {
            mBusSpeed = speed;
            return SAAStatus.Success;
        }

        public SAAStatus setPecEnabled(bool enabled)
        {
            mPecEnabled = enabled;
            return SAAStatus.Success;
        }
        #endregion

        #region SAA Methods
        private void OnRequest(SMBusAdapter.SAASMBusRequest request)
        {
            try
            {
                // Event arguments are built only when there is a subscriber.
                if (RequestComplete != null)
                {
                    SMBusAdapter.RequestCompleteEventArgs eventArgs = new SMBusAdapter.RequestCompleteEventArgs();
                    // Adapter is left null and Status is always Success, since nothing is sent on
                    // a bus.
                    eventArgs.Adapter = null;
                    eventArgs.Request = request.SAA_Request;
                    eventArgs.Status = SAAStatus.Success;

                    eventArgs.Received = request.Debug_Received;
                    // Message is the request's debug prefix, a colon and the status string, with
                    // Debug_Received appended after a space when it is non-empty.
                    eventArgs.Message = request.Debug_Prefix + ": " + eventArgs.Status_String;
                    

                    eventArgs.SMBus_Data = request.Data;
                    if (request.Debug_Received != "") eventArgs.Message += " " + request.Debug_Received;
                    // The address is copied only when the request is also an
                    // SAAWithAddressRequest.
                    var address_request = request as SMBusAdapter.SAAWithAddressRequest;
                    if (address_request != null) eventArgs.SMBus_Address = address_request.Address;

                    var cmd_request = request as SMBusAdapter.SAASMBusRequest;
                    if (cmd_request != null) eventArgs.SMBus_Command = cmd_request.Code;

                    RequestComplete(this, eventArgs);
                }
                
            }
            catch (Exception e)
            {
                // A subscriber exception is caught and written to debug output, so the calling
                // write method still returns Success.
                Debug.WriteLine("error firing Request event: {}", e.Message);
                Debug.WriteLine("full exception: " + e.ToString());
            }            
        }

        private byte[] Shorten(int len, byte[] data)
        {
            // Copies the first len bytes into a new array, leaving the caller's array untouched.
            var new_data = new byte[len];
            System.Array.Copy(data, new_data, len);
            return new_data;
        }
        #endregion
    }
}
