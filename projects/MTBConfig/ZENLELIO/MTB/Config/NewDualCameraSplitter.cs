/*
 * Edits user-defined dual camera splitters, whose nodes may be of either type offered in the base
 * dialog's type combo box. Every override indexes s_Types by comboBoxType.SelectedIndex and hands
 * the work to that entry.
 */
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// User dual camera splitters: DoubleCameraSplitter or WelbetorPortSwitchElement entries (the
	/// IDualCameraSplitter classes).
	/// </summary>
	public class NewDualCameraSplitter : UserComponentsDialog
	{
		/// <summary>
		/// The order must match the type strings given to the base constructor: index 0 belongs to
		/// "DoubleCameraSplitter" and index 1 to "WelbetorPortSwitchElement".
		/// </summary>
		private static readonly IDualCameraSplitter[] s_Types = { new DualCameraSplitter(), new WelbetorCSUDualCameraSplitter() };

		public NewDualCameraSplitter(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
			: base(MTBConfiguration, XmlConfiguration, MTBConfigResource.GetComponentName("DoubleCameraSplitter"), new object[] { "DoubleCameraSplitter", "WelbetorPortSwitchElement" })
		{
		}

		protected override string GetMTBType()
		{
			return s_Types[comboBoxType.SelectedIndex].GetMTBType();
		}

		protected override string GetNewNode(string name)
		{
			return s_Types[comboBoxType.SelectedIndex].GetNewSplitter(name);
		}

		protected override string GetNewName()
		{
			return s_Types[comboBoxType.SelectedIndex].GetNewSplitterName();
		}
	}
}
