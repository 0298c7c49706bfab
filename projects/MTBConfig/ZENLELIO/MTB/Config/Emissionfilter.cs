/*
 * Provides constant strings for the generic emission filter type. Unlike the CSU variant, its
 * new-node template also puts DisplayName on the Node itself and uses './/ChangerElements' as
 * Parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Description of Emission filter.
	/// </summary>
    internal class Emissionfilter : IFilter
    {
        public string GetMTBType()
        {
            return "EmissionFilter";
        }

        /// <summary>
        /// For "F1": Node Name='User.F1', DisplayName='F1' on both Node and Element, one Area with
        /// empty EmissionLow and EmissionHigh, and property class PropEmissionFilter.
        /// </summary>
        public string GetNewFilter(string newNodeName)
        {
            return "<Node Name='User." + newNodeName + "'" +
                @" Type='EmissionFilter'" +
                @" DisplayName='" + newNodeName + "'" +
                @" UserDefined='true' Version='2.0'>" +
                @"<Configuration Parent='.//ChangerElements'>" +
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

        /// <summary>
        /// Constant area count of 4, as in the CSU variant; the Colibri variant returns 1.
        /// </summary>
        public int GetNumAreas()
        {
            return 4;
        }

        public string GetTableHeadline()
        {
            return "Emission [nm]";
        }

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
