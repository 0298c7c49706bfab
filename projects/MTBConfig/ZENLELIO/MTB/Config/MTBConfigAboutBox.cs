/*
 * Fixed dialog showing the editor's product, version and company from Application. A read-only box
 * beneath lists the connected server's MTB version, service packs and loaded assemblies, one after
 * another on separate lines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Product and version of the editor and of the server it is connected to, with the server's
	/// service packs and loaded assemblies.
	/// </summary>
	public class MTBConfigAboutBox : Form
	{
		public MTBConfigAboutBox(MTBConnection connection)
		{
			Label labelProduct = new Label();
			TextBox textBoxInfo = new TextBox();
			Button buttonOK = new Button();
			labelProduct.SetBounds(12, 12, 400, 40);
			labelProduct.Text = Application.ProductName + " " + Application.ProductVersion + Environment.NewLine + Application.CompanyName;
			textBoxInfo.SetBounds(12, 56, 400, 200);
			textBoxInfo.Multiline = true;
			textBoxInfo.ReadOnly = true;
			textBoxInfo.ScrollBars = ScrollBars.Both;
			// Reading these properties asks the server and can throw. The exception message then
			// fills the box, so the dialog still opens.
			try
			{
				textBoxInfo.Text = "MTB " + connection.MTBVersion + Environment.NewLine + connection.InstalledServicePacks
					+ Environment.NewLine + connection.LoadedAssemblies;
			}
			catch (Exception e)
			{
				textBoxInfo.Text = e.Message;
			}
			buttonOK.SetBounds(327, 264, 85, 23);
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			Controls.AddRange(new Control[] { labelProduct, textBoxInfo, buttonOK });
			AcceptButton = buttonOK;
			ClientSize = new Size(424, 299);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Application.ProductName;
		}
	}
}
