/*
 * Supplies constant strings for one emission filter type: its type name, an XML template for a new
 * user-defined node, an area count, a table heading, and the element names that hold the low and
 * high bounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Description of CSU Emission filter.
	/// </summary>
    internal class CSUEmissionfilter : IFilter
    {
        public string GetMTBType()
        {
            return "WelbetorEmissionFilter";
        }

        /// <summary>
        /// For "F1", both Name attributes become 'User.F1' and DisplayName becomes 'F1'. The Type
        /// here matches GetMTBType, and the bound elements start empty.
        /// </summary>
        public string GetNewFilter(string newNodeName)
        {
            return "<Node Name='User." + newNodeName + "'" +
                @" Type='WelbetorEmissionFilter'" +
                @" UserDefined='true' Version='2.0'>" +
                @"<Configuration Parent='ChangerElements'>" +
                @"<Element " +
                @" Class='MTBCtrlEmissionFilter,MTBKernel'" +
                @" Name='User." + newNodeName + "'" +
                @" DisplayName='" + newNodeName + "'>" +
                @"<Area>" +
                @"<EmissionLow></EmissionLow>" +
                @"<EmissionHigh></EmissionHigh>" +
                @"</Area></Element></Configuration>" +
                @"<Icon>EmissionFilter</Icon>" +
                @"<PropertyClass>ZENLELIO.MTB.Config.PropEmissionFilter</PropertyClass></Node>";
        }

        public int GetNumAreas()
        {
            return 4;
        }

        public string GetTableHeadline()
        {
            return "Emission [nm]";
        }

        /// <summary>
        /// Lo and Hi return the same element names that the template gives the bounds.
        /// </summary>
        public string Lo
        {
            get { return "EmissionLow"; }
        }
        public string Hi
        {
            get { return "EmissionHigh"; }
        }
    }
}
