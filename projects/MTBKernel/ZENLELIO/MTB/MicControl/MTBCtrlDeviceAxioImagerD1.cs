using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Device for this stand, identified by its application name define.
  /// </summary>
  public class MTBCtrlDeviceAxioImagerD1 : MTBCtrlCan29Device
  {
    /// <summary>
    /// Constructor of class
    /// </summary>
    /// <param name="root"></param>
    public MTBCtrlDeviceAxioImagerD1(MTBCtrlRoot root) : base(root)
    {
      m_ApplicationNameDefine = "PHX";
    }
  }
}
