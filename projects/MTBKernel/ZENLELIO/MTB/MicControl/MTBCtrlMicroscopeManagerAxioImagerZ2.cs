/*
 * A microscope manager configures the base manager with numeric descriptor IDs and entry numbers,
 * and turns on load work coupling. It also translates descriptor and entry pairs: the base mapping
 * runs first, then selected entries under descriptor 4876 are given other targets. The entry
 * numbers set in the constructor are the same values the translation switch tests, so each pair
 * must be changed together.
 */
using System.Xml.Serialization;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlMicroscopeManagerAxioImagerZ2 : MTBCtrlMicroscopeManagerCan29Stands
	{

        /// <summary>
        /// These fields are assigned after the base constructor has run, so the values here replace
        /// whatever the base set. Both descriptor IDs are 4876, which is the one descriptor that
        /// MainToMTBDescriptor remaps.
        /// </summary>
        public MTBCtrlMicroscopeManagerAxioImagerZ2(MTBCtrlDevice device) : base(device)
        { 

            //types
            m_HasLoadWorkCoupling = true;

            //descriptors
            m_FocusDescriptorID = 4876;
            m_LightmanagerDescriptorID = 4876;


            //entries
            m_ParfocalCorrectionEntryNr = 171;
            m_DazzleProtectionEntryNr = 130;
            m_ContrastManagerEntryNr = 134;
            m_ContrastManagerEventsEntryNr = 135;
            m_LightManagerEntryNr = 133;
            m_LightManagerFix3200KEntryNr = 140;
            m_LoadWorkCouplingEntryNr = 139;
        }

        /// <summary>
        /// The out values always come from the base call, and the switch below can only overwrite
        /// them. Any descriptor other than 4876, or any entry without a case, comes back exactly as
        /// the base mapped it.
        /// </summary>
        protected override void MainToMTBDescriptor(short mainDescriptor, byte mainEntry, out short mtbDescriptor, out byte mtbEntry)
        {
            // The base call must come first: it assigns both out parameters, which C# requires
            // before the method returns, and it supplies the result for every unmatched case.
            base.MainToMTBDescriptor(mainDescriptor, mainEntry, out mtbDescriptor, out mtbEntry);
            switch (mainDescriptor)
            {
                case 4876:


                    // For example, descriptor 4876 with entry 134 leaves as descriptor 4608 and
                    // entry 18. Entry 139 keeps its number and only changes descriptor, to 4352.
                    switch (mainEntry)
                    {
                        case 171:
                            mtbDescriptor = 4352;
                            mtbEntry = 64;
                            break;
                        case 130:
                            mtbDescriptor = 4608;
                            mtbEntry = 17;
                            break;
                        case 134:
                            mtbDescriptor = 4608;
                            mtbEntry = 18;
                            break;
                        case 135:
                            mtbDescriptor = 4608;
                            mtbEntry = 19;
                            break;
                        case 133:
                            mtbDescriptor = 4608;
                            mtbEntry = 32;
                            break;
                        case 140:
                            mtbDescriptor = 4608;
                            mtbEntry = 33;
                            break;
                        case 139:
                            mtbDescriptor = 4352;
                            mtbEntry = 139;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
