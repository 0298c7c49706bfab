using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Lamp classes differ only in their interface and lamp type; the LED variants override the lamp
  /// type.
  /// </summary>
  public class MTBCtrlRLHalogenLampAxioImagerD1 : MTBCtrlLampAxioImagerD1, IMTBRLHalogenLamp
  {
    /// <summary>
    /// Cosntructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlRLHalogenLampAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }
  }

  public class MTBCtrlTLHalogenLampAxioImagerD1 : MTBCtrlLampAxioImagerD1, IMTBTLHalogenLamp
  {
    /// <summary>
    /// Constructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlTLHalogenLampAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
    }
  }

  /// <summary>
  /// The LED lamp still implements the halogen lamp interface, so clients see it as that lamp kind.
  /// </summary>
  public class MTBCtrlRLLEDLampAxioImagerD1 : MTBCtrlLampAxioImagerD1, IMTBRLHalogenLamp
  {
    /// <summary>
    /// Cosntructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlRLLEDLampAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
      m_LampType = MTBLampType.LED;
    }
  }

  public class MTBCtrlTLLEDLampAxioImagerD1 : MTBCtrlLampAxioImagerD1, IMTBTLHalogenLamp
  {
    /// <summary>
    /// Constructor of class
    /// </summary>
    /// <param name="device"></param>
    public MTBCtrlTLLEDLampAxioImagerD1(MTBCtrlDevice device)
      : base(device)
    {
      m_LampType = MTBLampType.LED;
    }
  }
}
