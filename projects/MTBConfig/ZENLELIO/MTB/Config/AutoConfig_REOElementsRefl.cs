/*
 * Turns a scanned REO element into a user component. CreateNode adds a REO reflector entry built
 * from this object to the user components file, reloads the components and returns the new
 * component's Name.
 */
using System.Windows.Forms;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
  public class AutoConfig_REOElementsRefl : AutoConfig_REOElements , IGetREOReflectorEntries
  {
  
    public override string CreateNode(MainForm mainForm, IPort port, short procId)
    {

      XmlNode compNode = MTBCreateUserComponents.AddToUserComponentsFile(mainForm.m_MTBConfiguration, MTBCreateUserComponents.REOReflector(this));

      mainForm.LoadMTBComponents();

      return MTBConfigUtil.GetInnerText(compNode.Attributes["Name"]);
    }

    #region IGetREOReflectorEntries Member

    /// <summary>
    /// Returns the AutoConfigID stored by the inherited Scan, so Scan must run first for this to
    /// hold a name.
    /// </summary>
    public string Name
    {
      get { return this.AutoConfigID; }
    }
    #endregion
  }
}
