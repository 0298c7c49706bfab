using System;
using System.Text;

namespace ZENLELIO.MTB.MTBMonitor
{
	/// <summary>
	/// Turns the bytes of a string or Palm message into display text: printable ASCII as is,
	/// every other byte as &lt;XX&gt;. A device refuses a command by answering NAK (0x15).
	/// </summary>
	internal sealed class MTBEncoder
	{
		private const byte Nak = 0x15;
		private static readonly MTBEncoder s_Instance = new MTBEncoder();

		public static MTBEncoder Instance
		{
			get { return s_Instance; }
		}

		public string GetString(byte[] bytes)
		{
			bool refusedByDevice;
			return GetString(bytes, out refusedByDevice);
		}

		public string GetString(byte[] bytes, out bool refusedByDevice)
		{
			refusedByDevice = Array.IndexOf(bytes, Nak) >= 0;
			StringBuilder sb = new StringBuilder(bytes.Length);
			foreach (byte b in bytes)
			{
				if (b >= 0x20 && b < 0x7F)
					sb.Append((char)b);
				else
					sb.AppendFormat("<{0:X2}>", b);
			}
			return sb.ToString();
		}
	}
}
