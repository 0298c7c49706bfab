namespace ZENLELIO.MTB.MicControl {
    using System.Collections;

    /// <summary>
    /// The name entries of a reflector module descriptor (entries 16 to 22), shared by the
    /// reflector-type changer elements of CAN29 stands.
    /// </summary>
    public class MTBCtrlReflectorInfosCan29Stands {
        string m_LongName;
        string m_Usage;
        string m_OrderNumber;
        string m_ShortName1;
        string m_ShortName2;

        public MTBCtrlReflectorInfosCan29Stands(Hashtable descriptors) {
            m_LongName = Text(descriptors, 16);
            m_Usage = Text(descriptors, 18);
            m_OrderNumber = Text(descriptors, 20);
            m_ShortName1 = Text(descriptors, 21);
            m_ShortName2 = Text(descriptors, 22);
        }

        /// <summary>
        /// The string of a descriptor entry; null when the entry is missing or holds no string.
        /// </summary>
        internal static string Text(Hashtable descriptors, int entry) {
            MTBCan29Descriptor descr = descriptors[entry] as MTBCan29Descriptor;
            if(descr == null || descr.DataType != MTBCan29Descriptor.DescriptorDataType.StringD)
                return null;
            return descr.StringVal;
        }

        public string LongName { get { return m_LongName; } }
        public string Usage { get { return m_Usage; } }
        public string OrderNumber { get { return m_OrderNumber; } }
        public string ShortName1 { get { return m_ShortName1; } }
        public string ShortName2 { get { return m_ShortName2; } }
    }
}
