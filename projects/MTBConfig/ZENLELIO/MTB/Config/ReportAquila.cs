/*
 * Fills the four report tables for this stand (CAN nodes, changers, servos and axes), each entry
 * pairing a display label with an integer taken from Address.
 */
namespace ZENLELIO.MTB.Config
{
	public class ReportAquila : ReportCAN29MainBase
	{
		protected override void InitTables()
		{
			// The base InitTables is called first, so the four assignments below replace whatever
			// the base method set for these tables.
			base.InitTables();

			// Node entries take their numbers from Address.Names, while the other three tables use
			// Address.Indices.
			m_CanNodes = new ReportBase.ListEntry[]
				{
					new ReportBase.ListEntry("Main",(int) Address.Names.stand_main),		
					new ReportBase.ListEntry("MainBIOS",(int) Address.Names.stand_bios),
					new ReportBase.ListEntry("Companion-1",(int) Address.Names.stand_companion1),
					new ReportBase.ListEntry("Companion-2",(int) Address.Names.stand_companion2),
					new ReportBase.ListEntry("Focus",(int) Address.Names.focusdrive),
					new ReportBase.ListEntry("RevolverDrive",(int) Address.Names.revolverdrive),
					new ReportBase.ListEntry("Condenser",(int) Address.Names.condenser),
                    new ReportBase.ListEntry("RearportController",(int) Address.Names.rearport),
                    new ReportBase.ListEntry("SafetyController",(int) Address.Names.safetycontroller),
                    new ReportBase.ListEntry("ExtLampMirror",(int) Address.Names.extlampmirror),
					new ReportBase.ListEntry("ExtFilterWheel",(int) Address.Names.extfilterwheel),
					new ReportBase.ListEntry("StageXAxis",(int) Address.Names.stageXdrive),
                    new ReportBase.ListEntry("StageYAxis",(int) Address.Names.stageYdrive),
				};
			// ExtLampMirror also appears in the node table. Here it uses a changer index from
			// Address.Indices, not a node name.
			m_Changers = new ReportBase.ListEntry[]
				{
					new ReportBase.ListEntry("Reflector",(int) Address.Indices.reflectorchanger),
					new ReportBase.ListEntry("Nosepiece",(int) Address.Indices.lightpath_nosepiecechanger),
					new ReportBase.ListEntry("Tubelens",(int) Address.Indices.tubelenschanger),
					new ReportBase.ListEntry("TubeShutter",(int) Address.Indices.tubeshutter),
					new ReportBase.ListEntry("Sideport",(int) Address.Indices.sideportchanger),
					new ReportBase.ListEntry("Baseport",(int) Address.Indices.baseportchanger),
					new ReportBase.ListEntry("RL_Shutter",(int) Address.Indices.rlshutter),
					new ReportBase.ListEntry("RLUniblitzShutter",(int) Address.Indices.rluniblitzshutter),
					new ReportBase.ListEntry("TL_Shutter",(int) Address.Indices.tlshutter),
					new ReportBase.ListEntry("RLTLSwitch",(int) Address.Indices.rltlswitch),
					new ReportBase.ListEntry("FLAttenuator",(int) Address.Indices.flattenuator),
					new ReportBase.ListEntry("CondenserContrast",(int) Address.Indices.condensercontrastfilterchanger),
                    new ReportBase.ListEntry("RL_RearPort",(int) Address.Indices.rearport),
                    new ReportBase.ListEntry("ExtLampMirror",(int) Address.Indices.extlampmirrorchanger),
					new ReportBase.ListEntry("ExtFilterwheel",(int) Address.Indices.extfilterwheelchanger)
				};
			// The servo table has five entries covering field stop, apertures and the two
			// light-path servos, listed in the order shown.
			m_Servos = new ReportBase.ListEntry[]
				{
					new ReportBase.ListEntry("RL_FieldStop",(int) Address.Indices.fieldstopchanger),		
					new ReportBase.ListEntry("RL_Aperture",(int) Address.Indices.aperture_rl_changer),
					new ReportBase.ListEntry("CondenserAperture",(int) Address.Indices.aperture_cond_changer),
					new ReportBase.ListEntry("FluoArc",(int) Address.Indices.lightpath_fluoarc),
					new ReportBase.ListEntry("HalogenLamp",(int) Address.Indices.lightpath_halogen)		
				};
			// The axis table has three entries: focus plus the stage X and Y axes, each mapped to
			// its axis index.
			m_Axes = new ReportBase.ListEntry[]
				{
					new ReportBase.ListEntry("Focus",(int) Address.Indices.focusdrive_axis),		
					new ReportBase.ListEntry("StageX",(int) Address.Indices.stagexdrive_axis),		
					new ReportBase.ListEntry("StageY",(int) Address.Indices.stageydrive_axis)		
				};
		}
	}
}
