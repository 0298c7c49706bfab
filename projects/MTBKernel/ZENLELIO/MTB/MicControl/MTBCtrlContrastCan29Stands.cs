/*
 * Builds a contrast changer element from a Hashtable of MTBCan29Descriptor values and answers the
 * IGetReflectorEntries queries from them. The descriptor constructor chains to the plain
 * constructor, hands the table to MTBCtrlReflectorInfosCan29Stands for the shared names, and then
 * reads the unique name, the contrast method, the transmission bounds and the pixel shifts from
 * fixed keys. After that it writes a user-components XML entry. Getters for the other element
 * kinds return constant zeros.
 */
namespace ZENLELIO.MTB.MicControl {
    using System;
    using System.Collections;

    using ZENLELIO.MTB.Api;

    /// <summary>
    /// Represents a Contrast for CAN29 stands.
    /// </summary>
    public class MTBCtrlContrastCan29Stands : MTBCtrlContrast, IGetReflectorEntries {
        #region data members
        /// <summary>
        /// Shared names and order number that the string getters forward. It stays null when the
        /// constructor gets no descriptors.
        /// </summary>
        MTBCtrlReflectorInfosCan29Stands m_BaseInfos;
        short m_TransmLow;
        short m_TransmHigh;
        /// <summary>
        /// Signed pixel offsets from keys 36 and 37. They are read only when the descriptor's
        /// DataType is SByteD, otherwise they stay 0.
        /// </summary>
        sbyte m_PixShiftX;
        sbyte m_PixShiftY;
        #endregion

        #region constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlContrastCan29Stands(MTBCtrlChanger changer, int position) : base(changer, position) {
            // constructor
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public MTBCtrlContrastCan29Stands(MTBCtrlChanger changer, int position, Hashtable descriptors) : this(changer, position){
            // A null table leaves every field at its default and skips writing the user-components
            // entry.
            if(descriptors == null)
                return;

            // Must come before the m_sName assignment, which reads LongName from it.
            this.m_BaseInfos = new MTBCtrlReflectorInfosCan29Stands(descriptors);

            // Key 17 is read only when it holds a StringD value; otherwise the inherited
            // m_UniqueName is left as the base constructor set it.
            if(descriptors.ContainsKey(17))
                if(((MTBCan29Descriptor)descriptors[17]).DataType == MTBCan29Descriptor.DescriptorDataType.StringD)
                    this.m_UniqueName = ((MTBCan29Descriptor)descriptors[17]).StringVal;
            // Set without any key check, so it mirrors whatever LongName the base infos produced.
            this.m_sName = this.m_BaseInfos.LongName;
            // Trailing spaces and commas are trimmed before parsing, so "Name, ," is parsed as
            // "Name". Enum.Parse throws ArgumentException when the trimmed text is empty or names
            // no MTBContrastTypes member, which aborts the constructor before the XML entry is
            // written. Commas inside the text are kept.
            if(descriptors.ContainsKey(33))
                if(((MTBCan29Descriptor)descriptors[33]).DataType == MTBCan29Descriptor.DescriptorDataType.StringD)
                    this.m_ContrastMethod = (MTBContrastTypes)Enum.Parse(typeof(MTBContrastTypes), ((MTBCan29Descriptor)descriptors[33]).StringVal.TrimEnd(' ',','));
            // Transmission bounds from keys 34 and 35 must be ShortD; any other DataType leaves
            // them at 0.
            if(descriptors.ContainsKey(34))
                if(((MTBCan29Descriptor)descriptors[34]).DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)
                    this.m_TransmLow = ((MTBCan29Descriptor)descriptors[34]).ShortVal;
            if(descriptors.ContainsKey(35))
                if(((MTBCan29Descriptor)descriptors[35]).DataType == MTBCan29Descriptor.DescriptorDataType.ShortD)
                    this.m_TransmHigh = ((MTBCan29Descriptor)descriptors[35]).ShortVal;
            if(descriptors.ContainsKey(36))
                if(((MTBCan29Descriptor)descriptors[36]).DataType == MTBCan29Descriptor.DescriptorDataType.SByteD)
                    this.m_PixShiftX = ((MTBCan29Descriptor)descriptors[36]).SByteVal;
            if(descriptors.ContainsKey(37))
                if(((MTBCan29Descriptor)descriptors[37]).DataType == MTBCan29Descriptor.DescriptorDataType.SByteD)
                    this.m_PixShiftY = ((MTBCan29Descriptor)descriptors[37]).SByteVal;

            // create entry in usercomponents file
            string xml = MTBCreateUserComponents.Reflector(this);
            // Called last so that MTBCreateUserComponents.Reflector sees the fully filled object.
            // The entry goes to the configuration reached through the changer's device root.
            MTBCreateUserComponents.AddToUserComponentsFile(this.m_Changer.Device.Root.Configuration, xml);
        }
        #endregion

        #region properties
        /// <summary>
        /// Returns null for objects built with the two-argument constructor.
        /// </summary>
        public MTBCtrlReflectorInfosCan29Stands BaseInfos {
            get {
                return this.m_BaseInfos;
            }
        }
        #endregion

        #region IGetReflectorEntries Members

        /// <summary>
        /// Reads LongName from the base infos on every call instead of using the copied m_sName.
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
        public string x13_ModuleType{
            get{
                return "Contrast";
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
        /// Text form of the enum value. If key 33 was missing or not StringD, this reflects
        /// whatever m_ContrastMethod held from the base class.
        /// </summary>
        public string x21_Contrast {
            get {
                return this.m_ContrastMethod.ToString();
            }
        }
        /// <summary>
        /// For a contrast element the bounds from keys 34 and 35 are reported here, and x2A/x2B
        /// return 0.
        /// </summary>
        public short x22_LowerTransmission {
            get {
                return this.m_TransmLow;
            }
        }
        public short x23_UpperTransmission {
            get {
                return this.m_TransmHigh;
            }
        }
        public sbyte x24_PixelShiftX {
            get {
                return this.m_PixShiftX;
            }
        }
        public sbyte x25_PixelShiftY{
            get{
                return this.m_PixShiftY;
            }
        }
        /// <summary>
        /// Reflection, transmission byte, all excitation, splitter and emission groups and the
        /// features byte are constant 0 for this element.
        /// </summary>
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
        /// Stays 0 even when keys 34 and 35 were present, because those values go to x22/x23.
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
