using System;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// File download to a CAN 2.9 node (component lists, objective lists, programs): the file is
	/// opened on the node under its device path, sent in blocks and closed; ExecuteFile starts a
	/// file the node holds, FinishDownload ends the download, Reboot restarts the node.
	/// The transfer protocol is given nowhere in the project, so its values are chosen here:
	/// command class 0x19, command number 22 with the sub numbers below; open carries the path
	/// (zero-terminated) and the file length, a block its offset (32 bits) and at most 240 bytes,
	/// so that it fits a CAN 2.9 message (255 data bytes); every request but the reboot is answered
	/// with a two-byte error code, 0 when done.
	/// </summary>
	public class MTBConfigCAN29FileDownload
	{
		private const short FileCmdClass = 0x19;
		private const short FileCmdNbr = 22;
		private const short SubOpen = 1;
		private const short SubBlock = 2;
		private const short SubClose = 3;
		private const short SubExecute = 4;
		private const short SubFinish = 5;
		private const short SubReboot = 6;
		private const int BlockSize = 240;

		private MTBConfigIOCAN29 m_io;

		public MTBConfigCAN29FileDownload(MTBConfigIOCAN29 io)
		{
			m_io = io;
		}

		public void SingleFileDownload(short node, byte[] data, string devicePath)
		{
			Request(node, SubOpen, MTBTool.ConvertCan29Data(devicePath, data.Length), 0);
			for (int offset = 0; offset < data.Length; offset += BlockSize)
			{
				byte[] block = new byte[Math.Min(BlockSize, data.Length - offset)];
				Array.Copy(data, offset, block, 0, block.Length);
				Request(node, SubBlock, MTBTool.ConvertCan29Data(offset, block), 0);
			}
			Request(node, SubClose, null, 0);
		}

		/// <summary>
		/// The Definite Focus 2 page reboots the unit after the download instead of finishing it,
		/// so the download is finished here.
		/// </summary>
		public void SingleFileDownloadDF2(short node, byte[] data, string devicePath)
		{
			SingleFileDownload(node, data, devicePath);
			FinishDownload(node);
		}

		public void ExecuteFile(short node, string devicePath, int timeout)
		{
			Request(node, SubExecute, MTBTool.ConvertCan29Data(devicePath), timeout);
		}

		public void FinishDownload(short node)
		{
			Request(node, SubFinish, null, 0);
		}

		/// <summary>
		/// The node restarts without answering.
		/// </summary>
		public void Reboot(short node)
		{
			m_io.Send(node, FileCmdClass, FileCmdNbr, SubReboot, null);
		}

		/// <summary>
		/// With an expected answer length of 0, SendRead takes the two-byte answer as the error
		/// code and throws on a code other than 0; no answer throws its read error.
		/// </summary>
		private void Request(short node, short subNbr, byte[] data, int timeout)
		{
			m_io.SendRead(node, FileCmdClass, FileCmdNbr, subNbr, data, timeout, 0);
		}
	}
}
