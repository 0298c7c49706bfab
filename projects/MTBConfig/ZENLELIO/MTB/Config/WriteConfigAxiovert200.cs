/*
 * Axiovert200 writer whose Write ignores its inputs and always returns false.
 */
using System.Xml;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
  public class WriteConfigAxiovert200 : IWriteConfig
  {
    public bool Write(System.Xml.XmlNode node, System.Xml.XPath.XPathNavigator mtbComponents)
    {
      return false;
    }
  }

}
