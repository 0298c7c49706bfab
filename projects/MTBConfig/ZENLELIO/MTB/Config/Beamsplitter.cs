using System;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Representing a User Definable Active beamsplitter.
    /// </summary>
    internal class Beamsplitter : ISpectralinfluencer
    {
        /// <summary>
        /// Returns the MTBType/MTBData.PropertyClass value
        /// </summary>
        public string GetMTBType()
        {
            // This string is the PropertyClass/MTBType value that identifies a beamsplitter node,
            // so it must stay identical to the Type attribute written by GetNewFilter.
            return "Beamsplitter";
        }

        /// <summary>
        /// Returns an string that contains an XML Element / Composite that represents and points to a new a Beamsplitter.
        /// </summary>
        /// <param name="newNodeName"></param>
        /// <returns>XML string</returns>
        public string GetNewFilter(string newNodeName)
        {
            // newNodeName is concatenated into attribute values unescaped, so a name holding a
            // quote or angle bracket yields XML that does not parse. Both Name attributes carry
            // the "User." prefix while DisplayName keeps the plain name.
            string xml = "<Node Name='User." + newNodeName + "' Type='Beamsplitter' UserDefined='true' Version='2.0'>" +
                         "<Configuration Parent='.//ChangerElements'>" +
                            "<Element Class='MTBCtrlSpectralInfluencer,MTBKernel' Name='User." + newNodeName + "' DisplayName='" + newNodeName + "'>" +
                                "<Features>BS</Features><OrderNo>000000-0000-000</OrderNo>" +
                            "</Element>" +
                          "</Configuration>" +
                          "<Icon>BeamSplitter</Icon>" +
                          "<PropertyClass>ZENLELIO.MTB.Config.PropSpectralInfluencer</PropertyClass>" +
                      "</Node>";

            return xml;

        }

        /// <summary>
        /// Returns the Headline of the Table1 in the detail Pane
        /// </summary>
        public string GetTable1Headline()
        {
            // The headline shown above the table whose tag is Table1Tag; keep the two pairs
            // matched.
            return "Transmission [nm]";
        }

        /// <summary>
        /// Returns the Headline of the Table2 in the detail Pane
        /// </summary>
        public string GetTable2Headline()
        {
            return "Reflection [nm]";
        }


        /// <summary>
        /// Returns the tag of Table1.
        /// </summary>
        public string Table1Tag
        {
            get
            {
                // The tag of table 1 pairs with the "Transmission [nm]" headline; table 2 pairs
                // "Reflection" with "Reflection [nm]".
                return "Transmission";
            }
        }

        /// <summary>
        /// Returns the tag of Table2.
        /// </summary>
        public string Table2Tag
        {
            get
            {
                return "Reflection";
            }
        }
    }
}
