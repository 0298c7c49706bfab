/*
 * Reads a boolean state from the "State" child of an XML configuration node after the base
 * element's own setup, and sets ConfigurationHasChanged when an earlier configuration's state
 * differs.
 */
using System;
using System.Security.Permissions;
using System.Xml;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;


namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlBoolState: MTBCtrlChangerElement 
  {
    protected bool m_State; 
    /// <summary>
    /// constructor for MTBCtrlBoolState.
    /// </summary>
    protected MTBCtrlBoolState(MTBCtrlChanger changer, int position)  : base(changer, position)
    {
    }
    
    public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
    {
      if (node == null)
        return;

      base.InitFromXML(node, toCompare);

      try 
      {
        // A missing "State" element or text Boolean.Parse rejects (such as "yes") throws here, and
        // the error is rethrown as MTBException carrying this element's name.
        string strState = node["State"].InnerXml;
        m_State = Boolean.Parse(strState);
      }
      catch(Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), MTBExceptionCode.InternalError, ex, "BoolState "+ "\"" + Name + "\"");
      }

      if (null == toCompare) return;
      // Skips the comparison when the base setup has already flagged a change.
      if (ConfigurationHasChanged) return;
      // toCompare must be an MTBCtrlBoolState, or this cast throws.
      MTBCtrlBoolState other = (MTBCtrlBoolState)toCompare;
      
      if (m_State != other.m_State)
        ConfigurationHasChanged = true;

    }

  }
}
