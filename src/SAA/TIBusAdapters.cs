/*
 * Exposes the static SMBusAdapter layer to COM clients as an instance class whose per-adapter
 * calls take a 1-based adapter number. Each per-adapter call goes through the private Adapter
 * method, which checks the number against the shared list from the last discovery and returns that
 * entry. Read and level calls return the adapter's result object unchanged, while write and
 * setting calls wrap the adapter's return value in a new AdapterResult. The constructor subscribes
 * to six static SMBusAdapter events, and private handlers re-raise each one as a COM-visible args
 * object that copies the adapter number and the event data. The adapter list, lock names and error
 * flag live on the static layer, so all instances share them.
 */
using System;
using System.Runtime.InteropServices;
using EVTARIX.Misc;
using System.Runtime.CompilerServices;

namespace EVTARIX.SAA {
  /// <summary>
  /// The Guid fixes the COM class identity that clients bind to. ComSourceInterfaces lets COM
  /// clients receive this class's events through ITIBusAdaptersEvents, and ClassInterfaceType.None
  /// exposes only the implemented interfaces.
  /// </summary>
  [Guid("29014398-8143-4e1e-ADB0-85B6C07F7162")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComVisible(true)]
  [ComSourceInterfaces(typeof(ITIBusAdaptersEvents))]
  public class TIBusAdapters : ITIBusAdapters, IDisposable {
		/// <summary>
		/// Number of adapters that were found from last `Discover()`
		/// </summary>
    public int  Num_Adapters {
      // Reads the static list shared by every instance, so the count reflects whichever instance
      // last changed it.
      get { return (SMBusAdapter.Adapters.Count); }
    }
    public int Discover() {
      // After this runs, adapter numbers from 1 up to Num_Adapters are valid for the per-adapter
      // calls; the returned int is passed back as given.
      return (SMBusAdapter.Discover());
    }
    /// <summary>
    /// Like every per-adapter call, an out-of-range number throws from Adapter before the adapter
    /// is touched.
    /// </summary>
    public bool Is_Attached(int adapter_num) { return (this.Adapter(adapter_num).Is_Attached); }
    public System.Version Version(int adapter_num) { return (this.Adapter(adapter_num).Version); }
    /// <summary>
    /// Needs no adapter, because the static SAA.Status translates the code.
    /// </summary>
    public string Status_String(SAAStatus status_code) {
      return (SAA.Status(status_code));
    }
    /// <summary>
    /// Read calls hand back the adapter's own result object without wrapping it.
    /// </summary>
    public IReadByteResult Read_Byte(int adapter_num, byte addr, byte cmd_code) {
      return (this.Adapter(adapter_num).readByte(addr, cmd_code));
    }
    public IReadWordResult Read_Word(int adapter_num, byte addr, byte cmd_code) {
      return (this.Adapter(adapter_num).readWord(addr, cmd_code));
    }
    public IReadBlockResult Read_Block(int adapter_num, byte addr, byte cmd_code) {
      return (this.Adapter(adapter_num).readBlock(addr, cmd_code));
    }
    public IAdapterResult Send_Byte(int adapter_num, byte addr, byte cmd_code) {
      // Write-style calls wrap whatever the adapter returns in a new AdapterResult for the COM
      // interface.
      return (new AdapterResult(this.Adapter(adapter_num).sendByte(addr, cmd_code)));
    }
    public IAdapterResult Write_Byte(int adapter_num, byte addr, byte cmd_code, byte data_byte) {
      return (new AdapterResult(this.Adapter(adapter_num).writeByte(addr, cmd_code, data_byte)));
    }

    public IAdapterResult Write_Word(int adapter_num, byte addr, byte cmd_code, byte hi_byte, byte lo_byte) {
      // hi_byte and lo_byte are passed to the adapter in that order.
      return (new AdapterResult(this.Adapter(adapter_num).writeWord(addr, cmd_code, hi_byte, lo_byte)));
    }
    /// <summary>
    /// The three Write_Block overloads differ only in how data arrives: with an explicit len, as a
    /// whole array, or as hex text handed to the adapter.
    /// </summary>
    public IAdapterResult Write_Block(int adapter_num, byte addr, byte cmd_code, int len, byte[] data) {
      return (new AdapterResult(this.Adapter(adapter_num).writeBlock(addr, cmd_code, len, data)));
    }
    public IAdapterResult Write_Block(int adapter_num, byte addr, byte cmd_code, byte[] data) {
      return (new AdapterResult(this.Adapter(adapter_num).writeBlock(addr, cmd_code, data)));
    }
    public IAdapterResult Write_Block(int adapter_num, byte addr, byte cmd_code, string hex_bytes) {
      return (new AdapterResult(this.Adapter(adapter_num).writeBlock(addr, cmd_code, hex_bytes)));
    }
    public IAdapterResult Write_Byte(int adapter_num, byte addr, byte cmd_code, string hex_byte) {
      return (new AdapterResult(this.Adapter(adapter_num).writeByte(addr, cmd_code, hex_byte)));
    }
    public IAdapterResult Write_Word(int adapter_num, byte addr, byte cmd_code, string hex_word) {
      return (new AdapterResult(this.Adapter(adapter_num).writeWord(addr, cmd_code, hex_word)));
    }
    public IAdapterResult Write_Word(int adapter_num, byte addr, byte cmd_code, byte[] word) {
      return (new AdapterResult(this.Adapter(adapter_num).writeWord(addr, cmd_code, word)));
    }
    public IReadWordResult Process_Call(int adapter_num, byte addr, byte cmd_code, byte write_hi, byte write_lo) {
      // Writes the hi and lo bytes and returns the word read back, following the SMBus process
      // call, which writes a word and reads a word in one transaction.
      return (this.Adapter(adapter_num).processCall(addr, cmd_code, write_hi, write_lo));
    }

    public IReadBlockResult I2C_Read(int adapter_num, byte addr, byte command, int len) {
      return (this.Adapter(adapter_num).i2cRead(addr, command, len));
    }
    public IReadBlockResult I2C_Read_Generic(int adapter_num, int num_bytes_to_write, byte[] data_to_write, byte last_write_byte, int num_bytes_to_read) {
      // No separate address or command argument is given here; the bytes to write and
      // last_write_byte go to the adapter as given.
      return (this.Adapter(adapter_num).i2cReadGeneric(num_bytes_to_write, data_to_write, last_write_byte, num_bytes_to_read));

    }
    public IReadBlockResult I2C_Read_Generic_No_Restart(int adapter_num, byte address, int num_bytes_to_read) {
      return (this.Adapter(adapter_num).i2cReadGenericNoRestart(address, num_bytes_to_read));

    }
    public IAdapterResult I2C_Write(int adapter_num, byte addr, byte command, byte[] data) {
      return (new AdapterResult(this.Adapter(adapter_num).i2cWrite(addr, command, data)));
    }
    public IAdapterResult I2C_Write(int adapter_num, byte addr, byte command, int len, byte[] data) {
      return (new AdapterResult(this.Adapter(adapter_num).i2cWrite(addr, command, len, data)));
    }
    public IAdapterResult I2C_Write_Generic(int adapter_num, params byte[] data) {
      return (new AdapterResult((this.Adapter(adapter_num).i2cWriteGeneric(data))));
    }
    public IAdapterResult I2C_Write_Generic(int adapter_num, string hex_bytes) {
      return (new AdapterResult(this.Adapter(adapter_num).i2cWriteGeneric(hex_bytes)));
    }

    public IAdapterResult I2C_Write_Generic(int adapter_num, int data_len, params byte[] data) {
      return (new AdapterResult(this.Adapter(adapter_num).i2cWriteGeneric(data_len, data)));
    }

    public IReadByteResult GPIO_Read_Write(int adapter_num, byte readMask, byte writeData) {
      ByteEncodedResult Result = new ByteEncodedResult();
      // Data.Byte is passed by ref, so the adapter writes the value it read straight into the
      // result, and its return value becomes SAA_Status. The result is returned whatever the
      // status says.
      Result.SAA_Status = this.Adapter(adapter_num).gpioReadWrite(readMask, writeData, ref Result.Data.Byte);
      return Result;
    }
    public IAdapterResult Set_Bus_Speed(int adapter_num, SMBusAdapter.BusSpeed speed) {
      return (new AdapterResult(this.Adapter(adapter_num).setBusSpeed(speed)));
    }

    public IAdapterResult Set_PEC(int adapter_num, bool enabled) {
      return (new AdapterResult(this.Adapter(adapter_num).setPecEnabled(enabled)));
    }

    /// <summary>
    /// Level reads return the adapter's result object unchanged, while Set_Control below wraps its
    /// return value the way the writes do.
    /// </summary>
    public ILogicLevelResult Get_SMBus_Alert(int adapter_num) {
      return (this.Adapter(adapter_num).getSMBusAlert());
    }

    public ILogicLevelResult Get_Control(int adapter_num, int control_line_number) {
      return (this.Adapter(adapter_num).getControl(control_line_number));
    }
    public ILogicLevelResult Get_Signal(int adapter_num, int signal_line_index) {
      return (this.Adapter(adapter_num).getSignal(signal_line_index));
    }

    public IAdapterResult Set_Control(int adapter_num, int control_line_number, LogicLevel logic_level) {
      return (new AdapterResult(this.Adapter(adapter_num).setControl(control_line_number, logic_level)));
    }
    /// <summary>
    /// Acts on the static adapter list, so it affects every instance, not just this one.
    /// </summary>
    public void Undiscover() {
      SMBusAdapter.Undiscover();
    }

    public void Dispose() {
			// clean memory by disposing everything we allocated
			// in discovery, but not yet freed
			this.Undiscover();
      // Removing a freshly built delegate works because delegates compare equal by target and
      // method. While subscribed, the static events keep this instance reachable and it keeps
      // re-raising them.
      SMBusAdapter.ControlLineUpdated -= new EventHandler<SMBusAdapter.ControlLineUpdatedEventArgs>(this.SMBusAdapter_ControlLineUpdated);
      SMBusAdapter.RequestComplete -= new EventHandler<SMBusAdapter.RequestCompleteEventArgs>(this.SMBusAdapter_RequestComplete);
      SMBusAdapter.Warning -= new EventHandler<SMBusAdapter.WarningEventArgs>(this.SMBusAdapter_Warning);
      SMBusAdapter.USBDetached -= new EventHandler<SMBusAdapter.USBDetachedEventArgs>(this.SMBusAdapter_USBDetached);
      SMBusAdapter.USBReattached -= new EventHandler<SMBusAdapter.USBReattachedEventArgs>(this.SMBusAdapter_USBReattached);
      SMBusAdapter.SMBusAlertLineUpdated -= new EventHandler<SMBusAdapter.SMBusAlertLineUpdatedEventArgs>(this.SMBusAdapter_SMBusAlertLineUpdated);

    }

    public void Lock(string lock_name) {
      // The name is passed to the static SMBusAdapter, so every instance shares the same lock
      // names.
      SMBusAdapter.Lock(lock_name);
    }
    public void Release(string lock_name) {
      SMBusAdapter.Release(lock_name);
    }

    public bool Exceptions_On_Error {
      // Stored on the static SMBusAdapter, so setting it on one instance changes it for all.
      set { SMBusAdapter.Exceptions_On_Error = value; }
      get { return (SMBusAdapter.Exceptions_On_Error); }
    }
    public string GUID { get { return (this._GUID); } }

    private string _GUID;

    public TIBusAdapters() {
      // Each instance gets a new random id. USBDetachedEventArgs copies it so that a client
      // holding several instances can tell which one raised a detach.
      this._GUID = System.Guid.NewGuid().ToString();
      // Each instance adds its own handlers to the static events, so with two live instances every
      // adapter event is re-raised twice, once by each instance.
      SMBusAdapter.ControlLineUpdated     += new EventHandler<SMBusAdapter.ControlLineUpdatedEventArgs>    (this.SMBusAdapter_ControlLineUpdated);
      SMBusAdapter.RequestComplete        += new EventHandler<SMBusAdapter.RequestCompleteEventArgs>       (this.SMBusAdapter_RequestComplete);
      SMBusAdapter.Warning                += new EventHandler<SMBusAdapter.WarningEventArgs>               (this.SMBusAdapter_Warning);
      SMBusAdapter.USBDetached            += new EventHandler<SMBusAdapter.USBDetachedEventArgs>           (this.SMBusAdapter_USBDetached);
      SMBusAdapter.USBReattached          += new EventHandler<SMBusAdapter.USBReattachedEventArgs>         (this.SMBusAdapter_USBReattached);
      SMBusAdapter.SMBusAlertLineUpdated  += new EventHandler<SMBusAdapter.SMBusAlertLineUpdatedEventArgs> (this.SMBusAdapter_SMBusAlertLineUpdated);
    }

    private void SMBusAdapter_RequestComplete(object sender, SMBusAdapter.RequestCompleteEventArgs e) {
      // The sender is dropped because the COM-facing delegates take only the args. When nothing is
      // subscribed, the event is skipped.
      if (this.RequestComplete != null) this.RequestComplete(new RequestCompleteEventArgs(e));
    }
    private void SMBusAdapter_ControlLineUpdated(object sender, SMBusAdapter.ControlLineUpdatedEventArgs e) {
      if (this.ControlLineUpdated != null) this.ControlLineUpdated(new ControlLineUpdatedEventArgs(e));
    }
    private void SMBusAdapter_USBReattached(object sender, SMBusAdapter.USBReattachedEventArgs e) {
      if (this.USBReattached != null) this.USBReattached(new USBReattachedEventArgs(e));
    }
    private void SMBusAdapter_USBDetached(object sender, SMBusAdapter.USBDetachedEventArgs e) {
      // Only this handler passes this, so only detach args carry Adapters_GUID.
      if (this.USBDetached != null) this.USBDetached(new USBDetachedEventArgs(this, e));
    }
    private void SMBusAdapter_Warning(object sender, SMBusAdapter.WarningEventArgs e) {
      if (this.Warning != null) this.Warning(new WarningEventArgs(e));
    }
    private void SMBusAdapter_SMBusAlertLineUpdated(object sender, SMBusAdapter.SMBusAlertLineUpdatedEventArgs e) {
      if (this.SMBusAlertLineUpdated != null) this.SMBusAlertLineUpdated(new SMBusAlertLineUpdatedEventArgs(e));
    }

    private SMBusAdapter Adapter(int adapter_num) {
      // Numbers start at 1. Zero or a negative number throws here, and number 2 maps to
      // Adapters[1] below.
      if (adapter_num <= 0) throw new Exception("adapter numering starts at 1");
      // A number above the discovered count throws a TIException that carries both the requested
      // number and the count.
      if (adapter_num > this.Num_Adapters) throw new TIException("adapter #{} was not found; Discover() found {} adapters on this PC", new object[] { adapter_num, this.Num_Adapters });
      return (SMBusAdapter.Adapters[adapter_num - 1]);
    }

    public event USBDetachedEventHandler USBDetached;
    /// <summary>
    /// COM subscribers receive a single args object instead of a sender and args pair.
    /// </summary>
    public delegate void USBDetachedEventHandler(USBDetachedEventArgs e);
    /// <summary>
    /// AutoDual exposes the class members to both early-bound and late-bound COM clients, and the
    /// Guid keeps that interface identity fixed.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("b7d23d9e-b317-4d20-b65c-db8bddcb3ca3")]
    public class USBDetachedEventArgs : AdapterEventArgs {
      #region properties
      public string Message {
        get {
          // Built on each read, for example "USB #2 serial adapter detached".
          return ("USB #" + Adapter_Number + " serial adapter detached");
        }
      }
      #endregion

      #region methods
      public USBDetachedEventArgs(TIBusAdapters adapters, SMBusAdapter.USBDetachedEventArgs e) {
        // The adapter number comes from the adapter object in the source event.
        this._Adapter_Number = e.Adapter.Number;
        this.Adapters_GUID = adapters.GUID;
}
      #endregion methods
    } // END: public USBDetachedEventArgs



    public event USBReattachedEventHandler USBReattached;
    public delegate void USBReattachedEventHandler(USBReattachedEventArgs e);
    [Guid("e118f4fa-b0f0-4c7e-abe4-eef6fc31ac7a")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class USBReattachedEventArgs : AdapterEventArgs {
      #region properties
      public string Message {
        get { return ("USB #" + Adapter_Number + " serial adapter re-attached"); }
      }
      #endregion
      #region methods

      /// <summary>
      /// Leaves Adapters_GUID unset, unlike the detach args.
      /// </summary>
      public USBReattachedEventArgs(SMBusAdapter.USBReattachedEventArgs e) {
        this._Adapter_Number = e.Adapter.Number;
      }
      #endregion methods
    } // END: public USBReattachedEventArgs



    public event RequestCompleteEventHandler RequestComplete;
    public delegate void RequestCompleteEventHandler(RequestCompleteEventArgs e);
    [Guid("8a49e3e0-afea-4641-9d9d-9b306c3586b5")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class RequestCompleteEventArgs : AdapterEventArgs {
      #region properties
      #region Request
      private SMBusAdapter.SAARequestID _Request;
      public SMBusAdapter.SAARequestID Request { get { return (this._Request); } }
      #endregion
      #region Is_SAA_Settings_Request
      private Boolean _Is_SAA_Settings_Request;
      public Boolean Is_SAA_Settings_Request { get { return (this._Is_SAA_Settings_Request); } }
      #endregion
      #region SMBus_Address
      private byte? _SMBus_Address;
      /// <summary>
      /// A null address in the source event reads as byte.MaxValue (255), so COM clients always get
      /// a plain byte. SMBus_Command below follows the same rule.
      /// </summary>
      public byte SMBus_Address { get { return (this._SMBus_Address == null ? byte.MaxValue : (byte)this._SMBus_Address); } }
      #endregion
      #region SMBus_Command
      private byte? _SMBus_Command;
      public byte SMBus_Command { get { return (this._SMBus_Command == null ? byte.MaxValue : (byte)this._SMBus_Command); } }
      #endregion
      #region SMBus_Data
      private byte[] _SMBus_Data;
      /// <summary>
      /// Returns the same array the source event supplied, because the constructor stores that
      /// reference without copying it.
      /// </summary>
      public byte[] SMBus_Data { get { return (this._SMBus_Data); } }
      #endregion
      #region Status
      private SAAStatus _Status;
      public  SAAStatus Status {
        get { return this._Status; }
      }
      #endregion Status

      #region Is_Success
      public bool Is_Success {
        get { return (this._Is_Success); }
      }

      private bool _Is_Success;
      #endregion

      #region Received
      private string _Received;
      public string Received {
        get { return (this._Received); }
      }
      #endregion
      #region Status_String
      private string _Status_String;
      public string Status_String { get { return (this._Status_String); } }
      #endregion
      #region Message
      private string _Message;
      public string Message {
        get { return (this._Message); }
      }
      #endregion
      #endregion properties

      /// <summary>
      /// Copies each value from the source event once, so later property reads return these stored
      /// copies.
      /// </summary>
      public RequestCompleteEventArgs(SMBusAdapter.RequestCompleteEventArgs e) {
        this._Is_SAA_Settings_Request = e.Is_SAA_Settings_Request;
        this._Is_Success              = e.Is_Success;
        this._Status_String           = e.Status_String;
        this._Message                 = e.Message;
        this._Received                = e.Received;
        this._Request                 = e.Request;
        this._SMBus_Address           = e.SMBus_Address;
        this._SMBus_Command           = e.SMBus_Command;
        this._SMBus_Data              = e.SMBus_Data;
        this._Status                  = e.Status;
        this._Adapter_Number          = e.Adapter.Number;
      }
    }


    public event WarningEventHandler Warning;
    public delegate void WarningEventHandler(WarningEventArgs e);
    [Guid("4deec993-34b8-40fe-bb4a-b23fc34e337b")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class WarningEventArgs : AdapterEventArgs {
      #region properties
      #region Message
      public string Message {
        get { return (this._Message); }
      }
      private string _Message;
      #endregion

      #region Warning_Type
      public SMBusAdapter.WarningType Warning_Type {
        get { return (this._Warning_Type); }
      }
      private SMBusAdapter.WarningType _Warning_Type;
      #endregion
      #endregion properties

      #region methods
      /// <summary>
      /// Copies the warning type, message and adapter number from the source event.
      /// </summary>
      public WarningEventArgs(SMBusAdapter.WarningEventArgs e) {
        this._Warning_Type = e.Warning_Type;
        this._Message      = e.Message;
        this._Adapter_Number = e.Adapter.Number;
      }
      #endregion methods
    } // END: public WarningEventArgs



    /// <summary>
    /// Abstract base for the two line-change args. Value is a public field that the subclass
    /// constructors set, and Is_Low and Is_High are both derived from it.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3c11207d-f04d-4969-a513-ab24207c462a")]
    public abstract class SignalLineUpdatedEventArgs : AdapterEventArgs {
      #region properties
      public LogicLevel Value;

      public bool Is_Low  { get { return (this.Value == LogicLevel.Low ); } }
      public bool Is_High { get { return (this.Value == LogicLevel.High); } }
      #endregion

      
    }

    public event ControlLineUpdatedEventHandler ControlLineUpdated;
    public delegate void ControlLineUpdatedEventHandler(ControlLineUpdatedEventArgs e);

    [Guid("b75a00a4-64b1-40a3-ada0-743b0e943f5c")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ControlLineUpdatedEventArgs : SignalLineUpdatedEventArgs {
      #region properties
      /// <summary>
      /// Holds the control line number from the source event, which Message combines with Value, as
      /// in "USB #1 CONTROL2 now High".
      /// </summary>
      public int Line;
      public string Message {
        get { return ("USB #" + Adapter_Number + " CONTROL" + this.Line + " now " + this.Value); }
      }
      #endregion

      #region methods
      public ControlLineUpdatedEventArgs(SMBusAdapter.ControlLineUpdatedEventArgs e) {
        this._Adapter_Number = e.Adapter.Number;
        this.Line = e.Line;
        this.Value = e.Value;
      }
      #endregion methods
    } // END: public ControlLineUpdatedEventArgs

    public event SMBusAlertLineUpdatedEventHandler SMBusAlertLineUpdated;
    public delegate void SMBusAlertLineUpdatedEventHandler(SMBusAlertLineUpdatedEventArgs e);
    [Guid("d2ef6401-3bc3-4413-98f4-37a780d0a61a")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SMBusAlertLineUpdatedEventArgs : SignalLineUpdatedEventArgs {
      #region properties
      public string Message {
        // Built on each read, for example "USB #1 SMBALERT# now Low".
        get { return ("USB #" + Adapter_Number + " SMBALERT# now " + this.Value); }
      }
      #endregion properties

      #region methods
      public SMBusAlertLineUpdatedEventArgs(SMBusAdapter.SMBusAlertLineUpdatedEventArgs e) {
        this._Adapter_Number = e.Adapter.Number;
        this.Value = e.Value;
      }
      #endregion methods
    } // END: public SMBusAlertLineUpdatedEventArgs
    /// <summary>
    /// Common base for the args classes above. Subclass constructors set the protected
    /// _Adapter_Number, and COM clients can only read it through Adapter_Number.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("750ea049-3ca1-4185-a31d-06ee54f5db73")]
    public class AdapterEventArgs {
      #region properties
      #region Adapters_Guid
      /// <summary>
      /// Only the USBDetachedEventArgs constructor sets this field; the other args classes leave it
      /// null.
      /// </summary>
      public string Adapters_GUID;
      #endregion

      #region Adapter_Number
      protected int _Adapter_Number;
      public int Adapter_Number {
        get { return (this._Adapter_Number); }
      }
      #endregion
      #endregion properties
    } // END: public AdapterEventArgs
  } // END: public class TIBusAdapters
}
