/*
 * A changer exposed through IMTBContrastChanger; its only code is a constructor that selects
 * Version2 multiple-client monitoring on the inherited component.
 */
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
	#region Docu
	/// <summary>
	/// Kontrast Methoden
	/// </summary>
	#endregion
	public class MTBCtrlDL450ContrastChanger : MTBCtrlCan29StandAloneChanger, IMTBContrastChanger
	{

        public MTBCtrlDL450ContrastChanger(MTBCtrlDevice device)
            :
            base(device)
        {
            // Set after the base constructor, so it overrides any earlier choice.
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }

	} // class MTBCtrlDL450ContrastChanger
}
