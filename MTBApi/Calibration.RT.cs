// Calibration data of the RT components (054: laser lines, laser attenuator, pinhole): a set of
// calibrations per serial number, each a list of input/output tables and key/value data, stored
// as XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZENLELIO.MTB.Api
{
	public enum enumCalibrationIterpolationMode
	{
		Linear
	}

	public class MTBRTCalibrationInformation
	{
		public string StructureVersion;
	}

	public class MTBRTCalibrationListSimpleInOutValue
	{
		public MTBRTCalibrationListSimpleInOutValue()
		{
		}

		public MTBRTCalibrationListSimpleInOutValue(double input, double output)
		{
			Input = input;
			Output = output;
		}

		public double Input;
		public double Output;
	}

	/// <summary>
	/// A table of input/output pairs, interpolated linearly between its entries and clamped to its ends.
	/// </summary>
	public class MTBRTCalibrationListSimpleInOut
	{
		public string Id;
		public string InputUnit;
		public enumCalibrationIterpolationMode Interpolation;
		public List<MTBRTCalibrationListSimpleInOutValue> CalibrationDataList;

		/// <summary>Orders the table by input, so its first and last entries are the ends.</summary>
		public void RecalculateMinMax()
		{
			CalibrationDataList.Sort((a, b) => a.Input.CompareTo(b.Input));
		}

		public double GetOutputFromInput(double input)
		{
			return Interpolate(input, v => v.Input, v => v.Output);
		}

		public double GetInputFromOutput(double output)
		{
			return Interpolate(output, v => v.Output, v => v.Input);
		}

		private double Interpolate(double x, Func<MTBRTCalibrationListSimpleInOutValue, double> from, Func<MTBRTCalibrationListSimpleInOutValue, double> to)
		{
			List<MTBRTCalibrationListSimpleInOutValue> list = CalibrationDataList;
			if (x <= from(list[0]))
				return to(list[0]);
			for (int i = 1; i < list.Count; i++)
			{
				if (x <= from(list[i]))
					return to(list[i - 1]) + (to(list[i]) - to(list[i - 1])) * (x - from(list[i - 1])) / (from(list[i]) - from(list[i - 1]));
			}
			return to(list[list.Count - 1]);
		}
	}

	public class MTBRTCalibrationUniqueDataValue
	{
		public string Key;
		public string Value;
	}

	public class MTBRTCalibrationListUniqueData
	{
		public List<MTBRTCalibrationUniqueDataValue> CalibrationUniqueDataValues;
	}

	public class MTBRTCalibration
	{
		public string SerialNumber;
		public MTBRTCalibrationInformation CalibrationInformation;
		[XmlArrayItem(typeof(MTBRTCalibrationListSimpleInOut)), XmlArrayItem(typeof(MTBRTCalibrationListUniqueData))]
		public object[] CalibrationList;
	}

	/// <summary>The calibrations of a component, one per serial number, kept in one XML file.</summary>
	public class MTBRTCalibrationAvailable
	{
		public List<MTBRTCalibration> AvailableCalibrations = new List<MTBRTCalibration>();

		public bool LoadFromFile(string path)
		{
			if (!File.Exists(path))
				return false;
			try
			{
				using (FileStream stream = File.OpenRead(path))
				{
					AvailableCalibrations = ((MTBRTCalibrationAvailable)new XmlSerializer(typeof(MTBRTCalibrationAvailable)).Deserialize(stream)).AvailableCalibrations;
				}
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		public bool StoreToFile(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (FileStream stream = File.Create(path))
			{
				new XmlSerializer(typeof(MTBRTCalibrationAvailable)).Serialize(stream, this);
			}
			return true;
		}
	}
}
