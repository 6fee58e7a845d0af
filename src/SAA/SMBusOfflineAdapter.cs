/*
 * Implements ISMBusAdapter for use when no adapter is present: it reports itself offline and not
 * attached. Its bus reads, writes and control-line changes do nothing and fail with
 * SAAStatus.SimulatedError, returned directly or in a result's SAA_Status. Out parameters get
 * zeros or an empty array. Line queries and Version give null, and settings changes report
 * Had_Set_Error. Callers must check status before using any returned data.
 */
namespace EVTARIX.SAA
{
    using EVTARIX.Misc;
    public class SMBusOfflineAdapter : ISMBusAdapter
    {
        public bool Is_Offline => true;

        public bool Is_Attached => false;

        public ByteEncodedResult readByte(byte addr, byte cmd_code)
        {
            return new ByteEncodedResult() { SAA_Status = SAAStatus.SimulatedError };
        }

        public WordEncodedResult readWord(byte addr, byte cmd_code)
        {
            // The word is built from two zeros, so only SAA_Status shows the caller that the read
            // failed.
            return new WordEncodedResult(0, 0) { SAA_Status = SAAStatus.SimulatedError };
        }

        public BlockEncodedResult readBlock(byte addr, byte cmd_code)
        {
            return new BlockEncodedResult() { SAA_Status = SAAStatus.SimulatedError };
        }

        public SAAStatus sendByte(byte addr, byte cmd_code)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus writeByte(byte addr, byte cmd_code, byte data_byte)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data, bool block_workaround)
        {
            // block_workaround is ignored, and the result matches the four-argument writeBlock.
            return SAAStatus.SimulatedError;
        }

        public LogicLevelResult getSMBusAlert()
        {
            // Returns null rather than a result object, so callers must check for null before
            // reading a logic level.
            return null;
        }

        public LogicLevelResult getControl(int control_line_number)
        {
            return null;
        }

        public LogicLevelResult getControl()
        {
            return null;
        }

        public LogicLevelResult getSignal(int signal_line_index)
        {
            return null;
        }

        public SAAStatus setControl(LogicLevel logic_level)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus setControl(bool control_on)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus setControl(int control_line_number, bool control_on)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus setControl(int control_line_number, LogicLevel logic_level)
        {
            return SAAStatus.SimulatedError;
        }

        /// <summary>
        /// Null, so any code comparing adapter versions must handle a missing value.
        /// </summary>
        public System.Version Version => null;

        public SAAStatus readByte(byte addr, byte cmd_code, out byte data)
        {
            // C# requires out parameters to be assigned before returning, so data is zero
            // alongside the error status.
            data = 0;
            return SAAStatus.SimulatedError;
        }

        public SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte)
        {
            hi_byte = lo_byte = 0;
            return SAAStatus.SimulatedError;
        }

        public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data)
        {
            // An empty array rather than null, so callers can read Length without a null check.
            data = new byte[0];
            return SAAStatus.SimulatedError;
        }

        public SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data, bool block96)
        {
            // block96 is ignored, and both readBlock overloads give the same empty array and
            // error.
            return readBlock(addr, cmd_code, out data);
        }

        public SMBusAdapter.MajorSettings getMajorSettings()
        {
            // Unlike the setters, this reports no failure and returns default-constructed
            // MajorSettings.
            return new SMBusAdapter.MajorSettings();
        }

        public SMBusAdapter.SetMajorResult setMajorSettings(System.Nullable<SMBusAdapter.BusSpeed> speed, System.Nullable<bool> enable_pec, System.Nullable<SMBusAdapter.BusMode> mode, bool force)
        {
            // Every argument, including force, is ignored, and Had_Set_Error tells callers that
            // nothing was applied.
            return new SMBusAdapter.SetMajorResult() { Had_Set_Error = true };
        }

        public SAAStatus setMajorSettings(SMBusAdapter.MajorSettings settings, bool force)
        {
            return SAAStatus.SimulatedError;
        }

        public SMBusAdapter.SetMajorResult setUCDRomSettings()
        {
            return new SMBusAdapter.SetMajorResult() { Had_Set_Error = true };
        }

        public SMBusAdapter.SetMajorResult setUCDRomSettings(bool never_throw_exceptions)
        {
            // never_throw_exceptions is ignored, and the call forwards to the parameterless
            // overload, which only builds an error result.
            return setUCDRomSettings();
        }

        public SAAStatus setBusSpeed(SMBusAdapter.BusSpeed speed)
        {
            return SAAStatus.SimulatedError;
        }

        public SAAStatus setPecEnabled(bool enabled)
        {
            return SAAStatus.SimulatedError;
        }
    }
}
