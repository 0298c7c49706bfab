/*
 * Edits which laser lines stay in a configuration XML document, with one check box per laser.
 * initFromConfig ticks the boxes from the lines found in a config node, and prepareSave prunes the
 * document to the ticked lines before handing off to the base class. The Argon box stands for
 * three lines, 458, 488 and 514, and the HeNe 543 and DPSS 561 boxes exclude each other.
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
	public partial class PropDeviceLasermodulRGB : PropSimulation
	{
		public PropDeviceLasermodulRGB()
		{
			// InitializeComponent adds the check boxes into groupBoxBase, which must already exist
			// when it runs.
			InitializeComponent();
		}

		public PropDeviceLasermodulRGB(TreeNode configTreeNode, XmlNode configurationXmlNode, XPathNavigator componentsXmlNode, XmlNode userComponentsXmlNode,
									 IMTBConfiguration MTBConfiguration)
			: base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration)
		{
			InitializeComponent();
		}


		/// <summary>
		/// Pruning runs in two passes. EnableWaveLength first drops the id entries of each unticked
		/// line, then every Component with a Beam/Wavelength child is dropped when none of its
		/// wavelengths is selected, and base.prepareSave runs only after both.
		/// </summary>
		public override void prepareSave()
		{
			EnableWaveLength(458, checkBoxArgon.Checked);
			EnableWaveLength(488, checkBoxArgon.Checked);
			EnableWaveLength(514, checkBoxArgon.Checked);
			EnableWaveLength(561, checkBoxDPSS561.Checked);
			EnableWaveLength(543, checkBoxHeNe543.Checked);
			EnableWaveLength(594, checkBoxHeNe594.Checked);
			EnableWaveLength(633, checkBoxHeNe633.Checked);

			// now remove the lasers which are not in the list
			List<int> indexesToRemove = new List<int>();
			var lasers = configurationXmlNode.SelectNodes(".//Component[Beam/Wavelength]");
			for (int i = 0; i < lasers.Count; i++)
			{
				// A laser is kept if any one of its wavelengths is selected, e.g. a component
				// listing 488 and 514 survives while Argon is ticked; a non-integer Wavelength
				// text makes int.Parse throw.
				if (!lasers[i].SelectNodes("Beam/Wavelength").Cast<XmlNode>().Any(x => SelectedWaveLengths.Contains(int.Parse(x.InnerText))))
					indexesToRemove.Add(i);
			}
			var switches = configurationXmlNode.SelectNodes(".//LaserOnOffSwitches/OnOffSwitch");

			// The i-th OnOffSwitch is removed together with the i-th laser, so the switches must
			// be in the same order as the lasers and at least as many; indexes are handled from
			// highest to lowest.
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
		/// This is a lazy iterator: the check boxes are read each time it is enumerated, so the
		/// lambda in prepareSave sees the current ticks for every laser it tests.
		/// </summary>
		public IEnumerable<int> SelectedWaveLengths
		{
			get
			{
				if (checkBoxArgon.Checked)
				{
					yield return 458;
					yield return 488;
					yield return 514;
				}

				if (checkBoxDPSS561.Checked)
					yield return 561;
				if (checkBoxHeNe543.Checked)
					yield return 543;
				if (checkBoxHeNe594.Checked)
					yield return 594;
				if (checkBoxHeNe633.Checked)
					yield return 633;
			}
		}


		/// <summary>
		/// Reads from the config argument, not from configurationXmlNode. Setting Checked fires the
		/// exclusion handlers, so a config holding both 543 and 561 ends with only HeNe 543 ticked,
		/// because its box is set after DPSS 561.
		/// </summary>
		public override void initFromConfig(XmlNode config)
		{
			base.initFromConfig(config);

			checkBoxArgon.Checked = IsWaveLengthEnabled(config, 458) ||
											IsWaveLengthEnabled(config, 488) ||
											IsWaveLengthEnabled(config, 514);
			checkBoxDPSS561.Checked = IsWaveLengthEnabled(config, 561);
			checkBoxHeNe543.Checked = IsWaveLengthEnabled(config, 543);
			checkBoxHeNe594.Checked = IsWaveLengthEnabled(config, 594);
			checkBoxHeNe633.Checked = IsWaveLengthEnabled(config, 633);
		}

		private bool IsWaveLengthEnabled(XmlNode config, int wavelength)
		{
			// Matches any MTBId containing the line id followed by an underscore, whereas
			// EnableWaveLength removes the Component whose MTBId equals the id with no underscore.
			return config.SelectSingleNode(".//Component[contains(@MTBId,'MTBLSM880LaserLine" + wavelength + "_')]") != null;
		}

		private void EnableWaveLength(int wavelength, bool enable)
		{
			// Does nothing for a ticked line; for an unticked one it removes at most the first
			// matching Component and the first matching LineId, each only if found.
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

		/// <summary>
		/// Keeps HeNe 543 and DPSS 561 from both being ticked: ticking one unticks the other, which
		/// fires that box's handler but changes nothing more.
		/// </summary>
		private void checkBoxHeNe543_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxHeNe543.Checked && checkBoxDPSS561.Checked)
			{
				checkBoxDPSS561.Checked = false;
			}
		}

		/// <summary>
		/// Mirror of the HeNe 543 handler, wired to the DPSS 561 box.
		/// </summary>
		private void checkBoxDPSS561_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBoxDPSS561.Checked && checkBoxHeNe543.Checked)
			{
				checkBoxHeNe543.Checked = false;
			}
		}

	}
}
