/*
 * Defines the ApoTome device, which only sets its application name on top of the base CAN device.
 */
namespace ZENLELIO.MTB.MicControl
{
  public class MTBCtrlCan29ApoTomeDevice : MTBCtrlCan29Device
  {
    #region Public Cons, Dest
    public MTBCtrlCan29ApoTomeDevice(MTBCtrlRoot root) : base(root)
    {
      m_ApplicationNameDefine = "AT2_ApoTome";
    }
    #endregion
  }
}
