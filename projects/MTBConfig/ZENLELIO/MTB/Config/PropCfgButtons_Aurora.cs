/*
 * Lets the user view and change which functions the Aurora device's up, middle and back buttons
 * carry on the right, left and docking-station units. Init checks the main node's firmware id.
 * ReadSettings fills each combo box from the device's selectable-function descriptors, using
 * AurNodeInfoCache to drop known functions whose node is not motorized, then restores the default
 * or user choice and loads the current assignment through OnButtonSettingChanged. SaveSettings
 * writes that choice and, while the button panel is enabled, every combo selection into the user
 * descriptor under a descriptor lock. The admin-privileges handler enables the panel only for the
 * user set.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using ZENLELIO.MTB.MicControl;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{

	#region PropCfgButtons_Aurora

	/// <summary>PropCfgButtons_Aurora</summary>
	public partial class PropCfgButtons_Aurora : PropCfg
	{
		public PropCfgButtons_Aurora()
		{
			InitializeComponent();

			// The Dispose method of the designer part removes this handler again.
			phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
		}

		public PropCfgButtons_Aurora(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration) : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			InitializeComponent();

			phxAdminPriviledges1.AdminPriviledgesChangedEvent += new AdminPriviledgesChangedHandler(phxAdminPriviledges1_AdminPriviledgesChangedEvent);
		}

		#region Device specific types

		/// <summary>
		/// Maps function ids, read as text from the device, to the node that performs them, so
		/// Enum.Parse on an id yields the node number passed to AurNodeInfoCache. Several names
		/// share a value because several functions run on one node: FocusMoveUp, FocusLoad and
		/// FastTableMove all parse to 15.
		/// </summary>
		public enum KeyFunctionDevice : int
		{
			K3200Toggle = 41,
			HalOnOffToggle = 41,
			RLShutterToggle = 29,
			TLShutterToggle = 30,
			HalSwitchToggle = 31,
			ExtLampMirrorToggle = 50,
			ObjRevForwd = 2,
			ObjRevBckwd = 2,
			ReflRevForwd = 1,
			ReflRevBckwd = 1,
			FocusLoad = 15,
			FocusWork = 15,
			HaloPlus = 41,
			HaloMinus = 41,
			FocusMoveUp = 15,
			FocusMoveDown = 15,
			RearportToggle = 43,
			RLFilterBckwd = 66,
			RLFilterForwd = 66,
			RLFilter = 66,
			FastTableMove = 15
		}

		#endregion

		/// <summary>
		/// Motorization Unknown and MaxPosition -1 mark values not yet read from the device.
		/// </summary>
		private class AurNodeInfo
		{
			private short m_Node;
			private Can29Motorization m_Motorization;
			private int m_MaxPosition;

			public AurNodeInfo(short node)
			{
				m_Node = node;
				m_Motorization = Can29Motorization.Unknown;
				m_MaxPosition = -1;
			}

			public int Node
			{
				get
				{
					return m_Node;
				}
			}

			public Can29Motorization Motorization
			{
				get
				{
					return m_Motorization;
				}
				set
				{
					m_Motorization = value;
				}
			}

			public int MaxPosition
			{
				get
				{
					return m_MaxPosition;
				}
				set
				{
					m_MaxPosition = value;
				}
			}
		}

		/// <summary>
		/// Built anew on each ReadSettings call. A node is queried from the device only while its
		/// stored motorization is still Unknown, so each function id sharing that node reuses one
		/// read.
		/// </summary>
		private class AurNodeInfoCache
		{
			private Hashtable m_Infos;
			private MTBConfigIOAurora m_IO;

			public AurNodeInfoCache(MTBConfigIOAurora io)
			{
				m_Infos = new Hashtable();
				m_IO = io;
			}

			public Can29Motorization Motorization(short node)
			{
				if (!m_Infos.ContainsKey(node))
				{
					m_Infos.Add(node, new AurNodeInfo(node));
				}

				AurNodeInfo info = (AurNodeInfo)m_Infos[node];

				if (info.Motorization == Can29Motorization.Unknown)
				{
					byte[] objData= {(byte)node};
					// The node number is sent as the object data, and the returned byte is cast
					// straight to Can29Motorization.
					info.Motorization = (Can29Motorization) m_IO.ReadByte(AurNode.Main, 24, 160, 254, objData, 0, 1, 2);
				}

				return info.Motorization;
			}
		}

		/// <summary>
		/// Holds one button function as one id, or a pair of ids for a two-direction function, and
		/// shows a localized name. ToString returns that name, so the combo boxes display it and
		/// FindStringExact matches on it.
		/// </summary>
		private class ButtonFunction
		{
			private string m_name = "";
			private string m_id1 = "";
			private string m_id2 = "";

			public ButtonFunction(string id1)
			{
				Id1 = id1;
				Id2 = "";
			}

			public ButtonFunction(string id1, string id2)
			{
				Id1 = id1;
				Id2 = id2;
			}

			public string Name
			{
				get
				{
					return m_name;
				}
			}

			public string Id1
			{
				get
				{
					return m_id1;
				}
				set
				{
					m_id1 = value;
					// Both setters recompute the name, so the name always reflects the current
					// pair.
					m_name = GetNameFromResource();
				}
			}

			public string Id2
			{
				get
				{
					return m_id2;
				}
				set
				{
					m_id2 = value;
					m_name = GetNameFromResource();
				}
			}

			public override string ToString()
			{
				return Name;
			}

			private string GetNameFromResource()
			{
				System.Text.StringBuilder stringId = new System.Text.StringBuilder();

				// With two ids the resource key is their common prefix: ObjRevForwd and
				// ObjRevBckwd give PhxBtn.ObjRev, FocusMoveUp and FocusMoveDown give
				// PhxBtn.FocusMove. Ids with no shared first character give the bare prefix
				// PhxBtn.
				if ((m_id1.Length > 0) && (m_id2.Length > 0))
				{
					for (int i = 0; (i < m_id1.Length) && (i < m_id2.Length) && (m_id1[i] == m_id2[i]); ++i)
					{
						stringId.Append(m_id1[i]);
					}
				}
				else if (m_id1.Length > 0)
				{
					stringId.Append(m_id1);
				}
				else if (m_id2.Length > 0)
				{
					stringId.Append(m_id2);
				}

				return MTBConfigResource.GetResString("PhxBtn." + stringId.ToString());
			}
		}

		protected override void Init()
		{
			base.Init();

			MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);

			String firmwareId;

			io.GetFirmwareVersion(AurNode.Main, out firmwareId);

			if (firmwareId != "AUR_MasterControl")
			{
				// Thrown before phxAdminPriviledges1 is initialized, so a wrong device leaves that
				// control uninitialized.
				throw new Exception(String.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString("Exception.WrongDevice"), "Aurora"));
			}

			phxAdminPriviledges1.Init(m_port, m_procID);
		}

		protected override void ReadSettings()
		{
			base.ReadSettings();

			MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);

			io.CheckConnection(AurNode.Main);

			AurNodeInfoCache nodeInfoCache = new AurNodeInfoCache(io);

			comboBoxRightBack.Items.Clear();

			try
			{
				// Back and up buttons take a pair of entries per function, 16+i and 17+i. The
				// empty catch ends the scan at the first read that throws and keeps the items
				// added so far.
				for (int i = 0; i < 255; i += 2)
				{
					string id1 = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.BtnSelRear, (byte)(16 + i));
					string id2 = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.BtnSelRear, (byte)(17 + i));

					// A pair is kept when either id is not a KeyFunctionDevice name, or when both
					// nodes report Motorized. FocusMoveUp with FocusMoveDown is kept only if node
					// 15 is motorized.
					if (!Enum.IsDefined(typeof(KeyFunctionDevice), id1)
							|| !Enum.IsDefined(typeof(KeyFunctionDevice), id2)
							|| ((nodeInfoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) == Can29Motorization.Motorized)
								&& (nodeInfoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) == Can29Motorization.Motorized)))
					{
						// One ButtonFunction instance is shared by the right, left and dock combo
						// boxes.
						ButtonFunction bf = new ButtonFunction(id1, id2);

						comboBoxRightBack.Items.Add(bf);
						comboBoxLeftBack.Items.Add(bf);
						comboBoxDockBack.Items.Add(bf);
					}
				}
			}
			catch (Exception)
			{}

			comboBoxRightMid.Items.Clear();

			try
			{
				// Middle buttons use a single entry per function, so the index advances by one.
				for (int i = 0; i < 255; ++i)
				{
					string id = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.BtnSelCenter, (byte)(16 + i));

					if (!Enum.IsDefined(typeof(KeyFunctionDevice), id)
							|| (nodeInfoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id)) == Can29Motorization.Motorized))
					{
						ButtonFunction bf = new ButtonFunction(id);

						comboBoxRightMid.Items.Add(bf);
						comboBoxLeftMid.Items.Add(bf);
						comboBoxDockMid.Items.Add(bf);
					}
				}
			}
			catch (Exception)
			{}

			comboBoxRightUp.Items.Clear();

			try
			{
				for (int i = 0; i < 255; i += 2)
				{
					string id1 = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.BtnSelUpper, (byte)(16 + i));
					string id2 = io.ReadTextDescriptorEntry(AurNode.Main, AurDescriptorID.BtnSelUpper, (byte)(17 + i));

					if (!Enum.IsDefined(typeof(KeyFunctionDevice), id1)
							|| !Enum.IsDefined(typeof(KeyFunctionDevice), id2)
							|| ((nodeInfoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id1)) == Can29Motorization.Motorized)
								&& (nodeInfoCache.Motorization((short)(KeyFunctionDevice)Enum.Parse(typeof(KeyFunctionDevice), id2)) == Can29Motorization.Motorized)))
					{
						ButtonFunction bf = new ButtonFunction(id1, id2);

						comboBoxRightUp.Items.Add(bf);
						comboBoxLeftUp.Items.Add(bf);
						comboBoxDockUp.Items.Add(bf);
					}
				}
			}
			catch (Exception)
			{}

			// Root entry 80 holds the set in use: 0 selects the default set. SaveSettings writes
			// the same entry.
			ButtonSettingsDefault.Checked = (io.ReadByteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, (byte)(80)) == 0);
			ButtonSettingsUser.Checked = !ButtonSettingsDefault.Checked;

			// Called directly so the current assignment is loaded even when neither Checked value
			// changed.
			OnButtonSettingChanged(null, null);
		}

		/// <summary>
		/// The entry numbers here must match those in SaveSettings: left 25/26, 27, 28/29; right
		/// 33/34, 32, 30/31; dock 38/39, 37, 35/36.
		/// </summary>
		private void ReadActualButtons(MTBConfigIOAurora io, AurDescriptorID id)
		{
			// Rear
			ReadActualButton(io, id, comboBoxLeftUp, 25, 26);
			ReadActualButton(io, id, comboBoxLeftMid, 27);
			ReadActualButton(io, id, comboBoxLeftBack, 28, 29);

			// Rear
			ReadActualButton(io, id, comboBoxRightUp, 33, 34);
			ReadActualButton(io, id, comboBoxRightMid, 32);
			ReadActualButton(io, id, comboBoxRightBack, 30, 31);

			// Dock
			ReadActualButton(io, id, comboBoxDockUp, 38, 39);
			ReadActualButton(io, id, comboBoxDockMid, 37);
			ReadActualButton(io, id, comboBoxDockBack, 35, 36);
		}

		private void ReadActualButton(MTBConfigIOAurora io, AurDescriptorID id, ComboBox c, byte entryNumber1, byte entryNumber2)
		{
			String actualButtonFunction1;
			String actualButtonFunction2;

			if (id == AurDescriptorID.BtnDefault)
			{
				// Default assignments are read by an object request whose last data byte is the
				// entry number minus 16, so entry 25 becomes 9.
				byte[] objData = MTBTool.ConvertCan29Data(new Object[] {(byte)0, (byte)0, (byte)(entryNumber1 - 16)});

				actualButtonFunction1 = io.ReadString(AurNode.Main, 24, 160, 130, objData, 500, 1, -1);

				objData = MTBTool.ConvertCan29Data(new Object[] {(byte)0, (byte)0, (byte)(entryNumber2 - 16)});

				actualButtonFunction2 = io.ReadString(AurNode.Main, 24, 160, 130, objData, 500, 1, -1);
			}
			else
			{
				actualButtonFunction1 = io.ReadTextDescriptorEntry(AurNode.Main, id, entryNumber1);
				actualButtonFunction2 = io.ReadTextDescriptorEntry(AurNode.Main, id, entryNumber2);
			}

			ButtonFunction buttonFunction = new ButtonFunction(actualButtonFunction1, actualButtonFunction2);

			// If the device reports a function the combo box does not list, it is added and
			// selected, so the current assignment is always shown.
			int index = c.FindStringExact(buttonFunction.ToString());

			if (index >= 0)
			{
				c.SelectedIndex = index;
			}
			else
			{
				index = c.Items.Add(buttonFunction);
				c.SelectedIndex = index;
			}
		}

		private void ReadActualButton(MTBConfigIOAurora io, AurDescriptorID id, ComboBox c, byte entryNumber1)
		{
			String actualButtonFunction;

			if (id == AurDescriptorID.BtnDefault)
			{
				// Same request as the two-entry overload, for one entry.
				byte[] objData = MTBTool.ConvertCan29Data(new Object[] {(byte)0, (byte)0, (byte)(entryNumber1 - 16)});

				actualButtonFunction = io.ReadString(AurNode.Main, 24, 160, 130, objData, 500, 1, -1);
			}
			else
			{
				actualButtonFunction = io.ReadTextDescriptorEntry(AurNode.Main, id, entryNumber1);
			}

			ButtonFunction buttonFunction = new ButtonFunction(actualButtonFunction);

			int index = c.FindStringExact(buttonFunction.ToString());

			if (index >= 0)
			{
				c.SelectedIndex = index;
			}
			else
			{
				index = c.Items.Add(buttonFunction);
				c.SelectedIndex = index;
			}
		}

		protected override void SaveSettings()
		{
			base.SaveSettings();

			MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);

			io.CheckConnection(AurNode.Main);

			// On failure the lock is released before the exception is passed on.
			io.LockDescriptor(AurNode.Main);

			try
			{
				if (ButtonSettingsDefault.Checked)
				{
					io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, (byte)(80), Can29DescriptorEntryDataFormat.UByte, (byte)0);
				}
				else
				{
					io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.Root, (byte)(80), Can29DescriptorEntryDataFormat.UByte, (byte)1);
				}

				// Button entries are written only while the panel is enabled, which requires the
				// user set and admin rights.
				if (panelButtonSettings.Enabled == true)
				{
					WriteActualButton(io, comboBoxRightUp, 33, 34);
					// The 0 is never written: middle items are single-id functions with an empty
					// Id2, so the second write is skipped.
					WriteActualButton(io, comboBoxRightMid, 32, 0);
					WriteActualButton(io, comboBoxRightBack, 30, 31);

					WriteActualButton(io, comboBoxLeftUp, 25, 26);
					WriteActualButton(io, comboBoxLeftMid, 27, 0);
					WriteActualButton(io, comboBoxLeftBack, 28, 29);

					WriteActualButton(io, comboBoxDockUp, 38, 39);
					WriteActualButton(io, comboBoxDockMid, 37, 0);
					WriteActualButton(io, comboBoxDockBack, 35, 36);
				}

				io.UpdateDescriptor(AurNode.Main);
			}
			catch (Exception)
			{
				io.UnlockDescriptor(AurNode.Main);

				throw;
			}
		}

		private void WriteActualButton(MTBConfigIOAurora io, ComboBox c, byte entryNumber1, byte entryNumber2)
		{
			// Writes always go to BtnUser1, whichever set is shown. With no selection the cast
			// yields null and reading Id1 throws, which SaveSettings turns into an unlock and
			// rethrow.
			ButtonFunction buttonFunction = (ButtonFunction)c.SelectedItem;

			io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.BtnUser1, entryNumber1, Can29DescriptorEntryDataFormat.Text, buttonFunction.Id1);

			if (buttonFunction.Id2.Length > 0)
			{
				io.WriteDescriptorEntry(AurNode.Main, AurDescriptorID.BtnUser1, entryNumber2, Can29DescriptorEntryDataFormat.Text, buttonFunction.Id2);
			}
		}

		/// <summary>
		/// Also called with null arguments from ReadSettings.
		/// </summary>
		private void OnButtonSettingChanged(object sender, EventArgs e)
		{
			MTBConfigIOAurora io = new MTBConfigIOAurora(m_port, m_procID);

			io.CheckConnection(AurNode.Main);

			if (ButtonSettingsDefault.Checked == true)
			{
				// The default set is read-only here: the panel is disabled and the device's
				// default assignment is shown.
				panelButtonSettings.Enabled = false;
				ReadActualButtons(io, AurDescriptorID.BtnDefault);

			}
			else
			{
				// The panel is not enabled in this branch; only
				// phxAdminPriviledges1_AdminPriviledgesChangedEvent enables it.
				phxAdminPriviledges1.UpdateState();
				ReadActualButtons(io, AurDescriptorID.BtnUser1);
			}
		}

		private void phxAdminPriviledges1_AdminPriviledgesChangedEvent(bool hasAdminPriviledges)
		{
			// Admin rights alone do not enable editing while the default set is selected.
			panelButtonSettings.Enabled = hasAdminPriviledges && ButtonSettingsUser.Checked;
		}
	}

	#endregion
}
