/*
 * Defines two mirror-image pairs of value-type wrappers: BfHandle and BfReference around a
 * DiskHeader, and BgHandle and BgReference around a TableHeader. Each wrapper converts between its
 * header, a BufferPointer and, for the reference types, a NativeString, using the cast operators
 * of the header types. Handles keep the header private and expose it through GetBf, GetBg or the
 * parameterless Convert. References hold it in a public field and add equality checks. Converting
 * a handle to a reference passes the same header along.
 */
namespace Storage
{
	internal struct BfHandle
	{
		private DiskHeader header;
		
		/// <summary>
		/// Wraps the pointer in a new DiskHeader; the static Convert overloads below forward to
		/// these constructors.
		/// </summary>
		public BfHandle(BufferPointer pointer) {
			header = new DiskHeader(pointer);
		}
		
		public BfHandle(DiskHeader header) {
			this.header = header;
		}
		
		public static BfHandle Convert(DiskHeader header) {
			return new BfHandle(header);
		}
		
		public static BfHandle Convert(BufferPointer pointer) {
			return new BfHandle(pointer);
		}
		
		/// <summary>
		/// The static Convert overloads differ only in parameter type; this one unwraps a handle to
		/// its BufferPointer through the header's cast.
		/// </summary>
		public static BufferPointer Convert(BfHandle handle) {
			return (BufferPointer)handle.header;
		}
		
		public DiskHeader GetBf() {
			return header;
		}
		
		public DiskHeader Convert() {
			return header;
		}
		
		public static DiskHeader ToBf(BfHandle handle) {
			return handle.header;
		}
	}
	
	internal struct BfReference
	{
		public DiskHeader bf;
		
		public BfReference(NativeString value) {
			BufferPointer pointer = BufferPointer.FromSlice(ref value);
			bf = new DiskHeader(pointer);
		}
		
		public BfReference(DiskHeader header) {
			bf = header;
		}
		
		public static BfReference Convert(BfHandle handle) {
			return new BfReference(handle.Convert());
		}
		
		public static BfReference Convert(DiskHeader header) {
			return new BfReference(header);
		}
		
		/// <summary>
		/// The value is turned into a BufferPointer and back into a slice before construction, and
		/// the constructor converts it to a pointer once more.
		/// </summary>
		public static BfReference Convert(NativeString value) {
			BufferPointer pointer = BufferPointer.FromSlice(ref value);
			NativeString slice = BufferPointer.ToSlice(ref pointer);
			return new BfReference(slice);
		}
		
		public static NativeString Convert(BfReference reference) {
			return (NativeString)reference.bf;
		}
		
		public DiskHeader GetBf() {
			return bf;
		}
		
		/// <summary>
		/// Equality compares the two headers through their BufferPointer forms with
		/// BufferPointer.AreEqual.
		/// </summary>
		public static bool IsEqual(BfReference left, BfReference right) {
			BufferPointer rightPointer = (BufferPointer)right.bf;
			BufferPointer leftPointer = (BufferPointer)left.bf;
			return BufferPointer.AreEqual(ref leftPointer, ref rightPointer);
		}
		
		public static bool IsNotEqual(BfReference left, BfReference right) {
			return !IsEqual(left, right);
		}
		
		public static DiskHeader ToBf(BfReference reference) {
			return reference.bf;
		}
	}
	
	internal struct BgHandle
	{
		private TableHeader header;
		
		/// <summary>
		/// Same shape as BfHandle, with TableHeader in place of DiskHeader.
		/// </summary>
		public BgHandle(BufferPointer pointer) {
			header = new TableHeader(pointer);
		}
		
		public BgHandle(TableHeader header) {
			this.header = header;
		}
		
		public static BgHandle Convert(TableHeader header) {
			return new BgHandle(header);
		}
		
		public static BgHandle Convert(BufferPointer pointer) {
			return new BgHandle(pointer);
		}
		
		public static BufferPointer Convert(BgHandle handle) {
			return (BufferPointer)handle.header;
		}
		
		public TableHeader GetBg() {
			return header;
		}
		
		public TableHeader Convert() {
			return header;
		}
		
		public static TableHeader ToBg(BgHandle handle) {
			return handle.header;
		}
	}
	
	internal struct BgReference
	{
		public TableHeader bg;
		
		public BgReference(NativeString value) {
			BufferPointer pointer = BufferPointer.FromSlice(ref value);
			bg = new TableHeader(pointer);
		}
		
		public BgReference(TableHeader header) {
			bg = header;
		}
		
		public static BgReference Convert(BgHandle handle) {
			return new BgReference(handle.Convert());
		}
		
		public static BgReference Convert(TableHeader header) {
			return new BgReference(header);
		}
		
		public static BgReference Convert(NativeString value) {
			BufferPointer pointer = BufferPointer.FromSlice(ref value);
			NativeString slice = BufferPointer.ToSlice(ref pointer);
			return new BgReference(slice);
		}
		
		public static NativeString Convert(BgReference reference) {
			return (NativeString)reference.bg;
		}
		
		public TableHeader GetBg() {
			return bg;
		}
		
		/// <summary>
		/// Mirrors BfReference.IsEqual: both headers are cast to BufferPointer and compared with
		/// AreEqual.
		/// </summary>
		public static bool IsEqual(BgReference left, BgReference right) {
			BufferPointer rightPointer = (BufferPointer)right.bg;
			BufferPointer leftPointer = (BufferPointer)left.bg;
			return BufferPointer.AreEqual(ref leftPointer, ref rightPointer);
		}
		
		public static bool IsNotEqual(BgReference left, BgReference right) {
			return !IsEqual(left, right);
		}
		
		public static TableHeader ToBg(BgReference reference) {
			return reference.bg;
		}
	}
}
