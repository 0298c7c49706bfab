/*
 * Stores the monitor's per-user settings through ApplicationSettingsBase: twelve string histories,
 * two find options, and the window position, size and state. Default is one shared instance
 * wrapped by Synchronized, so all callers read and write the same values with synchronized access.
 * Values are written to the user configuration when Save is called on that instance.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace ZENLELIO.MTB.MTBMonitor
{
	/// <summary>
	/// User settings of the monitor: filter and find histories, find options, window placement.
	/// </summary>
	internal sealed class MTBMonitor : ApplicationSettingsBase
	{
		private static MTBMonitor s_Default = (MTBMonitor)Synchronized(new MTBMonitor());

		public static MTBMonitor Default
		{
			get { return s_Default; }
		}

		/// <summary>
		/// The history lists declare no default value, so a fresh user configuration can yield null
		/// rather than an empty collection until one is assigned.
		/// </summary>
		[UserScopedSetting]
		public StringCollection PortHistory
		{
			// The indexer key must equal the property name exactly, or the base class cannot find
			// the setting.
			get { return (StringCollection)this["PortHistory"]; }
			set { this["PortHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection CmdClassHistory
		{
			get { return (StringCollection)this["CmdClassHistory"]; }
			set { this["CmdClassHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection SubIDHistory
		{
			get { return (StringCollection)this["SubIDHistory"]; }
			set { this["SubIDHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection DevIDHistory
		{
			get { return (StringCollection)this["DevIDHistory"]; }
			set { this["DevIDHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection AddressHistory
		{
			get { return (StringCollection)this["AddressHistory"]; }
			set { this["AddressHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection CmdNbrHistory
		{
			get { return (StringCollection)this["CmdNbrHistory"]; }
			set { this["CmdNbrHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection ProcIDHistory
		{
			get { return (StringCollection)this["ProcIDHistory"]; }
			set { this["ProcIDHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection DataHistory
		{
			get { return (StringCollection)this["DataHistory"]; }
			set { this["DataHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection InstanceHistory
		{
			get { return (StringCollection)this["InstanceHistory"]; }
			set { this["InstanceHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection ClassHistory
		{
			get { return (StringCollection)this["ClassHistory"]; }
			set { this["ClassHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection FunctionHistory
		{
			get { return (StringCollection)this["FunctionHistory"]; }
			set { this["FunctionHistory"] = value; }
		}

		[UserScopedSetting]
		public StringCollection FindHistory
		{
			get { return (StringCollection)this["FindHistory"]; }
			set { this["FindHistory"] = value; }
		}

		/// <summary>
		/// Default strings are converted by the property type's converter: 'False' to a bool here,
		/// '0, 0' to a Point and '778, 692' to a Size below, and 'Normal' to a FormWindowState
		/// value.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool FindWholeWord
		{
			get { return (bool)this["FindWholeWord"]; }
			set { this["FindWholeWord"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool FindMatchCase
		{
			get { return (bool)this["FindMatchCase"]; }
			set { this["FindMatchCase"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("0, 0")]
		public Point FormPos
		{
			get { return (Point)this["FormPos"]; }
			set { this["FormPos"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("778, 692")]
		public Size FormSize
		{
			get { return (Size)this["FormSize"]; }
			set { this["FormSize"] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("Normal")]
		public FormWindowState FormWindowState
		{
			get { return (FormWindowState)this["FormWindowState"]; }
			set { this["FormWindowState"] = value; }
		}
	}
}
