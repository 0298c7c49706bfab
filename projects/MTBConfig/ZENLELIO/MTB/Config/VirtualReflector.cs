/*
 * Builds the XML node definition for a user-defined virtual reflector filter set, as an IFilterSet
 * implementation. GetNewFilter escapes both names and fills them into a fixed template, taking the
 * node's Type attribute from GetMTBType.
 */
using System;
using System.Security;

namespace ZENLELIO.MTB.Config
{
    class VirtualReflector : IFilterSet
    {

        public string GetMTBType()
        {
            // GetNewFilter writes this value into the node's Type attribute.
            return "AquilaVirtualReflector";
        }

        /// <summary>
        /// Unlike Reflector, there are no Usage or ACR entries. The filter, beamsplitter and
        /// reflector components start as empty elements.
        /// </summary>
        public string GetNewFilter(string newNodeName, string newShortName2)
        {
            // Both names go into single-quoted attributes and element text, so Escape turns
            // characters such as ' and & into entities; "A&B" becomes "A&amp;B".
            newNodeName = SecurityElement.Escape(newNodeName);
            newShortName2 = SecurityElement.Escape(newShortName2);
            // The node name is used twice with the "User." prefix (Name, AutoConfigID) and
            // elsewhere bare; "GFP" gives Name='User.GFP' and DisplayName='GFP'.
            return "<Node Name='User." + newNodeName +
                                 "' Type='" + GetMTBType() +
                                 "' AutoConfigID='User." + newNodeName +
                                 "' DisplayName='" + newNodeName +
                                 "' UserDefined='true' Version='1.2'><Configuration Parent='.//ChangerElements'>" +
                                 "<Element Class='MTBCtrlVirtualReflector,MTBKernel' Name='User." + newNodeName +
                                 "' DisplayName='" + newNodeName +
                                 "' Position='0'>" +
                                 "<LongName>" + newNodeName +
                                 "</LongName><ShortName1>User</ShortName1><ShortName2>" + newShortName2 +
                                 "</ShortName2><ExtExcitationFilter></ExtExcitationFilter><Beamsplitter></Beamsplitter><EmissionFilter></EmissionFilter><Reflector></Reflector></Element></Configuration>" +
                                 "<Icon>Reflector</Icon><PropertyClass>ZENLELIO.MTB.Config.PropVirtualReflector</PropertyClass></Node>";
        }

        /// <summary>
        /// Always false, unlike the other reflector types.
        /// </summary>
        public bool HasAreas
        {
            get { return false; }
        }
    }
}
