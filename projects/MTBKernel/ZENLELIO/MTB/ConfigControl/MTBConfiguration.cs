/*
 * Loads and saves the control configuration as XML files in one shared configuration directory,
 * builds the root control object from the active configuration, and hands CAN port and bus-monitor
 * COM objects to remote clients, relaying their events. InitMTB gets the active configuration
 * through ReadActiveConfigurationNode, which reads the file with ReadXMLFile and splices included
 * files in with IncludeXMLFiles. It then drives the new root through its XML, init, connect,
 * hardware and finish steps in that order. Component definitions are found by streaming through
 * MTBComponents.xml and its include files, with a visited list shared by the recursive calls. CAN
 * objects sit in hash tables keyed by client ID plus a new GUID; the first port and the first
 * monitor stay in their tables when released, and only that first monitor has its events hooked.
 * Every relay passes an event to each subscribed delegate through AsyncHelper and drops a
 * subscriber whose dispatch throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security.Permissions;
using log4net;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.ConfigControl
{
	public partial class MTBConfiguration : MarshalByRefObject, IMTBConfiguration
	{
		/// <summary>
		/// One logger for the class. The IsInfoEnabled and IsDebugEnabled checks around each call
		/// skip building the message strings when that level is off.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Element name of the include directive inside component files. Both the DOM reader and
		/// the line-based text reader look for it.
		/// </summary>
		private const string MTBINCLUDE = "MTBInclude";
		/// <summary>
		/// Element name of the include directive inside the active configuration file. It is passed
		/// as includeType whenever that file is read.
		/// </summary>
		private const string MTBACTIVECONFIGURATIONINCLUDE = "MTBActiveConfigurationInclude";

		/// <summary>
		/// Set only after every InitMTB step has succeeded, and cleared by DisposeMTB. While it is
		/// true, InitMTB builds nothing.
		/// </summary>
		private bool m_bIsInit;
		/// <summary>
		/// The root that InitMTB built. DisposeMTB, DisposeClient and ConfigChanged use it, and
		/// each checks it for null first.
		/// </summary>
		private MTBCtrlRoot m_MTBRoot;
		
		private MTBClientManager m_MTBClientMgr;

		/// <summary>
		/// Static, so every instance shares it. It is filled on the first read of ConfigDirectory
		/// and always ends in a backslash.
		/// </summary>
		private static string m_ConfigurationDirectory;
		/// <summary>
		/// Static. Empty or null means the default "Active Configuration.xml" in the configuration
		/// directory, which the ActiveConfig getter fills in.
		/// </summary>
		private static string m_ActiveConfigurationPath;

		/// <summary>
		/// Built once, on the first call to GetAlternativeUSBProductIDs. Each inner list is one
		/// group of product IDs that stand in for each other.
		/// </summary>
		private List<List<int>> m_AlternativeUSBProductIDs;
		/// <summary>
		/// Visited file paths for one ReadXMLComponentsNode search. While it is null,
		/// ReadXMLComponentsNode_ returns null at once, so the public overload must create it
		/// first.
		/// </summary>
		private List<string> m_ComponentFilesAlreadyRead;
		/// <summary>
		/// Key is clientID followed by the instance GUID. Value is the port COM object handed to
		/// that client.
		/// </summary>
		private Hashtable m_CanPorts = null;
		/// <summary>
		/// Raised by each GetCanServer call. Lowered by each ReleaseCanServer call and by each port
		/// of a client that DisposeCanPorts finds.
		/// </summary>
		private int m_CanPort0References = 0;
		/// <summary>
		/// Key of the first port ever handed out. While it is empty, no port has been handed out
		/// yet. Once set it is never cleared, so that port is never released here.
		/// </summary>
		private string m_CanPort0ID = String.Empty;
		/// <summary>
		/// Same keying as m_CanPorts, but for monitor COM objects.
		/// </summary>
		private Hashtable m_CanPortMonitors = null;
		private int m_CanPortMonitor0References = 0;
		/// <summary>
		/// Key of the first monitor. Only that monitor's events are hooked, so it carries all
		/// monitor traffic to subscribers.
		/// </summary>
		private string m_CanPortMonitor0ID = String.Empty;

		/// <summary>
		/// Raised through OnConfigChanged after ConfigChanged has reloaded the active
		/// configuration. A subscriber whose dispatch throws is removed.
		/// </summary>
		public event MTBConfigChangedEventHandler ConfigChangedEvent;
		public event MTBMonitorASCIIEventHandler MonitorASCIIEvent;
		public event MTBMonitorMessageEventHandler MonitorMessageEvent;
		public event MTBMonitorPIDEventHandler MonitorPIDEvent;
		public event MTBMonitorRawDataEventHandler MonitorRawDataEvent;
		/// <summary>
		/// The CAN events below are fed by the handlers that GetCanServer hooks on every port. The
		/// four monitor events above are fed only by monitor 0.
		/// </summary>
		public event MTBCanSrvReceivedCharEventHandler CanSrvReceivedCharEvent;
		public event MTBCanSrvReceivedEventHandler CanSrvReceivedEvent;
		public event MTBCanSrvReceivedSyncEventHandler CanSrvReceivedSyncEvent;
		public event MTBCanSrvReceivedCANMessageEventHandler CanSrvReceivedCANMessageEvent;
		public event MTBCanSrvReceivedCANMessageEventHandler CanSrvReceivedCANMessageSyncEvent;
		public event MTBCanSrvErrorNumberEventHandler CanSrvErrorNumberEvent;
		public event MTBCanSrvErrorDescriptionEventHandler CanSrvErrorDescriptionEvent;
		public event MTBCanSrvErrorEventHandler CanSrvErrorEvent;

		/// <summary>
		/// The client manager is only asked whether a client ID is registered, before any CAN port
		/// or monitor is handed out or released.
		/// </summary>
		public MTBConfiguration(MTBClientManager clientMgr)
		{
			m_MTBClientMgr = clientMgr;
		}

		/// <summary>
		/// Returning null gives this remoting object no lease, so it is not collected by lease
		/// expiry while the server runs.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region MTBInitialization

		/// <summary>
		/// If the object is already initialized, only the thread culture is set: the passed root is
		/// left as it is and true comes back. The first call disposes the caller's old root, builds
		/// a new one, and stores it both in the ref parameter and in m_MTBRoot.
		/// </summary>
		public bool InitMTB(ref MTBCtrlRoot mtbRoot)
		{
			if (log.IsInfoEnabled)
				log.Info("InitMTB");

			// fix 00076511
			CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			// The clone is needed because the thread's current culture may be read-only. The
			// separators are then forced, so numbers on this thread read and print as 1,234.5
			// whatever the user locale is.
			culture.NumberFormat.NumberGroupSeparator = ",";
			culture.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = culture;

			//not initialized and no one is waiting already
			if (!m_bIsInit)
			{
				//release the old initialization
				if (mtbRoot != null)
				{
					// The caller's previous root is disposed and cleared before a new one is made.
					// This happens only on the uninitialized path.
					mtbRoot.Dispose();
					mtbRoot = null;
				}

				try
				{
					// The root receives this configuration object. That is how it reaches the
					// configuration methods below.
					mtbRoot = new MTBCtrlRoot(this);

					// Read configuration
					XmlNode activeConfigurationNode = ReadActiveConfigurationNode();

					// Initialize the MTB server
					mtbRoot.InitFromXML(activeConfigurationNode, null);
					// Steps run in this fixed order: XML settings, init, connect, values read back
					// from hardware, then finish. Any exception jumps to the cleanup below.
					mtbRoot.Init();
					mtbRoot.Connect();
					mtbRoot.InitFromHardware();
					mtbRoot.FinishInitialization();

					// Stored only after all steps passed, so DisposeMTB and ConfigChanged never
					// see a half-built root.
					m_MTBRoot = mtbRoot;
				}
				catch (Exception e)
				{
					// A partly built root is disposed, and the ref parameter is set to null, so
					// the caller never keeps it.
					if (mtbRoot != null)
					{
						mtbRoot.Dispose();
					}
					mtbRoot = null;

					// Code 0x80041028 is the one ReadActiveConfigurationNode throws for a missing
					// or different MTBVersion; it reaches the caller as it is. Every other failure
					// is wrapped in code 0x80041004 with the original as inner exception.
					if (e is MTBException && ((MTBException)e).ErrorCode == unchecked((int)0x80041028))
					{
						throw e;
					}
					else
					{
						throw new MTBException(MTBResource.Instance.GetResString("errInitMTB"), unchecked((MTBExceptionCode)0x80041004), e);
					}
				}

				// Reached only when no exception was thrown, so a failed attempt can be retried by
				// calling InitMTB again.
				m_bIsInit = true;
			}

			if (log.IsInfoEnabled)
				log.Info("InitMTB finished");

			return true;
		}

		public bool IsInitialized
		{
			get
			{
				return m_bIsInit;
			}
		}

		/// <summary>
		/// Disposes the stored root and clears the initialized flag. A second call finds the root
		/// null and only resets the flag.
		/// </summary>
		public bool DisposeMTB()
		{
			if (log.IsInfoEnabled)
				log.Info("DisposeMTB");

			if (m_MTBRoot != null)
			{
				m_MTBRoot.Dispose();
				m_MTBRoot = null;
			}

			m_bIsInit = false;

			if (log.IsInfoEnabled)
				log.Info("DisposeMTB finished");

			return true;
		}

		/// <summary>
		/// Stops the client in the root first, then frees the CAN ports, monitors and monitor event
		/// sinks that carry its ID.
		/// </summary>
		public void DisposeClient(string clientID)
		{
			if (log.IsDebugEnabled)
				log.Debug("DisposeClient");

			// stop the mtb root
			if (m_MTBRoot != null)
			{
				m_MTBRoot.DisposeClient(clientID);
			}

			// release the canports
			DisposeCanPorts(clientID);
		}

		#endregion

		#region Common XML file handling

		/// <summary>
		/// Read a XML file.
		/// </summary>
		/// <param name="filename">The filename</param>
		/// <returns>XmlDocument with the content of the file</returns>
		private XmlDocument ReadXMLFile(string filename, string includeType)
		{
			// Include directives are always expanded in this overload.
			return ReadXMLFile(filename, true, includeType);
		}

		/// <summary>
		/// When includeFiles is false, the file is returned as written; the component file methods
		/// at the end use this. Any load failure, including one in a nested include, is wrapped in
		/// code 0x80041005 with this file's name.
		/// </summary>
		private XmlDocument ReadXMLFile(string filename, bool includeFiles, string includeType)
		{
			if (log.IsDebugEnabled)
				log.Debug("Start ReadXmlFile " + filename + ": " + DateTime.Now.ToLongTimeString());

			XmlReader reader = null;
			XmlReaderSettings settings = null;
			XmlDocument doc = new XmlDocument();

			try
			{
				// Null settings give a reader with default settings.
				reader = XmlReader.Create(filename, settings);

				doc.Load(reader);

				if (includeFiles)
				{
					// Replaces every includeType element with the nodes it names. Each included
					// file is read through this same method, so includes nest.
					IncludeXMLFiles(doc, includeType);
				}
			}
			catch(Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFileLoad"), unchecked((MTBExceptionCode)0x80041005), e, filename);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			if (log.IsDebugEnabled)
				log.Debug("  End ReadXmlFile " + filename + ": " + DateTime.Now.ToLongTimeString());

			return doc;
		}

		private string ReadXMLFileString(string filename, string includeType)
		{
			return ReadXMLFileString(filename, "", includeType);
		}

		private string ReadXMLFileString(string filename, string parentNode, string includeType)
		{
			if (log.IsDebugEnabled)
				log.Debug("Start ReadXmlFileString " + filename + ": " + DateTime.Now.ToLongTimeString());

			StringBuilder result = new StringBuilder("");
			// For an empty parentNode this is one empty entry, but lookForParent is then false, so
			// it is never read.
			string[] nodes = parentNode.Split(new char[]{'/'});
			int state = 0;
			bool lookForParent = (parentNode.Length > 0);
			// When doClose is set, this holds the closing tag of the matched parent. The line
			// starting with it ends the copy.
			string closedLine = "";
			bool doClose = false;

			using (StreamReader reader = new StreamReader(filename))
			{
				string line = null;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.TrimStart(new char[]{' ', '\t'});

					// A comment line is dropped. If it does not close on the same line, the
					// following lines are read and dropped up to and including the one with "-->".
					if (line.StartsWith("<!--"))
					{
						while (line != null && line.IndexOf("-->") == -1)
						{
							line = reader.ReadLine();
						}
					}
					else if (lookForParent)
					{
						// Each path element must start a line, in path order. Lines that do not
						// match are skipped while the parent is sought.
						if (line.StartsWith("<" + nodes[state]))
						{
							state++;
							if (nodes[state] == "*")
							{
								// A self-closed parent has no content, so reading stops and the
								// result stays empty.
								if (line.EndsWith("/>"))
								{
									break;
								}
								else
								{
									closedLine = "</" + nodes[state - 1];
									lookForParent = false;
									doClose = true;
								}
							}
						}
					}
					else
					{
						// An include line contributes the text of every file it names, read
						// recursively with its own Parent path. The line itself is not copied.
						if (line.StartsWith("<" + includeType))
						{
							// Include
							int start = 0;
							int end = 0;
							string includeFilename = null;
							string includeParent = null;
							bool includeOptional = false;

							// look for the File entry
							start 				= line.IndexOf("\"", line.IndexOf("File")+1) + 1;
							// Each value is the text between the first pair of double quotes after
							// the attribute name, so all attributes must sit on the include's own
							// line. For File="Sub\*.xml", includeFilename becomes Sub\*.xml.
							end 				= line.IndexOf("\"", start + 1);
							includeFilename 	= line.Substring(start, end-start);

							// look for the Parent entry
							start 				= line.IndexOf("\"", line.IndexOf("Parent")+1) + 1;
							// Parent is taken the same way and becomes the parentNode path of the
							// nested read.
							end 				= line.IndexOf("\"", start + 1);
							includeParent 		= line.Substring(start, end-start);

							// look for the Optional entry
							if (line.IndexOf("Optional") != -1)
							{
								// Optional counts only when its value is "true", in any letter
								// case.
								start               = line.IndexOf("\"", line.IndexOf("Optional")) + 1;
								end                 = line.IndexOf("\"", start + 1);
								if (String.Compare(line.Substring(start, end - start), "true", true) == 0)
								{
									includeOptional = true;
								}
							}

							try
							{
								// The file name may hold wildcards. It is split into a directory
								// and a pattern, and every match is read in turn, so one include
								// can pull in many files.
								string filter = Path.GetFileName(ConfigDirectory + includeFilename);
								string dir = Path.GetDirectoryName(ConfigDirectory + includeFilename);

								string[] files = Directory.GetFiles(dir, filter);

								// No match is an error only for a required include. An optional
								// one with no match adds nothing.
								if (files.Length < 1 && !includeOptional)
								{
									throw new FileNotFoundException(String.Format("'{0}'-file '{1}' not found!", includeType, ConfigDirectory + includeFilename));
								}

								foreach(string file in files)
								{
									result.Append(ReadXMLFileString(file, includeParent, includeType));
								}
							}
							catch
							{
								// For an optional include, every error is swallowed, including a
								// missing directory or a broken nested file.
								if (!includeOptional)
								{
									throw;
								}
							}
						}
						else if (doClose && line.StartsWith(closedLine))
						{
							// Only lines after the parent has been found reach here, and the
							// parent's closing line is never copied.
							break;
						}
						else
						{
							result.Append(line);
						}
					}
				}
			}

			if (log.IsDebugEnabled)
				log.Debug("  End ReadXmlFileString " + filename + ": " + DateTime.Now.ToLongTimeString());

			return result.ToString();
		}

		// Validate event handler
		// Note: This is never used.
		private static void ValidationHandler(object sender, ValidationEventArgs args)
		{
			throw new MTBException(MTBResource.Instance.GetResString("errConfigFileValidate"), unchecked((MTBExceptionCode)0x80041012), args.Message);
		}

		/// <summary>
		/// DOM version of include handling. File is read relative to the configuration directory,
		/// with its own includes expanded. The nodes chosen by the Parent XPath are imported and
		/// placed just before the include element.
		/// </summary>
		private void IncludeXMLFiles(XmlDocument configFile, string includeType)
		{
			XmlNodeList includes = configFile.SelectNodes(".//" + includeType);
			foreach (XmlNode include in includes)
			{
				try
				{
					XmlNodeList nodes = ReadXMLFile(ConfigDirectory + include.Attributes["File"].InnerText, includeType).SelectNodes(include.Attributes["Parent"].InnerText);
					foreach (XmlNode node in nodes)
					{
						include.ParentNode.InsertBefore(configFile.ImportNode(node, true), include);
					}
				}
				catch
				{
					bool optional = false;
					if (include.Attributes["Optional"] != null)
					{
						// Here Optional must be exactly lowercase "true", unlike in the text
						// reader, which ignores case.
						if (include.Attributes["Optional"].InnerText == "true")
						{
							optional = true;
						}
					}
					if (!optional)
					{
						throw;
					}
				}
				finally
				{
					// The include element is removed whether the import worked or not. For an
					// optional failure it simply leaves nothing behind.
					include.ParentNode.RemoveChild(include);
				}
			}
		}

		/// <summary>
		/// The whole string is parsed before Save, so malformed XML throws before the file is
		/// touched. Every failure is wrapped in code 0x8004100C with the file name.
		/// </summary>
		private static void WriteXMLFile(string filename, string node)
		{
			try
			{
				XmlDocument config = new XmlDocument();
				config.InnerXml = node;
				config.Save(filename);
			}
			catch(Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFileSave"), unchecked((MTBExceptionCode)0x8004100C), e, filename);
			}
		}

		#endregion

		#region Read/Write configuration

		/// <summary>
		/// The directory, where the configuration files are stored.
		/// </summary>
		private static string ConfigDirectory
		{
			// The common application data folder is used if it already holds MTBComponents.xml.
			// Otherwise CommonAppData beside the startup folder's parent is used. The choice is
			// made once and cached statically. The trailing backslash lets callers append a bare
			// file name.
			get
			{
				if (String.IsNullOrEmpty(m_ConfigurationDirectory))
				{
					string path = Application.CommonAppDataPath; //"ProgramData" oder Anwenderdaten

					if (!File.Exists(path + @"\" + "MTBComponents.xml"))
					{
						path = Application.StartupPath + @"\..\CommonAppData"; //Entwicklungsverzeichnis
					}

					m_ConfigurationDirectory = path + @"\";
				}

				return m_ConfigurationDirectory;
			}
		}


		/// <summary>
		/// Returns the directory of the active configuration.
		/// </summary>
		public static string ActiveConfigDirectory
		{
			get
			{
				return ConfigDirectory;
			}
		}

		/// <summary>
		/// Returns the directory of the active configuration
		/// </summary>
		public string ActiveConfigurationDirectory
		{
			get
			{
				return ConfigDirectory;
			}
		}

		/// <summary>
		/// The location of the active configuration.
		/// </summary>
		public string ActiveConfig
		{
			// When no path has been set, the default file in the configuration directory is used
			// and stored.
			get
			{
				if (String.IsNullOrEmpty(m_ActiveConfigurationPath))
				{
					m_ActiveConfigurationPath = ActiveConfigDirectory + "Active Configuration.xml";
				}

				return m_ActiveConfigurationPath;
			}
			// Null or empty selects the default path. Only a value that differs from the stored
			// one triggers ConfigChanged, which rereads the file and notifies everyone.
			set
			{
				string newValue;

				if (String.IsNullOrEmpty(value))
				{
					newValue= ActiveConfigDirectory + "Active Configuration.xml";
				}
				else
				{
					newValue = value;
				}

				if (newValue != m_ActiveConfigurationPath)
				{
					m_ActiveConfigurationPath = newValue;
					ConfigChanged();
				}
			}
		}

		/// <summary>
		/// GetInvocationList returns a separate array, so a handler can be removed inside the loop
		/// without disturbing it. Failed handlers are removed and the exception is traced.
		/// </summary>
		public void OnConfigChanged()
		{
			if (ConfigChangedEvent != null)
			{
				foreach (MTBConfigChangedEventHandler ev in ConfigChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget("MTBServer", ev, null);
					}
					catch (Exception ex)
					{
						ConfigChangedEvent -= ev;
						AsyncHelper.TraceEventException(ex, ConfigChangedEvent);
					}
				}
			}
		}

		/// <summary>
		/// Read the node for the component by type.
		/// </summary>
		/// <param name="configFileName"></param>
		/// <param name="type">Type of the node, do a StartWith check so Type.Node0 is recognized with Type</param>
		/// <returns></returns>
		public XmlNode ReadXMLComponentsNode(string configFileName, string type, string autoConfigID)
		{
			// Searches the given file first. Only if that finds nothing does it search
			// MTBComponents.xml. Both searches share one visited list, so a file already searched
			// in the first pass is skipped in the fallback. The list is emptied at the end so the
			// next call starts fresh.
			if(m_ComponentFilesAlreadyRead == null)
			{
				m_ComponentFilesAlreadyRead = new List<string>();
			}

			XmlNode retNode = ReadXMLComponentsNode_(configFileName, type, autoConfigID);

			// if not found, and a configuration file was given, try the system configuration
			if (!String.IsNullOrEmpty(configFileName) && retNode == null)
			{
				retNode = ReadXMLComponentsNode_(String.Empty, type, autoConfigID);
			}

			if(m_ComponentFilesAlreadyRead != null)
			{
				m_ComponentFilesAlreadyRead.Clear();
			}

			return retNode;
		}

		/// <summary>
		/// Streams through the file and its includes. It takes the first Node element whose Type
		/// starts with type and whose AutoConfigID equals autoConfigID; a missing attribute matches
		/// only a null ID. It returns that node's Configuration/Element. A path already visited
		/// returns null, which stops include cycles.
		/// </summary>
		private XmlNode ReadXMLComponentsNode_(string configFileName, string type, string autoConfigID)
		{
			if(m_ComponentFilesAlreadyRead == null)
			{
				return null;
			}

			if (String.IsNullOrEmpty(configFileName))
			{
				configFileName = "MTBComponents.xml";
			}

			string filePath = ConfigDirectory + configFileName;
			if(m_ComponentFilesAlreadyRead != null && m_ComponentFilesAlreadyRead.Contains(filePath))
			{
				return null;
			}

			// Records the list length before this file is added. The compatibility retry below can
			// then forget the files visited in this attempt and search them again.
			int visitedCount = m_ComponentFilesAlreadyRead.Count;
			m_ComponentFilesAlreadyRead.Add(filePath);

			XmlNode retNode = null;

			if (File.Exists(filePath))
			{
				XmlTextReader reader = new XmlTextReader(filePath);
				try
				{
					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								if (reader.Name == "Node" && reader.GetAttribute("Type") != null && reader.GetAttribute("Type").StartsWith(type)
									&& reader.GetAttribute("AutoConfigID") == autoConfigID) 
								{
									XmlDocument doc = new XmlDocument();
									retNode = doc.ReadNode(reader);
									retNode = retNode.SelectSingleNode("/Configuration/Element"); // select only the element node, the config node is not needed
								}
								else if (reader.Name == MTBINCLUDE)
								{
									// The bare file name is passed on, because the recursive call
									// adds the configuration directory itself. Comparing the names
									// skips a file that includes itself.
									string include = reader.GetAttribute("File");
									if (configFileName != include)
									{
										// A null result from an include leaves the scan going. A
										// found node stops it through the check after the switch.
										retNode = ReadXMLComponentsNode_(include, type, autoConfigID);
									}
								}
								break;
						}

						if(retNode != null)
						{
							break;
						}
					}
				}
				catch (Exception)
				{
					// occurs for empty node
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}

				try
				{
					if (retNode == null)
					{
						// If nothing matched, the compatibility table may name an earlier ID for
						// this autoConfigID. The same file is then searched again with that ID.
						// This repeats for as long as the table names one.
						string previousAutoConfigID = MTBResource.Instance.ReadCompatibilityEntry(autoConfigID);
						if (previousAutoConfigID != null)
						{
							m_ComponentFilesAlreadyRead.RemoveRange(visitedCount, m_ComponentFilesAlreadyRead.Count - visitedCount);
							retNode = ReadXMLComponentsNode_(configFileName, type, previousAutoConfigID);
						}
					}
				}
				catch (Exception)
				{
					// occurs for empty node
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}

			return retNode;
		}

		/// <summary>
		/// Read the node for the component by name.
		/// </summary>
		/// <param name="name">Name of the node</param>
		/// <returns></returns>
		public XmlNode ReadXMLComponentsNode(string configFileName, string name)
		{
			if (String.IsNullOrEmpty(configFileName))
			{
				configFileName = ConfigDirectory + "MTBComponents.xml";
			}

			if (!File.Exists(configFileName))
			{
				return null;
			}

			XmlTextReader reader = new XmlTextReader(configFileName);
			try
			{
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == "Node" && reader.GetAttribute("Name") == name) 
							{
								XmlDocument doc = new XmlDocument();
								XmlNode retNode = doc.ReadNode(reader);
								XmlNode retNodeConfig = retNode.SelectSingleNode("/Configuration/Element");
								// The reader is closed before the early return. The finally block
								// then closes it a second time.
								reader.Close();
								return retNodeConfig;
							}
							else if (reader.Name == MTBINCLUDE)
							{
								string include = ConfigDirectory + reader.GetAttribute("File");
								if (configFileName != include)
								{
									XmlNode node = ReadXMLComponentsNode(include, name);
									if (node != null)
									{
										reader.Close();
										return node;
									}
								}
							}
						break;
					}
				}
			}
			catch (Exception)
			{
				// occurs if mounting locations are not defined (e.g. first Microscope without line '<Node Type="Reflector" Name="RL.1"/>'
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			return null;
		}

		/// <summary>
		/// Read the active configuration
		/// </summary>
		/// <returns>XmlNode with the data</returns>
		public XmlNode ReadActiveConfigurationNode()
		{
			// Checks run in this order. A missing ActiveConfiguration element gives 0x8004100D. An
			// empty name gives 0x80041014. A missing MTBVersion, or one that differs from the
			// running assembly version, gives 0x80041028. Finally, the MTBConfiguration with that
			// Name attribute is looked up at any depth, and a miss gives 0x8004100D.
			XmlNode mainNode = ReadXMLFile(ActiveConfig, MTBACTIVECONFIGURATIONINCLUDE)["MTBConfigurations"];
			string name, mtbVersion;
			XmlNode retNode;
			try
			{
				name = mainNode["ActiveConfiguration"].InnerXml;
			}
			catch(Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errXMLNodeNotFound"), unchecked((MTBExceptionCode)0x8004100D), e, "ActiveConfiguration");
			}
			if (String.IsNullOrEmpty(name))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNoActiveConfiguration"), unchecked((MTBExceptionCode)0x80041014));
			}

			try
			{
				mtbVersion = mainNode["MTBVersion"].InnerXml;
			}
			catch(Exception ex)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errOldActiveConfiguration"), unchecked((MTBExceptionCode)0x80041028), ex);
			}
			if (String.IsNullOrEmpty(mtbVersion) || mtbVersion != MTBConnectionCenter.CallingAssemblyVersion)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errOldActiveConfiguration"), unchecked((MTBExceptionCode)0x80041028));
			}

			try
			{
				// The name is placed inside single quotes in the XPath. A name containing an
				// apostrophe makes the query invalid and ends in the catch below.
				retNode = mainNode.SelectSingleNode("descendant::MTBConfiguration[" + "@Name='" + name + "']");
			}
			catch(Exception e)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errXMLNodeNotFound"), unchecked((MTBExceptionCode)0x8004100D), e, name);
			}

			if (retNode == null)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errXMLNodeNotFound"), unchecked((MTBExceptionCode)0x8004100D), name);
			}

			return retNode;
		}

		public string ReadActiveConfiguration()
		{
			// Goes through all the checks of ReadActiveConfigurationNode, so a version mismatch
			// throws here too.
			XmlNode activeConfigurationNode = ReadActiveConfigurationNode();
			return activeConfigurationNode.OuterXml;
		}

		public string ReadConfiguration()
		{
			// Returns the whole active configuration file as text, with includes inlined and
			// comment lines dropped. It does not check the version or the active name.
			return ReadXMLFileString(ActiveConfig, MTBACTIVECONFIGURATIONINCLUDE);
		}

		/// <summary>
		/// Writes all configurations
		/// </summary>
		/// <param name="configuration">XML as string</param>
		public void WriteConfiguration(string configuration)
		{
			// Overwrites the active configuration file. It does not call ConfigChanged, so the
			// running root keeps its settings until something else reloads them.
			WriteXMLFile(ActiveConfig, configuration);
		}

		/// <summary>
		/// Returns all component nodes
		/// </summary>
		/// <returns>XML as string</returns>
		public string ReadComponents()
		{
			// Text of the system component file, with its MTBInclude directives expanded by the
			// line-based reader.
			string fileName = ConfigDirectory + "MTBComponents.xml";
			return ReadXMLFileString(fileName, MTBINCLUDE);
		}

		public string ReadUserComponents()
		{
			// A missing or unreadable user file gives the built-in skeleton below, which has an
			// empty Nodes element.
			string fileName = ActiveConfigDirectory + "UserComponents.xml";
			try
			{
				if ( File.Exists(fileName))
				{
					return ReadXMLFileString(fileName, MTBINCLUDE);
				}
			}
			catch (Exception)
			{
			}
			return "<?xml version='1.0' encoding='utf-8'?>" +
				"<!-- ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ -->" +
				"<!--                          UserComponents.xml                            -->" +
				"<!--                                                                        -->" +
				"<!--           Contains all user defined nodes for MTBComponents.xml.       -->" +
				"<!--                      Copyright Zenlelio 2003-2009                         -->" +
				"<!-- ++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ -->" +
				"<UserComponents Name='UserComponents'>" +
				"  <Nodes/>" +
				"</UserComponents>";
		}

		public void WriteUserComponents(string components)
		{
			// The string must be a complete XML document, because WriteXMLFile parses it before
			// saving.
			WriteXMLFile(ActiveConfigDirectory + "UserComponents.xml", components);
		}

        /// <summary>
        /// Rereads the active configuration with all its checks, so a bad file throws before anyone
        /// is told. The outer XML is parsed again, and its first child, the selected
        /// MTBConfiguration element, goes to the root before clients are notified.
        /// </summary>
        public void ConfigChanged()
        {
			if (log.IsInfoEnabled)
				log.Info("Configuration changed");

			// fix 00076511
			CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			culture.NumberFormat.NumberGroupSeparator = ",";
			culture.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = culture;

			XmlDocument config = new XmlDocument();
			config.LoadXml(ReadActiveConfiguration());
			XmlNode node = config.FirstChild;

			if (m_MTBRoot != null)
			{
				m_MTBRoot.OnConfigChanged(node);
			}

			OnConfigChanged();
		}

		#endregion

		#region CanClient

		/// <summary>
		/// Hands the client a CAN server port; the first one is port 0 and is kept for the server's life.
		/// </summary>
		public object GetCanServer(string clientID, out string instanceID)
		{
			// The client must be registered. Each call makes a new port COM object and hooks all
			// eight port events to the relays below, so events from every port reach the same
			// subscriber lists. instanceID is what the client later passes to ReleaseCanServer.
			if (!m_MTBClientMgr.Contains(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotExists"), unchecked((MTBExceptionCode)0x80041002), clientID);
			}

			if (m_CanPorts == null)
				m_CanPorts = new Hashtable();

			m_CanPort0References++;
			instanceID = Guid.NewGuid().ToString();
			// The key joins client ID and GUID with no separator. DisposeCanPorts relies on this
			// when it matches keys by prefix.
			string index = clientID + instanceID;

			BelbeNia.PortClass port = new BelbeNia.PortClass();
			port.Error += new BelbeNia._IPortEvents_ErrorEventHandler(CanPortError);
			port.ErrorDescription += new BelbeNia._IPortEvents_ErrorDescriptionEventHandler(CanPortErrorDescription);
			port.ErrorNumber += new BelbeNia._IPortEvents_ErrorNumberEventHandler(CanPortErrorNumber);
			port.ReceivedCANMessageSync += new BelbeNia._IPortEvents_ReceivedCANMessageSyncEventHandler(CanPortReceivedCANMessageSync);
			port.ReceivedCANMessage += new BelbeNia._IPortEvents_ReceivedCANMessageEventHandler(CanPortReceivedCANMessage);
			port.ReceivedSync += new BelbeNia._IPortEvents_ReceivedSyncEventHandler(CanPortReceivedSync);
			port.Received += new BelbeNia._IPortEvents_ReceivedEventHandler(CanPortReceived);
			port.ReceivedChar += new BelbeNia._IPortEvents_ReceivedCharEventHandler(CanPortReceivedChar);

			// Only the very first port becomes port 0. Later ports are released normally.
			if (m_CanPort0ID == String.Empty)
				m_CanPort0ID = index;
			m_CanPorts[index] = port;
			return port;
		}

		/// <summary>
		/// Hands the client a CAN bus monitor; the first one is monitor 0 and is kept.
		/// </summary>
		public object GetCanServerMonitor(string clientID, out string instanceID)
		{
			// Same check and keying as GetCanServer, but for monitor objects.
			if (!m_MTBClientMgr.Contains(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotExists"), unchecked((MTBExceptionCode)0x80041002), clientID);
			}

			if (m_CanPortMonitors == null)
				m_CanPortMonitors = new Hashtable();

			m_CanPortMonitor0References++;
			instanceID = Guid.NewGuid().ToString();
			string index = clientID + instanceID;

			BelbeNia.MonitorClass monitor = new BelbeNia.MonitorClass();
			// Every monitor sees all the traffic and the events below reach every subscriber, so
			// only monitor 0 (kept) is hooked: each message is forwarded once.
			if (m_CanPortMonitor0ID == String.Empty)
			{
				m_CanPortMonitor0ID = index;
				monitor.MonitorASCII += new BelbeNia._IMonitorEvents_MonitorASCIIEventHandler(MonitorASCII);
				monitor.MonitorMessage += new BelbeNia._IMonitorEvents_MonitorMessageEventHandler(MonitorMessage);
				monitor.MonitorPID += new BelbeNia._IMonitorEvents_MonitorPIDEventHandler(MonitorPID);
				monitor.MonitorRawData += new BelbeNia._IMonitorEvents_MonitorRawDataEventHandler(MonitorRawData);
			}
			m_CanPortMonitors[index] = monitor;
			return monitor;
		}

		/// <summary>
		/// The counter is lowered before the port 0 test, so releasing port 0 still counts. Port 0
		/// stays in the table. Any other port is disconnected, and its COM wrapper is released
		/// until its count reaches zero. An unknown key yields null, and Remove does nothing.
		/// </summary>
		public void ReleaseCanServer(string clientID, string instanceID)
		{
			// Does client exists
			if (!m_MTBClientMgr.Contains(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotExists"), unchecked((MTBExceptionCode)0x80041002), clientID);
			}

			m_CanPort0References--;

			string index = clientID + instanceID;

			if (index == m_CanPort0ID)
			{
				return;		// canport0 will be always held in memory
			}

			BelbeNia.Port port = (BelbeNia.Port)m_CanPorts[index];
			if (port != null)
			{
				// Disconnected before the wrapper is released. Monitors are only released, never
				// disconnected.
				port.Disconnect(0);

				while(Marshal.IsComObject(port) && Marshal.ReleaseComObject(port) > 0);
			}

			m_CanPorts.Remove(index);
		}

		public void ReleaseCanServerMonitor(string clientID, string instanceID)
		{
			// Does client exists
			if (!m_MTBClientMgr.Contains(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errClientNotExists"), unchecked((MTBExceptionCode)0x80041002), clientID);
			}

			m_CanPortMonitor0References--;

			string index = clientID + instanceID;

			if (index == m_CanPortMonitor0ID)
			{
				return;		// canport0 will be always held in memory
			}

			// A key that is not found gives null. The release is then skipped, and Remove does
			// nothing.
			BelbeNia.MonitorClass monitor = (BelbeNia.MonitorClass)m_CanPortMonitors[index];

			if (monitor != null)
			{
				while(Marshal.IsComObject(monitor) && Marshal.ReleaseComObject(monitor) > 0);
			}

			m_CanPortMonitors.Remove(index);
		}

		/// <summary>
		/// Frees the CAN ports and monitors of a client that has gone (their keys start with its
		/// ID), counting as ReleaseCanServer(Monitor) does; port 0 and monitor 0 are kept.
		/// </summary>
		private void DisposeCanPorts(string clientID)
		{
			// Walks the port table and then the monitor table, skipping either if it was never
			// created. Each key that starts with the client ID lowers that table's counter. Each
			// entry except port 0 and monitor 0 is freed like a normal release.
			foreach (Hashtable table in new Hashtable[] { m_CanPorts, m_CanPortMonitors })
			{
				if (table == null)
					continue;
				// The keys are copied first, because entries are removed from the table inside the
				// loop.
				foreach (string index in new ArrayList(table.Keys))
				{
					if (!index.StartsWith(clientID))
						continue;
					if (table == m_CanPorts)
						m_CanPort0References--;
					else
						m_CanPortMonitor0References--;
					// Both kept keys are tested in both tables. A client's port 0 or monitor 0
					// stays, but its counter is still lowered.
					if (index == m_CanPort0ID || index == m_CanPortMonitor0ID)
						continue;
					object portOrMonitor = table[index];
					if (portOrMonitor is BelbeNia.Port)
						((BelbeNia.Port)portOrMonitor).Disconnect(0);
					if (portOrMonitor != null && Marshal.IsComObject(portOrMonitor))
						while (Marshal.ReleaseComObject(portOrMonitor) > 0);
					table.Remove(index);
				}
			}
			// its monitor sinks go with it (FireAndForgetRaw does not report a sink that fails)
			foreach (MTBMonitorASCIIEventHandler eh in GoneSinks(MonitorASCIIEvent, clientID))
				MonitorASCIIEvent -= eh;
			// GoneSinks returns a separate list, so removing handlers from the event while walking
			// it is allowed. Only the four monitor events are pruned here; the CAN port events
			// keep their sinks.
			foreach (MTBMonitorMessageEventHandler eh in GoneSinks(MonitorMessageEvent, clientID))
				MonitorMessageEvent -= eh;
			foreach (MTBMonitorPIDEventHandler eh in GoneSinks(MonitorPIDEvent, clientID))
				MonitorPIDEvent -= eh;
			foreach (MTBMonitorRawDataEventHandler eh in GoneSinks(MonitorRawDataEvent, clientID))
				MonitorRawDataEvent -= eh;
		}

		/// <summary>
		/// The sinks of an event that belong to the client (by their ClientID) or to none that still
		/// answers (their process has ended).
		/// </summary>
		private static ArrayList GoneSinks(Delegate handlers, string clientID)
		{
			// A handler whose target is not an IMTBEventSink is always kept. Reading ClientID on a
			// sink whose process has ended throws, and that handler counts as gone.
			ArrayList gone = new ArrayList();
			if (handlers == null)
				return gone;
			foreach (Delegate eh in handlers.GetInvocationList())
			{
				IMTBEventSink sink = eh.Target as IMTBEventSink;
				try
				{
					if (sink != null && sink.ClientID == clientID)
						gone.Add(eh);
				}
				catch (Exception)
				{
					gone.Add(eh);
				}
			}
			return gone;
		}

		/// <summary>
		/// CZCan monitor events
		/// </summary>
		/// <param name="MonMode"></param>
		/// <param name="PortNbr"></param>
		/// <param name="ErrorStateNbr"></param>
		/// <param name="stText"></param>
		private void MonitorASCII(BelbeNia.CZCom_MonitorMode MonMode, short PortNbr, BelbeNia.CZCom_Error ErrorStateNbr, string stText)
		{
			if (MonitorASCIIEvent != null)
			{
				// Each handler gets its own dispatch. The arguments are boxed in the delegate's
				// parameter order, and that order must match the handler signature.
				foreach (MTBMonitorASCIIEventHandler eh in MonitorASCIIEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForgetRaw(eh, new object[] { MonMode, PortNbr, ErrorStateNbr, stText });
					}
					catch (Exception ex)
					{
						// A handler whose dispatch throws is unsubscribed at once. The loop runs
						// over the array snapshot, so it carries on with the rest.
						MonitorASCIIEvent -= eh;
						AsyncHelper.TraceEventException(ex, MonitorASCIIEvent);
					}
				}
			}
		}

		/// <summary>
		/// CZCan monitor events
		/// </summary>
		/// <param name="MonMode"></param>
		/// <param name="PortNbr"></param>
		/// <param name="stTime"></param>
		/// <param name="MsgType"></param>
		/// <param name="DestAddr"></param>
		/// <param name="SourceAddr"></param>
		/// <param name="CmdClass"></param>
		/// <param name="CmdNbr"></param>
		/// <param name="CmdSubNbr"></param>
		/// <param name="sPID"></param>
		/// <param name="vData"></param>
		private void MonitorMessage (BelbeNia.CZCom_MonitorMode MonMode, short PortNbr, string stTime, BelbeNia.CZCom_MessageType MsgType, short  DestAddr, short  SourceAddr, short  CmdClass, short  CmdNbr, short  CmdSubNbr, short sPID, object vData)
		{
			if (MonitorMessageEvent != null)
			{
				foreach (MTBMonitorMessageEventHandler eh in MonitorMessageEvent.GetInvocationList())
				{
					try
					{
						// Eleven arguments, in the same order as this method's parameters.
						AsyncHelper.FireAndForgetRaw(eh,
							new object[] { MonMode, PortNbr, stTime, MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, CmdSubNbr, sPID, vData });
					}
					catch (Exception ex)
					{
						MonitorMessageEvent -= eh;
						AsyncHelper.TraceEventException(ex, MonitorMessageEvent);
					}
				}
			}
		}

		/// <summary>
		/// CZCan monitor events
		/// </summary>
		/// <param name="PIDNumber"></param>
		private void MonitorPID(short PIDNumber)
		{
			if (MonitorPIDEvent != null)
			{
				foreach (MTBMonitorPIDEventHandler eh in MonitorPIDEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern. The single argument is boxed into a one-element
						// array.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { PIDNumber });
					}
					catch (Exception ex)
					{
						MonitorPIDEvent -= eh;
						AsyncHelper.TraceEventException(ex, MonitorPIDEvent);
					}
				}
			}
		}

		/// <summary>
		/// CZCan monitor events
		/// </summary>
		/// <param name="MonMode"></param>
		/// <param name="PortNbr"></param>
		/// <param name="stTime"></param>
		/// <param name="vData"></param>
		private void MonitorRawData(BelbeNia.CZCom_MonitorMode MonMode, short PortNbr, string stTime, object vData)
		{
			if (MonitorRawDataEvent != null)
			{
				foreach (MTBMonitorRawDataEventHandler eh in MonitorRawDataEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern, with four arguments in parameter order.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { MonMode, PortNbr, stTime, vData });
					}
					catch (Exception ex)
					{
						MonitorRawDataEvent -= eh;
						AsyncHelper.TraceEventException(ex, MonitorRawDataEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="ErrorNbr"></param>
		/// <param name="sPID"></param>
		/// <param name="sError"></param>
		private void CanPortError(BelbeNia.CZCom_Error ErrorNbr, short sPID, string sError)
		{
			if (CanSrvErrorEvent != null)
			{
				foreach (MTBCanSrvErrorEventHandler eh in CanSrvErrorEvent.GetInvocationList())
				{
					try
					{
						// Relays port errors from every port handed out, not just port 0, to all
						// CanSrvErrorEvent subscribers.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { ErrorNbr, sPID, sError });
					}
					catch (Exception ex)
					{
						CanSrvErrorEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvErrorEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="sPID"></param>
		/// <param name="sError"></param>
		private void CanPortErrorDescription(short sPID, string sError)
		{
			if (CanSrvErrorDescriptionEvent != null)
			{
				foreach (MTBCanSrvErrorDescriptionEventHandler eh in CanSrvErrorDescriptionEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern, with two arguments: the sPID and the error text.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { sPID, sError });
					}
					catch (Exception ex)
					{
						CanSrvErrorDescriptionEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvErrorDescriptionEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="ErrorNbr"></param>
		/// <param name="sPID"></param>
		private void CanPortErrorNumber(BelbeNia.CZCom_Error ErrorNbr, short sPID)
		{
			if (CanSrvErrorNumberEvent != null)
			{
				foreach (MTBCanSrvErrorNumberEventHandler eh in CanSrvErrorNumberEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern, with two arguments: the error number and the sPID.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { ErrorNbr, sPID });
					}
					catch (Exception ex)
					{
						CanSrvErrorNumberEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvErrorNumberEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="MsgType"></param>
		/// <param name="DestAddr"></param>
		/// <param name="SourceAddr"></param>
		/// <param name="CmdClass"></param>
		/// <param name="CmdNbr"></param>
		/// <param name="SubNr"></param>
		/// <param name="sPID"></param>
		/// <param name="vData"></param>
		private void CanPortReceivedCANMessageSync(BelbeNia.CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short SubNr, short sPID, object vData)
		{
			if (CanSrvReceivedCANMessageSyncEvent != null)
			{
				foreach (MTBCanSrvReceivedCANMessageEventHandler eh in CanSrvReceivedCANMessageSyncEvent.GetInvocationList())
				{
					try
					{
						// The sync event uses the same handler type as the plain CAN message event
						// below, so both carry the same eight arguments in the same order.
						AsyncHelper.FireAndForgetRaw(eh,
							new object[] { MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, SubNr, sPID, vData });
					}
					catch(Exception ex)
					{
						CanSrvReceivedCANMessageSyncEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvReceivedCANMessageSyncEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="MsgType"></param>
		/// <param name="DestAddr"></param>
		/// <param name="SourceAddr"></param>
		/// <param name="CmdClass"></param>
		/// <param name="CmdNbr"></param>
		/// <param name="SubNr"></param>
		/// <param name="sPID"></param>
		/// <param name="vData"></param>
		private void CanPortReceivedCANMessage(BelbeNia.CZCom_MessageType MsgType, short DestAddr, short SourceAddr, short CmdClass, short CmdNbr, short SubNr, short sPID, object vData)
		{
			if (CanSrvReceivedCANMessageEvent != null)
			{
				foreach (MTBCanSrvReceivedCANMessageEventHandler eh in CanSrvReceivedCANMessageEvent.GetInvocationList())
				{
					try
					{
						// Same eight arguments as the sync relay above, sent to the separate
						// non-sync subscriber list.
						AsyncHelper.FireAndForgetRaw(eh,
							new object[] { MsgType, DestAddr, SourceAddr, CmdClass, CmdNbr, SubNr, sPID, vData });
					}
					catch (Exception ex)
					{
						CanSrvReceivedCANMessageEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvReceivedCANMessageEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="vData"></param>
		/// <param name="sPID"></param>
		private void CanPortReceivedSync(object vData, short sPID)
		{
			if (CanSrvReceivedSyncEvent != null)
			{
				foreach (MTBCanSrvReceivedSyncEventHandler eh in CanSrvReceivedSyncEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern. Note the argument order here: data first, then sPID.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { vData, sPID });
					}
					catch (Exception ex)
					{
						CanSrvReceivedSyncEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvReceivedSyncEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="vData"></param>
		private void CanPortReceived(object vData)
		{
			if (CanSrvReceivedEvent != null)
			{
				foreach (MTBCanSrvReceivedEventHandler eh in CanSrvReceivedEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern, with the received data as the only argument.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { vData });
					}
					catch (Exception ex)
					{
						CanSrvReceivedEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvReceivedEvent);
					}
				}
			}
		}

		/// <summary>
		/// CanPort Event
		/// </summary>
		/// <param name="c"></param>
		private void CanPortReceivedChar(short c)
		{
			if (CanSrvReceivedCharEvent != null)
			{
				foreach (MTBCanSrvReceivedCharEventHandler eh in CanSrvReceivedCharEvent.GetInvocationList())
				{
					try
					{
						// Same relay pattern, with the character code as the only argument.
						AsyncHelper.FireAndForgetRaw(eh, new object[] { c });
					}
					catch (Exception ex)
					{
						CanSrvReceivedCharEvent -= eh;
						AsyncHelper.TraceEventException(ex, CanSrvReceivedCharEvent);
					}
				}
			}
		}

		#endregion

		#region User Defined StandAlone Components File

		public string ReadComponentsFile(string filename)
		{
			// The file must resolve inside the configuration directory. It is returned as written,
			// with no include expansion.
			return ReadXMLFile(GetComponentsFilePath(filename), false, MTBINCLUDE).OuterXml;
		}

		private static string GetComponentsFilePath(string filename)
		{
			// GetFullPath resolves ".." parts before the prefix test. So "..\x.xml" lands outside
			// the configuration directory and is rejected, while "Sub\x.xml" passes.
			string baseDir = Path.GetFullPath(ConfigDirectory);
			string fullPath = Path.GetFullPath(ConfigDirectory + filename);
			if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException(String.Format("'{0}' is not located in the configuration directory.", filename), "filename");
			}
			return fullPath;
		}

		/// <summary>
		/// Any existing file is first renamed to the first free numbered backup. The new contents
		/// are then written. If writing fails, the backup is moved back and the error is rethrown.
		/// When no file existed, no backup is made.
		/// </summary>
		public void WriteComponentsFile(string contents, string filename)
		{
			// Backup
			string bakFile = GetComponentsFilePath(filename);
			int cnt = 1;
			// cnt++ runs after formatting, so the first candidate is ".001". For x.xml, with
			// x.xml.001 already present, the loop below settles on x.xml.002.
			string newFile = bakFile + string.Format(".{0:000}", cnt++);
			bool backupCreated = false;
			if (File.Exists(bakFile))
			{
				try
				{
					while (File.Exists(newFile))
					{
						newFile = bakFile + string.Format(".{0:000}", cnt++);
					}
					File.Move(bakFile, newFile);
					backupCreated = true;
				}
				catch(Exception ex)
				{
					// A failed rename stops the method before anything is written, so the original
					// file stays in place.
					throw new MTBException(MTBResource.Instance.GetResString("errCreateBackup"), unchecked((MTBExceptionCode)0x80041029), ex, bakFile);
				}
			}

			// Write
			try
			{
				WriteXMLFile(bakFile, contents);
			}
			catch(Exception)
			{
				if (backupCreated)
				{
					File.Move(newFile, bakFile);
				}
				throw;
			}
		}

		/// <summary>
		/// Returns 0 when the file is missing, unreadable, outside the configuration directory, has
		/// no /MTBComponents/FileVersion, or holds text that is not an integer.
		/// </summary>
		public int GetComponentsFileVersion(string filename)
		{
			int version = 0;
			try
			{
				XmlNode node = ReadXMLFile(GetComponentsFilePath(filename), false, MTBINCLUDE).SelectSingleNode("/MTBComponents/FileVersion");
				if (node != null)
				{
					version = int.Parse(node.InnerText);
				}
			}
			catch(Exception)
			{
			}
			return version;
		}

		#endregion

		#region USB Alternative Products

		/// <summary>
		/// Loads the first USBProductIDs element of MTBComponents.xml once. Each USBProductID child
		/// becomes one group: spaces removed, split on commas, parsed as hex without a "0x" prefix.
		/// For "1A2B, 1A2C", asking for 0x1A2B returns {0x1A2C}. An ID found in no group gives
		/// null.
		/// </summary>
		public int[] GetAlternativeUSBProductIDs(int originalProductID)
		{
			// initialize list of alternative productIDs
			if (m_AlternativeUSBProductIDs == null)
			{
				m_AlternativeUSBProductIDs = new List<List<int>>();

				XmlTextReader reader = new XmlTextReader(ConfigDirectory + "MTBComponents.xml");
				try
				{
					bool gotFirstNode = false;
					while (reader.Read() && !gotFirstNode)
					{
						XmlNodeType nType = reader.NodeType;
						if (nType == XmlNodeType.Element && reader.Name == "USBProductIDs")
						{
							XmlDocument doc = new XmlDocument();
							XmlNodeList alternativesList = doc.ReadNode(reader).SelectNodes("USBProductID");

							foreach(XmlNode alternatives in alternativesList)
							{
								string x_alternativesString = alternatives.InnerText;
								if (!String.IsNullOrEmpty(x_alternativesString = x_alternativesString.Replace(" ", "")))
								{
									string[] alternativesArray = x_alternativesString.Split(new char[]{','});
									List<int> alternativesHex = new List<int>();
									foreach (string alternativeID in alternativesArray)
									{
										// A parse error here falls through to the empty catch.
										// Groups read before it are kept, and the list is never
										// rebuilt, because it is already non-null.
										alternativesHex.Add(int.Parse(alternativeID, NumberStyles.AllowHexSpecifier));
									}
									m_AlternativeUSBProductIDs.Add(alternativesHex);
								}
							}
							gotFirstNode = true;
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					reader.Close();
				}
			}

			// search the original productID in the list of alternative productIDs
			foreach (List<int> alternatives in m_AlternativeUSBProductIDs)
			{
				if (alternatives.Contains(originalProductID))
				{
					// Uses the first group that contains the ID and returns every other member.
					// Copies of the original ID are left out as well.
					return alternatives.FindAll(delegate(int id){return id != originalProductID;}).ToArray();
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// The two arrays are filled by the same index: the Name attribute of each
		/// MTBConfiguration, and the Name of the first Device element inside it. The return value
		/// is the name of the active configuration.
		/// </summary>
		public string GetConfigurationNames(out string[] configurationNames, out string[] microscopeNames)
		{
			XmlNode mainNode = ReadXMLFile(ActiveConfig, MTBACTIVECONFIGURATIONINCLUDE)["MTBConfigurations"];
			XmlNodeList nodes = mainNode.SelectNodes("//MTBConfiguration");
			configurationNames = new string[nodes.Count];
			microscopeNames = new string[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
			{
				configurationNames[i] = nodes[i].Attributes["Name"].InnerText;
				// XPath position [1] picks, within each parent element, the first Device child.
				// The first of those in document order is taken.
				microscopeNames[i] = nodes[i].SelectSingleNode(".//Device[1]/@Name").InnerText;
			}

			return mainNode["ActiveConfiguration"].InnerText;
		}

		public object GetRTConfiguration()
		{
			Assembly asmLoaded = Assembly.GetEntryAssembly();
			// The entry assembly's version is written into the type name. The kernel assembly that
			// is loaded must therefore carry the same version as the running application.
			Version vAsmLoadVersion = asmLoaded.GetName().Version;

			// force the load of the RT assembly
			return Activator.CreateInstance(Type.GetType(String.Format("ZENLELIO.MTB.ConfigControl.MTBRTConfiguration,MTBRTKernel, Version={0}, Culture=neutral, PublicKeyToken=39820acb30580488", vAsmLoadVersion), true));
		}
	}
}
