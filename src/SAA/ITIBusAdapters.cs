using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace EVTARIX.SAA
{
    /// <summary>
    /// TIBusAdapters COM interface
    /// </summary>
    [ComVisible(true)]
    [Guid("ce7eaf81-215c-4887-8eda-4d9a71729262")]
    public interface ITIBusAdapters
    {
        /// <summary>
        /// Discover USB SAA adapters
        /// </summary>
        int Discover();
        /// <summary>
        /// Undiscover all adapters
        /// </summary>
        void Undiscover();
        /// <summary>Dispose()</summary>
        void Dispose();
        /// <summary>
        /// Number of USB adapters found in the last Discover()
        /// </summary>
        int Num_Adapters { get;}
        /// <summary>
        /// Adapter class GUID
        /// </summary>
        string GUID { get;}
        /// <summary>
        /// Get a SAAStatus humen-readable string reppresentation
        /// </summary>
        string Status_String(SAAStatus status_code);
        /// <summary>
        /// Software lock
        /// </summary>
        void Lock(string lock_name);
        /// <summary>
        /// Software unlock
        /// </summary>
        void Release(string lock_name);
        /// <summary>
        /// If true, method calls will raise an exception upon error (e.g. non-zero result.status)
        /// </summary>
        bool Exceptions_On_Error { get; set;}
        /// <summary>
        /// Get USB adapter version
        /// </summary>
        /// <param name="adapter_num"></param>
        Version Version(int adapter_num);
        /// <summary>
        /// Is USB adapter attached
        /// </summary>
        bool Is_Attached(int adapter_num);
        /// <summary>
        /// Get control line
        /// </summary>
        ILogicLevelResult Get_Control(int adapter_number, int control_line_number);
        /// <summary>
        /// Get a control signal
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="signal_line_index">RESET = 0, WRITE_PROTECT = 1</param>
        ILogicLevelResult Get_Signal(int adapter_num, int signal_line_index);
        /// <summary>
        /// Get SMBus Alert pin
        /// </summary>
        ILogicLevelResult Get_SMBus_Alert(int adapter_num);
        /// <summary>
        /// Set bus speed
        /// </summary>
        IAdapterResult Set_Bus_Speed(int adapter_num, SMBusAdapter.BusSpeed speed);
        /// <summary>
        /// Set control line state
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="control_line_number">Control line</param>
        /// <param name="logic_level">Level to set</param> 
        IAdapterResult Set_Control(int adapter_num, int control_line_number, LogicLevel logic_level);
        /// <summary>
        /// Set packet error checking
        /// </summary>
        IAdapterResult Set_PEC(int adapter_num, bool enabled);
        /// <summary>
        /// SMBus SendByte command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        IAdapterResult Send_Byte(int adapter_num, byte addr, byte cmd_code);
        /// <summary>
        /// SMBus ReadBlock command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        IReadBlockResult Read_Block(int adapter_num, byte addr, byte cmd_code);
        /// <summary>
        /// SMBus ReadByte command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        IReadByteResult Read_Byte(int adapter_num, byte addr, byte cmd_code);
        /// <summary>
        /// SMBus ReadWord command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        IReadWordResult Read_Word(int adapter_num, byte addr, byte cmd_code);
        /// <summary>
        /// SMBus WriteBlock command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="data">Block data</param>
        IAdapterResult Write_Block(int adapter_num, byte addr, byte cmd_code, byte[] data);
        /// <summary>
        /// SMBus WriteBlock command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="len">Bytes to send</param>
        /// <param name="data">Block data</param>
        IAdapterResult Write_Block(int adapter_num, byte addr, byte cmd_code, int len, byte[] data);
        /// <summary>
        /// SMBus WriteBlock command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="hex_bytes">Hex payload bytes</param>
        IAdapterResult Write_Block(int adapter_num, byte addr, byte cmd_code, string hex_bytes);
        /// <summary>
        /// SMBus WriteByte command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        IAdapterResult Write_Byte(int adapter_num, byte addr, byte cmd_code, byte data_byte);
        /// <summary>
        /// SMBus WriteByte command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="hex_byte">Data bytes in Hex string (e.g. "01")</param>
        IAdapterResult Write_Byte(int adapter_num, byte addr, byte cmd_code, string hex_byte);
        /// <summary>
        /// SMBus WriteWord command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="hi_byte">High data byte</param>
        /// <param name="lo_byte">Low data byte</param>
        IAdapterResult Write_Word(int adapter_num, byte addr, byte cmd_code, byte hi_byte, byte lo_byte);
        /// <summary>
        /// SMBus WriteWord command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="hex_word">Data bytes in hex string (e.g. "01 ff")</param>
        IAdapterResult Write_Word(int adapter_num, byte addr, byte cmd_code, string hex_word);
        /// <summary>
        /// SMBus WriteWord command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="word">Word data bytes</param>
        IAdapterResult Write_Word(int adapter_num, byte addr, byte cmd_code, byte[] word);
        /// <summary>
        /// SMBus ProcessCall command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="cmd_code">Command code byte</param>
        /// <param name="write_hi">Write high byte</param>
        /// <param name="write_lo">Write low byte</param>
        IReadWordResult Process_Call(int adapter_num, byte addr, byte cmd_code, byte write_hi, byte write_lo);
        /// <summary>
        /// Read without sending command
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target I2C address</param>
        /// <param name="command">Command coode</param>
        /// <param name="len">Bytes to read</param>
        IReadBlockResult I2C_Read(int adapter_num, byte addr, byte command, int len);
        /// <summary>
        /// Read with a specified block write preceding the data.
        /// Leaves the read address as the current address: addr | 0x1.
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="num_bytes_to_write">spedcified num of bytes to write</param>
        /// <param name="data_to_write">data bytes to write</param>
        /// <param name="last_write_byte">byte to send</param>
        /// <param name="num_bytes_to_read">numer of bytes to read</param>
        IReadBlockResult I2C_Read_Generic(int adapter_num, int num_bytes_to_write, byte[] data_to_write, byte last_write_byte, int num_bytes_to_read);
        /// <summary>
        /// I2C generic read without restart
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="address">Target address</param>
        /// <param name="num_bytes_to_read">bytes to read</param>
        IReadBlockResult I2C_Read_Generic_No_Restart(int adapter_num, byte address, int num_bytes_to_read);
        /// <summary>
        /// I2C standard write
        /// </summary>
        /// <param name="data">Command and Write data</param>
        IAdapterResult I2C_Write(int adapter_num, byte addr, byte command, params byte[] data);
        /// <summary>
        /// I2C standard write
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="addr">Target address</param>
        /// <param name="command">Command code</param>
        /// <param name="len">Number of bytes in data to send</param>
        IAdapterResult I2C_Write(int adapter_num, byte addr, byte command, int len, byte[] data);
        /// <summary>
        /// I2C Generic Write
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="data">Data bytes</param>
        IAdapterResult I2C_Write_Generic(int adapter_num, params byte[] data);
        /// <summary>
        /// I2C Generic Write
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="hex_bytes">Hex data bytes</param>
        IAdapterResult I2C_Write_Generic(int adapter_num, string hex_bytes);
        /// <summary>
        /// I2C Generic Write
        /// </summary>
        /// <param name="adapter_num">Adapter number</param>
        /// <param name="data_len">Data length</param>
        /// <param name="data">Data bytes</param>
        IAdapterResult I2C_Write_Generic(int adapter_num, int data_len, params byte[] data);
    } //endinterface ITIBusAdapters

    /// <summary>Connection point</summary>
    [ComVisible(true)]
    [Guid("4c07fd94-5e03-4412-851a-dc76cd6d789c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITIBusAdaptersEvents {
        /// <summary>
        /// Required for COM event source
        /// </summary>
        [DispId(1)]
        void USBDetached(TIBusAdapters.USBDetachedEventArgs e);
        /// <summary>
        /// Required for COM event source
        /// </summary>
        [DispId(2)]
        void USBReattached(TIBusAdapters.USBReattachedEventArgs e);
        /// <summary>
        /// Required for COM event source
        /// </summary>
        [DispId(3)]
        void Warning(TIBusAdapters.WarningEventArgs e);
        /// <summary>
        /// Required for COM event source
        /// </summary>
        [DispId(4)]
        void SMBusAlertLineUpdated(TIBusAdapters.SMBusAlertLineUpdatedEventArgs e);
        /// <summary>
        /// Required for COM event source
        /// </summary>
        [DispId(5)]
        void ControlLineUpdated(TIBusAdapters.ControlLineUpdatedEventArgs e);
        /// <summary>
        /// Required for COM event source
        /// </summary>
        [DispId(6)]
        void RequestComplete(TIBusAdapters.RequestCompleteEventArgs e);
    }//endinterface ITIBusAdaptersEvents
		
} // end namespace EVTARIX.SAA
