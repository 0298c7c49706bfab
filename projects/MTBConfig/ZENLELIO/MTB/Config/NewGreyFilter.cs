/*
 * Lets the user add, rename and delete user-defined changer elements of type GreyFilter in the
 * shared list dialog of UserComponentsDialog. The overrides give the type to list, the markup of a
 * new node and the base name for new entries.
 */
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// User grey (neutral density) filters: changer elements of type GreyFilter.
	/// </summary>
	public class NewGreyFilter : UserComponentsDialog
	{
		public NewGreyFilter(IMTBConfiguration MTBConfiguration, XmlDocument XmlConfiguration)
			: base(MTBConfiguration, XmlConfiguration, MTBConfigResource.GetComponentName("GreyFilter"), new object[] { "GreyFilter" })
		{
		}

		protected override string GetMTBType()
		{
			return "GreyFilter";
		}

		protected override string GetNewNode(string name)
		{
			// A new filter is an MTBCtrlFilter element that starts with a Transmission of 100. The
			// node and its element share "User." + name, so a rename in the base dialog changes
			// both.
			return "<Node Name='User." + name + "' Type='GreyFilter' DisplayName='" + name + "' UserDefined='true' Version='2.0'>" +
				"<Configuration Parent='.//ChangerElements'><Element Class='MTBCtrlFilter,MTBKernel' Name='User." + name +
				"' DisplayName='" + name + "'><Transmission>100</Transmission></Element></Configuration><Icon>ExcitationFilter</Icon></Node>";
		}

		protected override string GetNewName()
		{
			return MTBConfigResource.GetComponentName("New GreyFilter");
		}
	}
}
