/*
 * Shows an exception in a fixed dialog whose starting size hides the details box; Show builds the
 * box, shows it modally and disposes it. The details text is built once at construction from the
 * whole InnerException chain. The details button toggles the box and resizes the client area
 * between 112 and 274 pixels high.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Shows an exception's message; the details button shows or hides the inner exceptions and
	/// the stack trace.
	/// </summary>
	public class ErrorMessageBox : Form
	{
		private Label labelMessage;
		private TextBox textBoxDetails;
		private Button okButton;
		private Button detailsButton;

		private ErrorMessageBox(Exception e)
		{
			this.labelMessage = new Label();
			this.textBoxDetails = new TextBox();
			this.okButton = new Button();
			this.detailsButton = new Button();
			this.SuspendLayout();
			this.labelMessage.Location = new Point(12, 12);
			this.labelMessage.Size = new Size(400, 60);
			this.labelMessage.Text = e.Message;
			this.okButton.Location = new Point(256, 80);
			this.okButton.Text = "OK";
			this.okButton.DialogResult = DialogResult.OK;
			this.detailsButton.Location = new Point(337, 80);
			this.detailsButton.Text = MTBConfigResource.GetResString("detailsButton.Text");
			this.detailsButton.Click += new EventHandler(this.detailsButton_Click);
			this.textBoxDetails.Location = new Point(12, 112);
			this.textBoxDetails.Size = new Size(400, 150);
			this.textBoxDetails.Multiline = true;
			this.textBoxDetails.ReadOnly = true;
			this.textBoxDetails.ScrollBars = ScrollBars.Both;
			this.textBoxDetails.Visible = false;
			StringBuilder details = new StringBuilder();
			// Walks from the outer exception inward, adding type name and message, then the stack
			// trace. The trace is null for an exception that was never thrown, such as those
			// MTBConfigAutoConfig creates, and leaves an empty line.
			for (Exception inner = e; inner != null; inner = inner.InnerException)
			{
				details.AppendLine(inner.GetType().FullName + ": " + inner.Message);
				details.AppendLine(inner.StackTrace);
			}
			this.textBoxDetails.Text = details.ToString();
			// A height of 112 ends right where textBoxDetails begins at y 112, so the box stays
			// cut off until the button enlarges the form.
			this.ClientSize = new Size(424, 112);
			this.Controls.AddRange(new Control[] { this.labelMessage, this.okButton, this.detailsButton, this.textBoxDetails });
			this.AcceptButton = this.okButton;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = Application.ProductName;
			this.ResumeLayout(false);
		}

		private void detailsButton_Click(object sender, EventArgs e)
		{
			this.textBoxDetails.Visible = !this.textBoxDetails.Visible;
			// 274 = 112 (top of the box) + 150 (box height) + 12 (margin).
			this.ClientSize = new Size(424, this.textBoxDetails.Visible ? 274 : 112);
			this.detailsButton.Text = MTBConfigResource.GetResString(this.textBoxDetails.Visible ? "detailsButton.HideText" : "detailsButton.Text");
		}

		public static void Show(Exception e)
		{
			// using disposes the form once the modal call returns, since ShowDialog does not
			// dispose it.
			using (ErrorMessageBox box = new ErrorMessageBox(e))
			{
				box.ShowDialog();
			}
		}
	}
}
