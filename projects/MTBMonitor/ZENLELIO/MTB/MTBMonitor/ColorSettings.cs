using System.Drawing;

namespace ZENLELIO.MTB.MTBMonitor
{
	/// <summary>
	/// Colours of the monitor. ColTable is the colour table of the RTF output (entry 0 stands for
	/// the RTF default): text colours 1-5 (1 normal, 2 error, 3 test, 4 warning,
	/// MTBMonitorColorIndex) and the field backgrounds at the CharAttribType indices. The filter
	/// labels show the same background colours as a legend.
	/// </summary>
	internal static class ColorSettings
	{
		public static readonly Color Port = Color.LightGray;
		public static readonly Color Address = Color.LightSkyBlue;
		public static readonly Color CmdClass = Color.LightGreen;
		public static readonly Color CmdNbr = Color.PaleTurquoise;
		public static readonly Color ProcID = Color.Khaki;
		public static readonly Color SubID = Color.LightPink;
		public static readonly Color DevID = Color.Plum;
		public static readonly Color Instance = Color.LightSkyBlue;
		public static readonly Color Class = Color.LightGreen;
		public static readonly Color Function = Color.Khaki;

		public static readonly Color[] ColTable = new Color[] {
			Color.Black, Color.Black, Color.Red, Color.Blue, Color.DarkOrange, Color.DarkViolet,
			Color.White, Port, Address, CmdClass, CmdNbr, ProcID, SubID, DevID, Instance, Class, Function };
	}

	/// <summary>
	/// Background (\highlight) indices of the message fields in ColorSettings.ColTable.
	/// IdxTime is the plain background between the fields.
	/// </summary>
	internal enum CharAttribType
	{
		IdxTime = 6,
		IdxPort = 7,
		IdxCAN29Add = 8,
		IdxCAN29Cmd = 9,
		IdxCAN29Cmd2 = 10,
		IdxCAN29PID = 11,
		IdxCAN29SubId = 12,
		IdxCAN29DevId = 13,
		IdxMTBInstance = 14,
		IdxMTBClass = 15,
		IdxMTBFunction = 16
	}

	/// <summary>
	/// Text colour indices in ColorSettings.ColTable beyond 1 normal, 2 error, 3 test, 4 warning.
	/// </summary>
	internal enum MTBMonitorColorIndex
	{
		MessageRefusedByDevice = 5
	}
}
