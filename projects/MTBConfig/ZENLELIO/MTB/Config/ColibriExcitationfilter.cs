/*
 * Describes an excitation filter type whose type string and template differ from the plain
 * filters. The template has no Area wrapper and no Class attribute, and the type reports one area.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Description of ColibriExcitation filter.
	/// </summary>
    internal class ColibriExcitationfilter : IFilter
    {
        public string GetMTBType()
        {
            return "Aquarius_EmmissionFilter";
        }

        /// <summary>
        /// The Type in the template equals GetMTBType, and Parent is './/EmissionFilter'. For "F1",
        /// the node is named 'User.F1' and the Element gets DisplayName 'F1'.
        /// </summary>
        public string GetNewFilter(string newNodeName)
        {
            return "<Node Name='User." + newNodeName + "'" +
                   @" Type='Aquarius_EmmissionFilter'" +
                   @" UserDefined='true' Version='2.0'>" +
                   @"<Configuration Parent='.//EmissionFilter'>" +
                   @"<Element" +
                   @" Name='User." + newNodeName + "'" +
                   @" DisplayName='" + newNodeName + "'>" +
                   @"<ExcitationLow></ExcitationLow>" +
                   @"<ExcitationHigh></ExcitationHigh>" +
                   @"</Element></Configuration>" +
                   @"<Icon>FLLEDFilter</Icon>" +
                   @"<PropertyClass>ZENLELIO.MTB.Config.PropColibriExcitationFilter</PropertyClass></Node>";
        }

        public int GetNumAreas()
        {
            return 1;
        }

        public string GetTableHeadline()
        {
            return "Excitation [nm]";
        }

        /// <summary>
        /// Element names of the low and high bounds, as written in the template.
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
