/*
 * Serves localized text and two images from an embedded resource table through static read-only
 * properties, one per key. Every property goes through the Resources getter, which builds one
 * ResourceManager on first use and reuses it. Each property also passes the shared resourceCulture
 * field, so a single assignment to Culture redirects all later lookups in the process. Nothing but
 * the manager is kept, so each property read performs a fresh lookup. No call order is needed,
 * since whichever property is read first triggers creation of the manager.
 */
namespace App.About {
    using System.Resources;
    
    /// <summary>
    /// With the debugger's Just My Code option on, stepping skips these members, so an exception
    /// from a failed lookup appears at the calling line instead of inside this class.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class GarvetraRes {
        
        /// <summary>
        /// Null until the first read of Resources, then the one manager every getter shares.
        /// Nothing in the class ever sets it back to null, so its base name and assembly stay fixed
        /// for the rest of the process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless Culture is assigned. A null culture makes ResourceManager use the calling
        /// thread's CurrentUICulture at each lookup, so threads with different UI cultures can see
        /// different text. A non-null value overrides that for every thread, because the field is
        /// static.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The suppressed rule flags private code that nothing calls, which fits this constructor.
        /// Being private protected, it can only be run from this class or from a derived class in
        /// the same assembly, and no member here creates an instance.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private protected GarvetraRes() {
        }
        
        /// <summary>
        /// The Advanced state lets editors hide this member from completion lists when advanced
        /// members are filtered; it changes nothing at run time and the member stays callable.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager Resources {
            // This getter is the only place the manager is created. Every property below reaches
            // the manager through this getter, never through the field, so the lazy creation
            // always runs first.
            get {
                // ReferenceEquals tests for a null reference directly. Because the manager is
                // built on first read rather than eagerly, loading the class touches no resources
                // until a property is used. No lock guards this test, so two threads reading at
                // once may each build a manager; the later assignment replaces the earlier one,
                // and both were made from the same base name and assembly.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name "garvetra.GarvetraRes" does not follow this class's namespace. It must
                    // equal the manifest name of the embedded resources, "garvetra.GarvetraRes.resources",
                    // in the assembly that holds this class. The constructor does not check the
                    // name. A mismatch surfaces only at the first GetString or GetObject, which
                    // then throws MissingManifestResourceException. Moving this class to another
                    // assembly moves the lookup too, because the manager searches
                    // typeof(GarvetraRes).Assembly and its satellite assemblies.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("garvetra.GarvetraRes", typeof(GarvetraRes).Assembly);
                    // The field is written only after the constructor returns, so a constructor
                    // that throws leaves resourceMan null and the next read tries again from
                    // scratch.
                    resourceMan = temp;
                }
                // From here on every caller receives this same instance, including callers that
                // bypass the typed properties and call GetString or GetObject with their own keys.
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Both accessors work on the static resourceCulture field, so setting this affects every
        /// property below on every thread, not just the caller's. A culture with no matching
        /// resources is not an error, because lookups fall back through parent cultures to the
        /// neutral table.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            // Returns null until something assigns a value; a null result means lookups follow
            // each thread's CurrentUICulture.
            get {
                return resourceCulture;
            }
            // Any value is accepted without checks. Assigning null returns to per-thread
            // CurrentUICulture, and assigning the invariant culture makes lookups go straight to
            // the neutral resources. The new value applies from the next property read on; a
            // string already returned is not updated.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// The string properties that follow all share one shape: the key handed to GetString is
        /// the property's own name, matched case-sensitively. A key that no culture in the fallback
        /// chain defines yields null, not an exception. An entry stored under the key that is not a
        /// string makes GetString throw InvalidOperationException.
        /// </summary>
        internal static string AdCaption {
            get {
                // Example: with Culture left null and CurrentUICulture set to fr-FR, this lookup
                // tries the fr-FR resources, then fr, then the neutral table in the assembly
                // holding this class. It returns the first AdCaption entry it finds, or null if
                // none has one.
                return Resources.GetString("AdCaption", resourceCulture);
            }
        }
        
        internal static string AdCopyrightLabel {
            get {
                // Renaming this property alone leaves the lookup intact, since the key is the
                // literal string. Changing the literal without changing the resource entry makes
                // the property return null.
                return Resources.GetString("AdCopyrightLabel", resourceCulture);
            }
        }
        
        internal static string AdMailLabel {
            get {
                return Resources.GetString("AdMailLabel", resourceCulture);
            }
        }
        
        internal static string AdNameLabel {
            get {
                return Resources.GetString("AdNameLabel", resourceCulture);
            }
        }
        
        internal static string AdOkButton {
            get {
                return Resources.GetString("AdOkButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// Keys sharing a prefix, such as the Cpp ones from here, are independent entries. This
        /// class groups nothing, so a prefix group grows only by adding both a resource entry and a
        /// matching property.
        /// </summary>
        internal static string CppHeaderSubTitle {
            get {
                return Resources.GetString("CppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string CppHeaderTitle {
            get {
                return Resources.GetString("CppHeaderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The numbered keys are plain names. Nothing loops over them by number, so a gap or a
        /// reordering in the numbering has no effect on any lookup.
        /// </summary>
        internal static string CppMessage1 {
            get {
                return Resources.GetString("CppMessage1", resourceCulture);
            }
        }
        
        internal static string CppMessage2 {
            get {
                return Resources.GetString("CppMessage2", resourceCulture);
            }
        }
        
        internal static string CppMessage3 {
            get {
                return Resources.GetString("CppMessage3", resourceCulture);
            }
        }
        
        internal static string CppMessage4 {
            get {
                return Resources.GetString("CppMessage4", resourceCulture);
            }
        }
        
        /// <summary>
        /// The text is returned verbatim. This class neither parses nor checks any format inside
        /// it, so a malformed translation reaches the caller unchanged and fails only where the
        /// caller uses it.
        /// </summary>
        internal static string IdppFileFilterAll {
            get {
                return Resources.GetString("IdppFileFilterAll", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterAnex86 {
            get {
                return Resources.GetString("IdppFileFilterAnex86", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterParallels {
            get {
                return Resources.GetString("IdppFileFilterParallels", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterQemuQcow {
            get {
                return Resources.GetString("IdppFileFilterQemuQcow", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterT98 {
            get {
                return Resources.GetString("IdppFileFilterT98", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterT98Next {
            get {
                return Resources.GetString("IdppFileFilterT98Next", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterVirtual98 {
            get {
                return Resources.GetString("IdppFileFilterVirtual98", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterVirtualBox {
            get {
                return Resources.GetString("IdppFileFilterVirtualBox", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterVirtualPC {
            get {
                return Resources.GetString("IdppFileFilterVirtualPC", resourceCulture);
            }
        }
        
        internal static string IdppFileFilterVMware {
            get {
                return Resources.GetString("IdppFileFilterVMware", resourceCulture);
            }
        }
        
        /// <summary>
        /// The trailing 2 makes this a key distinct from the one above. The two are looked up
        /// separately, and one may be present in a culture while the other falls back to the
        /// neutral text.
        /// </summary>
        internal static string IdppFileFilterVMware2 {
            get {
                return Resources.GetString("IdppFileFilterVMware2", resourceCulture);
            }
        }
        
        /// <summary>
        /// A culture that translates only some keys is accepted, because each key falls back on its
        /// own; one dialog can therefore mix translated and neutral strings.
        /// </summary>
        internal static string IdppFileNameButton {
            get {
                return Resources.GetString("IdppFileNameButton", resourceCulture);
            }
        }
        
        internal static string IdppFileNameLabel {
            get {
                return Resources.GetString("IdppFileNameLabel", resourceCulture);
            }
        }
        
        internal static string IdppHeaderSubTitle {
            get {
                return Resources.GetString("IdppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IdppHeaderTitle {
            get {
                return Resources.GetString("IdppHeaderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like the other single message keys, this returns the whole text in one string; any line
        /// breaks live in the resource value itself.
        /// </summary>
        internal static string IdppMessage1 {
            get {
                return Resources.GetString("IdppMessage1", resourceCulture);
            }
        }
        
        internal static string IdppPSMessageLabel {
            get {
                return Resources.GetString("IdppPSMessageLabel", resourceCulture);
            }
        }
        
        internal static string IqpppHeaderSubTitle {
            get {
                return Resources.GetString("IqpppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IqpppHeaderTitle {
            get {
                return Resources.GetString("IqpppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string IqpppPasswordLabel {
            get {
                return Resources.GetString("IqpppPasswordLabel", resourceCulture);
            }
        }
        
        internal static string IsbgippFileNameLabel {
            get {
                return Resources.GetString("IsbgippFileNameLabel", resourceCulture);
            }
        }
        
        internal static string IsbgippHeaderSubTitle {
            get {
                return Resources.GetString("IsbgippHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IsbgippHeaderTitle {
            get {
                return Resources.GetString("IsbgippHeaderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Lookups never format, so any placeholders in this text stay as written until a caller
        /// passes the string to a formatting method.
        /// </summary>
        internal static string IsbippBytesPerSectorLabel {
            get {
                return Resources.GetString("IsbippBytesPerSectorLabel", resourceCulture);
            }
        }
        
        internal static string IsbippHeaderSubTitle {
            get {
                return Resources.GetString("IsbippHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IsbippHeaderTitle {
            get {
                return Resources.GetString("IsbippHeaderTitle", resourceCulture);
            }
        }
        
        internal static string IsbippHeadNumLabel {
            get {
                return Resources.GetString("IsbippHeadNumLabel", resourceCulture);
            }
        }
        
        internal static string IsbippMessage1 {
            get {
                return Resources.GetString("IsbippMessage1", resourceCulture);
            }
        }
        
        internal static string IsbippOffsetLabel {
            get {
                return Resources.GetString("IsbippOffsetLabel", resourceCulture);
            }
        }
        
        internal static string IsbippSectorLabel {
            get {
                return Resources.GetString("IsbippSectorLabel", resourceCulture);
            }
        }
        
        internal static string IsbippSectorNumLabel {
            get {
                return Resources.GetString("IsbippSectorNumLabel", resourceCulture);
            }
        }
        
        internal static string IshsippHeaderSubTitle {
            get {
                return Resources.GetString("IshsippHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IshsippHeaderTitle {
            get {
                return Resources.GetString("IshsippHeaderTitle", resourceCulture);
            }
        }
        
        internal static string IsnippHeaderSubTitle {
            get {
                return Resources.GetString("IsnippHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IsnippHeaderTitle {
            get {
                return Resources.GetString("IsnippHeaderTitle", resourceCulture);
            }
        }
        
        internal static string IsnippMbLabel {
            get {
                return Resources.GetString("IsnippMbLabel", resourceCulture);
            }
        }
        
        internal static string IsnippSizeLabel {
            get {
                return Resources.GetString("IsnippSizeLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Although close in name to the filter keys above, this is a separate entry; a lookup for
        /// it never returns their text.
        /// </summary>
        internal static string IsppFileFilter {
            get {
                return Resources.GetString("IsppFileFilter", resourceCulture);
            }
        }
        
        internal static string IsppFileNameButton {
            get {
                return Resources.GetString("IsppFileNameButton", resourceCulture);
            }
        }
        
        internal static string IsppFileNameLabel {
            get {
                return Resources.GetString("IsppFileNameLabel", resourceCulture);
            }
        }
        
        internal static string IsppFileRadioButton {
            get {
                return Resources.GetString("IsppFileRadioButton", resourceCulture);
            }
        }
        
        internal static string IsppHeaderSubTitle {
            get {
                return Resources.GetString("IsppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IsppHeaderTitle {
            get {
                return Resources.GetString("IsppHeaderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Consecutive message keys are read one at a time and nothing here joins them, so callers
        /// that show several must fetch each property separately.
        /// </summary>
        internal static string IsppMessage1 {
            get {
                return Resources.GetString("IsppMessage1", resourceCulture);
            }
        }
        
        internal static string IsppMessage2 {
            get {
                return Resources.GetString("IsppMessage2", resourceCulture);
            }
        }
        
        internal static string IsppMessage3 {
            get {
                return Resources.GetString("IsppMessage3", resourceCulture);
            }
        }
        
        internal static string IsppMessage4 {
            get {
                return Resources.GetString("IsppMessage4", resourceCulture);
            }
        }
        
        internal static string IsppMessage5 {
            get {
                return Resources.GetString("IsppMessage5", resourceCulture);
            }
        }
        
        internal static string IsppNewImageRadioButton {
            get {
                return Resources.GetString("IsppNewImageRadioButton", resourceCulture);
            }
        }
        
        internal static string IsppRealDeviceLabel {
            get {
                return Resources.GetString("IsppRealDeviceLabel", resourceCulture);
            }
        }
        
        internal static string IsppRealDeviceRadioButton {
            get {
                return Resources.GetString("IsppRealDeviceRadioButton", resourceCulture);
            }
        }
        
        internal static string IsrdippHeaderSubTitle {
            get {
                return Resources.GetString("IsrdippHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string IsrdippHeaderTitle {
            get {
                return Resources.GetString("IsrdippHeaderTitle", resourceCulture);
            }
        }
        
        internal static string IsrdippMessageLabel {
            get {
                return Resources.GetString("IsrdippMessageLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// GetObject follows the same culture fallback as GetString but returns the stored entry as
        /// object. A missing key gives null, which the cast passes through unchanged, while an
        /// entry of any other type makes the cast throw InvalidCastException.
        /// </summary>
        internal static global::System.Drawing.Bitmap GarvetraBitmap {
            get {
                // resourceCulture is passed here as well, so a satellite assembly can supply its
                // own image under this key, just as it can for text.
                object obj = Resources.GetObject("GarvetraBitmap", resourceCulture);
                // Bitmap and Icon come from System.Drawing, so that library must be referenced to
                // build this class and must be loadable when the cast runs.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Icon GarvetraIcon {
            get {
                object obj = Resources.GetObject("GarvetraIcon", resourceCulture);
                // The same rule applies here: a non-Icon entry under "GarvetraIcon" throws at the cast,
                // and a missing one returns null.
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        /// From here the string properties resume the same pattern. The getters carry no per-key
        /// logic, so every difference between them lies in the key literal.
        /// </summary>
        internal static string SdtppBeta {
            get {
                return Resources.GetString("SdtppBeta", resourceCulture);
            }
        }
        
        internal static string SdtppBochsGrowing {
            get {
                return Resources.GetString("SdtppBochsGrowing", resourceCulture);
            }
        }
        
        internal static string SdtppBochsSparse {
            get {
                return Resources.GetString("SdtppBochsSparse", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each call runs a full lookup through the manager. A caller that reads the same property
        /// in a loop repeats that work each time, since this class stores no strings.
        /// </summary>
        internal static string SdtppDestTypeLabel {
            get {
                return Resources.GetString("SdtppDestTypeLabel", resourceCulture);
            }
        }
        
        internal static string SdtppFileSystemCheckBox {
            get {
                return Resources.GetString("SdtppFileSystemCheckBox", resourceCulture);
            }
        }
        
        internal static string SdtppHeaderSubTitle {
            get {
                return Resources.GetString("SdtppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string SdtppHeaderTitle {
            get {
                return Resources.GetString("SdtppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string SdtppMessage1 {
            get {
                return Resources.GetString("SdtppMessage1", resourceCulture);
            }
        }
        
        internal static string SdtppMessage2 {
            get {
                return Resources.GetString("SdtppMessage2", resourceCulture);
            }
        }
        
        internal static string SdtppMessage3 {
            get {
                return Resources.GetString("SdtppMessage3", resourceCulture);
            }
        }
        
        internal static string SdtppParallelsExtensible {
            get {
                return Resources.GetString("SdtppParallelsExtensible", resourceCulture);
            }
        }
        
        internal static string SdtppQemuQcow {
            get {
                return Resources.GetString("SdtppQemuQcow", resourceCulture);
            }
        }
        
        internal static string SdtppVirtualBoxDynamic {
            get {
                return Resources.GetString("SdtppVirtualBoxDynamic", resourceCulture);
            }
        }
        
        internal static string SdtppVirtualPCDynamic {
            get {
                return Resources.GetString("SdtppVirtualPCDynamic", resourceCulture);
            }
        }
        
        internal static string SdtppVirtualPCFixed {
            get {
                return Resources.GetString("SdtppVirtualPCFixed", resourceCulture);
            }
        }
        
        internal static string SdtppVMwareVmdk {
            get {
                return Resources.GetString("SdtppVMwareVmdk", resourceCulture);
            }
        }
        
        /// <summary>
        /// A property whose key is removed from every resource file still compiles and simply
        /// starts returning null, so such breaks show up only at run time.
        /// </summary>
        internal static string TbgppHeaderSubTitle {
            get {
                return Resources.GetString("TbgppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TbgppHeaderTitle {
            get {
                return Resources.GetString("TbgppHeaderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// TbppCanConvert and TppCanConvert below are distinct keys despite the close names; a
        /// lookup for one never returns the text of the other.
        /// </summary>
        internal static string TbppCanConvert {
            get {
                return Resources.GetString("TbppCanConvert", resourceCulture);
            }
        }
        
        internal static string TbppHeaderSubTitle {
            get {
                return Resources.GetString("TbppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TbppHeaderTitle {
            get {
                return Resources.GetString("TbppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TbsppHeaderSubTitle {
            get {
                return Resources.GetString("TbsppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TbsppHeaderTitle {
            get {
                return Resources.GetString("TbsppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TpeppDecRadioButton {
            get {
                return Resources.GetString("TpeppDecRadioButton", resourceCulture);
            }
        }
        
        internal static string TpeppHeaderSubTitle {
            get {
                return Resources.GetString("TpeppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TpeppHeaderTitle {
            get {
                return Resources.GetString("TpeppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TpeppIncDecLabel {
            get {
                return Resources.GetString("TpeppIncDecLabel", resourceCulture);
            }
        }
        
        internal static string TpeppIncRadioButton {
            get {
                return Resources.GetString("TpeppIncRadioButton", resourceCulture);
            }
        }
        
        internal static string TpeppTotwoOStwoCheckBox {
            get {
                return Resources.GetString("TpeppTotwoOStwoCheckBox", resourceCulture);
            }
        }
        
        internal static string TppCanConvert {
            get {
                return Resources.GetString("TppCanConvert", resourceCulture);
            }
        }
        
        /// <summary>
        /// The 2 suffix again marks a separate key, not a variant chosen by culture. Which of the
        /// two a caller reads is decided outside the lookup.
        /// </summary>
        internal static string TppCanConvert2 {
            get {
                return Resources.GetString("TppCanConvert2", resourceCulture);
            }
        }
        
        internal static string TppCanNotConvert {
            get {
                return Resources.GetString("TppCanNotConvert", resourceCulture);
            }
        }
        
        internal static string TppDecRadioButton {
            get {
                return Resources.GetString("TppDecRadioButton", resourceCulture);
            }
        }
        
        internal static string TppIncDecLabel {
            get {
                return Resources.GetString("TppIncDecLabel", resourceCulture);
            }
        }
        
        internal static string TppIncRadioButton {
            get {
                return Resources.GetString("TppIncRadioButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// The 2 sits inside the name here, yet this is still one more independent key with its own
        /// fallback.
        /// </summary>
        internal static string TqqppCompressLevel2RadioButton {
            get {
                return Resources.GetString("TqqppCompressLevel2RadioButton", resourceCulture);
            }
        }
        
        internal static string TqqppCompressRadioButton {
            get {
                return Resources.GetString("TqqppCompressRadioButton", resourceCulture);
            }
        }
        
        internal static string TqqppEncryptRadioButton {
            get {
                return Resources.GetString("TqqppEncryptRadioButton", resourceCulture);
            }
        }
        
        internal static string TqqppHeaderSubTitle {
            get {
                return Resources.GetString("TqqppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TqqppHeaderTitle {
            get {
                return Resources.GetString("TqqppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TqqppNotCompressRadioButton {
            get {
                return Resources.GetString("TqqppNotCompressRadioButton", resourceCulture);
            }
        }
        
        internal static string TqqppPasswordLabel {
            get {
                return Resources.GetString("TqqppPasswordLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Lookups are read-only, and nothing in this class can write or replace an entry, so text
        /// changes only when the embedded resources change.
        /// </summary>
        internal static string TvbdppFixedCheckBox {
            get {
                return Resources.GetString("TvbdppFixedCheckBox", resourceCulture);
            }
        }
        
        internal static string TvbdppHeaderSubTitle {
            get {
                return Resources.GetString("TvbdppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TvbdppHeaderTitle {
            get {
                return Resources.GetString("TvbdppHeaderTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The leading digits are part of the key name, not a value read or parsed by this class.
        /// </summary>
        internal static string Tvdpp2Mb {
            get {
                return Resources.GetString("Tvdpp2Mb", resourceCulture);
            }
        }
        
        internal static string Tvdpp512Kb {
            get {
                return Resources.GetString("Tvdpp512Kb", resourceCulture);
            }
        }
        
        internal static string TvdppBlockSizeLabel {
            get {
                return Resources.GetString("TvdppBlockSizeLabel", resourceCulture);
            }
        }
        
        internal static string TvdppHeaderSubTitle {
            get {
                return Resources.GetString("TvdppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TvdppHeaderTitle {
            get {
                return Resources.GetString("TvdppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TvdppVersionLabel {
            get {
                return Resources.GetString("TvdppVersionLabel", resourceCulture);
            }
        }
        
        internal static string TvdppVirtualPC2004 {
            get {
                return Resources.GetString("TvdppVirtualPC2004", resourceCulture);
            }
        }
        
        internal static string TvdppVirtualPC2007 {
            get {
                return Resources.GetString("TvdppVirtualPC2007", resourceCulture);
            }
        }
        
        internal static string TvdppVirtualServer2005 {
            get {
                return Resources.GetString("TvdppVirtualServer2005", resourceCulture);
            }
        }
        
        /// <summary>
        /// The header title and subtitle keys come in pairs per prefix, but each member of a pair
        /// is fetched on its own, so a missing subtitle does not affect its title.
        /// </summary>
        internal static string TvfppHeaderSubTitle {
            get {
                return Resources.GetString("TvfppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TvfppHeaderTitle {
            get {
                return Resources.GetString("TvfppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TvvppAdapterLabel {
            get {
                return Resources.GetString("TvvppAdapterLabel", resourceCulture);
            }
        }
        
        internal static string TvvppBusLogicRadioButton {
            get {
                return Resources.GetString("TvvppBusLogicRadioButton", resourceCulture);
            }
        }
        
        internal static string TvvppFlatCheckBox {
            get {
                return Resources.GetString("TvvppFlatCheckBox", resourceCulture);
            }
        }
        
        internal static string TvvppHeaderSubTitle {
            get {
                return Resources.GetString("TvvppHeaderSubTitle", resourceCulture);
            }
        }
        
        internal static string TvvppHeaderTitle {
            get {
                return Resources.GetString("TvvppHeaderTitle", resourceCulture);
            }
        }
        
        internal static string TvvppIDERadioButton {
            get {
                return Resources.GetString("TvvppIDERadioButton", resourceCulture);
            }
        }
        
        internal static string TvvppLSILogicRadioButton {
            get {
                return Resources.GetString("TvvppLSILogicRadioButton", resourceCulture);
            }
        }
        
        internal static string TvvppSplitSectorNumLabel {
            get {
                return Resources.GetString("TvvppSplitSectorNumLabel", resourceCulture);
            }
        }
        
        internal static string TvvppTwoGbButton {
            get {
                return Resources.GetString("TvvppTwoGbButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// These four sibling keys differ only in the trailing digit. Each needs its own entry, and
        /// no getter derives one from another.
        /// </summary>
        internal static string TvvppVHWVersion3 {
            get {
                return Resources.GetString("TvvppVHWVersion3", resourceCulture);
            }
        }
        
        internal static string TvvppVHWVersion4 {
            get {
                return Resources.GetString("TvvppVHWVersion4", resourceCulture);
            }
        }
        
        internal static string TvvppVHWVersion5 {
            get {
                return Resources.GetString("TvvppVHWVersion5", resourceCulture);
            }
        }
        
        internal static string TvvppVHWVersion6 {
            get {
                return Resources.GetString("TvvppVHWVersion6", resourceCulture);
            }
        }
        
        internal static string TvvppVHWVersionLabel {
            get {
                return Resources.GetString("TvvppVHWVersionLabel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Every string getter reads resourceCulture at the moment of the call, so a Culture change
        /// between two reads can make neighbouring properties come from different cultures.
        /// </summary>
        internal static string VbsfdCancelButton {
            get {
                return Resources.GetString("VbsfdCancelButton", resourceCulture);
            }
        }
        
        internal static string VbsfdOkButton {
            get {
                return Resources.GetString("VbsfdOkButton", resourceCulture);
            }
        }
        
        internal static string VbsfdOkTitle {
            get {
                return Resources.GetString("VbsfdOkTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// A null from GetString is passed through untouched; no getter substitutes a default or
        /// the key name.
        /// </summary>
        internal static string WizardAboutButton {
            get {
                return Resources.GetString("WizardAboutButton", resourceCulture);
            }
        }
        
        internal static string WizardBackButton {
            get {
                return Resources.GetString("WizardBackButton", resourceCulture);
            }
        }
        
        internal static string WizardCancelButton {
            get {
                return Resources.GetString("WizardCancelButton", resourceCulture);
            }
        }
        
        internal static string WizardNextButton {
            get {
                return Resources.GetString("WizardNextButton", resourceCulture);
            }
        }
        
        internal static string YndMessageLabel {
            get {
                return Resources.GetString("YndMessageLabel", resourceCulture);
            }
        }
        
        internal static string YndNoButton {
            get {
                return Resources.GetString("YndNoButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the last key in the table. Adding a key means adding both the resource entry and
        /// a property here, because the class offers no lookup by arbitrary name other than through
        /// Resources itself.
        /// </summary>
        internal static string YndYesButton {
            get {
                return Resources.GetString("YndYesButton", resourceCulture);
            }
        }
    }
}
