/*
 * Declares a changer that also implements IMTBChanger and adds no members beyond a constructor
 * that switches the inherited component's multiple-client monitoring mode.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
    #region Docu
    /// <summary>
    /// BestMode OnOffChanger Methoden
    /// </summary>
    #endregion
    public class MTBCtrlDL450BestModeOnOffChanger : MTBCtrlCan29StandAloneChanger, IMTBChanger
    {

        public MTBCtrlDL450BestModeOnOffChanger(MTBCtrlDevice device)
            :
            base(device)
        {
            // Runs after base(device), so this value replaces whatever the base constructor set.
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }

    } // class MTBCtrlDL450BestModeOnOffChanger
}
