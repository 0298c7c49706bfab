/*
 * Describes the "VivaTome2Reflector" filter set, turning a node name and short name into an XML
 * node definition for a user-defined reflector.
 */
using System;

namespace ZENLELIO.MTB.Config
{
    class VivaTome2Reflector : IFilterSet
    {

        public string GetMTBType()
        {
            return "VivaTome2Reflector";
        }

        public string GetNewFilter(string newNodeName, string newShortName2)
        {
            // Only the Type attribute, taken from GetMTBType, differs from the plain reflector
            // template. The element class, icon and property class stay the reflector ones. For
            // names "A" and "B" the result has Type='VivaTome2Reflector', DisplayName='A' and
            // <ShortName2>B</ShortName2>.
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
