/*
 * Modal dialog with a name label above a masked text box prefilled with the given password. OK and
 * Cancel set the DialogResult, and Enter and Escape trigger them. The caller reads Password after
 * ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Enters the password of one device user slot; the device stores and checks it.
	/// </summary>
	public class IM2EnterUserPassword : Form
	{
		private TextBox textBoxPassword;

		public IM2EnterUserPassword(string name, string password)
		{
			Label labelName = new Label();
			Button buttonOK = new Button();
			Button buttonCancel = new Button();
			textBoxPassword = new TextBox();
			labelName.SetBounds(12, 12, 260, 20);
			labelName.Text = name;
			textBoxPassword.SetBounds(12, 36, 260, 20);
			textBoxPassword.UseSystemPasswordChar = true;
			textBoxPassword.Text = password;
			buttonOK.SetBounds(106, 66, 80, 23);
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonCancel.SetBounds(192, 66, 80, 23);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { labelName, textBoxPassword, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new Size(284, 101);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// Returns the box text even after Cancel; only the DialogResult tells the two cases apart.
		/// </summary>
		public string Password
		{
			get { return textBoxPassword.Text; }
		}
	}
}
