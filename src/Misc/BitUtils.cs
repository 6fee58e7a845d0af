using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using static System.BitConverter;
using static System.Math;
using static System.Convert;
using static System.Environment;
using static System.Text.RegularExpressions.RegexOptions;


namespace EVTARIX.Misc
{
/// <summary>
/// general Hex exception class.  used to wrap the underlying exceptions that are thrown
/// by System.Convert and the like
/// </summary>
public class HexParseException:TIException
{
    public HexParseException( string format, params object[] args )
        : base(format,args)
    {
    }
}



/// <summary>
/// class containg utility methods that parse/extract/insert fields and bits from byte arrays and
/// integers
/// </summary>
public static class BitUtils
{
    #region bytes
    public static byte Hi_Nibble( byte full_byte )
    {
        return (byte)( full_byte >> 4 );
    }

    /// <summary>
    /// extract the lo most 4-bits from an 8-bit value
    /// </summary>
    /// <param name="full_byte"></param>
    /// <returns></returns>
    public static byte Lo_Nibble( byte full_byte )
    {
        return (byte)( full_byte & 0x0F );
    }


    /// <summary>
    /// Extract a bit into the lo-most bit of an 8-bit value
    /// </summary>
    /// <param name="value"></param>
    /// <param name="bit_offset"></param>
    /// <returns></returns>
    public static byte Extract( byte value,int hi_bit_index,int lo_bit_index )
    {
        if( hi_bit_index==7 && lo_bit_index==0 )
            return value;

        Verify_Byte_Extract_Args( hi_bit_index,lo_bit_index );

        // This shifts the range down to bit 0 and then masks off the bits above it. For example,
        // Extract(0xB4, 5, 2) gives 0x2D, then keeps the low 4 bits, which is 0x0D.
        byte result=(byte)( value >> lo_bit_index );

        int num_bits_to_extract=hi_bit_index-lo_bit_index+1;

        return Clear_Upper_Bits_Starting_At( result,num_bits_to_extract );
    }

    /// <summary>
    /// Extract the requested bit from an 8-bit value
    /// </summary>
    /// <param name="value"></param>
    /// <param name="bit_index"></param>
    /// <returns></returns>
    public static bool Extract_Bit( byte value,int bit_index )
    {
        return Is_Bit_Set( value,bit_index );
    }


    /// <summary>
    /// get the requested bit as a bool
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="bit_index">left to right from the most significant byte (bit_index=0 to bit_index=7 is byte 0)</param>
    /// <returns></returns>
    public static bool Extract_Bit( byte[] bytes,int bit_index )
    {
        return Is_Bit_Set( bytes,bit_index );
    }


    /// <summary>
    /// extract the nth bit from a uint64
    /// </summary>
    /// <param name="uint64"></param>
    /// <param name="bit_index"></param>
    /// <returns></returns>
    public static bool Extract_Bit( UInt64 value,int bit_index )
    {
        return Is_Bit_Set( value,bit_index );
    }


    public static bool To_Boolean( byte bit )
    {
        if( bit==0 )
            return false;
        else if( bit==1 )
            return true;

        throw new Exception( "expected bit input (0 or 1)" );
    }


    /// <summary>
    /// insert the value in the requested index, true=1, false=0
    /// </summary>
    /// <param name="value"></param>
    /// <param name="bit_index"></param>
    /// <param name="bit_value"></param>
    public static void Insert( ref byte value,int bit_index,bool bit_value )
    {
        if( bit_index < 0 || bit_index > 7 )
            throw new Exception( "bit index must be between 0 and 7" );

        Do_Insert( ref value,(byte)(bit_value ? 1 : 0),bit_index,bit_index );
    }



    /// <summary>
    /// insert the requested bits
    /// </summary>
    /// <param name="value"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    /// <param name="to_add"></param>
    public static void Insert( ref byte value,int hi_bit_index, int lo_bit_index, byte to_add )
    {
        // optimize if we're inserting the whole byte
        if( hi_bit_index==7 && lo_bit_index==0 )
        {
            value=to_add;
            return;
        }

        Verify_Byte_Extract_Args( hi_bit_index,lo_bit_index );

        int copy_bits=hi_bit_index-lo_bit_index+1;

        // A field of copy_bits bits can hold values up to 2^copy_bits-1. For a 3-bit field, 8 or
        // more is rejected.
        if( to_add >= Pow( 2, copy_bits ) )
            throw new Exception( "to_add "+to_add.ToString()+" is too large for the destination" );

        Do_Insert( ref value,to_add,hi_bit_index,lo_bit_index );
    }


    /// <summary>
    /// insert the requested bits
    /// </summary>
    /// <param name="value"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    /// <param name="to_add"></param>
    public static byte Insert( byte orig_value,int hi_bit_index,int lo_bit_index,byte to_add )
    {
        Insert( ref orig_value,hi_bit_index,lo_bit_index,to_add );
        return orig_value;
    }


    #endregion


    #region byte bit extract/insert utils

    /// <summary>
    /// insert the big-endian bytes of the given value into the block at the given byte index
    /// </summary>
    public static void Insert( byte[] to_bytes,int to_start_i,UInt64 from_uint64 )
    {
        Insert( to_bytes,to_start_i,From_UInt64( from_uint64 ) );
    }


    public static void Insert( byte[] to_bytes,int to_start_i,Int64 from_int64 )
    {
        Insert( to_bytes,to_start_i,From_Int64( from_int64 ) );
    }


    public static void Insert( byte[] to_bytes,int to_start_i,UInt32 from_uint32 )
    {
        Insert( to_bytes,to_start_i,From_UInt32( from_uint32 ) );
    }


    public static void Insert( byte[] to_bytes,int to_start_i,Int32 from_int32 )
    {
        Insert( to_bytes,to_start_i,From_Int32( from_int32 ) );
    }


    public static void Insert( byte[] to_bytes,int to_start_i,ushort from_uint16 )
    {
        Insert( to_bytes,to_start_i,From_UInt16( from_uint16 ) );
    }


    public static void Insert( byte[] to_bytes,int to_start_i,Int16 from_int16 )
    {
        Insert( to_bytes,to_start_i,From_Int16( from_int16 ) );
    }


    /// <summary>
    /// insert the given unsigned integer into the requested bit range of the block
    /// </summary>
    public static void Insert( byte[] to_bytes,int hi_bit_index,int lo_bit_index,UInt64 to_add )
    {
        Encode_Unsigned_Integer( to_add,to_bytes,hi_bit_index,lo_bit_index );
    }

    #endregion



    #region Primitive Extract / insert bit methods

    /// <summary>
    /// proxy
    /// mostly used to pull out a byte from a uint32 for SPEEDO
    /// </summary>
    /// <param name="from_uint32">0 gets you the hi-most byte</param>
    /// <param name="byte_index"></param>
    /// <returns></returns>
    public static byte Extract( UInt32 from_uint32,int byte_index )
    {
        if( byte_index < 0 || byte_index > 3 )
            throw new Exception( "byte index out of range" );

        return From_UInt32( from_uint32 )[byte_index];
    }


    /// <summary>
    /// insert one byte array into another at the specified byte index
    /// </summary>
    /// <param name="to_bytes"></param>
    /// <param name="to_start_i"></param>
    /// <param name="from_uint16"></param>
    public static void Insert( byte[] to_bytes,int to_start_i,byte[] from_bytes )
    {
        // no-op
        if( from_bytes.Length==0 )
            return;

        if( to_start_i < 0 || to_start_i >= to_bytes.Length )
            throw new Exception( "to_start_i is out of range" );

        if( to_start_i+from_bytes.Length > to_bytes.Length )
            throw new Exception( StringUtils.Format( 
                "can not fit {} bytes starting at position {} in {} length block",
                from_bytes.Length,to_start_i,to_bytes.Length ) );

        // Bytes are copied in order with no reversal, so the caller's byte order is kept as given.
        for( int from_i=0,to_i=to_start_i;to_i < to_start_i+from_bytes.Length;to_i++ )
            to_bytes[to_i]=from_bytes[from_i++];
    }


    /// <summary>
    /// copy any arbirary set of bits into another byte array
    /// </summary>
    /// <param name="to_bytes"></param>
    /// <param name="to_hi_bit_index"></param>
    /// <param name="num_bits_to_copy"></param>
    /// <param name="from_bytes"></param>
    /// <param name="from_hi_bit_index"></param>
    public static void Insert( byte[] to_bytes,
                               int to_hi_bit_index,int num_bits_to_copy,
                               byte[] from_bytes,int from_hi_bit_index )
    {
        // Bit indexes count from the least significant bit of the last byte, and both indexes walk
        // downward one bit at a time.
        int from_bit_index=from_hi_bit_index;
        int to_bit_index=to_hi_bit_index;

        // ulgy.. slow methodology.. but it works
        for( int _i=0;_i++ < num_bits_to_copy; )
        {
            Insert_Into_Block( to_bytes,to_bit_index--,Extract_From_Block( from_bytes,from_bit_index-- ) );
        }
    }


    /// <summary>
    /// extract a series of bytes into a new byte array
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="start_byte_index"></param>
    /// <param name="end_byte_index"></param>
    /// <returns></returns>
    public static byte[] Extract( byte[] bytes, int start_byte_index, int end_byte_index )
    {
        // this will also verify our params
        Verify_Bytes_Extract_Args( bytes.Length,start_byte_index,end_byte_index );

        byte[] result = new byte[(end_byte_index-start_byte_index)+1];

        for( int to_i=0,byte_i=start_byte_index;byte_i <= end_byte_index;byte_i++ )
            result[to_i++]=bytes[byte_i];

        return result;
    }


    /// <summary>
    /// take all bits from the start index to the lo-most bit and make them 0.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="starting_index"></param>
    /// <returns></returns>
    public static byte Clear_Upper_Bits_Starting_At( byte value,int starting_index )
    {
        return (byte)( value & ~Gen_Mask( 7,starting_index ) );
    }


    /// <summary>
    /// generate a mask of type byte that starts at the given hi bit index and goes to the low-most index
    /// ie:
    /// 
    ///     0x07 = Mask( bit_index: 2 )
    ///
    ///     0x07 = Mask( hi_bit_index: 3, lo_bit_index: 1 )
    /// </summary>
    /// <param name="hi_bit_index"></param>
    /// <returns></returns>
    public static byte Gen_Mask( int hi_bit_index,int lo_bit_index )
    {
        if( hi_bit_index < lo_bit_index )
            throw new Exception( "hi_bit_index must be > lo_bit_index" );

        // ie: 3 hi_bit, 1 for low bit = 2^(3-1+1)
        return (byte)( (byte)( Pow( 2, hi_bit_index-lo_bit_index+1 )-1 ) << lo_bit_index );
    }


    /// <summary>
    /// generate a mask to get the requested bit
    /// GEN_MASK(2)   =4   --> 00000100
    /// GEN_MASK(1)   =2   --> 00000010
    /// GEN_MASK(7)   =128 --> 10000000
    /// </summary>
    /// <param name="bit_index"></param>
    /// <returns></returns>
    public static byte Gen_Mask( int bit_index )
    {
        return Gen_Mask( bit_index,bit_index );
    }
    #endregion


    #region multi-bit Extract/insert methods

    /// <summary>
    /// decode a twos-compliment result.  If the high-order bit in the specified range is 1, then we
    /// negate it.  Only works for up to 32-bit integers
    /// </summary>
    /// <param name="full_byte"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    /// <returns></returns>
    public static int Decode_Twos_Compliment( byte full_byte,int hi_bit_index,int lo_bit_index )
    {
        if( hi_bit_index==7 && lo_bit_index==0 )
            return (sbyte)full_byte;

        sbyte extracted_byte=(sbyte)Extract( full_byte,hi_bit_index,lo_bit_index );

        int num_bits=hi_bit_index-lo_bit_index+1;

        // The mask tests the field's own top bit, which is the sign bit, at position num_bits-1
        // after the extract.
        if( (extracted_byte & Gen_Mask( num_bits-1,num_bits-1 ) )==0 )
        {
            // if it's not a negative number in two's compliment, we're all good
            return extracted_byte;
        }
        else
        {
            // high order bit is set, negate to a -
            sbyte result=(sbyte)( extracted_byte | Gen_Mask( 7,num_bits ) );

            return result;
        }
    }


    public static int Decode_Twos_Compliment( byte[] bytes,int hi_bit_index,int lo_bit_index )
    {
        Verify_Block_Bit_Indecies( bytes,hi_bit_index,lo_bit_index );

        int num_bits=hi_bit_index-lo_bit_index+1;

        int result=0;

        // The loop stops below hi_bit_index, so the sign bit is left out of the sum and is
        // subtracted as -2^(num_bits-1) afterwards.
        for( int bit_i=hi_bit_index-1;bit_i >= lo_bit_index;bit_i-- )
        {
            byte bit=Extract_From_Block( bytes,bit_i );

            if( bit==1 )
            {
                int bit_value=bit_i-lo_bit_index;

                result+=( bit_value==0 ? 1 : (int)Pow( 2,bit_value ) );
            }
        }

        // the hi-order bit is the +/- bit 
        if( Extract_From_Block( bytes,hi_bit_index )==1 )
            return result-=(int)Pow( 2,num_bits-1 );
        else
            return result;
    }


    /// <summary>
    /// interpret the given integer as a two's compliment number of the desired width specified by hi_ and lo_bit_index
    /// and stick it in the to_bytes block in the given index
    /// </summary>
    /// <param name="value"></param>
    /// <param name="to_bytes"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    public static void Encode_Twos_Compliment( int value,byte[] to_bytes,int hi_bit_index,int lo_bit_index )
    {
        Verify_Block_Bit_Indecies( to_bytes,hi_bit_index,lo_bit_index );

        int num_bits=hi_bit_index-lo_bit_index+1;

        if( !Can_Encode_Twos_Compliment( value,num_bits ) )
            throw new Exception( StringUtils.Format( "value {} can not be fit in {} bits",value,num_bits ) );

        // convert the value to bytes, and reverse them for big-endianness.
        byte[] u_bytes=Reverse( GetBytes( value ) );

        // insert the bits.. note that this call relies on the fact that the hi and lo bit index are the same
        // so we can get the block and bit out of them.
        // we have to do this as a separate command here since we need to reach into the value and clear 
        // the high order bits manually.
        // be sure to copy the +/- bit as well, hence using num_bits-1 as the from_hi_bit_index

        Insert( to_bytes,hi_bit_index,num_bits,u_bytes,num_bits-1 );
    }


    /// <summary>
    /// encode a twos compliment number into the given to_byte for the requested bit range
    /// </summary>
    /// <param name="value"></param>
    /// <param name="to_byte"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    public static void Encode_Twos_Compliment( int value,ref byte to_byte,int hi_bit_index,int lo_bit_index )
    {
        // This is a one-byte block.
        byte[] temp={ to_byte };

        Encode_Twos_Compliment( value,temp,hi_bit_index,lo_bit_index );

        to_byte=temp[0];
    }


    /// <summary>
    /// can the given integer be encoding as a twos compliment value in num bits?
    /// </summary>
    /// <param name="value"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    /// <returns></returns>
    public static bool Can_Encode_Twos_Compliment( int value,int hi_bit_index,int lo_bit_index )
    {
        return Can_Encode_Twos_Compliment( value,hi_bit_index-lo_bit_index+1 );
    }


    /// <summary>
    /// can the given integer be encoding as a twos compliment value in num bits?  NOTE:
    /// remember that with a twos compliment number, we use the hi-order bit as the +\- indicator
    /// </summary>
    /// <param name="value"></param>
    /// <param name="num_bits"></param>
    /// <returns></returns>
    public static bool Can_Encode_Twos_Compliment( int value,int num_bits )
    {
        // 1 bit will be always 0

        if( num_bits < 2 )
            return false;

        if( value > 0 )
            return value <= Max_Twos_Compliment( num_bits );
        else if( value < 0 )
            return value >= Min_Twos_Compliment( num_bits );

        // Zero fits in any width of 2 bits or more.
        return true;
    }


    /// <summary>
    /// for the num_bits (which includes the msb as the +\- sign), what is the largest 2's compliment number that
    /// can be represented?
    /// </summary>
    /// <param name="num_bits"></param>
    /// <returns></returns>
    public static int Max_Twos_Compliment( int num_bits )
    {
        // This gives 2^(num_bits-1)-1, so 8 bits gives 127.
        return (int)Math.Pow( 2d,num_bits-1 )-1;
    }


    /// <summary>
    /// for the num_bits (which includes the msb as the +\- sign), what is the smallest 2's compliment number that
    /// can be represented?
    /// </summary>
    /// <param name="num_bits"></param>
    /// <returns></returns>
    public static int Min_Twos_Compliment( int num_bits )
    {
        // This gives -2^(num_bits-1), so 8 bits gives -128.
        return -(int)Math.Pow( 2d,num_bits-1 );
    }


    /// <summary>
    /// what's the largest integer we can fit in the given amount of bits?
    /// </summary>
    /// <param name="num_bits"></param>
    /// <returns></returns>
    public static ulong Max_Unsigned_Integer( int num_bits )
    {
        // This goes through a double, so the result is only exact for widths below about 53 bits.
        return (ulong)( Math.Pow( 2d,num_bits )-1 );
    }


    /// <summary>
    /// decode an unsigned 64-bit integer from the requested bit range (inclusive, 0-based);
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    /// <returns></returns>
    public static ulong Decode_Unsigned_Integer( byte[] bytes,int hi_bit_index,int lo_bit_index )
    {
        Verify_Block_Bit_Indecies( bytes,hi_bit_index,lo_bit_index );

        ulong result=0;

        for( int bit_i=hi_bit_index;bit_i >= lo_bit_index;bit_i-- )
        {
            byte bit=Extract_From_Block( bytes,bit_i );

            if( bit==1 )
            {
                int bit_value=bit_i-lo_bit_index;

                // a bit of finesse here; for a bit value of 0, we simply want to add 1, since
                // POW(...)==0 for 2^x with x==0 and adding 0 makes no sense.
                result+=( bit_value==0 ? 1ul : (ulong)Pow( 2ul,bit_value ) );
            }
        }

        return result;
    }


    /// <summary>
    /// insert the requested unsigned integer into the requested bit-range of the block; bit indexes are 0-based inclusive
    /// </summary>
    /// <param name="value"></param>
    /// <param name="to_bytes"></param>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    public static void Encode_Unsigned_Integer( ulong value,byte[] to_bytes,int hi_bit_index,int lo_bit_index )
    {
        Verify_Block_Bit_Indecies( to_bytes,hi_bit_index,lo_bit_index );

        int num_bits=hi_bit_index-lo_bit_index+1;

        // The range check comes before any bits are written, so a value that is too large leaves
        // to_bytes unchanged.
        if( value > Max_Unsigned_Integer( num_bits ) )
            throw new Exception( StringUtils.Format( "value {} can not be fit in {} bits",value,num_bits ) );

        // convert the value to bytes, and reverse them for big-endianness.
        byte[] u_bytes=Reverse( GetBytes( value ) );

        // insert the bits.. note that this call relies on the fact that the hi and lo bit index are the same
        // so we can get the block and bit out of them.
        // we have to do this as a separate command here since we need to reach into the value and clear 
        // the high order bits manually.

        Insert( to_bytes,hi_bit_index,hi_bit_index-lo_bit_index+1,u_bytes,num_bits-1 );
    }
    #endregion


    #region multi-byte methods


    public class BlockBit
    {
        public int Block;
        public int Bit;

        public BlockBit( int num_bytes,int bit_index )
        {
            // Bit index 0 is the least significant bit of the last byte. With 2 bytes, bit 9 is in
            // block 0 at bit 1.
            Block=num_bytes-bit_index/8-1;
            Bit=bit_index%8;
        }
    }


    /// <summary>
    /// get the Block and bit Index of the requested bit
    /// </summary>
    /// <param name="total_num_blocks"></param>
    /// <param name="total_num_bits"></param>
    /// <param name="bit_index"></param>
    /// <returns></returns>
    public static byte Extract_From_Block( byte[] bytes,int bit_index )
    {
        BlockBit about_bit=new BlockBit( bytes.Length,bit_index );

        byte result=(byte)( ( bytes[about_bit.Block] & Gen_Mask( about_bit.Bit ) ) >> about_bit.Bit);

        return result;
    }


    /// <summary>
    /// insert the requested bit into the block at the indicated index
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="bit_index"></param>
    /// <param name="bit"></param>
    public static void Insert_Into_Block( byte[] bytes,int bit_index,byte bit )
    {
        if( bit > 1 )
            throw new Exception( "must pass 0 or 1" );

        BlockBit about_bit=new BlockBit( bytes.Length,bit_index );

        // Only this one bit is changed; the rest of the byte is kept.
        Do_Insert( ref bytes[about_bit.Block],bit,about_bit.Bit,about_bit.Bit );
    }


    /// <summary>
    /// insert the requested bit into the block at the indicated index
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="bit_index"></param>
    /// <param name="bit"></param>
    public static void Insert_Into_Block( byte[] bytes,int bit_index,bool bit )
    {
        Insert_Into_Block( bytes,bit_index,(byte)( bit ? 1 : 0 ) );
    }


    /// <summary>
    /// insert the requested bit into the block at the indicated index
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="bit_index"></param>
    /// <param name="bit"></param>
    public static void Insert_Into_Block( byte[] bytes,int byte_index,int bit_index,bool bit )
    {
        Insert( ref bytes[byte_index],bit_index,bit );
    }


    /// <summary>
    /// insert the requested bit into the block at the indicated index
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="bit_index"></param>
    /// <param name="bit"></param>
    public static void Insert_Into_Block( byte[] bytes,int byte_index,int bit_index,byte bit )
    {
        if( bit > 1 )
            throw new Exception( "must pass 0 or 1" );

        Insert( ref bytes[byte_index],bit_index,(bit==0 ? false : true) );
    }
    #endregion


    #region String parsing

    /// <summary>
    /// parse the given hex string into a byte array
    /// </summary>
    /// <param name="hex"></param>
    /// <param name="empty_ok"></param>
    /// <param name="null_on_error"></param>
    /// <returns></returns>
    public static byte[] Parse_Hex_Bytes( string hex,bool empty_ok,bool null_on_error )
    {
        try
        {
            // Pairing pads odd-length input on the left. For example, "ABC" becomes "0ABC", which
            // parses to 0x0A 0xBC.
            hex=Normalize_Hex( hex,pair:true,empty_ok:empty_ok );

            // this is the easiest/simplest way to be more or less flexible with what we're getting in.
            // a string that looks like "0x2233" will be a problem for this approach, but we can deal with
            // that if it comes up.  At least it would throw an exception and not have garbage data.

            List<byte> accum_list=new List<byte>();

            // Input has already been normalized to hex characters only, so every two-character
            // match is one byte.
            foreach( Match m in Regex.Matches( hex,"\\w{2}" ) )
            {
                accum_list.Add( Byte.Parse( m.Value,
                                            System.Globalization.NumberStyles.HexNumber ) );
            }

            return accum_list.ToArray();
        }
        catch( Exception e )
        {
            if( null_on_error )
                return null;

            // Rethrowing with "throw e" resets the exception's stack trace.
            throw e;
        }
    }


    const string EMPTY="<empty>";


    /// <summary>
    /// zero-pad the given hex string and remove empty space and separators.
    /// </summary>
    /// <param name="hex"></param>
    /// <param name="pair">zero pad as necesssary to make the itemst even, i.e.: DDD becomes 0DDD</param>
    /// <param name="empty_ok"></param>
    /// <returns></returns>
    public static string Normalize_Hex( string hex,bool pair, bool empty_ok )
    {
        string result = hex;

        // some of these operations could be done at once, but readability is more important

        // trim leading and trailing whitespace
        result=Regex.Replace( result,"^\\s*(.+?)\\s*$","$1" );

        // remove any occurence of leading 0x
        result=Regex.Replace( result,"^\\s*0?[Xx]","" );

        // remove any occurence of trailing H
        result=Regex.Replace( result,"\\s*[hH]$","" );

        // remove any -,space, . or , separated formatting
        result=Regex.Replace( result,"[\\s\\-\\.,]+","" );

        // The string "<empty>" that Format_Hex produces for empty input is treated as empty here,
        // so the two round-trip.
        if( result=="" || result==EMPTY )
        {
            if( empty_ok )
                return "";

            throw new HexParseException( "empty hex string" );
        }

        // make sure there's nothing but hex chars here
        if( !Regex.IsMatch( result,"^[a-fA-F0-9]+$" ) )
            throw new HexParseException( "non-hex characters found in '"+hex+"'" );

        // zero-pad the front of the string if requested
        if( pair && ( result.Length % 2 !=0 ) )
        {
            result="0"+result;
        }

        return result;
    }


    /// <summary>
    /// remove empty space and separators from the given hex string, without zero-padding.
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static string Normalize_Hex( string hex )
    {
        return Normalize_Hex( hex,pair:false,empty_ok:false );
    }


    /// <summary>
    /// parse the given string into a single byte.  Can handle embedded 0x, commas, etc.
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static byte Parse_Hex_Byte( string hex )
    {
        byte[] array=BitUtils.Parse_Hex_Bytes( hex,false,false );

        // Parsing pads odd-length input, so "1" is accepted and "123" is rejected as two bytes.
        if( array.Length!=1 )
            throw new HexParseException( "too many bytes specified; only looking for one" );

        return array[0];
    }


    /// <summary>
    /// proxy..
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static byte To_Byte( string hex )
    {
        return Parse_Hex_Byte( hex );
    }


    #region SPEEDO -> Format*/Analyze* methods

    public static string Format_Hex( HexFormat format,params byte[] bytes )
    {
        return Format_Hex( format,bytes.Length,bytes );
    }


    public static string Format_Hex( HexFormat format,int length,params byte[] bytes )
    {
        // Length 0 gives end_i of -1, so nothing is printed unless bytes is empty, in which case
        // "<empty>" is returned.
        return Format_Hex( format,0,length-1,bytes );
    }


    public static string Format_Hex( HexFormat format,int start_i,int end_i,params byte[] bytes )
    {
        // Null or empty input returns "<empty>" and not an empty string. Normalize_Hex treats that
        // string as empty.
        if( bytes==null || bytes.Length==0 )
            return EMPTY;

        TIStringBuilder result=new TIStringBuilder();

        if( format==HexFormat.CoderUpper )
            result.Append( "0x" );

        int line_len=0;

        // The width of the index column comes from the digit count of end_i. For example,
        // end_i=255 gives 3. The width is at least 1, so a single byte (end_i=0) gets one too.
        if( format==HexFormat.MultiLine )
            line_len=1+(int)Math.Floor( Math.Log10( Math.Max( end_i,1 ) ) );

        for( int byte_i=start_i;byte_i <= end_i;byte_i++ )
        {
            if( format==HexFormat.MultiLine )
                result.Append( "{,"+line_len+"} ",byte_i );

            if( format==HexFormat.CoderDashUpper )
                result.Append( "0x" );

            if( format==HexFormat.ASCIIDump )
                result.Append( ASCII_Dump( bytes[byte_i] ) );
            else
                result.Append( bytes[byte_i].ToString( "X2" ) );

            if( ( format==HexFormat.DashUpper || format==HexFormat.CoderDashUpper ) && byte_i!=end_i )
                result.Append( "-" );

            if( format==HexFormat.MultiLine && byte_i!=end_i )
                result.Append( NewLine );
        }

        return result.ToString();
    }

    public static string Format_Hex( params byte[] bytes )
    {
        return Format_Hex( HexFormat.CoderUpper,bytes );
    }


    public static string Format_Hex( int length,params byte[] bytes )
    {
        return Format_Hex( HexFormat.CoderUpper,length,bytes );
    }


    public static string Format_Hex( int start_i,int end_i,params byte[] bytes )
    {
        return Format_Hex( HexFormat.CoderUpper,start_i,end_i,bytes );
    }
    #endregion
    #endregion



    #region Conversion routines

    public static UInt64 To_UInt64( params byte[] bytes )
    {
        // Input is big-endian and can be shorter than 8 bytes, in which case it is left-padded
        // with zeros. Null or empty input returns 0.
        byte[] reversed=Validate_And_Reverse_For_Bitconverter( 8,bytes );

        if( reversed==null )
            return 0;

        return ToUInt64( reversed,0 );
    }

    /// <summary>
    /// parse the hex string input into a unit64
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static UInt64 To_UInt64( string hex )
    {
        return To_UInt64( Parse_Hex_Bytes( hex,false,false ) );
    }

    /// <summary>
    /// Convert a little-endian array of bytes into a 32-bit unsigned int
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static uint To_UInt32( params byte[] bytes )
    {
        byte[] reversed=Validate_And_Reverse_For_Bitconverter( 4,bytes );

        if( reversed==null )
            return 0;

        return ToUInt32( reversed,0 );
    }


    public static uint To_UInt32( byte[] bytes,int start_i )
    {
        return To_UInt32( Extract( bytes,start_i,start_i+3 ) );
    }


    /// <summary>
    /// parse the hex string input into a uint32
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static uint To_UInt32( string hex )
    {
        return To_UInt32( Parse_Hex_Bytes( hex,false,false ) );
    }


    /// <summary>
    /// Convert a little-endian array of bytes into a 16-bit unsigned int
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static ushort To_UInt16( params byte[] bytes )
    {
        byte[] reversed=Validate_And_Reverse_For_Bitconverter( 2,bytes );

        if( reversed==null )
            return 0;

        return ToUInt16( reversed,0 );
    }


    public static ushort To_UInt16( byte[] bytes,int start_i )
    {
        return To_UInt16( Extract( bytes,start_i,start_i+1 ) );
    }


    public static ushort To_UInt16( byte hi_byte, byte lo_byte )
    {
        // BitConverter reads in machine order, so the low byte is put first. This assumes a
        // little-endian host.
        return ToUInt16( new byte[] { lo_byte, hi_byte },0 );
    }


    /// <summary>
    /// parse the hex string input into a uint16
    /// </summary>
    /// <param name="hex"></param>
    /// <returns></returns>
    public static ushort To_UInt16( string hex )
    {
        return To_UInt16( Parse_Hex_Bytes( hex,false,false ) );
    }


    public static sbyte To_Int8( byte a_byte )
    {
        return (sbyte)a_byte;
    }


    public static Int16 To_Int16( byte hi_byte, byte lo_byte )
    {
        return BitConverter.ToInt16( new byte[] { lo_byte, hi_byte }, 0 );
    }


    public static Int16 To_Int16( byte[] hi_lo_bytes )
    {
        return To_Int16( hi_lo_bytes[0],hi_lo_bytes[1] );
    }


    public static Int16 To_Int16( byte[] hi_lo_bytes,int start_i )
    {
        return To_Int16(hi_lo_bytes[start_i],hi_lo_bytes[start_i+1]);
    }

    public static Int16 To_Int16( string hex )
    {
        // A single byte is the low byte.
        byte[] bytes=Parse_Hex_Bytes( hex,false,false );
        return bytes.Length==1 ? To_Int16( 0,bytes[0] ) : To_Int16( bytes );
    }


    #region "stuffing" ints back into hex bytes
    /// <summary>
    /// Convert the given SBYTE int into the suitable hex byte representation
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte From_Int8( sbyte value )
    {
        return (byte)value;
    }


    public static byte[] From_Int16( Int16 value )
    {
        // in little endian...
        byte[] result=GetBytes( value );

        // return it big-endian!
        return new byte[] { result[1], result[0] };
    }


    public static byte[] From_UInt16(ushort value)
    {
        // in little endian...
        byte[] result=GetBytes(value);

        // return it big-endian!
        return new byte[] { result[1], result[0] };
    }


    /// <summary>
    /// convert a 32-bit int from it's int representation to it's hex equivalent
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] From_Int32( Int32 value )
    {
        byte[] result=GetBytes( value );

        return new byte[] { result[3], result[2], result[1], result[0] };
    }


    /// <summary>
    /// convert a 32-bit int from it's uint32 representation to it's hex equivalent
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] From_UInt32( UInt32 value )
    {
        byte[] result=GetBytes( value );

        return new byte[] { result[3], result[2], result[1], result[0] };
    }


    /// <summary>
    /// convert an int64 into it's hex representation (big-endian).
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] From_Int64( Int64 value )
    {
        byte[] result=GetBytes( value );

        return new byte[] { result[7],result[6],result[5],result[4],result[3],result[2],result[1],result[0] };
    }


    /// <summary>
    /// convert an int64 into it's hex representation (big-endian).
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static byte[] From_UInt64( UInt64 value )
    {
        byte[] result=GetBytes( value );

        return new byte[] { result[7],result[6],result[5],result[4],result[3],result[2],result[1],result[0] };
    }
    #endregion


    public static Int32 To_Int32( string hex )
    {
        return To_Int32( Parse_Hex_Bytes( hex,false,false ) );
    }


    public static Int32 To_Int32( byte[] hi_lo_bytes )
    {
        byte[] converted=Validate_And_Reverse_For_Bitconverter( 4,hi_lo_bytes );

        // Unlike the unsigned versions, null or empty input is not turned into 0 here and is
        // passed on to BitConverter.
        return ToInt32( converted,0 );
    }


    public static Int32 To_Int32( byte[] hi_lo_bytes,int start_i )
    {
        byte[] converted=Extract( hi_lo_bytes,start_i,start_i+3 );

        return To_Int32( converted );
    }


    public static long To_Int64( byte[] hi_lo_bytes )
    {
        byte[] converted=Validate_And_Reverse_For_Bitconverter( 8,hi_lo_bytes );

        return ToInt64( converted,0 );
    }


    public static long To_Int64( byte[] hi_lo_bytes,int start_i )
    {
        byte[] converted=Extract( hi_lo_bytes,start_i,start_i+7 );

        return To_Int64( converted );
    }
    #endregion



    /// <summary>
    /// does the given value in the given enum or flag set have the given flag bit set? This method works
    /// for flags that have a 1, 2²,2⁴, etc bit set. It does not work for sequential or binary enumerations.
    /// </summary>
    /// <param name="flags_value"></param>
    /// <param name="flag_bit"></param>
    /// <returns></returns>
    public static bool Is_Flag_Set( object flags_value,object flag_bit )
    {
        try
        {
            // Unboxing needs the exact type, so a boxed enum value fails both casts and ends up in
            // the final throw.
            return ( (byte)flags_value & (byte)flag_bit )==(byte)flag_bit;
        }
        catch
        {
            try
            {
                return ( (int)flags_value & (int)flag_bit )==(int)flag_bit;
            }
            catch
            {
                throw new Exception( "your enum must use a byte or int as it's low-level type for this method to work" );
            }
        }
    }


    public static bool Is_Flag_Set<T>( object flags_value,object flag_bit )
    {
        if( typeof(T)==typeof(int) )
            return ( (int)flags_value & (int)flag_bit )==(int)flag_bit;
        else if( typeof(T)==typeof(byte) )
            return ( (byte)flags_value & (byte)flag_bit )==(byte)flag_bit;
        else
            throw new Exception( "don't know how to compare type "+typeof(T).ToString() );
    }


    public static bool Is_Bit_Set( byte value,int bit_index )
    {
        return ( value & Gen_Mask( bit_index ) ) > 0;
    }


    /// <summary>
    /// is the given bit in the given block set?
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="bit_index"></param>
    /// <returns></returns>
    public static bool Is_Bit_Set( byte[] bytes,int bit_index )
    {
        // bit_index is 0-based, so add 1
        if( (bytes.Length*8) < (bit_index+1) )
            return false;

        return To_Boolean( Extract_From_Block( bytes,bit_index ) );
    }


    /// <summary>
    /// is the nth bit from the right set in the given int64?
    /// </summary>
    /// <param name="uint64"></param>
    /// <param name="bit_index"></param>
    /// <returns></returns>
    public static bool Is_Bit_Set( UInt64 uint64,int bit_index )
    {
        // The value is converted to big-endian first, so bit_index 0 is the least significant bit
        // of the value.
        return Is_Bit_Set( From_UInt64( uint64 ),bit_index );
    }


    #region various utilitly transform methods

    /// <summary>
    /// reverse the order of the bytes
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static byte[] Reverse( byte[] bytes )
    {
        if( bytes==null )
            return bytes;

        byte[] result=new byte[bytes.Length];

        // minus-minus trick
        for( int index=bytes.Length,i=0;i < bytes.Length;i++ )
            result[--index]=bytes[i];

        return result;
    }


    /// <summary>
    /// get a set of bytes that are definitely not equal to the input.  most likely uses for this are
    /// for test methods
    /// </summary>
    /// <param name="start_byte">offset to start trying to make replacement bytes</param>
    /// <param name="orig_bytes"></param>
    /// <returns></returns>
    public static byte[] Different_Bytes( byte start_byte,int num_bytes_to_return,params byte[] orig_bytes )
    {
        byte[] result=new byte[num_bytes_to_return];

        byte start_byte_to_try=start_byte;

        for( int _i=0;_i < num_bytes_to_return;_i++ )
        {
            bool got_one=false;

            // Candidates are tried upward from where the last match was found, so the returned
            // bytes are strictly increasing and all differ from orig_bytes.
            for( int byte_to_try=start_byte_to_try;byte_to_try <= 255;byte_to_try++ )
            {
                bool byte_matches=false;

                // prettier than a 2-dimensional for loop
                foreach( byte byte_to_cmp in orig_bytes )
                {
                    if( byte_to_cmp==byte_to_try )
                    {
                        byte_matches=true;
                        break;
                    }
                }

                if( !byte_matches )
                {
                    // there's always an edge case
                    if( num_bytes_to_return > 0 && _i!=(num_bytes_to_return-1) && byte_to_try==255 )
                        throw new Exception( "was not able to generate a differing byte array for input" );

                    // if we succeed, the start byte to try for the next successive byte should be the one we just found
                    start_byte_to_try=(byte)( byte_to_try+1 );

                    got_one=true;
                    result[_i]=(byte)byte_to_try;
                    break;
                }

            }

            // we couldn't find bytes that don't match
            if( !got_one )
                throw new Exception( "was not able to generate a differing byte array for input" );
        }

        return result;
    }


    public static byte[] Different_Bytes( params byte[] bytes )
    {
        return Different_Bytes( (byte)0,bytes.Length,bytes );
    }


    /// <summary>
    /// calc the SMBus CRC-8 for the given block of bytes
    /// </summary>
    /// <param name="data"></param>
    /// <param name="len"></param>
    /// <returns></returns>
    public static byte SMBus_CRC8( IList<byte> data,int len )
    {
        SMBusCRC8Calculator result=new SMBusCRC8Calculator();

        result.Crc( data,0,len );

        return result.Value;
    }


    public static byte SMBus_CRC8( IList<byte> bytes )
    {
        return SMBus_CRC8( bytes,bytes.Count );
    }



    /// <summary>
    /// dump the bytes in an ascii format; only printable chars are printed, all others are '.'-ed.
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static string ASCII_Dump( params byte[] data )
    {
        TIStringBuilder result=new TIStringBuilder();

        for( int data_i=0;data_i < data.Length;data_i++ )
        {
            if( data[data_i]>=32 && data[data_i]<=126 )
            {
                result.Append( System.Text.Encoding.ASCII.GetString( data,data_i,1 ) );
            }
            else
                result.Append( "." );
        }


        return result.ToString();
    }
    #endregion


    #region private
    /// <summary>
    /// verify the values we pass into the byte extract/insert methods
    /// </summary>
    /// <param name="hi_bit_index"></param>
    /// <param name="lo_bit_index"></param>
    private static void Verify_Byte_Extract_Args( int hi_bit_index,int lo_bit_index )
    {
        if( hi_bit_index < lo_bit_index )
            throw new Exception( "hi_bit_index must be > lo_bit_index" );

        if( hi_bit_index > 7 || hi_bit_index < 0 )
            throw new Exception( "hi_bit_index is out of range" );

        if( lo_bit_index > 7 || lo_bit_index < 0 )
            throw new Exception( "lo_bit_index is out of range" );
    }


    private static void Verify_Bytes_Extract_Args( int length,int start_byte_index,int end_byte_index )
    {
        if( start_byte_index > end_byte_index )
            throw new Exception( "start_byte_index must be > end_byte_index" );

        if( start_byte_index < 0 || start_byte_index >= length )
            throw new Exception( "start_byte_index is out of range" );

        if( end_byte_index < 0 || end_byte_index >= length )
            throw new Exception( "end_byte_index is out of range" );
    }


    private static void Verify_Block_Bit_Indecies( byte[] bytes,int hi_bit_index,int lo_bit_index)
    {
        // bit index is 0-based
        int high_bit_allowed=( bytes.Length*8 )-1;

        if( hi_bit_index > high_bit_allowed )
            throw new Exception( "hi_bit_index can not be greater than "+high_bit_allowed.ToString()+" for a "+bytes.Length+" byte block" );

        if( hi_bit_index < 0 )
            throw new Exception( "hi_bit_index can not be negative" );

        if( lo_bit_index > hi_bit_index )
            throw new Exception( "lo_bit_index can not be greater than hi_bit_index" );
    }


    private static void Do_Insert( ref byte value, byte to_add, int hi_bit_index, int lo_bit_index )
    {
        // shift the bits over to the offset
        to_add<<=lo_bit_index;

        byte mask=Gen_Mask( hi_bit_index,lo_bit_index );

        // clear out the requested bits
        byte clear_plane=(byte)( to_add | ( ~mask ) );

        // clear out the bits
        value=(byte)( ( value | mask ) & clear_plane );
    }


    /// <summary>
    /// VALIDATE_AND_REVERSE
    /// <para />
    /// 
    /// some calls to bitconverter want them in little-endian format and will barf and let you know
    /// that the passed array length needs to match the size of the value parameter that you're trying
    /// to convert to.  This is kind of a pain, so make it easy for the user and do it automatically
    /// </summary>
    /// <param name="max_num_bytes"></param>
    /// <param name="bytes"></param>
    /// <returns></returns>
    private static byte[] Validate_And_Reverse_For_Bitconverter( int max_num_bytes,params byte[] bytes )
    {
        if( bytes==null || bytes.Length==0 )
            return null;

        if( bytes.Length>max_num_bytes )
            throw new TIException( "can only handle up to {} bytes; you passed {}",max_num_bytes,bytes.Length.ToString() );

        byte[] converted;

        if( bytes.Length < max_num_bytes )
        {
            converted=new byte[max_num_bytes];
            // A short input is right-aligned, so its leading bytes become the zero-padded high
            // bytes.
            bytes.CopyTo( converted,max_num_bytes-bytes.Length );
            bytes=converted;
        }

        // The result is always 8 bytes long. The 2- and 4-byte readers only look at the leading
        // bytes, which hold the reversed value.
        byte[] result=new byte[8];

        for( int i=0,_i=max_num_bytes-1;i < max_num_bytes;i++ )
            result[_i--]=bytes[i];

        return result;
    }
    #endregion
}
}
