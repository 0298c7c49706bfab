/*
 * Edits which laser diode lines, 405 and 440, stay in a configuration XML document. initFromConfig
 * ticks a box for each line found in a config node, and prepareSave removes the entries of
 * unticked lines before handing off to the base class. It follows the same pruning steps as the
 * RGB laser module page, but its two boxes do not exclude each other.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using ZENLELIO.MTB.Api;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
	public partial class PropDeviceLasermodulV : PropSimulation
	{
		public PropDeviceLasermodulV()
		{
			InitializeComponent();
		}

		public PropDeviceLasermodulV(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
									 IMTBConfiguration MTBConfiguration)
			: base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			InitializeComponent();
		}


		/// <summary>
		/// Unticked lines first lose their id entries. Then each Component with a Beam/Wavelength
		/// child is removed, together with the OnOffSwitch at the same index, when none of its
		/// wavelengths is ticked; e.g. with only 405 ticked, a component listing just 440 is
		/// removed.
		/// </summary>
		public override void prepareSave()
		{
			EnableWaveLength(405, checkBoxDiode405.Checked);
			EnableWaveLength(440, checkBoxDiode440.Checked);

			// now remove the lasers which are not in the list
			List<int> indexesToRemove = new List<int>();
			var lasers = configurationXmlNode.SelectNodes(".//Component[Beam/Wavelength]");
			for (int i = 0; i < lasers.Count; i++)
			{
				if (!lasers[i].SelectNodes("Beam/Wavelength").Cast<XmlNode>().Any(x => SelectedWaveLengths.Contains(int.Parse(x.InnerText))))
					indexesToRemove.Add(i);
			}

			var switches = configurationXmlNode.SelectNodes(".//LaserOnOffSwitches/OnOffSwitch");

			// Lasers and switches are paired by position, so the switch list must follow the laser
			// order and be at least as long; indexes are handled from highest to lowest.
			foreach (var i in indexesToRemove.AsEnumerable().Reverse())
			{
				var laser = lasers[i];
				laser.ParentNode.RemoveChild(laser);
				var aSwitch = switches[i];
				aSwitch.ParentNode.RemoveChild(aSwitch);
			}

			base.prepareSave();
		}

		/// <summary>
		/// Re-read from the boxes on each enumeration. It yields nothing when neither box is
		/// ticked, which makes prepareSave remove every laser component.
		/// </summary>
		public IEnumerable<int> SelectedWaveLengths
		{
			get
			{
				if (checkBoxDiode405.Checked)
					yield return 405;
				if (checkBoxDiode440.Checked)
					yield return 440;
			}
		}


		/// <summary>
		/// Reads from the config argument after the base class has initialised, and sets each box
		/// independently.
		/// </summary>
		public override void initFromConfig(XmlNode config)
		{
			base.initFromConfig(config);

			checkBoxDiode405.Checked = IsWaveLengthEnabled(config, 405);
			checkBoxDiode440.Checked = IsWaveLengthEnabled(config, 440);
		}

		private bool IsWaveLengthEnabled(XmlNode config, int wavelength)
		{
			// Here the id must be followed by an underscore, unlike the exact-id match in
			// EnableWaveLength.
			return config.SelectSingleNode(".//Component[contains(@MTBId,'MTBLSM880LaserLine" + wavelength + "_')]") != null;
		}

		private void EnableWaveLength(int wavelength, bool enable)
		{
			// A ticked line leaves the document unchanged; an unticked one loses at most the first
			// matching Component and the first matching LineId.
			if (!enable)
			{
				XmlNode lightSourceProperty = configurationXmlNode
					.SelectSingleNode(".//Component[@MTBId='MTBLSM880LaserLine" + wavelength + "']");
				if (lightSourceProperty != null)
					lightSourceProperty.ParentNode.RemoveChild(lightSourceProperty);

				XmlNode XConfigLineId = configurationXmlNode
					.SelectSingleNode(".//LineId[contains(text(),'MTBLSM880LaserLine" + wavelength + "')]");
				if (XConfigLineId != null)
					XConfigLineId.ParentNode.RemoveChild(XConfigLineId);
			}
		}
	}
}
