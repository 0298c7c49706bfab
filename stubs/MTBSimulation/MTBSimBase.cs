// Stand-in for the simulated device firmware (assembly MTBSimulation): no real firmware can be had
// here. A simulated device keeps its port settings, its identity from the configuration's
// <Simulation> node and the simulated components the kernel hands it.
using System;
using System.Collections;
using System.Xml;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Simulation
{
	public class MTBSimBase : IMTBSimDevice
	{
		protected CZCom_PortType m_PortType;
		protected int m_PortNo;
		protected int m_PortBaud;
		protected bool m_RTSCTS;
		protected string m_PortAddr;
		protected ArrayList m_Components = new ArrayList();
		protected bool m_Running;

		public MTBSimBase(CZCom_PortType portType, int portNo, int portBaud, bool rtscts, string portAddr, int dataBits, int parity, int stopBits)
		{
			m_PortType = portType;
			m_PortNo = portNo;
			m_PortBaud = portBaud;
			m_RTSCTS = rtscts;
			m_PortAddr = portAddr;
		}

		/// <summary>The configuration's <Simulation> node: the identity the firmware reports.</summary>
		protected XmlNode m_Settings;

		public virtual void InitFromXML(XmlNode node)
		{
			m_Settings = node;
		}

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
