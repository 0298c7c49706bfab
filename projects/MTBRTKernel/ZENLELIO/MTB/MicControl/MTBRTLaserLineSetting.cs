/*
 * Holds one laser line's on/off state and intensity under a fixed ID, and tracks separately
 * whether each value has been set. The setters and the three-argument constructor mark a value as
 * set, while the ID-only constructor leaves both unset. Clone goes through the copy constructor,
 * so copies keep values and flags.
 */
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  public class MTBRTLaserLineSetting : System.ICloneable
  {
    public readonly string ID;
    private MTBOnOff m_OnOff;
    private double m_Intensity = 0.0;
    /// <summary>
    /// These flags tell an unset value apart from one set to its default, since 0.0 intensity looks
    /// the same either way.
    /// </summary>
    private bool m_HasOnOff = false;
    private bool m_HasIntensity = false;

    /// <summary>
    /// Both Has flags stay false here.
    /// </summary>
    public MTBRTLaserLineSetting(string iD)
    {
      ID = iD;
    }

    public MTBRTLaserLineSetting(string iD, MTBOnOff onOff, double intensity)
    {
      ID = iD;
      m_OnOff = onOff;
      m_Intensity = intensity;
      m_HasOnOff = true;
      m_HasIntensity = true;
    }

    public MTBRTLaserLineSetting(MTBRTLaserLineSetting laserLineSetting)
    {
      ID = laserLineSetting.ID;
      m_OnOff = laserLineSetting.m_OnOff;
      m_Intensity = laserLineSetting.m_Intensity;
      m_HasOnOff = laserLineSetting.m_HasOnOff;
      m_HasIntensity = laserLineSetting.m_HasIntensity;
    }

    public virtual object Clone()
    {
      return new MTBRTLaserLineSetting(this);
    }

    public bool HasOnOff
    {
      get { return m_HasOnOff; }
    }

    public MTBOnOff OnOff
    {
      // Returns the default when HasOnOff is false, so callers should check the flag first.
      get { return m_OnOff; }
      set
      {
        m_OnOff = value;
        m_HasOnOff = true;
      }
    }

    public double Intensity
    {
      get { return m_Intensity; }
      set
      {
        m_Intensity = value;
        m_HasIntensity = true;
      }
    }

    public bool HasIntensity
    {
      get { return m_HasIntensity; }
    }
  }
}
