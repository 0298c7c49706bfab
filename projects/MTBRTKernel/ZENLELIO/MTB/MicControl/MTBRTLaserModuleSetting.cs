/*
 * Holds a kernel-side laser module setting in sorted lists keyed by line ID, laser ID and AOTF
 * number, plus an optional main shutter. It implements the API setting interface on top of them.
 * Setters create a line entry on first use through GetOrAddLine. Getters report false when the
 * line is absent or the value was never set. XML conversion is handed to the API's own setting
 * class.
 */
using System;
using System.Collections.Generic;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Complete setting of a laser module inside the kernel: its lines, lasers, AOTFs and main
	/// shutter. Key tells queued settings apart.
	/// </summary>
	public class MTBRTLaserModuleSetting : IMTBRTLaserModuleSetting
	{
		public string Key;
		/// <summary>
		/// SortedList keeps entries ordered by key, so GetXmlString writes the lines in ID order;
		/// adding an existing key directly throws.
		/// </summary>
		public SortedList<string, MTBRTLaserLineSetting> LineSettings = new SortedList<string, MTBRTLaserLineSetting>();
		public SortedList<string, MTBRTLaserSetting> LaserSettings = new SortedList<string, MTBRTLaserSetting>();
		public SortedList<int, MTBRTAOTFSetting> AOTFSettings = new SortedList<int, MTBRTAOTFSetting>();
		public MTBRTLaserShutterSetting MainShutter;

		public bool HasMainShutter
		{
			get { return MainShutter != null; }
		}

		/// <summary>
		/// A derived type that doesn't override this gets back a plain MTBRTLaserModuleSetting.
		/// Each entry is stored as its own Clone() result, not as the original object.
		/// </summary>
		public virtual IMTBRTLaserModuleSetting Clone()
		{
			MTBRTLaserModuleSetting clone = new MTBRTLaserModuleSetting();
			clone.Key = Key;
			foreach (KeyValuePair<string, MTBRTLaserLineSetting> entry in LineSettings)
				clone.LineSettings.Add(entry.Key, (MTBRTLaserLineSetting)entry.Value.Clone());
			foreach (KeyValuePair<string, MTBRTLaserSetting> entry in LaserSettings)
				clone.LaserSettings.Add(entry.Key, (MTBRTLaserSetting)entry.Value.Clone());
			foreach (KeyValuePair<int, MTBRTAOTFSetting> entry in AOTFSettings)
				clone.AOTFSettings.Add(entry.Key, (MTBRTAOTFSetting)entry.Value.Clone());
			if (HasMainShutter)
				clone.MainShutter = (MTBRTLaserShutterSetting)MainShutter.Clone();
			return clone;
		}

		#region IMTBRTLaserModuleSetting
		public void SetLineOnOff(string laserLineID, MTBOnOff onOff)
		{
			GetOrAddLine(laserLineID).OnOff = onOff;
		}

		public void SetLineIntensity(string laserLineID, double intensity)
		{
			GetOrAddLine(laserLineID).Intensity = intensity;
		}

		public bool GetLineOnOff(string laserLineID, out MTBOnOff onOff)
		{
			MTBRTLaserLineSetting line;
			// A line that exists but has no on/off value counts as not found, and onOff then falls
			// back to Off.
			bool found = LineSettings.TryGetValue(laserLineID, out line) && line.HasOnOff;
			onOff = found ? line.OnOff : MTBOnOff.Off;
			return found;
		}

		public bool GetLineIntensity(string laserLineID, out double intensity)
		{
			MTBRTLaserLineSetting line;
			bool found = LineSettings.TryGetValue(laserLineID, out line) && line.HasIntensity;
			intensity = found ? line.Intensity : 0.0;
			return found;
		}

		public string GetXmlString()
		{
			// Only line on/off and intensity reach the XML; Key, the laser, AOTF and shutter
			// settings are left out.
			Api.MTBRTLaserModuleSetting xmlSetting = new Api.MTBRTLaserModuleSetting();
			foreach (MTBRTLaserLineSetting line in LineSettings.Values)
			{
				if (line.HasOnOff)
					xmlSetting.SetLineOnOff(line.ID, line.OnOff);
				if (line.HasIntensity)
					xmlSetting.SetLineIntensity(line.ID, line.Intensity);
			}
			return xmlSetting.GetXmlString();
		}

		public void InitFromXmlString(string xmlString)
		{
			Api.MTBRTLaserModuleSetting.Apply(this, xmlString);
		}
		#endregion

		private MTBRTLaserLineSetting GetOrAddLine(string laserLineID)
		{
			MTBRTLaserLineSetting line;
			// Looking the ID up first means a repeated ID reuses the entry instead of making Add
			// throw.
			if (!LineSettings.TryGetValue(laserLineID, out line))
			{
				line = new MTBRTLaserLineSetting(laserLineID);
				LineSettings.Add(laserLineID, line);
			}
			return line;
		}
	}
}
