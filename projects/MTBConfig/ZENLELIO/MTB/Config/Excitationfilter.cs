/*
 * Provides constant strings for the generic excitation filter type. It mirrors Emissionfilter,
 * with Excitation in the type, Class, icon, property class, bound element names and heading.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Description of Excitation filter.
	/// </summary>
    internal class Excitationfilter : IFilter
    {
        public string GetMTBType()
        {
            return "ExcitationFilter";
        }

        /// <summary>
        /// For "F1": Node Name='User.F1', with DisplayName on both Node and Element. The Type
        /// attribute literal ends in a space, giving two spaces before DisplayName, which XML
        /// allows.
        /// </summary>
        public string GetNewFilter(string newNodeName)
        {
            return "<Node Name='User." + newNodeName + "'" +
                @" Type='ExcitationFilter' " +
                @" DisplayName='" + newNodeName + "'" +
                @" UserDefined='true' Version='2.0'>" +
                @"<Configuration Parent='.//ChangerElements'>" +
                @"<Element " +
                @" Class='MTBCtrlExcitationFilter,MTBKernel'" +
                @" Name='User." + newNodeName + "'" +
                @" DisplayName='" + newNodeName + "'>" +
                @"<Area>" +
                @"<ExcitationLow></ExcitationLow>" +
                @"<ExcitationHigh></ExcitationHigh>" +
                @"</Area></Element></Configuration>" +
                @"<Icon>ExcitationFilter</Icon>" +
                @"<PropertyClass>ZENLELIO.MTB.Config.PropExcitationFilter</PropertyClass></Node>";
        }

        public int GetNumAreas()
        {
            return 4;
        }

        public string GetTableHeadline()
        {
            return "Excitation [nm]";
        }

        /// <summary>
        /// Lo and Hi return ExcitationLow and ExcitationHigh, the element names inside the
        /// template's Area.
        /// </summary>
        public string Lo
        {
            get { return "ExcitationLow"; }
        }
        public string Hi
        {
            get { return "ExcitationHigh"; }
        }
    }
}
