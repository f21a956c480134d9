/*
 * A value-type view into an array of RecordHeader cells, starting at Offset, so that indexing is
 * relative to that start. It is built either over an existing array or over a new array of a given
 * length filled with fresh headers. Equality compares array identity and Offset, never cell
 * contents.
 */
namespace Storage {
    internal struct CellSegment {
        public RecordHeader[] Cells;
        public int Offset;
        public CellSegment(RecordHeader[] b, int e) {
            this.Cells = b;
            this.Offset = e;
        }
        /// <summary>
        /// If allocating the array or any header throws, the exception is swallowed and Cells is
        /// left null.
        /// </summary>
        public CellSegment(uint b) {
            try {
                this.Cells = new RecordHeader[(int)b];
                for (uint e = 0; e < b; e++) {
                    this.Cells[(int)e] = new RecordHeader();
                }
            } catch (System.Exception) {
                this.Cells = null;
            }
            this.Offset = 0;
        }
        /// <summary>
        /// Only the array reference and Offset are copied, so the result shares its cells with the
        /// source. A null box yields a default segment with null Cells.
        /// </summary>
        public static CellSegment Duplicate(System.ValueType b) {
            CellSegment e, h;
            if (object.ReferenceEquals(b, null)) {
                e = default(CellSegment);
                h = e;
            } else {
                CellSegment i = new CellSegment(((CellSegment)b).Cells, ((CellSegment)b).Offset);
                h = i;
            }
            return h;
        }
        /// <summary>
        /// Two null boxes count as equal. A null box equals a segment only when that segment's
        /// Cells is null, so null compared with default(CellSegment) gives true.
        /// </summary>
        public static bool AreEqual(System.ValueType b, System.ValueType e) {
            bool h;
            if (object.ReferenceEquals(b, null) && object.ReferenceEquals(e, null)) {
                h = true;
            } else {
                if (object.ReferenceEquals(b, null)) {
                    h = object.ReferenceEquals(((CellSegment)e).Cells, null);
                } else {
                    if (object.ReferenceEquals(e, null)) {
                        h = object.ReferenceEquals(((CellSegment)b).Cells, null);
                    } else {
                        int i;
                        if (object.ReferenceEquals(((CellSegment)b).Cells, ((CellSegment)e).Cells) && ((CellSegment)b).Offset == ((CellSegment)e).Offset) {
                            i = 1;
                        } else {
                            i = 0;
                        }

                        h = i != 0.0d;
                    }
                }
            }

            return h;
        }
        public static bool AreEqual(ref CellSegment b, ref CellSegment e) {
            int h;
            if (object.ReferenceEquals(b.Cells, e.Cells) && b.Offset == e.Offset) {
                h = 1;
            } else {
                h = 0;
            }

            bool i = h != 0.0d;
            return i;
        }
        public static bool AreNotEqual(System.ValueType b, System.ValueType e) {
            int i;
            if (!AreEqual(b, e)) {
                i = 1;
            } else {
                i = 0;
            }

            bool h = i != 0.0d;
            return h;
        }
        public static bool AreNotEqual(ref CellSegment b, ref CellSegment e) {
            int i;
            if (!AreEqual(ref b, ref e)) {
                i = 1;
            } else {
                i = 0;
            }

            bool h = i != 0.0d;
            return h;
        }
        /// <summary>
        /// The index is relative to Offset: with Offset 3, this[2] reads Cells[5]. The setter
        /// copies value into the header already in that slot through CopyFrom rather than storing
        /// value in the array.
        /// </summary>
        public RecordHeader this[int b] {
            get {
                var e = this.Cells[this.Offset + b];
                return e;
            }
            set => this.Cells[this.Offset + b].CopyFrom(value);
        }
    }
}
