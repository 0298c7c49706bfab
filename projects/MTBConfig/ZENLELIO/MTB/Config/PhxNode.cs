/*
 * Device node numbers as an enum. Several values match AurNode, such as Reflector 1, Focus 15 and
 * ExtFilter 66.
 */
namespace ZENLELIO.MTB.Config
{
	public enum PhxNode
	{
		Reflector = 1,
		Objective = 2,
		/// <summary>
		/// Objective and NosePiece share 2, so a value of 2 turns back into either name and the two
		/// cannot be told apart after a cast.
		/// </summary>
		NosePiece = 2,
		DIC = 3,
		RL_VirtualFilter = 4,
		RL_BackFilter = 5,
		RL_FrontFilter = 6,
		RL_ApertureChanger = 7,
		RL_FieldStop = 8,
		RL_Aperture = 9,
		TL_VirtualFilter = 10,
		TL_BackFilter = 11,
		TL_FrontFilter = 12,
		TL_Attenuator = 13,
		TL_FieldStop = 14,
		Focus = 15,
		PC1 = 16,
		PC2 = 17,
		Tubelens = 18,
		TubeShutter = 19,
		Sideport = 20,
		Bios = 21,
		Gui = 24,
		Main = 25,
		LiCo_LEDs = 27,
		LiCo_Keys = 28,
		RL_Shutter = 29,
		TL_Shutter = 30,
		RLTLSwitch = 31,
		FLAttenuator = 33,
		CondenserContrast = 34,
		CondenserAperture = 35,
		CondenserFrontlens = 36,
		StageX = 38,
		StageY = 39,
		FluoArc = 40,
		HalogenLamp = 41,
		TL_LsmPort = 42,
		RL_LsmPort = 43,
		RL_LsmDiaphragm = 44,
		SafetyController = 45,
		Upper2TVPrisma = 46,
		Lower2TVPrisma = 47,
		Shutter2TV = 48,
		ExtLampMirror = 50,
		ExtFilter = 66,
		Colibri = 80,
		// the auto-focus unit's node, as ReportAutoFocus reads it
		AutoFocus = 0x60,
		// the piezo focus node PropCfgWSBPiezoFocus reads its descriptor from
		WSBPiezoFocus = 95,
	}
}
