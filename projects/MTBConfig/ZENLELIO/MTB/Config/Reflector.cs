/*
 * Describes the "Reflector" filter set, turning a node name and short name into an XML node
 * definition for a user-defined reflector.
 */
using System;

namespace ZENLELIO.MTB.Config
{
    class Reflector : IFilterSet
    {

        public string GetMTBType()
        {
            return "Reflector";
        }

        /// <summary>
        /// Both arguments are spliced into the markup as given. newNodeName fills Name and
        /// AutoConfigID as "User." plus the name, and also fills DisplayName and LongName. For
        /// example, "A" and "B" give Name='User.A' and &lt;ShortName2&gt;B&lt;/ShortName2&gt;.
        /// </summary>
        public string GetNewFilter(string newNodeName, string newShortName2)
        {
            return "<Node Name='User." + newNodeName +
                                 "' Type='" + GetMTBType() +
                                 "' AutoConfigID='User." + newNodeName +
                                 "' DisplayName='" + newNodeName +
                                 "' UserDefined='true' Version='1.2'><Configuration Parent='.//ChangerElements'>" +
                                 "<Element Class='MTBCtrlReflector,MTBKernel' Name='User." + newNodeName +
                                 "' DisplayName='" + newNodeName +
                                 "' Position='0'><Usage>RL_Fluor</Usage><ACRModuleType>2</ACRModuleType><ACRVersion>1</ACRVersion>" +
                                 "<LongName>" + newNodeName +
                                 "</LongName><ShortName1>User</ShortName1><ShortName2>" + newShortName2 +
                                 "</ShortName2></Element></Configuration>" +
                                 "<Icon>Reflector</Icon><PropertyClass>ZENLELIO.MTB.Config.PropReflector</PropertyClass></Node>";
        }

        public bool HasAreas
        {
            // Always true for this filter type.
            get { return true; }
        }
    }
}
