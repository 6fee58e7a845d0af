using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// An instance of one word (used by SMBus read word/write word commands)
    /// </summary>
    [ComVisible(true)]
    [Guid("E6825DB1-6BA9-440b-A29D-C830CB3CCEDE")]
    public interface IWord {
        /// <summary>
        /// Get/set bytes
        /// </summary>
        byte[] Bytes { get; set;}
        /// <summary>
        /// Extracts a range of bytes
        /// </summary>
        byte[] Extract(int start_byte_index, int end_byte_index);
        /// <summary>
        /// Get/set data via a hex string
        /// </summary>
        string Hex { get; set;}
        /// <summary>
        /// Insert bytes at this destination index
        /// </summary>
        void Insert(int destination_index, byte[] source_bytes);
        /// <summary>
        /// Returns true if all bytes are equal to a_byte
        /// </summary>
        bool Is_All(byte a_byte);
        /// <summary>
        /// Returns the number of bytes in this instance
        /// </summary>
        int Length { get;}
        /// <summary>
        /// Convert to Int16
        /// </summary>
        short To_Int16();
        /// <summary>
        /// Convert to Int32
        /// </summary>
        int To_Int32();
        /// <summary>
        /// Convert to Uint16
        /// </summary>
        UInt16 To_Uint16();
        /// <summary>
        /// Convert to Uint32
        /// </summary>
        UInt32 To_Uint32();
        /// <summary>
        /// Convert to Uint64
        /// </summary>
        UInt64 To_Uint64();
        /// <summary>
        /// Returns a string representation
        /// </summary>
        string ToString();
        /// <summary>
        /// Returns a string represenation with a specified hex format
        /// </summary>
        string ToString(EVTARIX.Misc.HexFormat hex_format);
        /// <summary>
        /// Returns a clone of this object
        /// </summary>
        IWord Clone();
        /// <summary>
        /// Returns true if this object is equal to another word of bytes
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Word")]
        bool Equals(IWord other);
        /// <summary>
        /// Get/set HI byte
        /// </summary>
        byte Hi_Byte { get; set;}
        /// <summary>
        /// Get/set LO byte
        /// </summary>
        byte Lo_Byte { get; set;}
    } //endinterface IWord
}
