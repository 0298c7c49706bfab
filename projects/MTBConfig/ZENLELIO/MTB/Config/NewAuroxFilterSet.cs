/*
 * Lets the user add, rename and delete user-defined changer elements of type AuroxFilter in the
 * shared list dialog of UserComponentsDialog. The base class asks these overrides for the type to
 * filter on, the markup of a new node and the base name for new entries.
 */
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// User filter sets of the Aurox devices: changer elements of type AuroxFilter.
	/// </summary>
	public class NewAuroxFilterSet : UserComponentsDialog
	{
		public NewAuroxFilterSet(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
			: base(MTBConfiguration, XmlConfiguration, MTBConfigResource.GetComponentName("AuroxFilter"), new object[] { "AuroxFilter" })
		{
		}

		protected override string GetMTBType()
		{
			return "AuroxFilter";
		}

		protected override string GetNewNode(string name)
		{
			// The Node and its Element both carry the name "User." + name and the display name
			// name, so a later rename in UserComponentsDialog finds and changes all four
			// attributes.
			return "<Node Name='User." + name + "' Type='AuroxFilter' DisplayName='" + name + "' UserDefined='true' Version='2.0'>" +
				"<Configuration Parent='.//ChangerElements'><Element Class='MTBCtrlChangerElement,MTBKernel' Name='User." + name +
				"' DisplayName='" + name + "'/></Configuration><Icon>ExcitationFilter</Icon></Node>";
		}

		protected override string GetNewName()
		{
			return MTBConfigResource.GetComponentName("New AuroxFilter");
		}
	}
}
