/*
 * Gives byte-offset access over stores of 16-bit units, and typed views over fixed-size records.
 * StringNibbleReader, StringBuilderNibbleAccess and WordArrayNibbleAccess map byte offset n onto
 * unit n / 2, with even and odd offsets taking separate paths through Module helpers. The two
 * writable ones change a single byte by reading its neighbour in the same unit and storing both
 * bytes back. Record3 (72 bytes) and Header (56 bytes) read and write fields at fixed offsets from
 * a BufferPointer, building a new cursor for each access. The remaining structs each wrap one
 * inner object and convert between it and a BufferPointer.
 */
using System.Text;

namespace Storage
{
    /// <summary>
    /// Reads a string as a run of bytes, two to each char; only read methods are given, and the
    /// string stays in the field text.
    /// </summary>
    internal class StringNibbleReader: ByteSource
    {
        public string text;
        public StringNibbleReader(string value)
        {
            text = value;
        }
        /// <summary>
        /// Byte n sits in char n / 2; an even n goes through Module.mb and an odd n through
        /// Module.mc, so bytes 4 and 5 both come from char 2.
        /// </summary>
        public override byte ReadU8(int value)
        {
            byte result;
            if (value % 2 == 0)
            {
                result = Module.mb(text[value / 2]);
            }
            else
            {
                result = Module.mc(text[value / 2]);
            }
            return result;
        }
        public override ushort ReadU16(int value)
        {
            ushort result;
            if (value % 2 == 0)
            {
                // At an even offset the two bytes are exactly one char, which is returned as it
                // stands.
                result = text[value / 2];
            }
            else
            {
                // At an odd offset the value straddles two chars: for offset 3, byte 3 comes from
                // char 1 and byte 4 from char 2, and both go to Module.md.
                byte low = ReadU8(value);
                byte high = ReadU8(value + 1);
                result = Module.md(low, high);
            }
            return result;
        }
        public override uint ReadU32(int value)
        {
            uint result;
            if (value % 2 == 0)
            {
                // An even offset spans two whole chars, n / 2 and the one after it, which are
                // passed to Module.ml.
                result = Module.ml(text[value / 2], text[value / 2 + 1]);
            }
            else
            {
                // An odd offset spans parts of three chars: for 5 it takes byte 5 from char 2, all
                // of char 3 for bytes 6 and 7, and byte 8 from char 4.
                result = Module.mm(ReadU8(value), text[(value + 1) / 2], ReadU8(value + 3));
            }
            return result;
        }
        public override ulong ReadU64(int value)
        {
            int num;
            ulong result;
            if (value % 2 == 0)
            {
                num = value / 2;
                // Four whole chars from n / 2 onward make the eight bytes at an even offset.
                result = Module.nc(text[num], text[num + 1], text[num + 2], text[num + 3]);
            }
            else
            {
                // At an odd offset (n + 1) / 2 is the first whole char: for 5 that is char 3, with
                // chars 3 to 5 holding bytes 6 to 11, and bytes 5 and 12 are read singly.
                int num2 = (value + 1) / 2;
                result = Module.nd(ReadU8(value), text[num2], text[num2 + 1], text[num2 + 2], ReadU8(value + 7));
            }
            return result;
        }
    }
    /// <summary>
    /// Gives the same byte view over a StringBuilder and adds writes, which change the builder's
    /// chars in place.
    /// </summary>
    internal class StringBuilderNibbleAccess: WritableByteSource
    {
        public StringBuilder builder;
        public StringBuilderNibbleAccess(StringBuilder value)
        {
            builder = value;
        }
        /// <summary>
        /// Reads come straight from the builder's current chars, so a byte written through WriteU8
        /// is seen by the next read.
        /// </summary>
        public override byte ReadU8(int value)
        {
            byte result;
            if (value % 2 == 0)
            {
                result = Module.mb(builder[value / 2]);
            }
            else
            {
                result = Module.mc(builder[value / 2]);
            }
            return result;
        }
        /// <summary>
        /// A byte shares its char with a neighbour, so the neighbour is read back first: an even
        /// offset keeps byte n + 1 and an odd offset keeps byte n - 1, and in both cases Module.md
        /// gets the even-offset byte first and the odd-offset byte second.
        /// </summary>
        public override void WriteU8(int value, byte byteValue)
        {
            byte high;
            byte low;
            if (value % 2 == 0)
            {
                high = ReadU8(value + 1);
                low = byteValue;
            }
            else
            {
                high = byteValue;
                low = ReadU8(value - 1);
            }
            builder[value / 2] = (char)Module.md(low, high);
        }
        public override ushort ReadU16(int value)
        {
            ushort result;
            if (value % 2 == 0)
            {
                // Nothing is checked against the builder's Length; the StringBuilder indexer
                // throws for a char index out of range, such as the one for offset 2 × Length.
                result = builder[value / 2];
            }
            else
            {
                byte low = ReadU8(value);
                byte high = ReadU8(value + 1);
                result = Module.md(low, high);
            }
            return result;
        }
        public override void WriteU16(int value, ushort shortValue)
        {
            if (value % 2 == 0)
            {
                // An even offset fills exactly one char.
                builder[value / 2] = (char)shortValue;
            }
            else
            {
                // At an odd offset the value is split by Module.mb and Module.mc and written as
                // two single bytes into two chars, each keeping its other byte; offset 3 changes
                // chars 1 and 2.
                byte byteValue = Module.mc(shortValue);
                byte byteValue2 = Module.mb(shortValue);
                WriteU8(value, byteValue2);
                WriteU8(value + 1, byteValue);
            }
        }
        public override uint ReadU32(int value)
        {
            uint result;
            if (value % 2 == 0)
            {
                result = Module.ml(builder[value / 2], builder[value / 2 + 1]);
            }
            else
            {
                // (value + 1) / 2 is the char holding the two middle bytes: for 7 it is char 4,
                // between byte 7 in char 3 and byte 10 in char 5.
                result = Module.mm(ReadU8(value), builder[(value + 1) / 2], ReadU8(value + 3));
            }
            return result;
        }
        public override void WriteU32(int value, uint intValue)
        {
            if (value % 2 == 0)
            {
                // An even offset replaces chars n / 2 and n / 2 + 1 outright, from Module.mi and
                // Module.mk.
                builder[value / 2] = (char)Module.mi(intValue);
                builder[value / 2 + 1] = (char)Module.mk(intValue);
            }
            else
            {
                // An odd offset writes its first and last bytes singly and the middle char whole:
                // for 1 that is byte 1 in char 0, all of char 1, and byte 4 in char 2.
                WriteU8(value, Module.me(intValue));
                builder[(value + 1) / 2] = (char)Module.mj(intValue);
                WriteU8(value + 3, Module.mh(intValue));
            }
        }
        public override ulong ReadU64(int value)
        {
            int num;
            ulong result;
            if (value % 2 == 0)
            {
                num = value / 2;
                result = Module.nc(builder[num], builder[num + 1], builder[num + 2], builder[num + 3]);
            }
            else
            {
                int num2 = (value + 1) / 2;
                result = Module.nd(ReadU8(value), builder[num2], builder[num2 + 1], builder[num2 + 2], ReadU8(value + 7));
            }
            return result;
        }
        public override void WriteU64(int value, ulong longValue)
        {
            if (value % 2 == 0)
            {
                // Four chars from n / 2 onward take the value's parts from Module.mv, mx, mz and
                // nb, in that order.
                int num = value / 2;
                builder[num] = (char)Module.mv(longValue);
                builder[num + 1] = (char)Module.mx(longValue);
                builder[num + 2] = (char)Module.mz(longValue);
                builder[num + 3] = (char)Module.nb(longValue);
            }
            else
            {
                // At an odd offset three whole chars come between two single bytes: for 3 that is
                // byte 3 in char 1, chars 2 to 4, and byte 10 in char 5.
                int num2 = (value + 1) / 2;
                WriteU8(value, Module.mn(longValue));
                builder[num2] = (char)Module.mw(longValue);
                builder[num2 + 1] = (char)Module.my(longValue);
                builder[num2 + 2] = (char)Module.na(longValue);
                WriteU8(value + 7, Module.mu(longValue));
            }
        }
    }
    /// <summary>
    /// Wraps one ControlBlock; Convert and the constructors move between a Cell, its ControlBlock
    /// and a BufferPointer.
    /// </summary>
    internal struct Cell
    {
        private ControlBlock block;
        public Cell(BufferPointer value)
        {
            // A Cell made from a BufferPointer builds a new ControlBlock over it.
            block = new ControlBlock(value);
        }
        public Cell(ControlBlock blobUByteReference)
        {
            block = blobUByteReference;
        }
        /// <summary>
        /// Both Convert overloads that return a Cell only call the matching constructor.
        /// </summary>
        public static Cell Convert(ControlBlock value)
        {
            Cell result = new Cell(value);
            Cell result2 = result;
            return result2;
        }
        public static Cell Convert(BufferPointer value)
        {
            Cell result = new Cell(value);
            Cell result2 = result;
            return result2;
        }
        public static BufferPointer Convert(Cell value)
        {
            // The pointer comes from ControlBlock.bhp applied to the wrapped block.
            BufferPointer result = ControlBlock.bhp(value.block);
            return result;
        }
        /// <summary>
        /// GetInner, Inner and InnerOf all give back the same stored ControlBlock.
        /// </summary>
        public ControlBlock GetInner()
        {
            ControlBlock result = block;
            return result;
        }
        public ControlBlock Inner()
        {
            ControlBlock result = block;
            return result;
        }
        public static ControlBlock InnerOf(Cell value)
        {
            ControlBlock result = value.block;
            return result;
        }
    }
    /// <summary>
    /// The byte view over a ushort array, matching the StringBuilder version step for step and also
    /// exposed as an IBuffer.
    /// </summary>
    internal class WordArrayNibbleAccess: WritableByteSource, IBuffer
    {
        private ushort[] words;
        public WordArrayNibbleAccess(ushort[] shortArrayValue)
        {
            words = shortArrayValue;
        }
        public override byte ReadU8(int value)
        {
            byte result;
            if (value % 2 == 0)
            {
                // Offsets 0 to 2 × Length - 1 fall inside the array; any other offset throws from
                // the array indexer.
                result = Module.mb(words[value / 2]);
            }
            else
            {
                result = Module.mc(words[value / 2]);
            }
            return result;
        }
        public override void WriteU8(int value, byte byteValue)
        {
            byte high;
            byte low;
            if (value % 2 == 0)
            {
                high = ReadU8(value + 1);
                low = byteValue;
            }
            else
            {
                high = byteValue;
                low = ReadU8(value - 1);
            }
            // The rebuilt word replaces the old one, so a write at offset 6 changes only that byte
            // of word 3 and keeps offset 7.
            words[value / 2] = Module.md(low, high);
        }
        public override ushort ReadU16(int value)
        {
            ushort result;
            if (value % 2 == 0)
            {
                result = words[value / 2];
            }
            else
            {
                byte low = ReadU8(value);
                byte high = ReadU8(value + 1);
                result = Module.md(low, high);
            }
            return result;
        }
        public override void WriteU16(int value, ushort shortValue)
        {
            if (value % 2 == 0)
            {
                // Word-aligned writes store the value directly.
                words[value / 2] = shortValue;
            }
            else
            {
                byte byteValue = Module.mc(shortValue);
                byte byteValue2 = Module.mb(shortValue);
                // These are two single-byte writes, each a read-modify-write of its own word.
                WriteU8(value, byteValue2);
                WriteU8(value + 1, byteValue);
            }
        }
        public override uint ReadU32(int value)
        {
            uint result;
            if (value % 2 == 0)
            {
                result = Module.ml(words[value / 2], words[value / 2 + 1]);
            }
            else
            {
                result = Module.mm(ReadU8(value), words[(value + 1) / 2], ReadU8(value + 3));
            }
            return result;
        }
        public override void WriteU32(int value, uint intValue)
        {
            if (value % 2 == 0)
            {
                words[value / 2] = Module.mi(intValue);
                words[value / 2 + 1] = Module.mk(intValue);
            }
            else
            {
                // An unaligned four-byte write touches three words: the partial ones at each end
                // through WriteU8, and the whole middle word directly.
                WriteU8(value, Module.me(intValue));
                words[(value + 1) / 2] = Module.mj(intValue);
                WriteU8(value + 3, Module.mh(intValue));
            }
        }
        public override ulong ReadU64(int value)
        {
            int num;
            ulong result;
            if (value % 2 == 0)
            {
                num = value / 2;
                result = Module.nc(words[num], words[num + 1], words[num + 2], words[num + 3]);
            }
            else
            {
                int num2 = (value + 1) / 2;
                result = Module.nd(ReadU8(value), words[num2], words[num2 + 1], words[num2 + 2], ReadU8(value + 7));
            }
            return result;
        }
        public override void WriteU64(int value, ulong longValue)
        {
            if (value % 2 == 0)
            {
                int num = value / 2;
                words[num] = Module.mv(longValue);
                words[num + 1] = Module.mx(longValue);
                words[num + 2] = Module.mz(longValue);
                words[num + 3] = Module.nb(longValue);
            }
            else
            {
                int num2 = (value + 1) / 2;
                // An unaligned eight-byte write touches five words, partial at both ends and whole
                // in between.
                WriteU8(value, Module.mn(longValue));
                words[num2] = Module.mw(longValue);
                words[num2 + 1] = Module.my(longValue);
                words[num2 + 2] = Module.na(longValue);
                WriteU8(value + 7, Module.mu(longValue));
            }
        }
        /// <summary>
        /// Returns the backing array itself, so changes made through it show in later reads of this
        /// accessor, and the reverse.
        /// </summary>
        public virtual Array AsArray()
        {
            Array result = words;
            return result;
        }
    }
    /// <summary>
    /// Wraps one HeaderView in the same pattern as Cell, building a HeaderView from a BufferPointer
    /// and turning it back through HeaderView.AsCursor.
    /// </summary>
    internal struct Slice2
    {
        private HeaderView view;
        public Slice2(BufferPointer value)
        {
            view = new HeaderView(value);
        }
        public Slice2(HeaderView charPointerReference)
        {
            view = charPointerReference;
        }
        public static Slice2 Convert(HeaderView value)
        {
            Slice2 result = new Slice2(value);
            Slice2 result2 = result;
            return result2;
        }
        public static Slice2 Convert(BufferPointer value)
        {
            Slice2 result = new Slice2(value);
            Slice2 result2 = result;
            return result2;
        }
        public static BufferPointer Convert(Slice2 value)
        {
            BufferPointer result = HeaderView.AsCursor(value.view);
            return result;
        }
        public HeaderView GetInner()
        {
            HeaderView result = view;
            return result;
        }
        public HeaderView Inner()
        {
            HeaderView result = view;
            return result;
        }
        public static HeaderView InnerOf(Slice2 value)
        {
            HeaderView result = value.view;
            return result;
        }
    }
    /// <summary>
    /// The same wrapper for a SmallHeader; its conversion back to a BufferPointer goes through
    /// SmallHeader.AsCursor.
    /// </summary>
    internal struct Span
    {
        private SmallHeader header;
        public Span(BufferPointer value)
        {
            header = new SmallHeader(value);
        }
        public Span(SmallHeader ushortPointerReference)
        {
            header = ushortPointerReference;
        }
        public static Span Convert(SmallHeader value)
        {
            Span result = new Span(value);
            Span result2 = result;
            return result2;
        }
        public static Span Convert(BufferPointer value)
        {
            Span result = new Span(value);
            Span result2 = result;
            return result2;
        }
        public static BufferPointer Convert(Span value)
        {
            BufferPointer result = SmallHeader.AsCursor(value.header);
            return result;
        }
        public SmallHeader GetInner()
        {
            SmallHeader result = header;
            return result;
        }
        public SmallHeader Inner()
        {
            SmallHeader result = header;
            return result;
        }
        public static SmallHeader InnerOf(Span value)
        {
            SmallHeader result = value.header;
            return result;
        }
    }
    /// <summary>
    /// The same wrapper for a ChunkHeader2, converting back through ChunkHeader2.AsCursor.
    /// </summary>
    internal struct Window
    {
        private ChunkHeader2 header;
        public Window(BufferPointer value)
        {
            header = new ChunkHeader2(value);
        }
        public Window(ChunkHeader2 ulongPointerReference)
        {
            header = ulongPointerReference;
        }
        public static Window Convert(ChunkHeader2 value)
        {
            Window result = new Window(value);
            Window result2 = result;
            return result2;
        }
        public static Window Convert(BufferPointer value)
        {
            Window result = new Window(value);
            Window result2 = result;
            return result2;
        }
        public static BufferPointer Convert(Window value)
        {
            BufferPointer result = ChunkHeader2.AsCursor(value.header);
            return result;
        }
        public ChunkHeader2 GetInner()
        {
            ChunkHeader2 result = header;
            return result;
        }
        public ChunkHeader2 Inner()
        {
            ChunkHeader2 result = header;
            return result;
        }
        public static ChunkHeader2 InnerOf(Window value)
        {
            ChunkHeader2 result = value.header;
            return result;
        }
    }
    /// <summary>
    /// A 72-byte record seen through data: four 8-byte fields at 0 to 24, six 4-byte fields at 32
    /// to 52, and two 8-byte fields at 56 and 64, with no gaps between them.
    /// </summary>
    internal class Record3
    {
        /// <summary>
        /// Every field is reached through this pointer, so changing it points the record at other
        /// bytes.
        /// </summary>
        public BufferPointer data;
        public ulong Field0
        {
            get
            {
                // Each access builds a new pointer and cursor at the field's offset, so nothing is
                // cached and a read sees the bytes as they are now.
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 0);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                // Setting goes through the same kind of fresh cursor as reading, using
                // BufferCursor2's dfw where the getter uses dfx.
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 0);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field8
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 8);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 8);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field16
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 16);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 16);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field24
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 24);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 24);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public uint Field32
        {
            get
            {
                // The 4-byte fields use BufferCursor3 instead, reading with cso and writing with
                // csn.
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 32);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                uint result = BufferCursor3.Reader(ref cursor).cso();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 32);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                BufferCursor3.Reader(ref cursor).csn(value);
            }
        }
        public uint Field36
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 36);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                uint result = BufferCursor3.Reader(ref cursor).cso();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 36);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                BufferCursor3.Reader(ref cursor).csn(value);
            }
        }
        public uint Field40
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 40);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                uint result = BufferCursor3.Reader(ref cursor).cso();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 40);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                BufferCursor3.Reader(ref cursor).csn(value);
            }
        }
        public uint Field44
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 44);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                uint result = BufferCursor3.Reader(ref cursor).cso();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 44);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                BufferCursor3.Reader(ref cursor).csn(value);
            }
        }
        public uint Field48
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 48);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                uint result = BufferCursor3.Reader(ref cursor).cso();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 48);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                BufferCursor3.Reader(ref cursor).csn(value);
            }
        }
        public uint Field52
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 52);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                uint result = BufferCursor3.Reader(ref cursor).cso();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 52);
                BufferCursor3 cursor = BufferCursor3.FromBuffer(ref pointer);
                BufferCursor3.Reader(ref cursor).csn(value);
            }
        }
        /// <summary>
        /// Field52's four bytes end at 56, so the 8-byte fields resume here with no padding.
        /// </summary>
        public ulong Field56
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 56);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 56);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field64
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 64);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 64);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public Record3(Record3 s)
        {
            ref BufferPointer target = ref this.data;
            // Stores s.data as this record's own pointer and copies no bytes; CopyFrom is the
            // method that copies content.
            target = s.data;
        }
        /// <summary>
        /// The storage must hold at least 72 bytes from the pointer for Field64 to be reachable.
        /// </summary>
        public Record3(BufferPointer arrayReference)
        {
            data = arrayReference;
        }
        public Record3()
        {
            // A new record gets its own zero-filled 72-byte array, starting at offset 0.
            BufferPointer o = new BufferPointer(new ArrayBuffer(new byte[(int)Record3.Size()]), 0);
            data = o;
        }
        public static Record3 Clone(Record3 value)
        {
            // Record3 is a class, so Clone hands back the same object, not a copy.
            Record3 result = value;
            return result;
        }
        public static explicit operator NativeString(Record3 value)
        {
            // The cast gives data as a NativeString through BufferPointer.ToSlice, the same form
            // CopyFrom takes its source in.
            NativeString result = BufferPointer.ToSlice(ref value.data);
            return result;
        }
        public static BufferPointer Convert(Record3 value)
        {
            BufferPointer result = value.data;
            return result;
        }
        public Record3 CopyFrom(Record3 value)
        {
            NativeString reference = BufferPointer.ToSlice(ref value.data);
            // Exactly Size() bytes go from value's storage into this record's, whatever storage
            // value wraps, and the method returns this so calls can chain.
            BufferPointer.CopyInto(ref reference, ref data, (int)Record3.Size());
            Record3 result = this;
            return result;
        }
        public static uint Size()
        {
            // This must match the field layout: 4 × 8 + 6 × 4 + 2 × 8 = 72.
            uint result = 72u;
            return result;
        }
    }
    /// <summary>
    /// Holds one Record3 in the same wrapper pattern; the BufferPointer constructor wraps the
    /// pointer in a new Record3 that stores it, with no bytes copied.
    /// </summary>
    internal struct RecordRef
    {
        private Record3 record;
        public RecordRef(BufferPointer value)
        {
            record = new Record3(value);
        }
        public RecordRef(Record3 s)
        {
            record = s;
        }
        public static RecordRef Convert(Record3 value)
        {
            RecordRef result = new RecordRef(value);
            RecordRef result2 = result;
            return result2;
        }
        public static RecordRef Convert(BufferPointer value)
        {
            RecordRef result = new RecordRef(value);
            RecordRef result2 = result;
            return result2;
        }
        public static BufferPointer Convert(RecordRef value)
        {
            // Gives back the wrapped record's own data pointer through Record3.Convert.
            BufferPointer result = Record3.Convert(value.record);
            return result;
        }
        public Record3 Inner()
        {
            Record3 result = record;
            return result;
        }
        public static Record3 InnerOf(RecordRef value)
        {
            Record3 result = value.record;
            return result;
        }
    }
    /// <summary>
    /// The same wrapper for a BlockHeader, converting back through BlockHeader.AsCursor.
    /// </summary>
    internal struct Block2
    {
        private BlockHeader header;
        public Block2(BufferPointer value)
        {
            // A Block2 made from a pointer builds a new BlockHeader over it.
            header = new BlockHeader(value);
        }
        public Block2(BlockHeader s)
        {
            header = s;
        }
        public static Block2 Convert(BlockHeader value)
        {
            Block2 result = new Block2(value);
            Block2 result2 = result;
            return result2;
        }
        public static Block2 Convert(BufferPointer value)
        {
            Block2 result = new Block2(value);
            Block2 result2 = result;
            return result2;
        }
        public static BufferPointer Convert(Block2 value)
        {
            BufferPointer result = BlockHeader.AsCursor(value.header);
            return result;
        }
        public BlockHeader GetInner()
        {
            BlockHeader result = header;
            return result;
        }
        public BlockHeader Inner()
        {
            BlockHeader result = header;
            return result;
        }
        public static BlockHeader InnerOf(Block2 value)
        {
            BlockHeader result = value.header;
            return result;
        }
    }
    /// <summary>
    /// A 56-byte record: 8-byte fields at 0 and 8, a 2-byte field at 16, a byte at 18, then 8-byte
    /// fields at 24, 32, 40 and 48.
    /// </summary>
    internal class Header
    {
        public BufferPointer data;
        public ulong Field0
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 0);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 0);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        /// <summary>
        /// Field8 ends at 16, where the 2-byte Field16 begins.
        /// </summary>
        public ulong Field8
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 8);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 8);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ushort Field16
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 16);
                // The 2-byte field uses BufferCursor, reading with bys and writing with byr.
                BufferCursor cursor = BufferCursor.FromMemory(ref pointer);
                ushort result = BufferCursor.OpenReader(ref cursor).bys();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 16);
                BufferCursor cursor = BufferCursor.FromMemory(ref pointer);
                BufferCursor.OpenReader(ref cursor).byr(value);
            }
        }
        public byte Field18
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 18);
                // The single byte at 18 is read with csk and written with csj on the byte cursor.
                byte result = BufferPointer.AsByteCursor(ref pointer).csk();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 18);
                BufferPointer.AsByteCursor(ref pointer).csj(value);
            }
        }
        /// <summary>
        /// Bytes 19 to 23 have no typed property; Tail points at byte 19 and has no setter, so
        /// those bytes change only through the pointer it returns.
        /// </summary>
        public BufferPointer Tail
        {
            get
            {
                BufferPointer result = BufferPointer.AddOffset(ref data, 19);
                return result;
            }
        }
        /// <summary>
        /// Field24 starts on the next multiple of 8 after Tail's offset of 19.
        /// </summary>
        public ulong Field24
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 24);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 24);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field32
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 32);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 32);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field40
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 40);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 40);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        public ulong Field48
        {
            get
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 48);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                ulong result = BufferCursor2.ToReader(ref cursor).dfx();
                return result;
            }
            set
            {
                BufferPointer pointer = BufferPointer.AddOffset(ref data, 48);
                BufferCursor2 cursor = BufferCursor2.FromView(ref pointer);
                BufferCursor2.ToReader(ref cursor).dfw(value);
            }
        }
        /// <summary>
        /// Like Record3's, this constructor stores s.data and copies no bytes.
        /// </summary>
        public Header(Header s)
        {
            ref BufferPointer target = ref this.data;
            target = s.data;
        }
        /// <summary>
        /// The storage must hold at least 56 bytes from the pointer for Field48 to be reachable.
        /// </summary>
        public Header(BufferPointer arrayReference)
        {
            data = arrayReference;
        }
        public Header()
        {
            // A fresh Header owns a zero-filled 56-byte array.
            BufferPointer o = new BufferPointer(new ArrayBuffer(new byte[(int)Header.Size()]), 0);
            data = o;
        }
        public static Header Clone(Header value)
        {
            // Header is a class, so this returns the same object.
            Header result = value;
            return result;
        }
        /// <summary>
        /// The cast passes data to BufferPointer.ToSlice, which is also how CopyFrom reads its
        /// source.
        /// </summary>
        public static explicit operator NativeString(Header value)
        {
            NativeString result = BufferPointer.ToSlice(ref value.data);
            return result;
        }
        public static BufferPointer Convert(Header value)
        {
            BufferPointer result = value.data;
            return result;
        }
        public Header CopyFrom(Header value)
        {
            NativeString reference = BufferPointer.ToSlice(ref value.data);
            // Copies Size() bytes, 56, from value into this header and returns this.
            BufferPointer.CopyInto(ref reference, ref data, (int)Header.Size());
            Header result = this;
            return result;
        }
        public static uint Size()
        {
            // This must equal the layout's end: Field48 starts at 48 and is 8 bytes long.
            uint result = 56u;
            return result;
        }
    }
    /// <summary>
    /// Wraps one Header in the same pattern, building a new Header over a given BufferPointer and
    /// handing back its data pointer through Header.Convert.
    /// </summary>
    internal struct HeaderRef
    {
        private Header header;
        public HeaderRef(BufferPointer value)
        {
            header = new Header(value);
        }
        public HeaderRef(Header s)
        {
            header = s;
        }
        public static HeaderRef Convert(Header value)
        {
            HeaderRef result = new HeaderRef(value);
            HeaderRef result2 = result;
            return result2;
        }
        public static HeaderRef Convert(BufferPointer value)
        {
            HeaderRef result = new HeaderRef(value);
            HeaderRef result2 = result;
            return result2;
        }
        public static BufferPointer Convert(HeaderRef value)
        {
            BufferPointer result = Header.Convert(value.header);
            return result;
        }
        public Header GetInner()
        {
            Header result = header;
            return result;
        }
        public Header Inner()
        {
            Header result = header;
            return result;
        }
        public static Header InnerOf(HeaderRef value)
        {
            Header result = value.header;
            return result;
        }
    }
}
