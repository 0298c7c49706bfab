// Stand-in for the simulated real-time device (assembly MTBRTSimulation): no real firmware can be
// had here. The RT devices' hardware is answered by the RT controller stand-in (stubs/RT); the
// simulated device only keeps its running state and the simulated components the kernel hands it.
using System.Collections;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBRTSimBase : IMTBSimDevice
	{
		protected ArrayList m_Components = new ArrayList();
		protected bool m_Running;

		public virtual void StartSimulation()
		{
			m_Running = true;
		}

		public virtual void AddComponent(object component)
		{
			m_Components.Add(component);
		}

		public virtual void Dispose()
		{
			m_Running = false;
			m_Components.Clear();
		}
	}
}
