using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Class for the FL LEd changer on AxioScope.Lab
    /// </summary>
    public class MTBCtrlFLLEDChangerAxioscopeLab : MTBCtrlCan29StandAloneChanger, IMTBLEDModuleChanger
	{
		/// <summary> 
		/// Default Constructor 
		/// </summary>
		/// <param name="device"></param>
		public MTBCtrlFLLEDChangerAxioscopeLab(MTBCtrlDevice device) : base( device )
		{
			// Requests from several clients are masked, as on the tube-lens changer.
			m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
		}
	}
}
