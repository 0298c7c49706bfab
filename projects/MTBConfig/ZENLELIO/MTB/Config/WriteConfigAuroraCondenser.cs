/*
 * Writes the condenser's auto-configuration ID into the main node's descriptor. The component's
 * Name attribute is looked up as a Node in the reference components document, and that node's
 * AutoConfigID text is written as entry 127 of the Condenser descriptor. The write sits between
 * LockDescriptor and UpdateDescriptor. Any exception unlocks the descriptor, shows an error naming
 * the component and makes Write return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.MicControl;
using System.Globalization;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAuroraCondenser : IWriteConfigAurora
    {
        public WriteConfigAuroraCondenser()
		{
		}

        public bool Write(XmlNode node, MTBConfigIOAurora io, XPathNavigator mtbComponents)
        {
            string cn = "";
            try
            {
                //the name of the children in the hardware file (HWConfig)
                string genName = MTBConfigUtil.GetInnerText(node.Attributes["Name"]);
                //the name of the component
                cn = MTBConfigResource.GetComponentName(node);
                //the name of the autoconfig ID in the file MTBComponents (Reference file)
                string acID = MTBConfigUtil.GetInnerText(mtbComponents, "//Node[@Name='" + genName + "']/@AutoConfigID");

                io.LockDescriptor(AurNode.Main);
                io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Condenser, 127, Can29DescriptorEntryDataFormat.Text, acID);
                io.UpdateDescriptor(AurNode.Main);
            }
            catch (System.Exception ex)
            {
                // On failure the lock is released with an unlock instead of the update.
                io.UnlockDescriptor(AurNode.Main);
				ErrorMessageBox.Show(new System.Exception (string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WritingDataForComponent"), cn), ex));
                return false;
            }
            return true;
        }
    }
}
