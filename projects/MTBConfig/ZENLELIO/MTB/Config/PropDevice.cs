/*
 * Provides a WinForms property page that edits how a device node in an XML configuration reaches
 * its hardware: the connection type, port, baud rate or address, handshake and a simulation flag.
 * activate fills the connection list from the component catalog's Interfaces and selects the
 * stored type. That selection drives connection_SelectedIndexChanged, which fills the dependent
 * controls. Each control handler writes its value into this node and into every slave node
 * collected by GetDeviceNodes, so activate or CopySettingsToSlaveNodes must run before any handler
 * fires. With CAN, the device follows a chain of CANConnection attributes to another device and
 * takes that device's port settings. The check button runs an auto-configuration scan and shows
 * the result as an icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;


using ZENLELIO.MTB.Api;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
   /// <summary>
   /// Interface propDevice, informations about how to communicate with physical device.
   /// </summary>
   public class PropDevice : PropBase
   {
      #region Control vars

      protected CheckBox simulateHardware;
      protected ComboBox connection;
      protected ComboBox baudrate;
      protected ComboBox port;
      protected ComboBox handshake;
      protected Label label4;
      protected GroupBox groupBoxConnection;
      protected Label labelBaudrate;
      protected Label labelPort;
      protected Label labelHandshake;
      protected Label labelIpAddress;
      protected TextBox ipAddress;
      protected TextBox ipPort;
      private IContainer components;
      protected Label labelIpPort;
      protected ComboBox comboBoxCANConnectetTo;
      protected Label labelCANConnectetTo;
      protected Label labelCAN;
      /// <summary>
      /// The three states map to the gray, green and red icons that SetCheckResult shows.
      /// </summary>
      private enum CheckResult
      {
         undefined,
         OK,
         NotOK
      }

      /// <summary>
      /// Index 0 is always configurationXmlNode itself, because AddDeviceNodes adds the start node
      /// first. CopySettingsToSlaveNodes uses it as the source for the remaining entries.
      /// </summary>
      protected XmlNode[] deviceNodesForPortSettings;
      /// <summary>
      /// Also takes in slaves that keep their own port settings but set
      /// UseSimulationSettings='true', so these follow only the master's simulation flag.
      /// </summary>
      protected XmlNode[] deviceNodesForSimulationSettings;
      #endregion

      public PropDevice()
      {
         InitializeComponent();
         CANDeviceList = new SortedList();
         m_USBPort=string.Empty;
         m_USBPortBaudAddr=string.Empty;
         // activate sets Tag to "HID" when the component offers USBHID.
         // connection_SelectedIndexChanged reads it to turn the displayed "USB" back into
         // "USBHID".
         connection.Tag = null;
      }

      /// <summary>
      /// Constructor with relevants internal vars.
      /// </summary>
      /// <param name="configTreeNode">Treenode the property has to be shown.</param>
      /// <param name="configurationXmlNode">XmlNode with the actual configuration.</param>
      /// <param name="componentsXmlNode">XmlNode with all available components.</param>
      /// <param name="userComponentsXmlNode">XmlNode with all user configurations.</param>
      /// <param name="MTBConfiguration">Instance of IMTBConfiguration.</param>
      public PropDevice(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
         : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
      {
         InitializeComponent();
         CANDeviceList = new SortedList();
         // The icon starts as the gray question mark until a connection check runs.
         SetCheckResult(CheckResult.undefined);
         m_USBPort = string.Empty;
         m_USBPortBaudAddr = string.Empty;
         connection.Tag = null;
      }

      /// <summary>
      /// To prepare all desired values for good viewing.
      /// </summary>
      public override void activate()
      {
         //remember Xml nodes of all slaves where just copies of the master should be used for port setting
         deviceNodesForPortSettings=GetDeviceNodes(".//Slave [not(@OwnPropDevice='true')]");
         deviceNodesForSimulationSettings=GetDeviceNodes(".//Slave [not(@OwnPropDevice='true') or @UseSimulationSettings='true']");
                  
         // The list is rebuilt from the component's Interfaces. CAN is offered only when at least
         // one sibling device qualifies as a partner. USBHID is shown as a single "USB" entry.
         connection.Items.Clear();
         XPathNodeIterator indexIterator = componentsXmlNode.Select("Interfaces/Interface");
         while (indexIterator.MoveNext()) 
         {
            string id = indexIterator.Current.GetAttribute("PortType", "");
            if (id=="CAN") {
               if (FillConnectedToList()>0)
                  connection.Items.Add(id);
            } else if (id=="USBHID") {
               if (!connection.Items.Contains("USB"))
                  connection.Items.Add("USB");
               connection.Tag = "HID";
            } else
               connection.Items.Add(id);
         }
         // The combo box is enabled only when there is an actual choice, that is more than one
         // type.
         connection.Enabled = connection.Items.Count > 1;
         // A non-empty CANConnection takes priority over PortType, because under CAN the PortType
         // attribute holds the partner's type. Changing SelectedIndex raises
         // connection_SelectedIndexChanged, which fills the sub-controls.
         if (MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["CANConnection"]).Length>0)
            connection.SelectedIndex = connection.FindStringExact("CAN");
         else
         {
            string portType=GetPortTypeFromNode(configurationXmlNode);
            int index = connection.FindStringExact(portType);
            // A stored type that the component does not offer is appended, so the current value
            // can still be shown.
            if (index < 0)
            {
               index = connection.Items.Add(portType);
            }
            connection.SelectedIndex = index;
         }
         //Take first Node as default e.g if no slaves are there we take the master node
         XmlNode simulationNode = configurationXmlNode["SimulationMode"];
         //if simulationMode is omitted, then component is an only slave => no simulation mode here
         if (simulationNode != null)
         {
            simulateHardware.Enabled = true;
            // The box is checked only when the text is exactly "true". A change of Checked raises
            // simulateHardware_CheckedChanged, which writes the value back to the nodes.
            simulateHardware.Checked = (simulationNode.InnerText == "true");
         }
         else
         {
            simulateHardware.Enabled = false;
            simulateHardware.Checked = false;
         }

         try
         {
            // The auto-config instance is created once per page from the parent tree node's child
            // type. Its parameters are split on '/'. If resolving or creating the class fails,
            // m_AutoConfig stays null and the check button stays disabled.
            if (m_AutoConfig == null)
            {
               ChildType childType = ((IHierarchy) configTreeNode.Parent.Tag).getChild(myChildId).getChildType(myType);
               // With throwOnError set to true, an unknown class name throws into the catch
               // instead of returning null.
               Type classType = Type.GetType("ZENLELIO.MTB.Config." + childType.AutoConfigClassName, true);
               m_AutoConfig = (IAutoConfig) Activator.CreateInstance(classType);
               m_AutoConfigArgs = childType.AutoConfigParameters.Split(new char[] {'/'});
            }
            m_AutoConfigId = componentsXmlNode.GetAttribute("AutoConfigID", "");
         }
         catch (Exception)
         {
            // do nothing. it just isnt possible to evaluate autoconfig.
         }

         EnableButtonCheckConnection();
         
         // prepareSave reads this flag so it can call activate itself when the page was never
         // shown.
         m_IsActivated = true;
      }

      /// <summary>
      /// Initialize property anew from MTBConfig with a given configuration for reset.
      /// </summary>
      /// <param name="config">Config-Node for init.</param>
      public override void initFromConfig(XmlNode config)
      {
         //is missing in case of slaves
         if (configurationXmlNode["SimulationMode"] != null 
            && config["SimulationMode"] != null)
         {
            // SimulationMode is copied only when both nodes have it, since slave nodes lack it.
            configurationXmlNode["SimulationMode"].InnerText = config["SimulationMode"].InnerText;
         }
         // All four port attributes must exist on both nodes. A missing one gives a null
         // attribute, and reading its InnerText then throws.
         configurationXmlNode.Attributes["PortType"].InnerText = config.Attributes["PortType"].InnerText;
         configurationXmlNode.Attributes["PortNo"].InnerText = config.Attributes["PortNo"].InnerText;    
         configurationXmlNode.Attributes["PortBaudAddr"].InnerText = config.Attributes["PortBaudAddr"].InnerText;
         configurationXmlNode.Attributes["RTSCTS"].InnerText = config.Attributes["RTSCTS"].InnerText;
         // CANConnection is copied only when the source node has it. Otherwise the value on this
         // node is left unchanged.
         if (config.Attributes["CANConnection"]!=null)
            MTBConfigUtil.SetAttribute(configurationXmlNode, "CANConnection", config.Attributes["CANConnection"].InnerText);

         // Pushes the restored values from this node to every slave that shares its settings.
         CopySettingsToSlaveNodes();
      }

      /// <summary>
      /// Lists the sibling Device nodes this device may be CAN-connected to and returns their
      /// count. activate uses that count to decide whether to offer "CAN".
      /// </summary>
      private int FillConnectedToList()
      {
          XPathNavigator interfaceXmlNode = componentsXmlNode.SelectSingleNode("Interfaces/Interface[@PortType='CAN']");
         string deviceName = componentsXmlNode.GetAttribute("Name", ""); 

         comboBoxCANConnectetTo.Items.Clear();
         CANDeviceList.Clear();
         // A candidate qualifies when its component's CAN interface has an Offers element whose
         // text equals this component's Needs text.
         string offers = MTBConfigUtil.GetInnerText(interfaceXmlNode, "Needs");
         foreach(XmlNode node in configurationXmlNode.SelectNodes("../Device"))
         {
            string nodeName=MTBConfigUtil.GetInnerText(node.Attributes["Name"]);
            if (nodeName == deviceName)
               continue;
            bool AddList=true;
            string InitOK = MTBConfigUtil.GetInnerText(node.Attributes["CANConnection"]);
            // Follows the candidate's CANConnection chain and drops the candidate if the chain
            // reaches this device. For example, if A connects to B and B connects to this device
            // C, then A is excluded from C's list. The walk ends at a name with no matching
            // Device.
            while (InitOK.Length>0)
            {
               if (InitOK == deviceName)
               {
                  AddList=false;
               }
               XmlNode n=configurationXmlNode.SelectSingleNode("../Device[@Name='"+InitOK+"']");
               if (n != null)
                  InitOK=MTBConfigUtil.GetInnerText(n.Attributes["CANConnection"]);
               else 
                  InitOK="";
            }
            if (AddList)
            {
               // This is an absolute path into the component catalog, looked up by the candidate's
               // device name.
               XPathNodeIterator indexIterator1 =componentsXmlNode.Select("/MTBComponents/Nodes/Node[@Name='"+nodeName+"']/Interfaces/Interface[@PortType='CAN']/Offers");
               while (indexIterator1.MoveNext()) 
               {
                  if (indexIterator1.Current.Value==offers)
                  {
                     string displayString=MTBConfigResource.GetComponentName(nodeName);
                     comboBoxCANConnectetTo.Items.Add(displayString);
                     // CANDeviceList maps the display name back to the device name. Display names
                     // must be unique, because SortedList.Add throws on a duplicate key.
                     CANDeviceList.Add(displayString, nodeName);
                  }
               }
            }
         }
         return comboBoxCANConnectetTo.Items.Count;         
      }

      public override void prepareSave()
      {
         string connectStr = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["CANConnection"]);
         if (connectStr.Length>0)
         {
            // A CAN partner that is named but has no sibling Device node stops the save with a
            // localized message.
            if (configurationXmlNode.SelectSingleNode("../Device[@Name='"+connectStr+"']")==null)
            {
               string deviceName=MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["Name"]));
               string connectToName=MTBConfigResource.GetComponentName(connectStr);
               throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.CANConnectionMissed"), deviceName, connectToName));
            }
            try
            {
               // activate guarantees that the partner list and node arrays exist. Re-running the
               // CAN handler then rewrites CANConnection and copies the current port settings from
               // the end of the chain.
               if (!m_IsActivated) 
               {
                  activate();
               }
               comboBoxCANConnectetTo_SelectedIndexChanged(null, null);
            }
            catch (Exception ex)
            {
               string deviceName=MTBConfigResource.GetComponentName(MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["Name"]));
               string connectToName=MTBConfigResource.GetComponentName(connectStr);
               // Any failure is rethrown with the "connection wrong" message and keeps the
               // original exception as its inner exception.
               throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.CANConnectionWrong"), deviceName, connectToName), ex);
            }
         }
         CopySettingsToSlaveNodes();
         base.prepareSave();
      }

      /// <summary>
      /// Used copy actual settings to all slaves which are not using own port configuration
      /// </summary>
      private void CopySettingsToSlaveNodes()
      {
         //remember Xml nodes of all slaves where just copies of the master should be used for port setting
         deviceNodesForPortSettings=GetDeviceNodes(".//Slave [not(@OwnPropDevice='true')]");
         // Both arrays are recomputed here, so this also works when activate has not run.
         deviceNodesForSimulationSettings=GetDeviceNodes(".//Slave [not(@OwnPropDevice='true') or @UseSimulationSettings='true']");
            
         // The loop starts at 1 because element 0 is this node, the source. Only attributes that
         // already exist on a slave are overwritten; none are created.
         for(int i=1;i<deviceNodesForPortSettings.Length;i++)
         {
            XmlAttribute attr=deviceNodesForPortSettings[i].Attributes["PortType"];
            if (attr != null)
               attr.InnerText=deviceNodesForPortSettings[0].Attributes["PortType"].InnerText;
            attr=deviceNodesForPortSettings[i].Attributes["PortNo"];
            if (attr != null)
               attr.InnerText=deviceNodesForPortSettings[0].Attributes["PortNo"].InnerText;
            attr=deviceNodesForPortSettings[i].Attributes["PortBaudAddr"];
            if (attr != null)
               attr.InnerText=deviceNodesForPortSettings[0].Attributes["PortBaudAddr"].InnerText;
            attr=deviceNodesForPortSettings[i].Attributes["RTSCTS"];
            if (attr != null)
               attr.InnerText=deviceNodesForPortSettings[0].Attributes["RTSCTS"].InnerText;
         }	
         for(int i=1;i<deviceNodesForSimulationSettings.Length;i++)
         {
            XmlNode n=deviceNodesForSimulationSettings[i]["SimulationMode"];
            if (n != null)
               n.InnerText=deviceNodesForSimulationSettings[0]["SimulationMode"].InnerText;
         }	
      }


      /// <summary>
      /// Get all DevicNodes that are part of the current node hierarchy.
      /// </summary>
      /// <param name="xPath">Selection XPath</param>
      /// <returns>all corresponding nodes.</returns>
      private XmlNode[] GetDeviceNodes(string xPath)
      {
         XmlNodeList nodeList = configurationXmlNode.SelectNodes(xPath);
         List<XmlNode> retNodes = new List<XmlNode>();
         // The result starts with this node, followed depth-first by the devices reached through
         // matching Slave elements.
         AddDeviceNodes(configurationXmlNode, retNodes, xPath);
         return retNodes.ToArray();
      }

      /// <summary>
      /// Add Re. nodes to node list.
      /// </summary>
      /// <param name="n">Actual node to investiage.</param>
      /// <param name="nodes">node queue.</param>
      /// <param name="xPath">Selection XPath.</param>
      private void AddDeviceNodes(XmlNode n, List<XmlNode> nodes, string xPath)
      {
         // Adding the node before its children is what makes the master index 0.
         nodes.Add(n);
         XmlNodeList currentNodes = n.SelectNodes(xPath);
         foreach (XmlNode node in currentNodes)
         {
            // The text of each matching Slave element is a Device name. It is resolved among the
            // siblings of configurationXmlNode, and recursion then follows slaves of slaves.
            XmlNode referedNode = configurationXmlNode.ParentNode.SelectSingleNode("Device[@Name='" + node.InnerText + "']");
            if (referedNode != null)
            {
               AddDeviceNodes(referedNode, nodes, xPath);
            }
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
      /// Designer layout. The ImageList keys are red at index 0, green at 1 and gray at 2, which is
      /// the order SetCheckResult relies on.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropDevice));
         this.connection = new System.Windows.Forms.ComboBox();
         this.labelBaudrate = new System.Windows.Forms.Label();
         this.simulateHardware = new System.Windows.Forms.CheckBox();
         this.groupBoxConnection = new System.Windows.Forms.GroupBox();
         this.pictureBoxCheckConnect = new System.Windows.Forms.PictureBox();
         this.buttonCheckConnection = new System.Windows.Forms.Button();
         this.labelCAN = new System.Windows.Forms.Label();
         this.comboBoxCANConnectetTo = new System.Windows.Forms.ComboBox();
         this.label4 = new System.Windows.Forms.Label();
         this.handshake = new System.Windows.Forms.ComboBox();
         this.labelHandshake = new System.Windows.Forms.Label();
         this.port = new System.Windows.Forms.ComboBox();
         this.labelPort = new System.Windows.Forms.Label();
         this.baudrate = new System.Windows.Forms.ComboBox();
         this.labelIpAddress = new System.Windows.Forms.Label();
         this.labelIpPort = new System.Windows.Forms.Label();
         this.ipPort = new System.Windows.Forms.TextBox();
         this.ipAddress = new System.Windows.Forms.TextBox();
         this.labelCANConnectetTo = new System.Windows.Forms.Label();
         this.imageList1 = new System.Windows.Forms.ImageList(this.components);
         this.groupBoxBase.SuspendLayout();
         this.groupBoxConnection.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheckConnect)).BeginInit();
         this.SuspendLayout();
         // 
         // groupBoxBase
         // 
         this.groupBoxBase.Controls.Add(this.groupBoxConnection);
         this.groupBoxBase.Controls.Add(this.simulateHardware);
         // 
         // connection
         // 
         this.connection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         resources.ApplyResources(this.connection, "connection");
         this.connection.Name = "connection";
         this.connection.SelectedIndexChanged += new System.EventHandler(this.connection_SelectedIndexChanged);
         // 
         // labelBaudrate
         // 
         resources.ApplyResources(this.labelBaudrate, "labelBaudrate");
         this.labelBaudrate.Name = "labelBaudrate";
         // 
         // simulateHardware
         // 
         resources.ApplyResources(this.simulateHardware, "simulateHardware");
         this.simulateHardware.Name = "simulateHardware";
         this.simulateHardware.CheckedChanged += new System.EventHandler(this.simulateHardware_CheckedChanged);
         // 
         // groupBoxConnection
         // 
         resources.ApplyResources(this.groupBoxConnection, "groupBoxConnection");
         this.groupBoxConnection.Controls.Add(this.pictureBoxCheckConnect);
         this.groupBoxConnection.Controls.Add(this.buttonCheckConnection);
         this.groupBoxConnection.Controls.Add(this.labelCAN);
         this.groupBoxConnection.Controls.Add(this.comboBoxCANConnectetTo);
         this.groupBoxConnection.Controls.Add(this.label4);
         this.groupBoxConnection.Controls.Add(this.handshake);
         this.groupBoxConnection.Controls.Add(this.labelHandshake);
         this.groupBoxConnection.Controls.Add(this.port);
         this.groupBoxConnection.Controls.Add(this.labelPort);
         this.groupBoxConnection.Controls.Add(this.baudrate);
         this.groupBoxConnection.Controls.Add(this.connection);
         this.groupBoxConnection.Controls.Add(this.labelBaudrate);
         this.groupBoxConnection.Controls.Add(this.labelIpAddress);
         this.groupBoxConnection.Controls.Add(this.labelIpPort);
         this.groupBoxConnection.Controls.Add(this.ipPort);
         this.groupBoxConnection.Controls.Add(this.ipAddress);
         this.groupBoxConnection.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.groupBoxConnection.Name = "groupBoxConnection";
         this.groupBoxConnection.TabStop = false;
         // 
         // pictureBoxCheckConnect
         // 
         resources.ApplyResources(this.pictureBoxCheckConnect, "pictureBoxCheckConnect");
         this.pictureBoxCheckConnect.Name = "pictureBoxCheckConnect";
         this.pictureBoxCheckConnect.TabStop = false;
         // 
         // buttonCheckConnection
         // 
         resources.ApplyResources(this.buttonCheckConnection, "buttonCheckConnection");
         this.buttonCheckConnection.Name = "buttonCheckConnection";
         this.buttonCheckConnection.Click += new System.EventHandler(this.buttonCheckConnection_Click);
         // 
         // labelCAN
         // 
         resources.ApplyResources(this.labelCAN, "labelCAN");
         this.labelCAN.Name = "labelCAN";
         // 
         // comboBoxCANConnectetTo
         // 
         resources.ApplyResources(this.comboBoxCANConnectetTo, "comboBoxCANConnectetTo");
         this.comboBoxCANConnectetTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.comboBoxCANConnectetTo.Name = "comboBoxCANConnectetTo";
         this.comboBoxCANConnectetTo.SelectedIndexChanged += new System.EventHandler(this.comboBoxCANConnectetTo_SelectedIndexChanged);
         // 
         // label4
         // 
         resources.ApplyResources(this.label4, "label4");
         this.label4.Name = "label4";
         // 
         // handshake
         // 
         resources.ApplyResources(this.handshake, "handshake");
         this.handshake.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.handshake.Name = "handshake";
         this.handshake.SelectedIndexChanged += new System.EventHandler(this.handshake_SelectedIndexChanged);
         // 
         // labelHandshake
         // 
         resources.ApplyResources(this.labelHandshake, "labelHandshake");
         this.labelHandshake.Name = "labelHandshake";
         // 
         // port
         // 
         resources.ApplyResources(this.port, "port");
         this.port.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.port.Name = "port";
         this.port.SelectedIndexChanged += new System.EventHandler(this.port_SelectedIndexChanged);
         // 
         // labelPort
         // 
         resources.ApplyResources(this.labelPort, "labelPort");
         this.labelPort.Name = "labelPort";
         // 
         // baudrate
         // 
         resources.ApplyResources(this.baudrate, "baudrate");
         this.baudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.baudrate.Name = "baudrate";
         this.baudrate.SelectedIndexChanged += new System.EventHandler(this.baudrate_SelectedIndexChanged);
         // 
         // labelIpAddress
         // 
         resources.ApplyResources(this.labelIpAddress, "labelIpAddress");
         this.labelIpAddress.Name = "labelIpAddress";
         // 
         // labelIpPort
         // 
         resources.ApplyResources(this.labelIpPort, "labelIpPort");
         this.labelIpPort.Name = "labelIpPort";
         // 
         // ipPort
         // 
         resources.ApplyResources(this.ipPort, "ipPort");
         this.ipPort.Name = "ipPort";
         this.ipPort.TextChanged += new System.EventHandler(this.ipPort_TextChanged);
         // 
         // ipAddress
         // 
         resources.ApplyResources(this.ipAddress, "ipAddress");
         this.ipAddress.Name = "ipAddress";
         this.ipAddress.TextChanged += new System.EventHandler(this.ipAddress_TextChanged);
         // 
         // labelCANConnectetTo
         // 
         resources.ApplyResources(this.labelCANConnectetTo, "labelCANConnectetTo");
         this.labelCANConnectetTo.Name = "labelCANConnectetTo";
         // 
         // imageList1
         // 
         this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
         this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
         this.imageList1.Images.SetKeyName(0, "No_red.ico");
         this.imageList1.Images.SetKeyName(1, "OK_green.ico");
         this.imageList1.Images.SetKeyName(2, "Questionmark_gray.ico");
         // 
         // PropDevice
         // 
         this.Name = "PropDevice";
         this.groupBoxBase.ResumeLayout(false);
         this.groupBoxConnection.ResumeLayout(false);
         this.groupBoxConnection.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCheckConnect)).EndInit();
         this.ResumeLayout(false);
      }


      #region events
      /// <summary>
      /// Checkbox for Simulation Mode changes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void simulateHardware_CheckedChanged(object sender, EventArgs e)
      {
         //apply to master and all slaves that use master simulation mode setting
         foreach (XmlNode node in deviceNodesForSimulationSettings)
         {
            XmlNode simulationMode = node["SimulationMode"];
            // Nodes without a SimulationMode element are skipped.
            if (simulationMode != null) //omite for slaves
            {
               if (simulateHardware.Checked)
               {
                  simulationMode.InnerText = "true";
               }
               else
               {
                  simulationMode.InnerText = "false";
               }
            }
         }
         // Turning simulation on disables the check button.
         EnableButtonCheckConnection();
      }

      private void connection_SelectedIndexChanged(object sender, EventArgs e)
      {
         string typeName=connection.Text;
         // The catalog lookup and the PortType written below need the real "USBHID" name.
         if (typeName=="USB" && (string)connection.Tag=="HID")
            typeName="USBHID";
         XPathNavigator interfaceXmlNode = componentsXmlNode.SelectSingleNode("Interfaces/Interface[@PortType='" + typeName + "']");
         bool show=connection.Text == "RS232";
         handshake.Visible = show;
         labelHandshake.Visible = show;
         port.Visible = show;
         labelPort.Visible = show;
         baudrate.Visible=show;
         labelBaudrate.Visible=show;
         show=connection.Text == "Ethernet";
         ipAddress.Visible = show;
         labelIpAddress.Visible=show;
         ipPort.Visible = false;
         labelIpPort.Visible=false;
         show=connection.Text == "USB";
         show=connection.Text == "CAN";
         labelCAN.Visible=show;
         comboBoxCANConnectetTo.Visible=show;
         // Any change of connection type resets the icon to undefined.
         SetCheckResult(CheckResult.undefined);
         if (connection.Text == "RS232")
         {
            string serialPortNr =configurationXmlNode.Attributes["PortNo"].InnerText;
            string serialPortBaud =configurationXmlNode.Attributes["PortBaudAddr"].InnerText;
            string serialPortHandshake ="none";
            // Only an RTSCTS value of "true" maps to the "RTS/CTS" entry. Any other value shows as
            // "none".
            if (configurationXmlNode.Attributes["RTSCTS"].InnerText == "true")
               serialPortHandshake ="RTS/CTS";
            port.Items.Clear();
            if (interfaceXmlNode!=null)
            {
               XPathNodeIterator indexPortIterator = interfaceXmlNode.Select("PortNo");
               while (indexPortIterator.MoveNext()) 
               {
                  port.Items.Add(indexPortIterator.Current.Value);
               }
            }
            // The stored value is appended when the catalog lacks it, so it stays selectable. For
            // example, stored "3" with catalog entries {1,2} gives {1,2,3}.
            if (!port.Items.Contains(serialPortNr))
               port.Items.Add(serialPortNr);
            // The control and its label are shown only when there is more than one entry to pick
            // from.
            port.Visible=port.Items.Count>1;
            labelPort.Visible=port.Items.Count>1;

            baudrate.Items.Clear();
            if (interfaceXmlNode!=null)
            {
               XPathNodeIterator indexBaudIterator = interfaceXmlNode.Select("PortBaudAddr");
               while (indexBaudIterator.MoveNext()) 
               {
                  baudrate.Items.Add(indexBaudIterator.Current.Value);
               }
            }
            if (!baudrate.Items.Contains(serialPortBaud))
               baudrate.Items.Add(serialPortBaud);
            baudrate.Visible=baudrate.Items.Count>1;
            labelBaudrate.Visible=baudrate.Items.Count>1;

            handshake.Items.Clear();
            if (interfaceXmlNode!=null)
            {
               XPathNodeIterator indexHandshakeIterator = interfaceXmlNode.Select("Handshake");
               while (indexHandshakeIterator.MoveNext()) 
               {
                  handshake.Items.Add(indexHandshakeIterator.Current.Value);
               }
            }
            if (!handshake.Items.Contains(serialPortHandshake))
               handshake.Items.Add(serialPortHandshake);
            handshake.Visible=handshake.Items.Count>1;
            labelHandshake.Visible=handshake.Items.Count>1;

         	// Stored values are kept only when the node already has this type and the previous
         	// type was not CAN, since under CAN the attributes hold the partner's values. Each
         	// SelectedIndex change raises a handler that writes to all nodes.
         	if (configurationXmlNode.Attributes["PortType"].InnerText == connection.Text && m_oldConnection!="CAN")
         	{
         		port.SelectedIndex = port.FindStringExact(serialPortNr);
         		baudrate.SelectedIndex = baudrate.FindStringExact(serialPortBaud);
         		handshake.SelectedIndex = handshake.FindStringExact(serialPortHandshake);
         	}
         	else
         	{
         		// Index 0 always exists because the stored value was added above.
         		port.SelectedIndex = 0;
         		baudrate.SelectedIndex = 0;
         		handshake.SelectedIndex = 0;
         	}
         }
         
         if (connection.Text == "Ethernet")
         {
            // For Ethernet, PortBaudAddr holds the IP address and PortNo holds the IP port.
            if (configurationXmlNode.Attributes["PortType"].InnerText == connection.Text && m_oldConnection!="CAN")
            {
            	ipAddress.Text = configurationXmlNode.Attributes["PortBaudAddr"].InnerText;
            	ipPort.Text = configurationXmlNode.Attributes["PortNo"].InnerText;
            }
            else
            {
               ipAddress.Text = MTBConfigUtil.GetInnerText(interfaceXmlNode, "PortBaudAddr");
               ipPort.Text = MTBConfigUtil.GetInnerText(interfaceXmlNode, "PortNo");
            }
            // Writes PortNo to all nodes explicitly, even if setting Text raised no event.
            ipPort_TextChanged(null,null);
         }
         if (connection.Text == "USB")
         {
            // USB has no visible controls, so its values are kept in the m_USB fields and written
            // straight to the nodes. If the catalog has no matching interface, the previous field
            // values are reused.
            if (GetPortTypeFromNode(configurationXmlNode) == connection.Text && m_oldConnection!="CAN")
            {
            	m_USBPort = configurationXmlNode.Attributes["PortNo"].InnerText;
            	m_USBPortBaudAddr = configurationXmlNode.Attributes["PortBaudAddr"].InnerText;
            }
            else if (interfaceXmlNode!=null)
            {
               m_USBPort = MTBConfigUtil.GetInnerText(interfaceXmlNode, "PortNo");
               m_USBPortBaudAddr = MTBConfigUtil.GetInnerText(interfaceXmlNode, "PortBaudAddr");
            }
            foreach (XmlNode node in deviceNodesForPortSettings)
            {
               XmlNode n=node.Attributes["PortNo"];
               if (n != null)
                  n.InnerText=m_USBPort;
               n=node.Attributes["PortBaudAddr"];
               if (n != null)
                  n.InnerText=m_USBPortBaudAddr;
            }
         }
         if (connection.Text == "CAN")
         {
            // Preselects the stored partner by its display name, or the first entry when that name
            // is not listed.
            int indexSelection = 0;
            string s = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["CANConnection"]);
            if (s.Length > 0)
            {
               s = MTBConfigResource.GetComponentName(s);
               indexSelection = comboBoxCANConnectetTo.FindStringExact(s);
               if (indexSelection < 0)
                  indexSelection = 0;
            }
            if (comboBoxCANConnectetTo.Items.Count > 0)
               comboBoxCANConnectetTo.SelectedIndex = indexSelection;
            // Called directly, so CANConnection and the copied port settings are refreshed even
            // when SelectedIndex did not change.
            comboBoxCANConnectetTo_SelectedIndexChanged(null, null);
         }
         else
         {
            if (configurationXmlNode.Attributes["CANConnection"]!=null)
               configurationXmlNode.Attributes["CANConnection"].InnerText="";
            foreach (XmlNode node in deviceNodesForPortSettings)
            {
               XmlNode n=node.Attributes["PortType"];
               // typeName is written here, so USB becomes "USBHID" when the component offers HID.
               if (n != null)
                  n.InnerText=typeName;
            }
         }
         // Saves the current type for the "previous type was not CAN" tests above.
         m_oldConnection=connection.Text;
      }
      
      /// <summary>
      /// Null until the first selection.
      /// </summary>
      private string m_oldConnection;

      private void port_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Each port handler resets the icon, then writes its value to every node that has the
         // attribute.
         SetCheckResult(CheckResult.undefined);
         //apply to master and all slaves that use master port setting
         foreach (XmlNode node in deviceNodesForPortSettings)
         {
            XmlNode n=node.Attributes["PortNo"];
            if (n != null)
               n.InnerText = port.Text;
         }
      }
      
      private void baudrate_SelectedIndexChanged(object sender, EventArgs e)
      {
         SetCheckResult(CheckResult.undefined);
         //apply to master and all slaves that use master port setting
         foreach (XmlNode node in deviceNodesForPortSettings)
         {
            XmlNode n=node.Attributes["PortBaudAddr"];
            if (n != null)
               n.InnerText = baudrate.Text;
         }
      }

      private void handshake_SelectedIndexChanged(object sender, EventArgs e)
      {
         SetCheckResult(CheckResult.undefined);
         //apply to master and all slaves that use master port setting
         foreach (XmlNode node in deviceNodesForPortSettings)
         {
            XmlNode n=node.Attributes["RTSCTS"];
            if (n != null)
            {
               // Only "RTS/CTS" maps to "true". Every other entry writes "false".
               if (handshake.Text == "RTS/CTS")
		            n.InnerText = "true";
	            else
		            n.InnerText = "false";
            }
         }
      }

      private void ipAddress_TextChanged(object sender, EventArgs e)
      {
         SetCheckResult(CheckResult.undefined);
         //apply to master and all slaves that use master port setting
         foreach (XmlNode node in deviceNodesForPortSettings)
         {
            // The IP address shares the PortBaudAddr attribute with the RS232 baud rate.
            XmlNode n=node.Attributes["PortBaudAddr"];
            if (n != null)
               n.InnerText = ipAddress.Text;
         }
      }

      private void ipPort_TextChanged(object sender, EventArgs e)
      {
         SetCheckResult(CheckResult.undefined);
         //apply to master and all slaves that use master port setting
         foreach (XmlNode node in deviceNodesForPortSettings)
         {
            XmlNode n=node.Attributes["PortNo"];
            if (n != null)
               n.InnerText = ipPort.Text;
         }
      }
      private void comboBoxCANConnectetTo_SelectedIndexChanged(object sender, EventArgs e)
      {
         SetCheckResult(CheckResult.undefined);

         // XmlAttributeCollection.Append replaces any existing CANConnection attribute on the
         // node.
         XmlAttribute attr = configurationXmlNode.OwnerDocument.CreateAttribute("CANConnection");
         // Converts the selected display name back into the partner's device name.
         attr.InnerText = (string)CANDeviceList[comboBoxCANConnectetTo.Text];
         configurationXmlNode.Attributes.Append(attr);
         XmlNode connectedTo = null;
         string s = attr.InnerText;
         // Walks to the last existing device in the chain. For example, if this device connects to
         // B, B connects to C, and C has no CANConnection, then connectedTo is C.
         while (s.Length>0)
         {
            XmlNode next = configurationXmlNode.SelectSingleNode("../Device[@Name='"+s+"']");
            if (next != null)
            {
               connectedTo = next;
               s=MTBConfigUtil.GetInnerText(connectedTo.Attributes["CANConnection"]);
            }
            else 
               s="";
         }

         // Every shared node gets the port settings of the device at the end of the chain.
         foreach (XmlNode node in deviceNodesForPortSettings)
         {

            XmlNode n=node.Attributes["PortType"];
            if (n != null)
               n.InnerText = connectedTo.Attributes["PortType"].InnerText;

            n=node.Attributes["PortNo"];
            if (n != null)
               n.InnerText = connectedTo.Attributes["PortNo"].InnerText;

            n=node.Attributes["RTSCTS"];
            if (n != null)
               n.InnerText = connectedTo.Attributes["RTSCTS"].InnerText;

            n=node.Attributes["PortBaudAddr"];
            if (n != null)
               n.InnerText = connectedTo.Attributes["PortBaudAddr"].InnerText;
         }
         
      }
      /// <summary>
      /// Maps each display name to its device name, sorted by display name, and is refilled by
      /// FillConnectedToList.
      /// </summary>
      private SortedList CANDeviceList;

      private string GetPortTypeFromNode(XmlNode n)
      {
         string portType=MTBConfigUtil.GetInnerText(n.Attributes["PortType"]);
         // Reports USBHID as "USB" to match the entry in the connection list.
         if (portType=="USBHID")
            portType="USB";
         return portType;
      }
      private IAutoConfig m_AutoConfig;
      private string[] m_AutoConfigArgs;
      private Button buttonCheckConnection;
      private PictureBox pictureBoxCheckConnect;
      private ImageList imageList1;
      /// <summary>
      /// The expected ID, read from the component's AutoConfigID attribute. A scan succeeds only
      /// when it returns this value.
      /// </summary>
      private string m_AutoConfigId;
      private bool m_IsActivated;
      /// <summary>
      /// USB port values, kept here because no control shows them.
      /// </summary>
      private string m_USBPort;
      private string m_USBPortBaudAddr;

      /// <summary>
      /// This routine checks if a connection to the device with the given port settings is possible. To find out
      /// a device with the same auto configuration ids as this device is used by the intrinsic
      /// auto configuration algorithm. In order that the results are valid the only condition is that there is no 
      /// other device connected to the port which has the same auto configuration id as the peripheral the routine
      /// is called for. If there is another device plugged we cannot distinct between the answers.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void buttonCheckConnection_Click(object sender, EventArgs e)
      {
         Cursor.Current = Cursors.WaitCursor;
         try
         {
            // Reads from the node, because the handlers keep it up to date with the controls.
            string type = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortType"]);
            string nr = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortNo"]);
            Collection<AutoConfigConnection> connections = new Collection<AutoConfigConnection>();
            // PortNo must parse as an integer. A failure falls into the outer catch and shows
            // NotOK.
            connections.Add(new AutoConfigConnection(MTBConfigUtil.GetPortType(type), int.Parse(nr, CultureInfo.InvariantCulture)));
            if (type == "Ethernet")
            {
               connections[0].AddrBaudrate = MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortBaudAddr"]);
            }
            else if (type == "USBHID")
            {
               // For USBHID, PortBaudAddr must parse as a 16-bit integer.
               connections[0].AddrBaudrate = Int16.Parse(MTBConfigUtil.GetInnerText(configurationXmlNode.Attributes["PortBaudAddr"]));
            }
            string AutoConfigID = "";
            try
            {
               int err = -99;
               // A failed scan leaves the ID as "". The button is enabled only for a non-empty
               // expected ID, so that result always gives NotOK.
               AutoConfigID = m_AutoConfig.Scan(connections, ref err, m_AutoConfigArgs);
            }
            catch (Exception)
            {
               //Do nothing it is just not possible to do an auto config here
            }
            finally
            {
               MTBConfigCanServerCache canServer = new MTBConfigCanServerCache();
               // Releases the port if the scan left it connected, then closes unused ports.
               if (connections[0].IsConnected)
               {
                  canServer.ReleasePort(connections[0].Port);
                  connections[0].IsConnected = false;
               }
               canServer.CloseUnusedPorts();
            }         
            if (AutoConfigID == m_AutoConfigId)
            {
               SetCheckResult(CheckResult.OK);
            }
            else
            {
               SetCheckResult(CheckResult.NotOK);
            }
         }
         catch (Exception)
         {
            //Handle exception in this case the exception is not important
            SetCheckResult(CheckResult.NotOK);
         }
         // Also runs after a failure, since the outer catch does not rethrow.
         Cursor.Current = Cursors.Default;
      }

      private void EnableButtonCheckConnection()
      {
         // The check requires an auto-config instance, a non-empty expected ID and simulation
         // turned off.
         buttonCheckConnection.Enabled = (m_AutoConfig!=null
            && m_AutoConfigId.Length>0
            && !simulateHardware.Checked);
      }

      private void SetCheckResult(CheckResult c)
      {
         switch (c)
         {
            case CheckResult.undefined:
               this.pictureBoxCheckConnect.Image = imageList1.Images[2];
               break;
            case CheckResult.OK:
               this.pictureBoxCheckConnect.Image = imageList1.Images[1];
               break;
            case CheckResult.NotOK:
               this.pictureBoxCheckConnect.Image = imageList1.Images[0];
               break;
         }
      }

      #endregion
   }
}
