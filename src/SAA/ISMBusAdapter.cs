using System;

namespace EVTARIX.SAA {
    /// <summary>
    /// Simple, clean COM-visible interface to SMBus
    /// </summary>
    public interface ISMBusAdapter {
        /// <summary>
        /// Determines if the USB adapter is attached
        /// </summary>
        bool Is_Attached { get;}
        /// <summary>
        /// Get the firmware version of the USB SAA
        /// </summary>
        Version Version { get;}
        /// <summary>
        /// Determines if the SMBus controller firmware is currently out of
        /// sync with this driver
        /// </summary>
        bool Is_Offline { get; }
        /// <summary>
        /// Read a byte
        /// </summary>
        /// <returns>Hex value of the byte</returns>
        ByteEncodedResult readByte(byte addr, byte cmd_code);
        /// <summary>
        /// Read a byte
        /// </summary>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code</param>
        /// <param name="data">Read byte</param>
        /// <returns>Result</returns>
        SAAStatus readByte(byte addr, byte cmd_code, out byte data);
        /// <summary>
        /// Read a word
        /// </summary>
        WordEncodedResult readWord(byte addr, byte cmd_code);
        /// <summary>
        /// Read a word
        /// </summary>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code</param>
        /// <param name="hi_byte">Byte 0</param>
        /// <param name="lo_byte">Byte 1</param>
        /// <returns>Result</returns>
        SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte);
        /// <summary>
        /// Read a block
        /// </summary>
        BlockEncodedResult readBlock(byte addr, byte cmd_code);
        /// <summary>
        /// Read a block
        /// </summary>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code</param>
        /// <param name="data">Read data</param>
        /// <returns>Result</returns>
        SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data);

        /// <summary>
        /// Overload of readBlock that adds the block96 flag; the shorter readBlock overloads take
        /// no such flag.
        /// </summary>
        SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data, bool block96);
        /// <summary>
        /// Send SMBus SendByte command
        /// </summary>
        SAAStatus sendByte(byte addr, byte cmd_code);
        /// <summary>
        /// Send SMBus WriteByte command
        /// </summary>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code</param>
        /// <param name="data_byte">Data byte value</param>
        /// <returns>Result</returns>
        SAAStatus writeByte(byte addr, byte cmd_code, byte data_byte);
        /// <summary>
        /// Send SMBus WriteWord command
        /// </summary>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code</param>
        /// <param name="hi_byte">Data byte0</param>
        /// <param name="lo_byte">Data byte1</param>
        /// <returns>Result</returns>
        SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte);
        /// <summary>
        /// Send SMBus WriteBlock command
        /// </summary>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code</param>
        /// <param name="len">Number of bytes in data buffer</param>
        /// <param name="data">Data buffer to write</param>
        /// <returns>Result</returns>
        SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data);
        /// <summary>
        /// Overload of writeBlock that adds the block_workaround flag; len is passed separately
        /// from data, as in the overload above.
        /// </summary>
        SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data,bool block_workaround );
        /// <summary>
        /// Get the SMBus settings
        /// </summary>
        SMBusAdapter.MajorSettings getMajorSettings();
        /// <summary>
        /// Sets any combination of settings. (Set null to not change a setting)
        /// </summary>
        SMBusAdapter.SetMajorResult setMajorSettings(SMBusAdapter.BusSpeed? speed, bool? enable_pec, SMBusAdapter.BusMode? mode, bool force);
        /// <summary>
        /// Sets settings en masse. The result indicates exactly which settings failed and why
        /// </summary>
        SAAStatus setMajorSettings(SMBusAdapter.MajorSettings settings, bool force);
        /// <summary>
        /// Set major settings to UCD90xxx-safe states
        /// </summary>
        SMBusAdapter.SetMajorResult setUCDRomSettings();
        /// <summary>
        /// Set major settings to UCD90xxx-safe states
        /// </summary>
        SMBusAdapter.SetMajorResult setUCDRomSettings(bool never_throw_exceptions);
        /// <summary>
        /// Set the SMBus bus speed
        /// </summary>
        SAAStatus setBusSpeed(SMBusAdapter.BusSpeed speed);
        /// <summary>
        /// Set SMBus packet error checking enable in software
        /// </summary>
        SAAStatus setPecEnabled(bool enabled);
        /// <summary>
        /// Read SMBus CTRL1 line
        /// </summary>
        LogicLevelResult getSMBusAlert();
        /// <summary>
        /// Read a CTRL* line -- that is, control_line_number 0..3
        /// </summary>
        LogicLevelResult getControl(int control_line_number);
        /// <summary>
        /// Read CTRL0
        /// </summary>
        LogicLevelResult getControl();
        /// <summary>
        /// Read RESET (for index 0) or WRITE_PROTECT (for index 1)
        /// </summary>
        LogicLevelResult getSignal(int signal_line_index);
        /// <summary>
        /// Set CTRL0
        /// </summary>
        SAAStatus setControl(LogicLevel logic_level);
        /// <summary>
        /// Set CTRL0
        /// </summary>
        SAAStatus setControl(bool control_on);
        /// <summary>
        /// Set a headered CTRL line(0..3). Warning to UCD users: Do not attempt to
        /// set CTRL1; it defaults high and is the SMBAlert line for enabling UCD
        /// master mode.
        /// </summary>
        SAAStatus setControl(int control_line_number, bool control_on);
        /// <summary>
        /// Set a headered CTRL line(0..3) Warning to UCD users: Do not attempt to
        /// set CTRL1; it defaults high and is the SMBAlert line for enabling UCD
        /// master mode.
        /// </summary>
        SAAStatus setControl(int control_line_number, LogicLevel logic_level);
    }
}
