/*
 * Edits the port and simulation settings of a device node and tests the connection on the chosen
 * port. `activate` loads `SimulationMode` and `PortNo` from `configurationXmlNode` into the
 * checkbox and combo box. On its first call it also builds an auto-configuration object by
 * reflection from the parent hierarchy's child type definition. The event handlers write user
 * changes straight back into the same XML node. The check button scans the selected port and shows
 * one of three images, depending on whether the id returned by the scan equals the expected
 * `AutoConfigID`.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.ObjectModel;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.Config;

namespace ZENLELIO.MTB.Config
{
    public partial class PropDeviceMDS : PropBase
    {
        #region ControlData
        /// <summary>
        /// Created at most once, in `activate`; it stays null when the type lookup or instantiation
        /// throws, and `EnableButtonCheckConnection` then keeps the check button disabled.
        /// </summary>
        private IAutoConfig m_AutoConfig;
        /// <summary>
        /// Scan arguments taken from `AutoConfigParameters` split on '/', so "a/b" yields two
        /// entries.
        /// </summary>
        private string[] m_AutoConfigArgs;
        /// <summary>
        /// Expected id; a connection check succeeds only when the id returned by `Scan` is exactly
        /// equal to this string.
        /// </summary>
        private string m_AutoConfigId;
        /// <summary>
        /// `SetCheckResult` maps `undefined`, `OK` and `NotOK` to `imageList1` images 2, 1 and 0.
        /// </summary>
        private enum CheckResult
        {
            undefined,
            OK,
            NotOK
        }
        /// <summary>
        /// Combo box item that pairs the shown text with the number written to `PortNo`; `ToString`
        /// makes the combo box display `Name`.
        /// </summary>
        private class InterfaceEntry
        {
            public string Name { get; set; }
            public int Tag { get; set; }

            public InterfaceEntry(string name, int tag)
            {
                Name = name;
                Tag = tag;
            }

            public override string ToString()
            {
                return Name;
            }
        }
        #endregion ControlData

        public PropDeviceMDS()
        {
            InitializeComponent();
        }

        public PropDeviceMDS(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
        {
            InitializeComponent();
            SetCheckResult(CheckResult.undefined);

            // initialize combo boxes
            comboBoxAOTFPort.Items.Clear();
            // Index 0 is auto detection with tag 0, and index p holds "COMp" with tag p for p from
            // 1 to 15. Item index therefore equals port number, which `activate` relies on when it
            // sets `SelectedIndex` from `PortNo`.
            comboBoxAOTFPort.Items.Add(new InterfaceEntry(MTBConfigResource.GetResString("AutoDetection"), 0));
            for (int p = 1; p < 16; ++p) // COM ports
                comboBoxAOTFPort.Items.Add(new InterfaceEntry("COM" + p.ToString(), p));
        }

        /// <summary>
        /// Called to let the driver prepare for its usage
        /// </summary>
        public override void activate()
        {
            // The checkbox is enabled only when the `SimulationMode` element exists, and only the
            // exact text "true" checks it.
            XmlNode smNode = configurationXmlNode["SimulationMode"];
            if (smNode != null)
            {
                simulateHardware.Enabled = true;
                simulateHardware.Checked = smNode.InnerText == "true";
            }
            else
            {
                simulateHardware.Enabled = false;
                simulateHardware.Checked = false;
            }

            string curPortNo = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortNo"]);
            // `PortNo` is used directly as the combo index, so only 0 to 15 fit; non-numeric text
            // throws `FormatException`. A changed selection raises
            // `comboBoxAOTFPort_SelectedIndexChanged`, which writes the tag back to `PortNo`.
            comboBoxAOTFPort.SelectedIndex = Int32.Parse(curPortNo, CultureInfo.InvariantCulture);

            // get auto configuration object and parameters from child type definition
            try
            {
                // Later `activate` calls reuse the object and arguments and only reread the
                // expected id.
                if (m_AutoConfig == null)
                {
                    // The child type is found through the parent tree node's `Tag`, taken as
                    // `IHierarchy`, using `myChildId` and `myType`.
                    ChildType driverType = ((IHierarchy)configTreeNode.Parent.Tag).getChild(myChildId).getChildType(myType);
                    // The class name is resolved inside the ZENLELIO.MTB.Config namespace. Because
                    // throwOnError is true, an unknown name ends in the catch below and leaves
                    // m_AutoConfig null.
                    Type typeToInstantiate = Type.GetType("ZENLELIO.MTB.Config."+driverType.AutoConfigClassName, true);
                    m_AutoConfig = (IAutoConfig)Activator.CreateInstance(typeToInstantiate);
                    m_AutoConfigArgs = driverType.AutoConfigParameters.Split('/');
                }
                // `XPathNavigator.GetAttribute` returns an empty string when the attribute is
                // absent; an empty id keeps the check button disabled.
                m_AutoConfigId = componentsXmlNode.GetAttribute("AutoConfigID","");
            }
            catch (Exception) { }

            // Runs even after a swallowed exception, so a failed setup simply leaves the button
            // off.
            EnableButtonCheckConnection();
        }

        /// <summary>
        /// Sets config values with values from config and draws them on GUI.
        /// Called in preparation for opening the property page or import
        /// </summary>
        /// <param name="config"></param>
        public override void initFromConfig(XmlNode config)
        {
            base.initFromConfig(config);

            // SimulationMode is not locatiom specific
            if (configurationXmlNode["SimulationMode"] != null && config["SimulationMode"] != null)
                configurationXmlNode["SimulationMode"].InnerText = config["SimulationMode"].InnerText;

            if (config.Attributes["PortNo"] != null)
            {
                configurationXmlNode.Attributes["PortNo"].InnerText = config.Attributes["PortNo"].InnerText;
                configurationXmlNode.Attributes["PortBaudAddr"].InnerText = config.Attributes["PortBaudAddr"].InnerText;
            }
            // Also support config files with old "ComPort" sections
            else if (config["ComPort"]!=null)
                configurationXmlNode.Attributes["PortNo"].InnerText = config["ComPort"].InnerXml;
        }

        #region EventHandlers
        /// <summary>
        /// Update GUI state when simulateHardware state changes
        /// </summary>
        private void simulateHardware_CheckedChanged(object sender, EventArgs e)
        {
            // Checking or unchecking simulation rewrites the element and re-evaluates the button,
            // since simulation disables the check.
            MTBConfigUtil.SetElement(configurationXmlNode, "SimulationMode", simulateHardware.Checked ? "true" : "false");
            EnableButtonCheckConnection();
        }

        /// <summary>
        /// Called to change the configured port for the device.
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="e"></param>
        private void comboBoxAOTFPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the tag as text, e.g. "COM3" writes "3" and auto detection writes "0".
            configurationXmlNode.Attributes["PortNo"].InnerText = ((InterfaceEntry)comboBoxAOTFPort.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// Called to check if the device is connected.
        /// </summary>
        /// <param name="sender">The object, which triggered the event.</param> 
        /// <param name="e">Arguments about the event, see EventArgs.</param>
        private void buttonCheckConnection_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Only one connection, built from the `PortType` and `PortNo` attributes, is
                // handed to the scan.
                string curPortType = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortType"]);
                string curPortNo = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortNo"]);

                Collection<AutoConfigConnection> conections = new Collection<AutoConfigConnection>();
                conections.Add(new AutoConfigConnection(MTBConfigUtil.GetPortType(curPortType), Int32.Parse(curPortNo, CultureInfo.InvariantCulture)));

                string id = "";
                try
                {
                    // Initial value passed by reference; the value after the call is not read.
                    int result = -99;
                    // If `Scan` throws, `id` stays empty and cannot match, because the button is
                    // enabled only with a non-empty expected id.
                    id = m_AutoConfig.Scan(conections, ref result, m_AutoConfigArgs);
                }
                catch (Exception) { }
                finally
                {
                    // The `finally` block runs even when `Scan` throws, so a port left connected
                    // is released and marked disconnected before `CloseUnusedPorts`.
                    MTBConfigCanServerCache serverCache = new MTBConfigCanServerCache();
                    if (conections[0].IsConnected)
                    {
                        // release port
                        serverCache.ReleasePort(conections[0].Port);
                        conections[0].IsConnected = false;
                    }
                    serverCache.CloseUnusedPorts();
                }

                // The comparison is ordinal and case-sensitive.
                if (id == m_AutoConfigId)
                    SetCheckResult(CheckResult.OK);
                else
                    SetCheckResult(CheckResult.NotOK);
            }
            catch (Exception)
            {
                // Failures outside the scan, such as an unparsable `PortNo` or port type, also
                // show the failure image.
                SetCheckResult(CheckResult.NotOK);
            }

            Cursor.Current = Cursors.Default;
        }
        #endregion EventHandlers

        /// <summary>
        /// Updates the GUI state.
        /// </summary>
        private void EnableButtonCheckConnection()
        {
            // All three conditions are required; in simulation mode the check is never offered.
            buttonCheckConnection.Enabled = (m_AutoConfig != null) && (m_AutoConfigId.Length > 0) && !simulateHardware.Checked;
        }

        /// <summary>
        /// Values outside the three cases leave the current image unchanged.
        /// </summary>
        private void SetCheckResult(CheckResult c)
        {
            switch (c)
            {
                case CheckResult.undefined:
                    pictureBoxCheckConnect.Image = imageList1.Images[2];
                    break;
                case CheckResult.OK:
                    pictureBoxCheckConnect.Image = imageList1.Images[1];
                    break;
                case CheckResult.NotOK:
                    pictureBoxCheckConnect.Image = imageList1.Images[0];
                    break;
            }
        }
    }
}
