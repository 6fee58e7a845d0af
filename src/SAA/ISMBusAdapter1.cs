/*
 * Declares the full internal contract of an SMBus adapter. It repeats every member of the public
 * ISMBusAdapter without inheriting from it. It adds firmware download and verification with
 * progress events, raw and generic I2C transfers, EEPROM access, GPIO, pull-up, reset and
 * write-protect control, parallel mode and statistics. Most bus operations come in pairs: one
 * returns SAAStatus with out or ref parameters, and the other returns a ByteEncodedResult,
 * WordEncodedResult or BlockEncodedResult object.
 */
using System;

namespace EVTARIX.SAA {

    /// <summary>
    /// Full internal interface of an SMBus adapter
    /// </summary>
    internal interface ISMBusAdapter1 {
        /// <summary>
        /// Returns the read data through an out array and takes an explicit byteCount, while the
        /// next overload takes only the write array and returns a BlockEncodedResult.
        /// </summary>
        SAAStatus blockWriteBlockReadProcessCall(byte addr, byte cmd_code, int byteCount, byte[] writeBlock, out byte[] readBlock);
        BlockEncodedResult blockWriteBlockReadProcessCall(byte addr, byte cmd_code, byte[] writeBlock);
        void Clear_Statistics();
        void Dispose();
        /// <summary>
        /// Firmware comes from a byte array, a file or Download_Latest_Firmware, and only the file
        /// and latest forms take a read_back_validate flag.
        /// </summary>
        void Download_Firmware(byte[] firmware_data);
        void Download_Firmware(string filename, bool read_back_validate);
        void Download_Latest_Firmware(bool read_back_validate);
        bool Firmware_Supports_Parallel_Mode { get; }
        bool Firmware_Upgrade_Recommended { get; }
        bool Firmware_Upgrade_Required { get; }
        event EventHandler<SMBusAdapter.FirmwareDownloadProgressEventArgs> FirmwareDownloadProgress;
        event EventHandler<SMBusAdapter.FirmwareVerifyProgressEventArgs> FirmwareVerifyProgress;
        /// <summary>
        /// These getters, like getParallelMode, parallelModeEnabled and pecEnabled, return nullable
        /// values, so callers must check HasValue before use.
        /// </summary>
        SMBusAdapter.BusMode? getBusMode();
        SMBusAdapter.BusSpeed? getBusSpeed();
        LogicLevelResult getControl();
        LogicLevelResult getControl(int control_line_number);
        SMBusAdapter.MajorSettings getMajorSettings();
        bool? getParallelMode();
        /// <summary>
        /// Takes level by ref, so the caller must assign it before the call, while getWriteProtect
        /// uses out and needs no prior value.
        /// </summary>
        SAAStatus getReset(ref LogicLevel level);
        LogicLevelResult getSignal(int signal_line_index);
        LogicLevelResult getSMBusAlert();
        Version getVersion();
        SAAStatus getWriteProtect(out LogicLevel level);
        SAAStatus gpioReadWrite(byte readMask, byte writeData, ref byte readData);
        SAAStatus groupCommand(byte[] buf);
        SAAStatus i2cRead(byte addr, byte command, int dataLen, out byte[] data);
        /// <summary>
        /// dataRead is passed by ref, so the caller must pass an assigned array variable, unlike
        /// the out array of i2cRead.
        /// </summary>
        SAAStatus i2cReadGeneric(int numBytesToWrite, byte[] dataWrite, byte lastWriteByte, int numBytesToRead, ref byte[] dataRead);
        SAAStatus i2cReadGenericNoRestart(byte address, int numBytesToRead, ref byte[] data);
        SAAStatus i2cWrite(byte addr, byte command, params byte[] data);
        SAAStatus i2cWrite(byte addr, byte command, int dataLen, byte[] data);
        SAAStatus i2cWriteGeneric(params byte[] data);
        SAAStatus i2cWriteGeneric(string hex_bytes);
        /// <summary>
        /// With int literals, i2cWriteGeneric(2, 0x10, 0x20) binds here with dataLen 2 and data
        /// {0x10, 0x20}, because int to int beats int to byte for the first argument, while byte
        /// variables bind to the plain params overload.
        /// </summary>
        SAAStatus i2cWriteGeneric(int dataLen, params byte[] data);
        bool Is_Attached { get; }
        bool Is_Offline { get; }
        int Number { get; }
        bool? parallelModeEnabled();
        bool? pecEnabled();
        WordEncodedResult processCall(byte addr, byte cmd_code, byte writeHi, byte writeLo);
        SAAStatus processCall(byte addr, byte cmd_code, byte writeHi, byte writeLo, out byte readHi, out byte readLo);
        byte[] Read_Firmware_Image(string filename);
        /// <summary>
        /// Two of the four readBlock overloads take block96, and each flag choice has an out-array
        /// form and a BlockEncodedResult form.
        /// </summary>
        SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data, bool block96);
        SAAStatus readBlock(byte addr, byte cmd_code, out byte[] data);
        BlockEncodedResult readBlock(byte addr, byte cmd_code, bool block96);
        BlockEncodedResult readBlock(byte addr, byte cmd_code);
        SAAStatus readByte(byte addr, byte cmd_code, out byte data);
        ByteEncodedResult readByte(byte addr, byte cmd_code);
        SAAStatus readEeprom(int address, int numBytes, ref byte[] data);
        WordEncodedResult readWord(byte addr, byte cmd_code);
        SAAStatus readWord(byte addr, byte cmd_code, out byte hi_byte, out byte lo_byte);
        ByteEncodedResult receiveByte(byte addr);
        SAAStatus receiveByte(byte addr, out byte data);
        SAAStatus runTestProgram();
        SAAStatus sendByte(byte addr, byte cmd_code);
        SAAStatus setBusMode(SMBusAdapter.BusMode bus_mode);
        SAAStatus setBusSpeed(SMBusAdapter.BusSpeed speed);
        SAAStatus setControl(int control_line_number, LogicLevel logic_level);
        SAAStatus setControl(LogicLevel logic_level);
        SAAStatus setControl(int control_line_number, bool control_on);
        SAAStatus setControl(bool control_on);
        SMBusAdapter.SetMajorResult setMajorSettings(SMBusAdapter.BusSpeed? speed, bool? enable_pec, SMBusAdapter.BusMode? mode, bool force);
        SAAStatus setMajorSettings(SMBusAdapter.MajorSettings settings, bool force);
        SAAStatus setParallelMode(bool enabled);
        SAAStatus setParallelModeIfUpdate(bool enabled);
        SAAStatus setPecEnabled(bool enabled);
        SAAStatus setPullUps(SMBusAdapter.ResistorValue sdaValue, SMBusAdapter.ResistorValue sclValue);
        SAAStatus setPullUps(SMBusAdapter.ResistorValue sdaValue, SMBusAdapter.ResistorValue sclValue, SMBusAdapter.ResistorValue alertValue);
        SAAStatus setReset(LogicLevel level);
        SMBusAdapter.SetMajorResult setUCDRomSettings();
        SMBusAdapter.SetMajorResult setUCDRomSettings(bool never_throw_exceptions);
        SAAStatus setWriteProtect(LogicLevel level);
        SMBusAdapter.StatsBlock Statistics { get; }
        string ToString();
        string USB_Pathname { get; }
        void Verify_Firmware_On_SAA(string filename);
        void Verify_Firmware_On_SAA(byte[] firmware_data);
        /// <summary>
        /// Version has a setter here, while ISMBusAdapter exposes it read-only.
        /// </summary>
        Version Version { get; set; }
        /// <summary>
        /// Block data can be passed with or without an explicit len, with an optional
        /// block_workaround flag, or as a hex string.
        /// </summary>
        SAAStatus writeBlock(byte addr, byte cmd_code, byte[] data, bool block_workaround);
        SAAStatus writeBlock(byte addr, byte cmd_code, byte[] data);
        SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data);
        SAAStatus writeBlock(byte addr, byte cmd_code, int len, byte[] data, bool block_workaround);
        SAAStatus writeBlock(byte addr, byte cmd_code, string hex_bytes);
        SAAStatus writeByte(byte addr, byte cmd_code, string hex_data);
        SAAStatus writeByte(byte addr, byte cmd_code, byte data);
        SAAStatus writeEeprom(int address, int numBytes, byte[] data);
        SAAStatus writeWord(byte addr, byte cmd_code, byte hi_byte, byte lo_byte);
    }
}
