/*
 * Wraps data read through the adapter as result objects. Byte, word and block results each keep a
 * PMBus data object in Data and expose its raw bytes, while a logic-level result holds one level.
 * Each Bytes getter hands back data only when Success is true and null otherwise, so callers check
 * the status before using the bytes.
 */
using EVTARIX.Misc;


namespace EVTARIX.SAA
{

public class ByteEncodedResult:EncodedResult<PMBusByte>,IReadByteResult,IAdapterResult
{
    public override byte[] Bytes { get { return Success ? new byte[] { Data.Byte } : null; } }

    public byte Byte { get { return Data.Byte; } }

    public ByteEncodedResult()
    {
        Data=new PMBusByte();
    }
}


public class WordEncodedResult:EncodedResult<PMBusWord>,IReadWordResult,IAdapterResult
{
    public override byte[] Bytes { get { return Success ? Data.Bytes : null; } }
    IWord IReadWordResult.Word { get { return Data; } }

    public WordEncodedResult( bool preallocate )
    {
        Data=new PMBusWord(preallocate:true);
    }

    public WordEncodedResult( byte hi_byte,byte lo_byte )
    {
        // Index 0 takes the high byte and index 1 the low byte. The status is set to Success, so
        // Bytes returns these two bytes.
        Data=new PMBusWord(preallocate:true);
        Data[0]=hi_byte;
        Data[1]=lo_byte;

        SAA_Status=SAAStatus.Success;
    }

    public static WordEncodedResult Error()
    {
        // Marks the result as failed, so Bytes yields null for it.
        return new WordEncodedResult(preallocate:false) { SAA_Status=SAAStatus.GeneralFailure };
    }

}


public class BlockEncodedResult:EncodedResult<PMBusBlock>,IReadBlockResult,IAdapterResult
{
    public override byte[] Bytes { get { return Success ? Data.Bytes : null; } }
    IBlock IReadBlockResult.Block { get { return Data; } }
    public int Length { get { return Data.Length; } }


    public BlockEncodedResult()
    {
        Data=new PMBusBlock();
    }

    public BlockEncodedResult( int preallocate_length )
    {
        Data=new PMBusBlock(preallocate_length);
    }

    public BlockEncodedResult( SAAStatus status,byte[] rcvd_block )
    {
        SAA_Status=status;

        // Data is built from the received block only on Success. On any other status it is left
        // unset.
        if( status==SAAStatus.Success )
            Data=new PMBusBlock(rcvd_block);
    }
}


public class LogicLevelResult:AdapterResult,ILogicLevelResult,IAdapterResult
{
    LogicLevel _Level;
    public LogicLevel Level { get { return _Level; } set { _Level=value; } }

    public LogicLevelResult()
    {
        // the level is intentionally left without a default value here;
        // a default only hides results that were never initialized.
    }
}

}
