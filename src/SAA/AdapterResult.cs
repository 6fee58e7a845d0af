namespace EVTARIX.SAA
{
    /// <summary>
    /// Represents the return value from some method on the adapter. Minimalistically, i.e., 
    /// returns only the SAAStatus value returned from the adapter or any exceptions caught.
    /// </summary>
    public class AdapterResult : IAdapterResult
    {
        private SAAStatus _SAA_Status;
        public SAAStatus SAA_Status
        {
            get
            {
                return _SAA_Status;
            }
            set
            {
                _SAA_Status = value;
            }
        }

        public string SAA_Status_String
        {
            get
            {
                // Turns the status into text through the shared SAA.Status lookup.
                return SAA.Status(this.SAA_Status);
            }
        }

        /// <summary>
        /// True when the status is Success; setting it stores Success or SimulatedError.
        /// </summary>
        public bool Success
        {
            get { return SAA_Status == SAAStatus.Success; }
            // Setting false always stores SimulatedError, so the original failure code is lost.
            set { SAA_Status = value ? SAAStatus.Success : SAAStatus.SimulatedError; }
        }

        public AdapterResult() { }
        public AdapterResult(SAAStatus status)
        {
            _SAA_Status = status;
        }

    }

    public abstract class EncodedResultBase : AdapterResult
    {
        public abstract byte[] Bytes { get; }                
    }

    /// <summary>
    /// Represents the result of the execution of some method on an adapter the attempts to have
    /// the adapter convert some raw hex bytes into a decoded PMBus result. For example: if you ask
    /// an adapter to read a byte from a LM73 thermometer, it will send an smbus command and return a byte. 
    /// If the raw byte from the SMBus communication is 0x7a, then the literal Data value of the EncodedResult 
    /// class will be 0x7a. But if you pass the Adapter the PMBus format of the byte returned by the register
    /// read, it will attempt to convert the raw value into a soft value, in the case of this LM73 example, it 
    /// will be a floating-point number representing the LM73's temperature measurement. This class is the 
    /// common base class of those types of returned values. Generally you won't use this class directly, 
    /// but will often use PMBusValueResult or one of its derived types.
    /// </summary>
    public abstract class EncodedResult<TEncodedData> : EncodedResultBase
    {
        private TEncodedData _Data;

        public TEncodedData Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        public override string ToString()
        {
            // On success, Data is formatted, which throws if Data is null; otherwise the status
            // text is returned.
            if (this.Success) return Data.ToString();
            else return SAA.Status(this.SAA_Status);
        }
    }
}
