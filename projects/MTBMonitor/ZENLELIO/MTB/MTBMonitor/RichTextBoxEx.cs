using System.Windows.Forms;

namespace ZENLELIO.MTB.MTBMonitor
{
	/// <summary>
	/// RichTextBox that can show its last line.
	/// </summary>
	internal class RichTextBoxEx : RichTextBox
	{
		public void ScrollToBottom()
		{
			Select(TextLength, 0);
			ScrollToCaret();
		}
	}
}
