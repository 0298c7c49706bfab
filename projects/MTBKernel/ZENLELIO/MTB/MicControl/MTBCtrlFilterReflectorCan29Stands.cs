/*
 * Builds a filter changer element from a Hashtable of MTBCan29Descriptor values and reports it
 * through IGetReflectorEntries. The descriptor constructor chains to the plain constructor, builds
 * MTBCtrlReflectorInfosCan29Stands from the table, takes the unique name from key 17 and copies
 * the long name. It then writes a user-components XML entry. Only the name, ID, usage, order
 * number and short-name getters return descriptor data. Every numeric getter returns 0 and the
 * contrast getter returns null.
 */
namespace ZENLELIO.MTB.MicControl {
    using System.Collections;
    /// <summary>
    /// Represents a reflector for CAN29 stands.
    /// </summary>
    public class MTBCtrlFilterReflectorCan29Stands : MTBCtrlChangerElement, IGetReflectorEntries {
        #region data members
        /// <summary>
        /// Source of every descriptor-derived string this class reports. It remains null without a
        /// descriptor table.
        /// </summary>
        MTBCtrlReflectorInfosCan29Stands m_BaseInfos;
        #endregion

        #region constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlFilterReflectorCan29Stands(MTBCtrlChanger changer, int position) : base(changer, position) {
            // constructor
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlFilterReflectorCan29Stands(MTBCtrlChanger changer, int position, Hashtable descriptors) : this(changer, position){
            // Without descriptors nothing else is read, BaseInfos stays null and no
            // user-components entry is created.
            if(descriptors == null)
                return;

            // Unlike the beam-splitter and contrast elements, the filter reads no extra numeric
            // keys, so this object and key 17 are its only descriptor data.
            this.m_BaseInfos = new MTBCtrlReflectorInfosCan29Stands(descriptors);
            // The unique name is taken only when key 17 exists and its DataType is StringD;
            // otherwise the inherited value stays.
            if(descriptors.ContainsKey(17))
                if(((MTBCan29Descriptor)descriptors[17]).DataType ==  MTBCan29Descriptor.DescriptorDataType.StringD)
                    this.m_UniqueName = ((MTBCan29Descriptor)descriptors[17]).StringVal;
            // Depends on m_BaseInfos having just been built, since it reads LongName from it.
            this.m_sName = this.m_BaseInfos.LongName;

            // create entry in usercomponents file
            string xml = MTBCreateUserComponents.Reflector(this);
            // Comes after the name fields are set, so the XML built from this object carries them.
            // It is written to the configuration reached through the changer's device root.
            MTBCreateUserComponents.AddToUserComponentsFile(this.m_Changer.Device.Root.Configuration, xml);
        }
        #endregion

        #region properties
        /// <summary>
        /// Null when the two-argument constructor was used.
        /// </summary>
        public MTBCtrlReflectorInfosCan29Stands BaseInfos {
            get {
                return this.m_BaseInfos;
            }
        }
        #endregion

        #region IGetReflectorEntries Members

        /// <summary>
        /// Forwards to the base infos rather than returning m_sName.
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
        /// Fixed type tag, matching the "Beamsplitter" and "Contrast" tags of the sibling elements.
        /// </summary>
        public string x13_ModuleType{
            get{
                return "Filter";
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
        public float x20_Magnification {
            get {
                return 0.0F;
            }
        }
        /// <summary>
        /// Null rather than an empty string, as in the beam-splitter element.
        /// </summary>
        public string x21_Contrast {
            get {
                return null;
            }
        }
        /// <summary>
        /// From here on every getter returns a constant 0, whatever the descriptors held.
        /// </summary>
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
        public byte x26_Reflexion {
            get {
                return 0;
            }
        }
        public short x27_LowerReflexion {
            get {
                return 0;
            }
        }
        public short x28_UpperReflexion {
            get {
                return 0;
            }
        }
        public byte x29_Transmission {
            get {
                return 0;
            }
        }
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
        /// The x2A/x2B transmission bounds are also 0 here, because the filter reads no
        /// transmission keys.
        /// </summary>
        public short x2A_LowerTransmission {
            get {
                return 0;
            }
        }
        public short x2B_UpperTransmission {
            get {
                return 0;
            }
        }
        #endregion
    }
}
