namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// CAN node addresses (Names) and changer/servo/axis indices (Indices) listed by the technical
	/// reports. Values follow PhxNode/AurNode where the device matches; baseportchanger and the
	/// two ApoTome servos have no value source.
	/// </summary>
	public static class Address
	{
		public enum Names
		{
			apotome = 4,
			focusdrive = 15,
			stand_companion1 = 16,
			stand_companion2 = 17,
			revolverdrive = 2,
			stand_bios = 21,
			stand_main = 25,
			condenser = 34,
			stageXdrive = 38,
			stageYdrive = 39,
			rearport = 43,
			safetycontroller = 45,
			extlampmirror = 50,
			extfilterwheel = 66,
		}

		public enum Indices
		{
			reflectorchanger = 1,
			lightpath_nosepiecechanger = 2,
			fieldstopchanger = 8,
			aperture_rl_changer = 9,
			focusdrive_axis = 15,
			tubelenschanger = 18,
			tubeshutter = 19,
			sideportchanger = 20,
			baseportchanger = 22,
			rlshutter = 29,
			tlshutter = 30,
			rltlswitch = 31,
			flattenuator = 33,
			condensercontrastfilterchanger = 34,
			aperture_cond_changer = 35,
			stagexdrive_axis = 38,
			stageydrive_axis = 39,
			lightpath_fluoarc = 40,
			lightpath_halogen = 41,
			rearport = 43,
			extlampmirrorchanger = 50,
			rluniblitzshutter = 65,
			extfilterwheelchanger = 66,
			apotome_phase = 1,
			apotome_focus = 2,
		}
	}
}
