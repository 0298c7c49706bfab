namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Phoenix (AxioImager family) descriptor IDs. Names shared with AurDescriptorID carry its
	/// values; the others have no value source and take free numbers in the same ranges.
	/// </summary>
	public enum PhxDescriptorID : ushort
	{
		Root = 0x1000,
		UserCurrent = 0x1010,
		Focus = 0x1100,
		LightManager = 0x1200,
		BtnDefault = 0x1300,
		BtnUser1 = 0x1301,
		BtnSelUpper = 0x1310,
		BtnSelRear = 0x1311,
		BtnSelLoadWork = 0x1312,
		BtnSelCenter = 0x1313,
		Nosepiece = 0x1410,
		Tubelens = 0x1430,
		Condenser = 0x1470,
		FLLEDChanger = 0x1480,
		RLFilterwheel = 0x1490,
		TLFilterwheel = 0x14A0,
		TLDICTurret = 0x14B0,
		ZENCalibrationData = 0x1600,
	}

	/// <summary>
	/// Aquila descriptor IDs, as AurDescriptorID; Filterwheels and VirtualReflector have no value
	/// source.
	/// </summary>
	public enum AquDescriptorID : ushort
	{
		Root = 0x1000,
		LightManager = 0x1200,
		BtnDefault = 0x1300,
		BtnUser2 = 0x1302,
		BtnSelUpper = 0x1310,
		BtnSelRear = 0x1311,
		BtnSelCenter = 0x1313,
		Nosepiece = 0x1410,
		Ports = 0x1450,
		Condenser = 0x1470,
		Filterwheels = 0x1490,
		VirtualReflector = 0x1500,
	}

	/// <summary>
	/// Aquila CAN nodes: Main as in AurNode/PhxNode; the two wheels have no value source.
	/// </summary>
	public enum AquNode
	{
		Main = 25,
		ExtExcitationWheel = 67,
		CombiWheel = 68,
	}
}
