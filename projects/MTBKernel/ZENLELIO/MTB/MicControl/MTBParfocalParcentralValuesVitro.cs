/*
 * Stores the per-objective correction offsets for the Vitro microscope manager in m_Values, keyed
 * by objective position, with each entry holding [z, x, y]. InitFromXML fills positions 1 to 6
 * from the ParfocalCorrection and ParcentralCorrection elements that the manager's WriteSettings
 * produces. FinishInitialization applies the current objective's offsets to the focus and stage
 * axes when the matching correction and its silent mode are both on. ReadValues and SetValuesCmd
 * only read and update the dictionary; they send nothing to the hardware.
 */
using System;
using System.Xml;
using System.Reflection;
using log4net;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBParfocalParcentralValuesVitro : MTBParfocalParcentralValues
  {
    #region Private members
    /// <summary>
    /// This instance variables is used to log all Exceptions and infos
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #endregion

    #region Construction and destruction

    public MTBParfocalParcentralValuesVitro(MTBCtrlMicroscopeManager microscopeManager)
      : base(microscopeManager)
    {
    }

    #endregion

    #region Initialization and Termination

    public override void InitFromXML(XmlNode node)
    {
      if (node == null) return;

      if (log != null)
      {
        if (log.IsDebugEnabled) { log.Debug("InitFromXML"); }
      }

      base.InitFromXML(node);

      try
      {
        // Entries for positions 1 to 6 are always written, and missing elements default to 0. For
        // example, if only <Objective2 z='40'/> exists, position 2 gets [40, 0, 0] and the rest
        // get [0, 0, 0].
        for (int i = 1; i <= 6; i++)
        {
          int zValue = 0;
          int xValue = 0;
          int yValue = 0;

          XmlNode parNode = node["ParfocalCorrection"];
          if (parNode != null)
          {
            XmlNode objNode = parNode["Objective" + i.ToString()];
            if (objNode != null)
            {
              // A missing attribute or non-numeric text throws and is rethrown below as a
              // configuration-file MTBException naming the owning manager.
              zValue = int.Parse(objNode.Attributes["z"].InnerXml);
            }
          }

          parNode = node["ParcentralCorrection"];
          if (parNode != null)
          {
            XmlNode objNode = parNode["Objective" + i.ToString()];
            if (objNode != null)
            {
              xValue = int.Parse(objNode.Attributes["x"].InnerXml);
              yValue = int.Parse(objNode.Attributes["y"].InnerXml);
            }
          }

          var values = new[] { zValue, xValue, yValue };
          m_Values[new ValuesKey(new[] { i })] = values;
        }
      }
      catch (Exception ex)
      {
        throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"), unchecked((MTBExceptionCode)0x80041003), ex, "Component \"" + m_OwnerMicroscopeManager.Name + "\"");
      }
    }

    public override bool FinishInitialization()
    {
      if (!base.FinishInitialization())
        return false;

      int cur = 0;
      if (m_ObjectiveChanger != null)
      {
        cur = m_ObjectiveChanger.Position;
      }

      // Position 0, which is also used when there is no objective changer, applies no offsets and
      // still counts as success.
      if (cur == 0) return true;

      // parfocal correction
      if (m_OwnerMicroscopeManager.HasParfocalCorrection &&
          m_OwnerMicroscopeManager.ParfocalCorrection == MTBOnOff.On &&
          m_OwnerMicroscopeManager.HasParfocalCorrectionSilentMode &&
          m_OwnerMicroscopeManager.ParfocalCorrectionSilentModeOnOff == MTBOnOff.On &&
          m_Focus != null)
      {
        // The z value at index 0 of the current objective's entry becomes the focus correction
        // offset.
        MTBCtrlFocusVitro focus = (MTBCtrlFocusVitro)m_Focus;
        focus.SetNewCorrectionOffset(m_Values[new ValuesKey(new[] { cur })][0], null);
      }

      // parcentral correction
      if (m_OwnerMicroscopeManager.HasParcentralCorrection &&
          m_OwnerMicroscopeManager.ParcentralCorrectionOnOff == MTBOnOff.On &&
          m_OwnerMicroscopeManager.HasParcentralCorrectionSilentMode &&
          m_OwnerMicroscopeManager.ParcentralCorrectionSilentModeOnOff == MTBOnOff.On &&
          m_XAxis != null && m_YAxis != null)
      {
        // The x value at index 1 goes to the X axis and the y value at index 2 goes to the Y axis,
        // and both axes must be present.
        MTBCtrlStageAxisVitro axis = (MTBCtrlStageAxisVitro)m_XAxis;
        axis.SetNewCorrectionOffset(m_Values[new ValuesKey(new[] { cur })][1], null);
        axis = (MTBCtrlStageAxisVitro)m_YAxis;
        axis.SetNewCorrectionOffset(m_Values[new ValuesKey(new[] { cur })][2], null);
      }
      return true;
    }

    #endregion

    #region Parfocal and ParcentralValues Dictionary

    protected override bool ReadValues(int[] componentPositions, out int[] values)
    {
      values = m_Values[new ValuesKey(componentPositions)];
      return true;
    }

    /// <summary>
    /// Each change event is raised before the new array is stored, and the array is stored without
    /// a hardware command, so ReadValues returns it afterwards.
    /// </summary>
    protected override bool SetValuesCmd(int[] componentPositions, int[] values)
    {
      OnParfocalValueChangedEvent(componentPositions, values[0]);
      OnParcentralXValueChangedEvent(componentPositions, values[1]);
      OnParcentralYValueChangedEvent(componentPositions, values[2]);

      m_Values[new ValuesKey(componentPositions)] = values;
      return true;
    }

    #endregion
  }
}
