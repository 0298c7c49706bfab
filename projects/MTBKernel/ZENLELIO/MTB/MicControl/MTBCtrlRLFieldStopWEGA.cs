/*
 * A servo subclass that only enables multiple-client monitoring on its inherited stand-alone
 * component; all other behaviour comes from MTBCtrlCan29StandAloneServo.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
  #region Docu
  /// <summary>
  /// Feldblende Methoden
  /// </summary>
  #endregion
  public class MTBCtrlRLFieldStopWEGA : MTBCtrlCan29StandAloneServo
  {

    public MTBCtrlRLFieldStopWEGA(MTBCtrlDevice device)
      :
      base(device)
    {
      m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
    }

	} // class MTBCtrlRLFieldStopWEGA
}
