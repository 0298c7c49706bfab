/*
 * Builds a beam-splitter changer element from a Hashtable of MTBCan29Descriptor values keyed by
 * number, then answers the IGetReflectorEntries queries from what it read. The descriptor
 * constructor chains to the plain constructor and hands the whole table to
 * MTBCtrlReflectorInfosCan29Stands for the shared text fields. It then copies the unique name, the
 * reflection values and the transmission values from fixed keys, and finally writes a
 * user-components XML entry. Getters that have no beam-splitter counterpart return constant zeros
 * or null, whatever the descriptors held.
 */
namespace ZENLELIO.MTB.MicControl {
    using System.Collections;

    using ZENLELIO.MTB.Api;

    /// <summary>
    /// Represents a beam splitter for CAN29 stands.
    /// </summary>
    public class MTBCtrlBeamSplitterCan29Stands : MTBCtrlBeamSplitter, IGetReflectorEntries {
        #region data members
        /// <summary>
        /// Holds the long name, usage, order number and short names that several getters forward.
        /// It is set only when a non-null descriptor table is passed, so the two-argument
        /// constructor leaves it null.
        /// </summary>
        MTBCtrlReflectorInfosCan29Stands m_BaseInfos;
        /// <summary>
        /// Reflection and transmission values copied from keys 38 to 43. A key that is missing or
        /// has a different DataType leaves its field at the default of 0.
        /// </summary>
        byte m_Refl;
        short m_ReflLow;
        short m_ReflHigh;
        byte m_Transm;
        short m_TransmLow;
        short m_TransmHigh;
        #endregion

        #region constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlBeamSplitterCan29Stands(MTBCtrlChanger changer, int position) : base(changer, position) {
            // constructor
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlBeamSplitterCan29Stands(MTBCtrlChanger changer, int position, Hashtable descriptors) : this(changer, position){
            // With no descriptors the object keeps its defaults, m_BaseInfos stays null and no
            // user-components entry is written.
            if(descriptors == null)
                return;

            // Built first because m_sName is copied from its LongName a few lines below.
            this.m_BaseInfos = new MTBCtrlReflectorInfosCan29Stands(descriptors);

            // Every key uses the same two-step test: the key must exist and the value's DataType
            // must match before the typed value is read. A stored value that is not an
            // MTBCan29Descriptor makes the cast throw InvalidCastException. If key 17 fails either
            // test, the inherited m_UniqueName keeps whatever the base constructor set.
            if(descriptors.ContainsKey(17))
                if(((MTBCan29Descriptor)descriptors[17]).DataType == MTBCan29Descriptor.DescriptorDataType.StringD)
                    this.m_UniqueName = ((MTBCan29Descriptor)descriptors[17]).StringVal;
            // Unlike the keyed values, this is set unconditionally from the base infos, so it can
            // be null if LongName is.
            this.m_sName = this.m_BaseInfos.LongName;
            // The reflection value must be stored as UByteD, while the two reflection bounds under
            // keys 39 and 40 must be ShortD.
            if(descriptors.ContainsKey(38))
                if(((MTBCan29Descriptor)descriptors[38]).DataType == MTBCan29Descriptor.DescriptorDataType.UByteD)
                    this.m_Refl = ((MTBCan29Descriptor)descriptors[38]).ByteVal;
            if(descriptors.ContainsKey(39))
                if(((MTBCan29Descriptor)descriptors[39]).DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)
                    this.m_ReflLow = ((MTBCan29Descriptor)descriptors[39]).ShortVal;
            if(descriptors.ContainsKey(40))
                if(((MTBCan29Descriptor)descriptors[40]).DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)
                    this.m_ReflHigh = ((MTBCan29Descriptor)descriptors[40]).ShortVal;
            // The transmission byte must be UByteD, and its bounds under keys 42 and 43 must be
            // ShortD.
            if(descriptors.ContainsKey(41))
                if(((MTBCan29Descriptor)descriptors[41]).DataType == MTBCan29Descriptor.DescriptorDataType.UByteD)
                    this.m_Transm = ((MTBCan29Descriptor)descriptors[41]).ByteVal;
            if(descriptors.ContainsKey(42))
                if(((MTBCan29Descriptor)descriptors[42]).DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)
                    this.m_TransmLow = ((MTBCan29Descriptor)descriptors[42]).ShortVal;
            if(descriptors.ContainsKey(43))
                if(((MTBCan29Descriptor)descriptors[43]).DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)
                    this.m_TransmHigh = ((MTBCan29Descriptor)descriptors[43]).ShortVal;

            // create entry in usercomponents file
            string xml = MTBCreateUserComponents.Reflector(this);
            // Runs after every field has been filled, so anything
            // MTBCreateUserComponents.Reflector reads back from this object already holds the
            // descriptor values. It reaches the configuration through the changer's device root.
            MTBCreateUserComponents.AddToUserComponentsFile(this.m_Changer.Device.Root.Configuration, xml);
        }
        #endregion

        #region properties
        /// <summary>
        /// Exposes the shared descriptor data and returns null when the object was built without
        /// descriptors.
        /// </summary>
        public MTBCtrlReflectorInfosCan29Stands BaseInfos {
            get {
                return this.m_BaseInfos;
            }
        }
        #endregion

        #region IGetReflectorEntries Members

        /// <summary>
        /// Forwards to the base infos rather than m_sName. Both start from the same LongName, but
        /// m_sName is an inherited field.
        /// </summary>
        public string x10_LongName{
            get{
                return this.m_BaseInfos.LongName;
            }
        }

        public string x11_ID{
            get{
                return this.m_UniqueName;
            }
        }
        public string x12_Usage {
            get {
                return this.m_BaseInfos.Usage;
        }
        }
        /// <summary>
        /// Fixed tag that tells this element apart from the "Contrast" and "Filter" elements.
        /// </summary>
        public string x13_ModuleType{
            get{
                return "Beamsplitter";
            }
        }
        public string x14_Ordernumber{
            get{
                return this.m_BaseInfos.OrderNumber;
            }
        }

        public string x15_ShortName1 {
            get {
                return this.m_BaseInfos.ShortName1;
            }
        }
        public string x16_ShortName2{
            get{
                return this.m_BaseInfos.ShortName2;
            }
        }
        /// <summary>
        /// Magnification, contrast, the x22/x23 transmission bounds and pixel shifts do not apply
        /// here and return 0 or null whatever the descriptors contain.
        /// </summary>
        public float x20_Magnification {
            get {
                return 0.0F;
            }
        }
        public string x21_Contrast {
            get {
                return null;
            }
        }
        public short x22_LowerTransmission {
            get {
                return 0;
            }
        }
        public short x23_UpperTransmission {
            get {
                return 0;
            }
        }
        public sbyte x24_PixelShiftX {
            get {
                return 0;
            }
        }
        public sbyte x25_PixelShiftY{
            get{   
                return 0;
            }
        }
        /// <summary>
        /// Only x26 to x29 and x2A/x2B return stored beam-splitter values.
        /// </summary>
        public byte x26_Reflexion {
            get {
                return this.m_Refl;
            }
        }
        public short x27_LowerReflexion {
            get {
                return this.m_ReflLow;
            }
        }
        public short x28_UpperReflexion {
            get {
                return this.m_ReflHigh;
            }
        }
        public byte x29_Transmission {
            get {
                return this.m_Transm;
            }
        }
        /// <summary>
        /// All four groups of excitation, splitter and emission values, plus the features byte, are
        /// constant 0 for this element.
        /// </summary>
        public ushort x30_ExcLow1 {
            get {
                return 0;
            }
        }
        public ushort x31_ExcHigh1 {
            get {
                return 0;
            }
        }
        public ushort x32_Splitter1 {
            get {
                return 0;
            }
        }
        public ushort x33_EmisLow1 {
            get {
                return 0;
            }
        }
        public ushort x34_EmisHigh1 {
            get {
                return 0;
            }
        }
        public ushort x40_ExcLow2 {
            get {
                return 0;
            }
        }
        public ushort x41_ExcHigh2 {
            get {
                return 0;
            }
        }
        public ushort x42_Splitter2 {
            get {
                return 0;
            }
        }
        public ushort x43_EmisLow2 {
            get {
                return 0;
            }
        }
        public ushort x44_EmisHigh2 {
            get {
                return 0;
            }
        }
        public ushort x50_ExcLow3 {
            get {
                return 0;
            }
        }
        public ushort x51_ExcHigh3 {
            get {
                return 0;
            }
        }
        public ushort x52_Splitter3 {
            get {
                return 0;
            }
        }
        public ushort x53_EmisLow3 {
            get {
                return 0;
            }
        }
        public ushort x54_EmisHigh3 {
            get {
                return 0;
            }
        }
        public ushort x60_ExcLow4 {
            get {
                return 0;
            }
        }
        public ushort x61_ExcHigh4 {
            get {
                return 0;
            }
        }
        public ushort x62_Splitter4 {
            get {
                return 0;
            }
        }
        public ushort x63_EmisLow4 {
            get {
                return 0;
            }
        }
        public ushort x64_EmisHigh4 {
            get {
                return 0;
            }
        }
        public byte x65_Features {
            get {
                return 0;
            }
        }
        /// <summary>
        /// The transmission bounds from keys 42 and 43 are reported here, not through x22/x23,
        /// which stay 0 for a beam splitter.
        /// </summary>
        public short x2A_LowerTransmission {
            get {
                return this.m_TransmLow;
            }
        }
        public short x2B_UpperTransmission {
            get {
                return this.m_TransmHigh;
            }
        }
        #endregion
    }
}
