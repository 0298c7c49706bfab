/*
 * Describes a virtual reflector as a changer element tied to positions on five other changers:
 * emission filter, beamsplitter, internal and external excitation filter, and reflector. Each
 * changer ID is a fixed string returned by a getter. The matching element ID and position for each
 * are auto-properties that can be set only from this class or a derived one. InitFromXML runs only
 * the base initialisation and reads no XML of its own.
 */
using ZENLELIO.MTB.Api;

using System.Xml;


namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlVirtualReflector : MTBCtrlChangerElement, ZENLELIO.MTB.Api.IMTBVirtualReflector
    {
        protected string ShortName1 { get; set; }
        protected string ShortName2 { get; set; }
        protected string LongName { get; set; }
        public MTBCtrlVirtualReflector(MTBCtrlChanger changer, int position)
            : base(changer, position)
		{
            m_ElementType = "MTBVirtualReflector";
		}

        /// <summary>
        /// With a null node this returns before even the base initialisation, so the element keeps
        /// its constructor state.
        /// </summary>
        public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
        {
            if(node == null) return;

            base.InitFromXML(node, toCompare);


            // The conversion yields null if toCompare is not an MTBCtrlFilter; nothing is
            // compared afterwards.
            if (toCompare != null && ConfigurationHasChanged == false) { MTBCtrlFilter comparer = toCompare as MTBCtrlFilter; }
        }



        #region IMTBVirtualReflector members

        /// <summary>
        /// The changer IDs are constants, the same for every instance whatever the configuration
        /// holds.
        /// </summary>
        public string EmissionChangerID { get { return "MTBEmissionFilterChanger"; } }
        public string EmissionChangerElementID { get; protected set; }
        public int EmissionChangerPosition { get; protected set; }
        public string BeamsplitterChangerID { get { return "MTBBeamsplitterChanger"; } }
        public string BeamsplitterChangerElementID { get; protected set; }
        public int BeamsplitterChangerPosition { get; protected set; }
        public string InternalExcitationChangerID { get { return "MTBExcitationFilterChanger"; } }
        public string InternalExcitationChangerElementID { get; protected set; }
        public int InternalExcitationChangerPosition { get; protected set; }
        public string ExternalExcitationChangerID { get { return "MTBRLExtFilterChanger"; } }
        public string ExternalExcitationChangerElementID { get; protected set; }
        public int ExternalExcitationChangerPosition { get; protected set; }
        public string ReflectorChangerID { get { return "MTBReflectorChanger"; } }
        public string ReflectorChangerElementID { get; protected set; }
        public int ReflectorChangerPosition { get; protected set; }
        #endregion
    }
}
