using System;
using System.Text;
using System.Xml;
using System.Globalization;


namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Report Klasse für CAN29 Can-Nodes
    /// </summary>
    internal class ReportCAN29Node : ReportCAN29Base
    {
        #region public functions
        public ReportCAN29Node()
        {
            m_HasMainInterfaceForComponents = false;
        }
        #endregion


        #region protected member functions

        // ***********************************************************************
        /// <summary>
        /// wertet die darstellenden Blöcke der TechModelXML aus
        /// liest die Daten von der Hardware aus
        /// außerdem die daten aus den Descriptortabellen
        /// </summary>
        /// <param name="deviceNode">Node im XML für dieses Gerät</param>
        /// <returns>true: Gerätekommunikation kann erfolgen</returns>
        /// <returns>false: Gerätekommunikation failed, nachgelagerte Methode bricht ab</returns>
        // ***********************************************************************
        protected override bool CheckCommunication(XmlNode deviceNode, ref StringBuilder report)
        {
            // The CanNode attribute is required and decimal; a missing attribute throws
            // NullReferenceException and a hex value such as "0x38" or a value outside Int16
            // throws in Parse.
            m_mainNode = Int16.Parse(deviceNode.Attributes["CanNode"].InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture);
            // The node table is rebuilt here because InitTables may have run before m_mainNode was
            // read from the XML.
            m_CanNodes = new ReportBase.ListEntry[1] { new ReportBase.ListEntry("CAN node", m_mainNode) };
            // An empty or missing attribute leaves the list as it was, so a node with no changers
            // in the XML keeps whatever InitTables set, which here is null.
            SetComponents(MTBConfigUtil.GetInnerText(deviceNode, "TechReport/@Changers"), ref m_Changers);
            SetComponents(MTBConfigUtil.GetInnerText(deviceNode, "TechReport/@Servos"), ref m_Servos);
            SetComponents(MTBConfigUtil.GetInnerText(deviceNode, "TechReport/@Axes"), ref m_Axes);

            // The tables must be filled before the base check runs, since the report is built from
            // them.
            return base.CheckCommunication(deviceNode, ref report);
        }



        // ***********************************************************************
        /// <summary>
        /// Tabellenfelder aus Device-ReportClasse initialisieren
        /// solange nicht schoen überschreibbar - nur hier fällt mir nichts besseres ein.
        /// (Die Felder müssen alle auch im XML vorhanden sein!!!)
        /// </summary>
        // ***********************************************************************
        #region protected override void InitTables()
        protected override void InitTables()
        {
            // m_mainNode may still be unset at this point; CheckCommunication replaces this entry
            // with the address from the XML.
            m_CanNodes = new ReportBase.ListEntry[1] { new ReportBase.ListEntry("CAN node", m_mainNode) };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
        #endregion
        #endregion



        #region private member functions
        // ***********************************************************************
        /// <summary>
        /// liest die Komponeneten aus dem XML 
        /// Format: <address in hex>;<name>/<address in hex>;<name>/...
        /// 
        /// </summary>
        /// <param name="liststring">XML string</param>
        /// <param name="list">Parameter der reportklasse</param>
        // ***********************************************************************
        #region private void SetComponents(string liststring, ref ReportBase.ListEntry[] list)
        private void SetComponents(string liststring, ref ReportBase.ListEntry[] list)
        {
            //wenn leer nicht weiter machen
            if (String.IsNullOrEmpty(liststring)) return;
            //durch / trennen
            string[] items = liststring.Split('/');
            // Sized to the number of '/' parts, so a trailing '/' or a part without ';' leaves a
            // null slot in the array.
            list = new ReportBase.ListEntry[items.Length];
            for (int i = 0; i < items.Length; ++i )
            {
                //nach hex adresse und name trennen
                string[] itemvalues = items[i].Split(';');
                // Parts without a name are skipped, not rejected, leaving their slot null.
                if (itemvalues.Length > 1)
                {
                    // The address is plain hex without a "0x" prefix: "1A;Filter" gives node 26.
                    // Hex beyond 7FFF or non-hex text throws.
                    Int16 node = Int16.Parse(itemvalues[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    list[i] = new ReportBase.ListEntry(itemvalues[1], node);
                }
            }
        }
        #endregion
        #endregion
    }
}
