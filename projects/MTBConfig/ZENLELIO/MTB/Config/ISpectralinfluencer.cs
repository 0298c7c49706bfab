namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Spectralinfluencer like Beamsplitter that can be user generated
    /// </summary>
    internal interface ISpectralinfluencer
    {
        /// <summary>
        /// Returns the MTBType/MTBData.PropertyClass value
        /// </summary>
        string GetMTBType();

        /// <summary>
        /// Returns an XML string that contains an element / node that represents and points to a new node.
        /// </summary>
        /// <param name="newNodeName"></param>
        /// <returns>XML string or empty string on failure</returns>
        string GetNewFilter(string newNodeName);

        /// <summary>
        /// Returns the Headline of the Table1 in the detail Pane
        /// </summary>
        string GetTable1Headline();

        /// <summary>
        /// Returns the Headline of the Table2 in the detail Pane
        /// </summary>
        string GetTable2Headline();

        /// <summary>
        /// Returns the tag of Table1.
        /// </summary>
        string Table1Tag { get; }

        /// <summary>
        /// Returns the tag of Table2.
        /// </summary>
        string Table2Tag { get; }
   }
}
