using BelbeNia;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Summary for MTBCtrlBeamsplitterChangerPollux.
    /// </summary>
    public class MTBCtrlBeamsplitterChangerPollux : MTBCtrlCan29StandAloneChanger, IMTBBeamsplitterChanger
	{
		#region constructor and destructor

		/// <summary>Initializes a new instance of the MTBCtrlBeamsplitterChangerPollux class.</summary>
		/// <param name="device">The MTBCtrlDevice device.</param>
		public MTBCtrlBeamsplitterChangerPollux(MTBCtrlDevice device)
			: base(device)
		{
            // for the filter changers in fluorescence columns we have to use a special 
            // algorithm for the component monitoring because of the special hardware
            m_BaseCan29StandAloneComponent.MultipleClientMonitoring = MTBCtrlCan29StandAloneChangerComponent.MultipleClientMonitoringType.Version2;
        }

		#endregion constructor and destructor

    }
}
