/*
 * Pairs a Node array with a start offset so the indexer works relative to that offset, like a
 * movable pointer into the array. Shift makes a new segment over the same array. The equality
 * helpers compare array identity and offset, not contents, and their boxed overloads let null
 * stand for a segment with no array.
 */
using System;

namespace Buffers
{
    public struct NodeSegment
    {
        public Node[] items;
        public int offset;

        public NodeSegment(Node[] e, int i)
        {
            items = e;
            offset = i;
        }

        public NodeSegment(uint e)
        {
            try
            {
                // If the cast, the allocation or any Node constructor throws, the catch leaves
                // items null with offset 0 rather than a partly filled array.
                items = new Node[(int)e];
                for (uint i = 0U; i < e; i = i + 1U)
                {
                    items[(int)i] = new Node();
                }
            }
            catch (Exception)
            {
                items = null;
            }
            offset = 0;
        }

        public static NodeSegment FromValue(ValueType e)
        {
            // A null box gives the default segment, with null items and offset 0; a box holding
            // any other type fails the cast below.
            if (object.ReferenceEquals(e, null))
            {
                return default(NodeSegment);
            }
            return new NodeSegment(((NodeSegment)e).items, ((NodeSegment)e).offset);
        }

        public static bool AreEqual(ValueType e, ValueType i)
        {
            if (object.ReferenceEquals(e, null) && object.ReferenceEquals(i, null))
            {
                return true;
            }
            // A null operand equals any segment whose items is null, whatever that segment's
            // offset is.
            if (object.ReferenceEquals(e, null))
            {
                return object.ReferenceEquals(((NodeSegment)i).items, null);
            }
            if (object.ReferenceEquals(i, null))
            {
                return object.ReferenceEquals(((NodeSegment)e).items, null);
            }
            return object.ReferenceEquals(((NodeSegment)e).items, ((NodeSegment)i).items) && ((NodeSegment)e).offset == ((NodeSegment)i).offset;
        }

        public static bool AreSame(ref NodeSegment e, ref NodeSegment i)
        {
            return object.ReferenceEquals(e.items, i.items) && e.offset == i.offset;
        }

        public static bool AreNotEqual(ValueType e, ValueType i)
        {
            return !NodeSegment.AreEqual(e, i);
        }

        public static bool AreNotSame(ref NodeSegment e, ref NodeSegment i)
        {
            return !NodeSegment.AreSame(ref e, ref i);
        }

        public static NodeSegment Shift(ref NodeSegment e, int i)
        {
            // The result shares the same array; offset 2 shifted by 3 gives offset 5, with no
            // range check.
            NodeSegment result = new NodeSegment(e.items, e.offset + i);
            NodeSegment result2 = result;
            return result2;
        }

        public Node this[int e]
        {
            get
            {
                // With offset 5, index 1 reads items[6]; only the array's own bounds check
                // applies.
                Node result = this.items[this.offset + e];
                Node result2 = result;
                return result2;
            }
            set
            {
                this.items[this.offset + e].has(value);
            }
        }
    }
}
