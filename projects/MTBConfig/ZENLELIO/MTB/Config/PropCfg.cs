using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using BelbeNia;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Base of the online device pages: Read fetches the settings from the device of the ancestor
	/// Device node and keeps its port until the page is left; Save writes them back.
	/// </summary>
	public class PropCfg : PropBase
	{
		protected IPort m_port;
		protected short m_procID;
		protected Panel panelCfgControls;
		protected Button CfgRead;
		protected Button CfgSave;

		public PropCfg()
		{
			this.panelCfgControls = new Panel();
			this.CfgRead = new Button();
			this.CfgSave = new Button();
			this.groupBoxBase.SuspendLayout();
			this.panelCfgControls.Dock = DockStyle.Fill;
			this.panelCfgControls.AutoScroll = true;
			this.panelCfgControls.Enabled = false;
			this.panelCfgControls.Name = "panelCfgControls";
			this.CfgRead.Text = "Read";
			this.CfgRead.Dock = DockStyle.Bottom;
			this.CfgRead.Name = "CfgRead";
			this.CfgRead.Click += new EventHandler(this.CfgRead_Click);
			this.CfgSave.Text = "Save";
			this.CfgSave.Dock = DockStyle.Bottom;
			this.CfgSave.Enabled = false;
			this.CfgSave.Name = "CfgSave";
			this.CfgSave.Click += new EventHandler(this.CfgSave_Click);
			this.groupBoxBase.Controls.Add(this.panelCfgControls);
			this.groupBoxBase.Controls.Add(this.CfgSave);
			this.groupBoxBase.Controls.Add(this.CfgRead);
			this.groupBoxBase.ResumeLayout(false);
		}

		public PropCfg(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode,
			XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
			: this()
		{
			this.configTreeNode = configTreeNode;
			this.configurationXmlNode = configurationXmlNode;
			this.userComponentsXmlNode = userComponentsXmlNode;
			this.MTBConfiguration = MTBConfiguration;
			this.componentsXmlNode = componentsXmlNode;
			if (configTreeNode != null)
			{
				this.groupBoxBase.Text = configTreeNode.Text;
			}
		}

		protected string PropertyPageName
		{
			get { return groupBoxBase.Text; }
		}

		/// <summary>
		/// Called with the port open, before the settings are read.
		/// </summary>
		protected virtual void Init()
		{
		}

		protected virtual void ReadSettings()
		{
		}

		protected virtual void SaveSettings()
		{
		}

		private void OpenPort()
		{
			XmlNode device = configurationXmlNode;
			while (device != null && device.Name != "Device")
			{
				device = device.ParentNode;
			}
			m_port = new MTBConfigCanServerCache().GetPort(device, out m_procID);
		}

		private void ClosePort()
		{
			if (m_port != null)
			{
				MTBConfigCanServerCache canServer = new MTBConfigCanServerCache();
				canServer.ReleasePort(m_port);
				canServer.CloseUnusedPorts();
				m_port = null;
			}
		}

		private void CfgRead_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				ClosePort();
				OpenPort();
				Init();
				ReadSettings();
				panelCfgControls.Enabled = true;
				CfgSave.Enabled = true;
			}
			catch (Exception ex)
			{
				ClosePort();
				panelCfgControls.Enabled = false;
				CfgSave.Enabled = false;
				ErrorMessageBox.Show(new Exception(MTBConfigResource.GetResString("Exception.CfgReadFailed"), ex));
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Save is enabled only after a successful read, which leaves the port open.
		/// </summary>
		private void CfgSave_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(MTBConfigResource.GetResString("PropCfg.SaveQuestion"), PropertyPageName,
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				SaveSettings();
			}
			catch (Exception ex)
			{
				ErrorMessageBox.Show(ex);
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Mono shows the panel's scroll bars, above the controls, only on a layout pass made once
		/// the page's windows exist.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.panelCfgControls.PerformLayout();
		}

		/// <summary>
		/// Leaving the page gives the port back; the settings must be read again.
		/// </summary>
		public override void deactivate()
		{
			ClosePort();
			panelCfgControls.Enabled = false;
			CfgSave.Enabled = false;
			base.deactivate();
		}
	}
}
