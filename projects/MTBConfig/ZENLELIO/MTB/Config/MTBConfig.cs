/*
 * Keeps the main window's position, size and state as per-user settings, read and written by name
 * through the ApplicationSettingsBase indexer, with each string default converted to the
 * property's type when no stored value exists.
 */
using System.Configuration;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// User settings of the editor: the main window's placement.
	/// </summary>
	internal sealed class MTBConfig : ApplicationSettingsBase
	{
		/// <summary>
		/// One shared instance, wrapped by Synchronized so that calls from several threads are
		/// serialized.
		/// </summary>
		private static MTBConfig s_Default = (MTBConfig)Synchronized(new MTBConfig());

		public static MTBConfig Default
		{
			get { return s_Default; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("50")]
		public int Left
		{
			get { return (int)this["Left"]; }
			set { this["Left"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("50")]
		public int Top
		{
			get { return (int)this["Top"]; }
			set { this["Top"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("800")]
		public int Width
		{
			get { return (int)this["Width"]; }
			set { this["Width"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("600")]
		public int Height
		{
			get { return (int)this["Height"]; }
			set { this["Height"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("Normal")]
		public FormWindowState WindowState
		{
			// The default text "Normal" is parsed into the matching FormWindowState enum value.
			get { return (FormWindowState)this["WindowState"]; }
			set { this["WindowState"] = value; }
		}
	}
}
