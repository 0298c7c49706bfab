/*
 * A device property page that adds an "update components" button for sending the component lists
 * to the connected instrument. On click, after a Yes/No confirmation, it gets a port and
 * destination node from the CAN server cache and builds a CAN29 file download over them. It then
 * GZip-compresses the objectives and reflectors XML files into \Temp on the target and sends
 * UnzipComp.exe from the application folder there as well. Finally it executes that program and
 * calls FinishDownload. Errors from the download steps and from the finishing step are each shown
 * in a message box, not rethrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using IPort = BelbeNia.IPort;

namespace ZENLELIO.MTB.Config
{
    public class PropDeviceUpdateComponents : PropDevice
    {
        private System.ComponentModel.IContainer components;
        private Button UpdateComponents;

        public PropDeviceUpdateComponents()
        {
            InitializeComponent();
        }

        public PropDeviceUpdateComponents(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration) : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base handler runs first, then the button is disabled while hardware simulation is
        /// checked, because the update needs a real device.
        /// </summary>
        protected override void simulateHardware_CheckedChanged(object sender, EventArgs e)
        {
            base.simulateHardware_CheckedChanged(sender, e);

            UpdateComponents.Enabled = !simulateHardware.Checked;
        }

        private void UpdateComponents_Click(object sender, EventArgs e)
        {
            // Only an explicit No cancels; the dialog offers only Yes and No.
            if (MessageBox.Show(MTBConfigResource.GetResString("UpdateComponentListAreYouSure"), ((Button) sender).Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                return;

            // These are declared outside the try so the cleanup after it can tell what was
            // created; download stays null if the port or IO setup failed.
            MTBConfigCAN29FileDownload download = null;
            MTBConfigCanServerCache cache = null;
            IPort Port = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                cache = new MTBConfigCanServerCache();
                short DestinationNode;
                Port = cache.GetPort(configurationXmlNode, out DestinationNode);

                download = new MTBConfigCAN29FileDownload(new MTBConfigIOCAN29(Port, DestinationNode));
                // Order matters: both compressed component files and the unpacker must be on the
                // target before ExecuteFile runs the unpacker.
                DownloadCompressed(download, "MTBComponents_Objectives");
                DownloadCompressed(download, "MTBComponents_Reflectors");

                using (var fil = File.OpenRead(Application.StartupPath + @"\UnzipComp.exe"))
                {
                    // The buffer is sized to the whole file and filled with one Read call before
                    // it is sent as a single file.
                    var buf = new byte[fil.Length];

                    fil.Read(buf, 0, buf.Length);
                    download.SingleFileDownload(21, buf, @"\Temp\UnzipComp.exe");
                }

                download.ExecuteFile(21, @"\Temp\UnzipComp.exe", 60000);
            }
            catch (Exception exc)
            {
                ErrorMessageBox.Show(exc);
            }

            try
            {
                // FinishDownload is only attempted when the download object exists; it runs even
                // if an earlier step threw.
                if (download != null)
                    download.FinishDownload(21);
            }
            catch (Exception ex)
            {
                ErrorMessageBox.Show(ex);
            }

            cache.ReleasePort(Port);

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Reads name + ".xml" through the configuration, turns the text into bytes and compresses
        /// it in memory. It sends the result as \Temp\name.gz; for example
        /// "MTBComponents_Reflectors" becomes \Temp\MTBComponents_Reflectors.gz.
        /// </summary>
        private void DownloadCompressed(MTBConfigCAN29FileDownload download, string name)
        {
            var txt = MTBTool.StringToByteArray(MTBConfiguration.ReadComponentsFile(name + ".xml"));

            using (var ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ms.ToArray() so that the compressed data
                // and GZip footer are flushed into the memory stream.
                using (var cs = new GZipStream(ms, CompressionMode.Compress))
                {
                    cs.Write(txt, 0, txt.Length);
                }

                download.SingleFileDownload(21, ms.ToArray(), @"\Temp\" + name + ".gz");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies localized resources to the inherited connection controls and adds the button to
        /// groupBoxBase at child index 0, then wires its Click handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropDeviceUpdateComponents));
            this.UpdateComponents = new System.Windows.Forms.Button();
            this.groupBoxConnection.SuspendLayout();
            this.groupBoxBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // connection
            // 
            resources.ApplyResources(this.connection, "connection");
            // 
            // baudrate
            // 
            resources.ApplyResources(this.baudrate, "baudrate");
            // 
            // port
            // 
            resources.ApplyResources(this.port, "port");
            // 
            // handshake
            // 
            resources.ApplyResources(this.handshake, "handshake");
            // 
            // comboBoxCANConnectetTo
            // 
            resources.ApplyResources(this.comboBoxCANConnectetTo, "comboBoxCANConnectetTo");
            // 
            // groupBoxBase
            // 
            this.groupBoxBase.Controls.Add(this.UpdateComponents);
            this.groupBoxBase.Controls.SetChildIndex(this.UpdateComponents, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.simulateHardware, 0);
            this.groupBoxBase.Controls.SetChildIndex(this.groupBoxConnection, 0);
            // 
            // UpdateComponents
            // 
            resources.ApplyResources(this.UpdateComponents, "UpdateComponents");
            this.UpdateComponents.Name = "UpdateComponents";
            this.UpdateComponents.UseVisualStyleBackColor = true;
            this.UpdateComponents.Click += new System.EventHandler(this.UpdateComponents_Click);
            // 
            // PropDeviceUpdateComponents
            // 
            this.Name = "PropDeviceUpdateComponents";
            this.groupBoxConnection.ResumeLayout(false);
            this.groupBoxConnection.PerformLayout();
            this.groupBoxBase.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
