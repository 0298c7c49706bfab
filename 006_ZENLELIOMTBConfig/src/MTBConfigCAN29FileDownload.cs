using System;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// File download to a CAN 2.9 node (component lists, objective lists, programs). The transfer
	/// protocol of the devices is given nowhere in the project, so every transfer is refused with
	/// an exception, which the callers show.
	/// </summary>
	public class MTBConfigCAN29FileDownload
	{
		private MTBConfigIOCAN29 m_io;

		public MTBConfigCAN29FileDownload(MTBConfigIOCAN29 io)
		{
			m_io = io;
		}

		public void SingleFileDownload(short node, byte[] data, string devicePath)
		{
			throw Refused(node, devicePath);
		}

		public void SingleFileDownloadDF2(short node, byte[] data, string devicePath)
		{
			throw Refused(node, devicePath);
		}

		public void ExecuteFile(short node, string devicePath, int timeout)
		{
			throw Refused(node, devicePath);
		}

		public void FinishDownload(short node)
		{
		}

		public void Reboot(short node)
		{
			throw Refused(node, "");
		}

		private static Exception Refused(short node, string devicePath)
		{
			return new NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"CAN 2.9 file download to node {0} ({1}) is not available: the transfer protocol is unknown.", node, devicePath));
		}
	}
}
