using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Xml;
using BelbeNia;
using System.Resources;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// One port to try during auto configuration. After a successful scan it holds the opened port
    /// and its ProcID, so later steps can reuse them.
    /// </summary>
    public class AutoConfigConnection
    {
        private CZCom_PortType m_PortType;
        private int m_PortNr;
        private Object m_AddrBaudrate;
        private short m_ProcID;
        private IPort m_Port;
        private bool m_IsConnected;

        public CZCom_PortType PortType
        {
            get { return m_PortType; }
            set { m_PortType = value; }
        }

        public int PortNr
        {
            get { return m_PortNr; }
            set { m_PortNr = value; }
        }

        public Object AddrBaudrate
        {
            get { return m_AddrBaudrate; }
            set { m_AddrBaudrate = value; }
        }

        public short ProcID
        {
            get { return m_ProcID; }
            set { m_ProcID = value; }
        }

        public IPort Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        public bool IsConnected
        {
            get { return m_IsConnected; }
            set { m_IsConnected = value; }
        }

		public AutoConfigConnection(CZCom_PortType portType, int portNr, Object addrBaudrate)
        {
            PortType = portType;
            PortNr = portNr;
            AddrBaudrate = addrBaudrate;
            // -1 means no process id yet. IsConnected stays false until a scan opens the port.
            ProcID = -1;
        }

        public AutoConfigConnection(CZCom_PortType portType, int portNr)
        {
            PortType = portType;
            PortNr = portNr;
            AddrBaudrate = String.Empty;
            ProcID = -1;
        }

        /// <summary>
        /// For a port that is already open. It is marked connected so Scan uses this port instead
        /// of opening a new one, and PortType and PortNr are then not read.
        /// </summary>
        public AutoConfigConnection(IPort port, short procID)
        {
            PortType = 0;
            PortNr = -1;
            AddrBaudrate = String.Empty;
            ProcID = procID;
            Port = port;
            IsConnected = true;
        }
    }

	/// <summary>
	/// Default implementation that does nothing, where Scan and CreateNode return empty strings.
	/// </summary>
	public class AutoConfig_Base : IAutoConfig
	{
        /// <summary>
        /// Creates a new AutoConfig_Base object.
        /// </summary>
		public AutoConfig_Base()
		{ }

        /// <summary>
        /// Scan for attached MTB components on the given connections
        /// </summary>
        /// <param name="connections">Connections to scanned</param>
        /// <param name="connectionUsed">Index of sucessfully connection</param>
        /// <param name="parameters">Parameters to configure scanning</param>
        /// <returns>String containing information for scanning</returns>
        public virtual string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, String[] parameters)
        {
            return "";
        }

        /// <summary>
        /// Creates a new node.
        /// </summary>
        /// <param name="mainForm">Mainform of the MTB Application</param>
        /// <param name="port">Port where configuration node is written to.</param>
        /// <param name="procId">Id of the port.</param>
        /// <returns>The created node</returns> 
        public virtual string CreateNode(MainForm mainForm, IPort port, short procId)
        {
            return "";
        }

        /// <summary>
        /// This method configures a node.
        /// </summary>
        public virtual void Configure(TreeNode n, IPort port, short procId)
        { }

        /// <summary>
        /// This method configures a node recursively.
        /// </summary>
        public virtual void ConfigureWithChildren(TreeNode n, IPort port, short procId)
        { }

        /// <summary>
        /// This methos configures a device node.
        /// It assigns the node with right values for port name, baud rate, ...
        /// </summary>
        protected static void ConfigureDevice(TreeNode n, IPort port)
        {
            // A null node is ignored. The node's Tag must be an IPropertyPage, otherwise the cast
            // throws. The port goes on the node's device (the class is named on a part's slot),
            // where the kernel and the editor read it.
            if (n != null)
            {
                XmlNode xnode = ((IPropertyPage)n.Tag).configurationXmlNode.SelectSingleNode("ancestor-or-self::Device");
                ConfigureNode(xnode, port);

                // if is is a composite properties device, also configure its slaves
                foreach (XmlNode xn in xnode.SelectNodes(".//Slave [not(@OwnPropDevice='true')]"))
                {
                    // Slaves marked OwnPropDevice='true' are skipped. Other slaves are looked up
                    // as sibling Device nodes by name, and a name with no matching sibling is
                    // ignored.
                    XmlNode xnodeSlave = xnode.ParentNode.SelectSingleNode("Device[@Name='" + xn.InnerText + "']");
                    if (xnodeSlave != null)
                    {
                        ConfigureNode(xnodeSlave, port);
                    }
                }                
            }
        }

        /// <summary>
        /// Creates each port attribute if it is missing, then overwrites its value, so any earlier
        /// port settings on the node are replaced.
        /// </summary>
        private static void ConfigureNode(XmlNode n, IPort port)
        {
            if (n.Attributes["PortType"] == null)
            {
                n.Attributes.Append(n.OwnerDocument.CreateAttribute("PortType"));
            }
            n.Attributes["PortType"].InnerText = MTBConfigUtil.GetPortType(port.PortType);

            if (n.Attributes["PortNo"] == null)
            {
                n.Attributes.Append(n.OwnerDocument.CreateAttribute("PortNo"));
            }
            n.Attributes["PortNo"].InnerText = port.PortNumber.ToString(CultureInfo.InvariantCulture);

            if (n.Attributes["PortBaudAddr"] == null)
            {
                n.Attributes.Append(n.OwnerDocument.CreateAttribute("PortBaudAddr"));
            }
            // For port types other than COM, TCP and USB the attribute keeps its old value, or
            // stays empty if it was just created.
            if (port.PortType == CZCom_PortType.CZCom_PortType_RS232)
            {
                n.Attributes["PortBaudAddr"].InnerText = port.Baudrate.ToString(CultureInfo.InvariantCulture);
            }
            else if (port.PortType == CZCom_PortType.CZCom_PortType_Ethernet)
            {
                n.Attributes["PortBaudAddr"].InnerText = port.IPAddress.ToString(CultureInfo.InvariantCulture);
            }
            else if (port.PortType == CZCom_PortType.CZCom_PortType_USB)
            {
                n.Attributes["PortBaudAddr"].InnerText = port.USBProductName.ToString(CultureInfo.InvariantCulture);
            }

            if (n.Attributes["RTSCTS"] == null)
            {
                n.Attributes.Append(n.OwnerDocument.CreateAttribute("RTSCTS"));
            }
            // Stored as the lowercase strings "true" and "false".
            n.Attributes["RTSCTS"].InnerText = port.bHandshake ? "true" : "false";
        }
    }
}
