// Stand-in for the real-time IO server coclasses of Interop.RTServerLib (ZiLowLevelProtocolServer,
// ZiIOChannelsManager, the MicoIF IO card and its channels; COM server, not available here).
// The server keeps IO cards and channels in memory; a channel keeps the value set on it and the
// manager raises ValuesChanged for every value set. The machine has one BMCM IO card installed
// (050 asks for the card "PCIBase1000"): the server finds it with one channel of each kind, named
// here (no channel names are in the project): digital out/in 0..1, analog out/in -10..10 V.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Interop.RTServerLib
{
	public class ZiLowLevelProtocolServer : MarshalByRefObject
	{
		private readonly ZiIOChannelsManager m_IOChannelsManager = new ZiIOChannelsManager();

		public event _IZiLowLevelProtocolServerEvents_CheckClientCountEventHandler CheckClientCount;

		public ZiIOChannelsManager IOChannelsManager { get { return m_IOChannelsManager; } }

		public override object InitializeLifetimeService() { return null; }
	}

	public class ZiIOChannelsManager : MarshalByRefObject
	{
		private readonly Dictionary<string, ZiIOCard> m_Cards = new Dictionary<string, ZiIOCard>();

		public event _IZiIOChannelsManagerEvents_ValuesChangedEventHandler ValuesChanged;

		public ZiIOChannelsManager()
		{
			AddIoCard("PCIBase1000");
			ZiIOCard bmcm = m_Cards["PCIBase1000"];
			bmcm.AddChannel("PCIBase1000.DO1", ZiIOChannelType.ziIOChannelTypeDigitalOut, 0, 0, 0, false, true);
			bmcm.AddChannel("PCIBase1000.DI1", ZiIOChannelType.ziIOChannelTypeDigitalIn, 0, 0, 0, false, true);
			bmcm.AddChannel("PCIBase1000.AO1", ZiIOChannelType.ziIOChannelTypeAnalogOut, 0, 0, 0, -10.0, 10.0);
			bmcm.AddChannel("PCIBase1000.AI1", ZiIOChannelType.ziIOChannelTypeAnalogIn, 0, 0, 0, -10.0, 10.0);
		}

		public override object InitializeLifetimeService() { return null; }

		public void AddIoCard(string bstrName) { m_Cards[bstrName] = new ZiIOCard(bstrName); }
		public bool HasIoCardWithKey(string bstrKey) { return m_Cards.ContainsKey(bstrKey); }
		public IZiIOCard GetIoCardWithName(string bstrName) { return m_Cards[bstrName]; }

		public IZiIOChannel GetChannelFromKey(string bstrKey)
		{
			return m_Cards.Values.Where(c => c.HasChannelWithKey(bstrKey)).Select(c => c.GetChannel(bstrKey)).FirstOrDefault();
		}

		public string[] GetAllChannelKeysOfType(ZiIOChannelType eType)
		{
			return m_Cards.Values.SelectMany(c => c.Channels).Where(c => c.Type == eType).Select(c => c.Key).ToArray();
		}

		public object GetChannelValue(string bstrKey) { return ((ZiMicoIFChannel)GetChannelFromKey(bstrKey)).Value; }

		public void SetChannelValue(string bstrKey, object vValue)
		{
			ZiMicoIFChannel channel = (ZiMicoIFChannel)GetChannelFromKey(bstrKey);
			channel.Value = vValue;
			ValuesChanged?.Invoke(new UpdateInfo(bstrKey, vValue));
		}

		private class UpdateInfo : IZiIOChannelsUpdateInfo
		{
			private readonly string m_Key;
			private readonly object m_Value;

			public UpdateInfo(string key, object value) { m_Key = key; m_Value = value; }

			public int Count { get { return 1; } }

			public void GetInfo(int lIndex, ref string pChannelKey, ref object pValue)
			{
				pChannelKey = m_Key;
				pValue = m_Value;
			}
		}
	}

	public class ZiIOCard : MarshalByRefObject, IZiIOCard, IZiMicoIF
	{
		private readonly Dictionary<string, ZiMicoIFChannel> m_Channels = new Dictionary<string, ZiMicoIFChannel>();

		public ZiIOCard(string key) { Key = key; }

		public string Key { get; private set; }
		public IEnumerable<ZiMicoIFChannel> Channels { get { return m_Channels.Values; } }

		public override object InitializeLifetimeService() { return null; }

		public IZiIOChannel GetChannel(string bstrID) { return m_Channels[bstrID]; }
		public bool HasChannelWithKey(string bstrFullKey) { return m_Channels.ContainsKey(bstrFullKey); }

		public void AddChannel(string bstrChannelKey, ZiIOChannelType eChannelType, int lData1, int lData2, int lData3, object vMinVal, object vMaxVal)
		{
			m_Channels[bstrChannelKey] = new ZiMicoIFChannel(bstrChannelKey, eChannelType, vMinVal, vMaxVal);
		}
	}

	public class ZiMicoIFChannel : MarshalByRefObject, IZiIOChannel
	{
		public ZiMicoIFChannel(string key, ZiIOChannelType type, object minValue, object maxValue)
		{
			Key = key;
			Type = type;
			MinValue = minValue;
			MaxValue = maxValue;
			Value = minValue;
		}

		public string Key { get; private set; }
		public ZiIOChannelType Type { get; private set; }
		public object MinValue { get; private set; }
		public object MaxValue { get; private set; }
		public object Value { get; set; }
		public bool ThrowEventsDuringProtocol { get; set; }
		public ZiIOChannelPollingFrequency PollingFrequency { get; set; }

		public override object InitializeLifetimeService() { return null; }
	}
}
