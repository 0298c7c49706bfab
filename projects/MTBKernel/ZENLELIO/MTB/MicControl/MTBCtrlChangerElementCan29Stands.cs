/*
 * Builds the changer element, reflector and optovar objects of a CAN29 stand, optionally filling
 * their names from a descriptor table keyed by entry number. Each descriptor constructor first
 * runs the plain constructor and returns unchanged on a null table. It then reads entries through
 * MTBCtrlReflectorInfosCan29Stands.Text, so all three types share one lookup rule.
 */
namespace ZENLELIO.MTB.MicControl {
    using System.Collections;

    /// <summary>
    /// Changer element of a CAN29 stand; with descriptors it takes its names from them.
    /// </summary>
    public class MTBCtrlChangerElementCan29Stands : MTBCtrlChangerElement {
        public MTBCtrlChangerElementCan29Stands(MTBCtrlChanger changer, int position) : base(changer, position) {
        }
        public MTBCtrlChangerElementCan29Stands(MTBCtrlChanger changer, int position, Hashtable descriptors) : this(changer, position) {
            if(descriptors == null)
                return;
            // Entry 17 replaces the unique name only when present, so the name set by the base
            // constructor survives a missing entry; entry 16 is assigned unconditionally.
            if(MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 17) != null)
                this.m_UniqueName = MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 17);
            this.m_sName = MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 16);
        }
    }

    /// <summary>
    /// Reflector of a CAN29 stand; with descriptors it takes its names from them.
    /// </summary>
    public class MTBCtrlReflectorCan29Stands : MTBCtrlReflector {
        public MTBCtrlReflectorCan29Stands(MTBCtrlChanger changer, int position) : base(changer, position) {
        }
        public MTBCtrlReflectorCan29Stands(MTBCtrlChanger changer, int position, Hashtable descriptors) : this(changer, position) {
            if(descriptors == null)
                return;
            // Long and short names come from the parsed infos object and fall back to empty
            // strings; the display name then follows the long name, and BuildName runs only after
            // every name field is set.
            MTBCtrlReflectorInfosCan29Stands infos = new MTBCtrlReflectorInfosCan29Stands(descriptors);
            if(MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 17) != null)
                this.m_UniqueName = MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 17);
            this.m_LongName = infos.LongName ?? string.Empty;
            this.m_ShortName1 = infos.ShortName1 ?? string.Empty;
            this.m_sName = this.m_LongName;
            BuildName();
        }
    }

    /// <summary>
    /// Optovar of a CAN29 stand; with descriptors it takes its name and magnification (entry 32) from them.
    /// </summary>
    public class MTBCtrlOptovarCan29Stands : MTBCtrlOptovar {
        public MTBCtrlOptovarCan29Stands(MTBCtrlChanger changer, int position) : base(changer, position) {
        }
        public MTBCtrlOptovarCan29Stands(MTBCtrlChanger changer, int position, Hashtable descriptors) : this(changer, position) {
            if(descriptors == null)
                return;
            if(MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 17) != null)
                this.m_UniqueName = MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 17);
            this.m_sName = MTBCtrlReflectorInfosCan29Stands.Text(descriptors, 16);
            // The as cast yields null for a missing key or a non-descriptor value, and only a
            // FloatD descriptor replaces the magnification, so any other type keeps the base
            // value.
            MTBCan29Descriptor magn = descriptors[32] as MTBCan29Descriptor;
            if(magn != null && magn.DataType == MTBCan29Descriptor.DescriptorDataType.FloatD)
                this.m_Magnification = magn.FloatVal;
        }
    }
}
