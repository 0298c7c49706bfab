/*
 * Edits user-defined reflector modules of three possible types, chosen in the base dialog's type
 * combo box. The type and the markup of a new node come from the s_Types entry at
 * comboBoxType.SelectedIndex.
 */
using System.Xml;
using System.Xml.XPath;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// User reflector modules: Reflector, VivaTome2Reflector or AquilaVirtualReflector entries
	/// (the IFilterSet classes).
	/// </summary>
	public class NewReflector : UserComponentsDialog
	{
		/// <summary>
		/// The order must match the type strings passed to the base constructor: "Reflector",
		/// "VivaTome2Reflector", then "AquilaVirtualReflector".
		/// </summary>
		private static readonly IFilterSet[] s_Types = { new Reflector(), new VivaTome2Reflector(), new VirtualReflector() };

		public NewReflector(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration, XPathNavigator XMTBComponents)
			: base(MTBConfiguration, XmlConfiguration, MTBConfigResource.GetComponentName("Reflector"), new object[] { "Reflector", "VivaTome2Reflector", "AquilaVirtualReflector" })
		{
		}

		protected override string GetMTBType()
		{
			return s_Types[comboBoxType.SelectedIndex].GetMTBType();
		}

		protected override string GetNewNode(string name)
		{
			return s_Types[comboBoxType.SelectedIndex].GetNewFilter(name, name);
		}

		protected override string GetNewName()
		{
			// All three reflector types share one base name for new entries. The base dialog adds
			// a number when that name is taken.
			return MTBConfigResource.GetComponentName("New Reflector");
		}
	}
}
