/*
 * A servo subclass whose only change is to enable multiple-client monitoring on the inherited
 * stand-alone component.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
    #region Docu
    /// <summary>
    /// ContrastAdjust Servo
    /// </summary>
    #endregion
    public class MTBCtrlDL450ContrastAdjust : MTBCtrlCan29StandAloneServo
    {

        public MTBCtrlDL450ContrastAdjust(MTBCtrlDevice device)
            : base(device)
        {
            // Uses the boolean switch, where the changer classes instead pick a monitoring type.
            m_BaseCan29StandAloneComponent.UseMultipleClientMonitoring = true;
        }

	} // class MTBCtrlDL450ContrastAdjust
}
