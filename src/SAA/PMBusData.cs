using System;
using System.Xml.Serialization;
using EVTARIX.Misc;
using System.Runtime.InteropServices;

namespace EVTARIX.SAA
{
    /// <summary>
    /// A base class for datatypes that may be packed into a PMBus block.
    /// </summary>
    [Serializable, 
    Guid("6CFB8D18-0308-4c8a-AFD3-300939EEB507"), 
    ComVisible(true)]
    public abstract class PMBusData
    {
        /// <summary>
        /// Lets each data type format itself in a chosen hex style.
        /// </summary>
        public abstract string ToString(EVTARIX.Misc.HexFormat hex_format);
    }

    /// <summary>
    /// Represents a single hardware byte on the bus.
    /// </summary>
    [Serializable]
    public class PMBusByte : PMBusData, IEquatable<PMBusByte>
    {

        /// <summary>
        /// Sets or gets the PMBusBlock's value as a string. Parsed and 
        /// formatted according to BitUtils.Parse_Hex_Bytes and 
        /// BitUtils.Format_Hex.
        /// </summary>
        [XmlAttribute]
        public string Hex
        {
            get { return this.ToString(); }
            // Parses a single byte; the parser decides what happens with bad or overlong input.
            set { this.Byte = BitUtils.Parse_Hex_Byte(value); }
        }

        /// <summary>
        /// Stores the actual byte.
        /// </summary>
        [XmlIgnore]
        public byte Byte = 0;

        public PMBusByte()
            : base()
        {
        }

        public PMBusByte(byte value): this()
        {
            this.Byte = value;
        }

        public PMBusByte(string hex) : this()
        {
            Hex = hex;
        }

        public sbyte To_Int8()
        {
            // Reinterprets the bits, so 0xFF becomes -1.
            return (sbyte)this.Byte;
        }

        #region Equatability
        public override bool Equals(object obj)
        {
            return _Equals(this, obj as PMBusByte);
        }

        public bool Equals(PMBusByte other)
        {
            return _Equals(this, other);
        }
                
        protected static bool _Equals(PMBusByte a, PMBusByte b)
        {
            // Two nulls are equal, and a null never equals a non-null.
            if (object.Equals(a, null) && object.Equals(b, null)) return true;
            if (object.Equals(a, null) || object.Equals(b, null)) return false;
            // Equality compares hash codes, which for a byte is the byte value itself, so this is
            // exact.
            return (a.GetHashCode() == b.GetHashCode());
        }

        public static bool operator ==(PMBusByte a, PMBusByte b)
        {
            return _Equals(a, b);
        }
        public static bool operator !=(PMBusByte a, PMBusByte b)
        {
            return !_Equals(a, b);
        }

        public override int GetHashCode()
        {
            return Byte.GetHashCode();
        }

        #endregion
        
        #region Conversion / Formatting

        /// <summary>
        /// comprehensive string representation of a PMBusByte.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToString(HexFormat.CoderUpper);
        }

        public override string ToString(EVTARIX.Misc.HexFormat hex_format)
        {
            return EVTARIX.Misc.BitUtils.Format_Hex(hex_format, this.Byte);
        }

        #endregion
    }

    /// <summary>
    /// Represents a continuous sequence of hardware bytes on the bus.
    /// Generally this is of known length and all bytes in the block should 
    /// be sent or read in order during any one transaction. Derived types may 
    /// have additional restrictions such as overall length.
    /// </summary>
    [Serializable]
    public class PMBusBlock : PMBusData, IEquatable<PMBusBlock>, ICloneable, IBlock
    {
        /// <summary>
        /// Implements this[int i].
        /// </summary>
        internal byte[] _Bytes;

        /// <summary>
        /// Internal array of bytes.
        /// </summary>
        [XmlIgnore]
        public byte[] Bytes
        {
            // Returns and stores the array itself, not a copy, so outside changes show up in the
            // block.
            get { return _Bytes; }
            set { _Bytes = value; }
        }

        /// <summary>
        /// Sets or gets the PMBusBlock's value as a string. Parsed and 
        /// formatted according to BitUtils.Parse_Hex_Bytes and 
        /// BitUtils.Format_Hex.
        /// </summary>
        [XmlAttribute]
        public string Hex
        {
            get { return this.ToString(); }
            // The flags given here differ from those in PMBusWord's string constructor (true,false
            // versus false,false).
            set { this.Bytes = BitUtils.Parse_Hex_Bytes(value, true, false); }
        }

        /// <summary>
        /// Array-like access of the bytes. Simply indexes into the member byte array.
        /// </summary>
        /// <param name="i">index</param>
        /// <returns>byte</returns>
        public byte this[int i]
        {
            get { return this.Bytes[i]; }
            set { this.Bytes[i] = value; }
        }

        /// <summary>
        /// Array-based access for the block value. Calls BitUtils.Extract.
        /// </summary>
        /// <param name="start_byte_index"></param>
        /// <param name="end_byte_index"></param>
        /// <returns></returns>
        public byte[] Extract(int start_byte_index, int end_byte_index)
        {
            return BitUtils.Extract(Bytes, start_byte_index, end_byte_index);
        }

        /// <summary>
        /// Array-based access for setting the block value. Calls BitUtils.Insert.
        /// </summary>
        /// <param name="destination_index"></param>
        /// <param name="source_bytes"></param>
        public void Insert(int destination_index, byte[] source_bytes)
        {
            BitUtils.Insert(Bytes, destination_index, source_bytes);
        }

        public PMBusBlock()
            : base()
        {
        }

        public PMBusBlock(params byte[] bytes)
            : this()
        {
            Bytes = bytes;
        }

        public PMBusBlock(ushort uint16)
            : this()
        {
            Bytes = BitUtils.From_UInt16(uint16);
        }


        public PMBusBlock(uint uint32)
            : this()
        {
            Bytes = BitUtils.From_UInt32(uint32);
        }

        public PMBusBlock(ulong uint64)
            : this()
        {
            Bytes = BitUtils.From_UInt64(uint64);
        }


        public PMBusBlock(int length, params byte[] bytes)
            : this(length)
        {
            // Copies min(length, bytes.Length) bytes and leaves the rest zero. For example, length
            // 4 with {1,2} gives {1,2,0,0}, and length 1 with {1,2} gives {1}.
            for (int i = (length > bytes.Length ? bytes.Length - 1 : length - 1), j = 0; j <= i; j++)
            {
                Bytes[j] = bytes[j];
            }
        }

        /// <summary>
        /// Does not chain to the base constructor chain, but it sets Bytes through Hex.
        /// </summary>
        public PMBusBlock(string hex_string)
        {
            Hex = hex_string;
        }

        public PMBusBlock(int length)
        {
            Bytes = new byte[length];
        }



        /// <summary>
        /// Number of bytes in the block.
        /// </summary>
        public int Length
        {
            // Throws if Bytes is null, as it is after the parameterless constructor.
            get { return Bytes.Length; }
        }

        #region Equatability

        public override bool Equals(object obj)
        {
            return _Equals(this, obj as PMBusBlock);
        }

        public bool Equals(PMBusBlock other)
        {
            return _Equals(this, other);
        }

        public bool Equals(IBlock other)
        {
            // A cast that throws when other is an IBlock that is not a PMBusBlock.
            return Equals((PMBusBlock)other);
        }

        public override int GetHashCode()
        {
            // Hashes the hex text, so blocks with the same formatted text count as equal.
            return this.ToString().GetHashCode();
        }

        protected static bool _Equals(PMBusBlock a, PMBusBlock b)
        {
            if (object.Equals(a, null) && object.Equals(b, null)) return true;
            if (object.Equals(a, null) || object.Equals(b, null)) return false;
            // Equality compares the hex strings themselves.
            return (a.ToString() == b.ToString());
        }
        public static bool operator ==(PMBusBlock a, PMBusBlock b)
        {
            return _Equals(a, b);
        }
        public static bool operator !=(PMBusBlock a, PMBusBlock b)
        {
            return !_Equals(a, b);
        }
        #endregion
                
        #region Conversion / Formatting

        /// <summary>
        /// comprehensive string representation of a PMBusBlock.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return BitUtils.Format_Hex(Bytes);
        }

        public override string ToString(EVTARIX.Misc.HexFormat hex_format)
        {
            return EVTARIX.Misc.BitUtils.Format_Hex(hex_format, Bytes);
        }

        /// <summary>
        /// Returns the block value as a ushort.
        /// </summary>
        /// <returns></returns>
        public ushort To_Uint16()
        {
            return BitUtils.To_UInt16(Bytes);
        }

        /// <summary>
        /// Returns the block value as a short.
        /// </summary>
        /// <returns></returns>
        public Int16 To_Int16()
        {
            return BitUtils.To_Int16(Bytes);
        }

        public uint To_Uint32()
        {
            return BitUtils.To_UInt32(Bytes);
        }

        public UInt64 To_Uint64()
        {
            return BitUtils.To_UInt64(Bytes);
        }

        public Int32 To_Int32()
        {
            return BitUtils.To_Int32(Bytes);
        }

        public bool Is_All(byte a_byte)
        {
            // An empty block is never "all" of any byte.
            if (this.Length == 0) return false;

            foreach (byte a in this.Bytes) if (a_byte != a) return false;            

            return true;
        }

        #endregion

        object ICloneable.Clone()
        {
            return Clone();
        }

        IBlock IBlock.Clone()
        {
            return Clone();
        }

        public PMBusBlock Clone()
        {
            // A shallow array clone is enough, because the elements are bytes.
            return new PMBusBlock((byte[])this.Bytes.Clone());
        }
    }

    /// <summary>
    /// Represents a two-byte PMBus block. Generally interpretted as a word.
    /// </summary>
    [Serializable()]
    public class PMBusWord : PMBusBlock, ICloneable, IWord
    {
        /// <summary>
        /// PMBusWords have 2 contiguous bytes. Alias for this.Bytes[0].
        /// </summary>
        [XmlIgnore]
        public byte Hi_Byte
        {
            // Index 0 is the high byte, so the word is stored high byte first.
            get { return this.Bytes[0]; }
            set { this.Bytes[0] = value; }
        }

        /// <summary>
        /// PMBusWords have 2 contiguous bytes. Alias for this.Bytes[1].
        /// </summary>
        [XmlIgnore]
        public byte Lo_Byte
        {
            get { return this.Bytes[1]; }
            set { this.Bytes[1] = value; }
        }

        /// <summary>
        /// ctor.
        /// </summary>
        public PMBusWord()
            : this(true)
        {
        }

        public PMBusWord(bool preallocate)
            : base()
        {
            // With preallocate false, Bytes stays null until the caller assigns it.
            if (preallocate) this.Bytes = new byte[2];
        }

        /// <summary>
        /// Copy-enabled setter for byte array.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="copy"></param>
        public PMBusWord(byte[] bytes, bool copy) : this(false)
        {
            // Without copy, the word shares the caller's array, so later edits on either side show
            // in both.
            if (copy) this.Bytes = (byte[])bytes.Clone();
            else this.Bytes = bytes;            
        }

        public PMBusWord(byte[] bytes) : this(bytes, true)
        {
        }
        /// <summary>
        /// hi-lo byte array setter.
        /// </summary>
        /// <param name="hi_byte"></param>
        /// <param name="lo_byte"></param>
        public PMBusWord(byte hi_byte, byte lo_byte)
            : this()
        {
            this.Hi_Byte = hi_byte;
            this.Lo_Byte = lo_byte;
        }

        /// <summary>
        /// uint16 setter.
        /// </summary>
        /// <param name="uint16"></param>
        public PMBusWord(ushort uint16) : this()
        {
            this.Bytes = BitUtils.From_UInt16(uint16);
        }

        /// <summary>
        /// hex string setter.
        /// </summary>
        /// <param name="hex"></param>
        public PMBusWord(string hex) : this()
        {
            this.Bytes = BitUtils.Parse_Hex_Bytes(hex, false, false);
            // The parsed text must give exactly two bytes, or a HexParseException is thrown.
            if (this.Bytes.Length != 2)
                throw new HexParseException("hex string {} did not have exactly 2 bytes", hex);
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }
        IWord IWord.Clone()
        {
            return Clone();
        }

        public new PMBusWord Clone()
        {
            return new PMBusWord(this.Bytes, true);
        }

        #endregion
        #region IEquatable<IWord> Members

        public bool Equals(IWord other)
        {
            // A cast that throws when other is an IWord that is not a PMBusWord.
            return _Equals(this, (PMBusWord)other);
        }

        #endregion
    }

}
