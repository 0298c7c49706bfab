namespace ZENLELIO.MTB.Config {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class MTBComponentNames {
        
        internal static string Stage_ITKmotXAxis {
            get {
                return ResourceManager.GetString("Stage.ITKmotXAxis", resourceCulture);
            }
        }
        
        internal static string Stage_ITKmotYAxis {
            get {
                return ResourceManager.GetString("Stage.ITKmotYAxis", resourceCulture);
            }
        }
        
        internal static string Stage_MCU2008 {
            get {
                return ResourceManager.GetString("Stage.MCU2008", resourceCulture);
            }
        }
        
        internal static string Stage_MCU2008_int {
            get {
                return ResourceManager.GetString("Stage.MCU2008_int", resourceCulture);
            }
        }
        
        internal static string Stage_MCU28 {
            get {
                return ResourceManager.GetString("Stage.MCU28", resourceCulture);
            }
        }
        
        internal static string Stage_none {
            get {
                return ResourceManager.GetString("Stage.none", resourceCulture);
            }
        }
        
        internal static string Stage_PalmI {
            get {
                return ResourceManager.GetString("Stage.PalmI", resourceCulture);
            }
        }
        
        internal static string Stage_PalmII {
            get {
                return ResourceManager.GetString("Stage.PalmII", resourceCulture);
            }
        }
        
        internal static string Stage_PalmIIac {
            get {
                return ResourceManager.GetString("Stage.PalmIIac", resourceCulture);
            }
        }
        
        internal static string Stage_PalmIIb {
            get {
                return ResourceManager.GetString("Stage.PalmIIb", resourceCulture);
            }
        }
        
        internal static string Stage_SCD5 {
            get {
                return ResourceManager.GetString("Stage.SCD5", resourceCulture);
            }
        }
        
        internal static string Stage_SMC200_ {
            get {
                return ResourceManager.GetString("Stage.SMC200)", resourceCulture);
            }
        }
        
        internal static string Stage_SMC2009_int {
            get {
                return ResourceManager.GetString("Stage.SMC2009_int", resourceCulture);
            }
        }
        
        internal static string Stage_TangoCZ {
            get {
                return ResourceManager.GetString("Stage.TangoCZ", resourceCulture);
            }
        }
        
        internal static string Stage_Wega_Smot {
            get {
                return ResourceManager.GetString("Stage.Wega_Smot", resourceCulture);
            }
        }
        
        internal static string Stage_WieneckeSinskeMiniMot130x85 {
            get {
                return ResourceManager.GetString("Stage.WieneckeSinskeMiniMot130x85", resourceCulture);
            }
        }
        
        internal static string Stage_WieneckeSinskeMiniMot225x85 {
            get {
                return ResourceManager.GetString("Stage.WieneckeSinskeMiniMot225x85", resourceCulture);
            }
        }
        
        internal static string Stage_WildTMEN {
            get {
                return ResourceManager.GetString("Stage.WildTMEN", resourceCulture);
            }
        }
        
        internal static string Stemi_VisCamChanger_man {
            get {
                return ResourceManager.GetString("Stemi.VisCamChanger_man", resourceCulture);
            }
        }
        
        internal static string Straight {
            get {
                return ResourceManager.GetString("Straight", resourceCulture);
            }
        }
        
        internal static string TIRF_Filterwheel_8xmot4 {
            get {
                return ResourceManager.GetString("TIRF.Filterwheel_8xmot4", resourceCulture);
            }
        }
        
        internal static string TIRF_Filterwheel_8xmot5 {
            get {
                return ResourceManager.GetString("TIRF.Filterwheel_8xmot5", resourceCulture);
            }
        }
        
        internal static string TIRF_Filterwheel_8xmot6 {
            get {
                return ResourceManager.GetString("TIRF.Filterwheel_8xmot6", resourceCulture);
            }
        }
        
        internal static string TIRF_Filterwheel_none {
            get {
                return ResourceManager.GetString("TIRF.Filterwheel_none", resourceCulture);
            }
        }
        
        internal static string TIRF_LaserModuleShutter {
            get {
                return ResourceManager.GetString("TIRF.LaserModuleShutter", resourceCulture);
            }
        }
        
        internal static string TIRF_none {
            get {
                return ResourceManager.GetString("TIRF.none", resourceCulture);
            }
        }
        
        internal static string TIRF_TIRF_FRAPLaserModule {
            get {
                return ResourceManager.GetString("TIRF.TIRF_FRAPLaserModule", resourceCulture);
            }
        }
        
        internal static string TIRF_TIRF_FRAPLaserModuleVert200 {
            get {
                return ResourceManager.GetString("TIRF.TIRF_FRAPLaserModuleVert200", resourceCulture);
            }
        }
        
        internal static string TIRFSlider_FRAP {
            get {
                return ResourceManager.GetString("TIRFSlider.FRAP", resourceCulture);
            }
        }
        
        internal static string TIRFSlider_none {
            get {
                return ResourceManager.GetString("TIRFSlider.none", resourceCulture);
            }
        }
        
        internal static string TIRFSlider_TIRF {
            get {
                return ResourceManager.GetString("TIRFSlider.TIRF", resourceCulture);
            }
        }
        
        internal static string TIRFSlider_WelbetorCSU {
            get {
                return ResourceManager.GetString("TIRFSlider.WelbetorCSU", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_426924_9000_000 {
            get {
                return ResourceManager.GetString("TLDICPrism.426924-9000-000", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_426924_9010_000 {
            get {
                return ResourceManager.GetString("TLDICPrism.426924-9010-000", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_426924_9020_000 {
            get {
                return ResourceManager.GetString("TLDICPrism.426924-9020-000", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_426924_9030_000 {
            get {
                return ResourceManager.GetString("TLDICPrism.426924-9030-000", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_426924_9040_000 {
            get {
                return ResourceManager.GetString("TLDICPrism.426924-9040-000", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_426924_9050_000 {
            get {
                return ResourceManager.GetString("TLDICPrism.426924-9050-000", resourceCulture);
            }
        }
        
        internal static string TLDICPrism_none {
            get {
                return ResourceManager.GetString("TLDICPrism.none", resourceCulture);
            }
        }
        
        internal static string TubeMagnification_125 {
            get {
                return ResourceManager.GetString("TubeMagnification.125", resourceCulture);
            }
        }
        
        internal static string VertA1_Focus_man {
            get {
                return ResourceManager.GetString("VertA1.Focus_man", resourceCulture);
            }
        }
        
        internal static string VertA1_FotoTube_man {
            get {
                return ResourceManager.GetString("VertA1.FotoTube_man", resourceCulture);
            }
        }
        
        internal static string VertA1_MicroscopeManager {
            get {
                return ResourceManager.GetString("VertA1.MicroscopeManager", resourceCulture);
            }
        }
        
        internal static string VertA1_Nosepiece_5xcod {
            get {
                return ResourceManager.GetString("VertA1.Nosepiece_5xcod", resourceCulture);
            }
        }
        
        internal static string VertA1_ReflectedLight {
            get {
                return ResourceManager.GetString("VertA1.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string VertA1_ReflectorChanger_4xman {
            get {
                return ResourceManager.GetString("VertA1.ReflectorChanger_4xman", resourceCulture);
            }
        }
        
        internal static string VertA1_RL_HalogenLamp {
            get {
                return ResourceManager.GetString("VertA1.RL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string VertA1_RL_LampMirror_man {
            get {
                return ResourceManager.GetString("VertA1.RL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string VertA1_RL_LEDLamp {
            get {
                return ResourceManager.GetString("VertA1.RL_LEDLamp", resourceCulture);
            }
        }
        
        internal static string VertA1_RLTLSwitch {
            get {
                return ResourceManager.GetString("VertA1.RLTLSwitch", resourceCulture);
            }
        }
        
        internal static string VertA1_SideportChanger_2xman {
            get {
                return ResourceManager.GetString("VertA1.SideportChanger_2xman", resourceCulture);
            }
        }
        
        internal static string VertA1_SideportChanger_none {
            get {
                return ResourceManager.GetString("VertA1.SideportChanger_none", resourceCulture);
            }
        }
        
        internal static string VertA1_SideportElement_0__100_ {
            get {
                return ResourceManager.GetString("VertA1.SideportElement_0%_100%", resourceCulture);
            }
        }
        
        internal static string VertA1_SideportElement_100__0_ {
            get {
                return ResourceManager.GetString("VertA1.SideportElement_100%_0%", resourceCulture);
            }
        }
        
        internal static string VertA1_SideportElement_50__50_ {
            get {
                return ResourceManager.GetString("VertA1.SideportElement_50%_50%", resourceCulture);
            }
        }
        
        internal static string VertA1_Stand {
            get {
                return ResourceManager.GetString("VertA1.Stand", resourceCulture);
            }
        }
        
        internal static string VertA1_TL_HalogenLamp {
            get {
                return ResourceManager.GetString("VertA1.TL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string VertA1_TL_LEDLamp {
            get {
                return ResourceManager.GetString("VertA1.TL_LEDLamp", resourceCulture);
            }
        }
        
        internal static string VertA1_TransmittedLight {
            get {
                return ResourceManager.GetString("VertA1.TransmittedLight", resourceCulture);
            }
        }
        
        internal static string VertA1_Tube_man {
            get {
                return ResourceManager.GetString("VertA1.Tube_man", resourceCulture);
            }
        }
        
        internal static string VertA1_TubelensChanger_3xman {
            get {
                return ResourceManager.GetString("VertA1.TubelensChanger_3xman", resourceCulture);
            }
        }
        
        internal static string VertA1_TubelensChanger_none {
            get {
                return ResourceManager.GetString("VertA1.TubelensChanger_none", resourceCulture);
            }
        }
        
        internal static string VertA1_VisCamChanger_man {
            get {
                return ResourceManager.GetString("VertA1.VisCamChanger_man", resourceCulture);
            }
        }
        
        internal static string Wega_FLShutter_mot {
            get {
                return ResourceManager.GetString("Wega.FLShutter_mot", resourceCulture);
            }
        }
        
        internal static string Wega_FLTube_mot {
            get {
                return ResourceManager.GetString("Wega.FLTube_mot", resourceCulture);
            }
        }
        
        internal static string Wega_FLTube_none {
            get {
                return ResourceManager.GetString("Wega.FLTube_none", resourceCulture);
            }
        }
        
        internal static string Wega_Focus_man {
            get {
                return ResourceManager.GetString("Wega.Focus_man", resourceCulture);
            }
        }
        
        internal static string Wega_FocusDevice_mot {
            get {
                return ResourceManager.GetString("Wega.FocusDevice_mot", resourceCulture);
            }
        }
        
        internal static string Wega_FotoTube_2xman {
            get {
                return ResourceManager.GetString("Wega.FotoTube_2xman", resourceCulture);
            }
        }
        
        internal static string Wega_FotoTube_2xmot {
            get {
                return ResourceManager.GetString("Wega.FotoTube_2xmot", resourceCulture);
            }
        }
        
        internal static string Wega_FotoTube_man {
            get {
                return ResourceManager.GetString("Wega.FotoTube_man", resourceCulture);
            }
        }
        
        internal static string Wega_FotoTubeDevice_2xmot {
            get {
                return ResourceManager.GetString("Wega.FotoTubeDevice_2xmot", resourceCulture);
            }
        }
        
        internal static string Wega_FotoTubeVisCamChanger_2xman {
            get {
                return ResourceManager.GetString("Wega.FotoTubeVisCamChanger_2xman", resourceCulture);
            }
        }
        
        internal static string Wega_Gateway_V16_EMS3 {
            get {
                return ResourceManager.GetString("Wega_Gateway_V16.EMS3", resourceCulture);
            }
        }
        
        internal static string Wega_KL2500LCD1 {
            get {
                return ResourceManager.GetString("Wega.KL2500LCD1", resourceCulture);
            }
        }
        
        internal static string Wega_KL2500LCD2 {
            get {
                return ResourceManager.GetString("Wega.KL2500LCD2", resourceCulture);
            }
        }
        
        internal static string Wega_Main {
            get {
                return ResourceManager.GetString("Wega.Main", resourceCulture);
            }
        }
        
        internal static string Wega_Nosepiece_1xman {
            get {
                return ResourceManager.GetString("Wega.Nosepiece_1xman", resourceCulture);
            }
        }
        
        internal static string Wega_Nosepiece_2xcod {
            get {
                return ResourceManager.GetString("Wega.Nosepiece_2xcod", resourceCulture);
            }
        }
        
        internal static string Wega_OpticsDevice_mot {
            get {
                return ResourceManager.GetString("Wega.OpticsDevice_mot", resourceCulture);
            }
        }
        
        internal static string Wega_ReflectorChanger_4xmot {
            get {
                return ResourceManager.GetString("Wega.ReflectorChanger_4xmot", resourceCulture);
            }
        }
        
        internal static string Wega_RL_Fieldstop_mot {
            get {
                return ResourceManager.GetString("Wega.RL_Fieldstop_mot", resourceCulture);
            }
        }
        
        internal static string Wega_RL_Fieldstop_none {
            get {
                return ResourceManager.GetString("Wega.RL_Fieldstop_none", resourceCulture);
            }
        }
        
        internal static string Wega_Stand {
            get {
                return ResourceManager.GetString("Wega.Stand", resourceCulture);
            }
        }
        
        internal static string Wega_Tube_Foto {
            get {
                return ResourceManager.GetString("Wega.Tube_Foto", resourceCulture);
            }
        }
        
        internal static string Wega_Tube_man {
            get {
                return ResourceManager.GetString("Wega.Tube_man", resourceCulture);
            }
        }
        
        internal static string Wega_Zoom_man {
            get {
                return ResourceManager.GetString("Wega.Zoom_man", resourceCulture);
            }
        }
        
        internal static string Wega_Zoom_mot {
            get {
                return ResourceManager.GetString("Wega.Zoom_mot", resourceCulture);
            }
        }
        
        internal static string WGA_FotoTube_man {
            get {
                return ResourceManager.GetString("WGA.FotoTube_man", resourceCulture);
            }
        }
        
        internal static string WGA_LumarOpticsDevice_mot {
            get {
                return ResourceManager.GetString("WGA.LumarOpticsDevice_mot", resourceCulture);
            }
        }
        
        internal static string WGA_Main {
            get {
                return ResourceManager.GetString("WGA.Main", resourceCulture);
            }
        }
        
        internal static string WGA_Nosepiece_1xman {
            get {
                return ResourceManager.GetString("WGA.Nosepiece_1xman", resourceCulture);
            }
        }
        
        internal static string WGA_Nosepiece_3xcod {
            get {
                return ResourceManager.GetString("WGA.Nosepiece_3xcod", resourceCulture);
            }
        }
        
        internal static string WGA_NosepieceDevice_3xcod {
            get {
                return ResourceManager.GetString("WGA.NosepieceDevice_3xcod", resourceCulture);
            }
        }
        
        internal static string WGA_NosepieceDeviceSDoc_3xcod {
            get {
                return ResourceManager.GetString("WGA.NosepieceDeviceSDoc_3xcod", resourceCulture);
            }
        }
        
        internal static string WGA_NosepieceLumar_1xman {
            get {
                return ResourceManager.GetString("WGA.NosepieceLumar_1xman", resourceCulture);
            }
        }
        
        internal static string WGA_NosepieceSDoc {
            get {
                return ResourceManager.GetString("WGA.NosepieceSDoc", resourceCulture);
            }
        }
        
        internal static string WGA_NosepieceSDoc_3xcod {
            get {
                return ResourceManager.GetString("WGA.NosepieceSDoc_3xcod", resourceCulture);
            }
        }
        
        internal static string WGA_Tube_man {
            get {
                return ResourceManager.GetString("WGA.Tube_man", resourceCulture);
            }
        }
        
        internal static string WGA_Tube125_man {
            get {
                return ResourceManager.GetString("WGA.Tube125_man", resourceCulture);
            }
        }
        
        internal static string WGA_VisCamChanger_man {
            get {
                return ResourceManager.GetString("WGA.VisCamChanger_man", resourceCulture);
            }
        }
        
        internal static string WieneckeSinske_MiniMot {
            get {
                return ResourceManager.GetString("WieneckeSinske.MiniMot", resourceCulture);
            }
        }
        
        internal static string Wild_TMEN {
            get {
                return ResourceManager.GetString("Wild.TMEN", resourceCulture);
            }
        }
        
        internal static string XAxis {
            get {
                return ResourceManager.GetString("XAxis", resourceCulture);
            }
        }
        
        internal static string YAxis {
            get {
                return ResourceManager.GetString("YAxis", resourceCulture);
            }
        }
        
        internal static string Welbetor_CSUX1 {
            get {
                return ResourceManager.GetString("Welbetor.CSUX1", resourceCulture);
            }
        }
        
        internal static string Welbetor_CSUX1DualCamera {
            get {
                return ResourceManager.GetString("Welbetor.CSUX1DualCamera", resourceCulture);
            }
        }
        
        internal static string Welbetor_CSUX1M1800 {
            get {
                return ResourceManager.GetString("Welbetor.CSUX1M1800", resourceCulture);
            }
        }
        
        internal static string Welbetor_CSUX1M1800DualCamera {
            get {
                return ResourceManager.GetString("Welbetor.CSUX1M1800DualCamera", resourceCulture);
            }
        }
        
        internal static string Welbetor_DichroicChanger_1xman {
            get {
                return ResourceManager.GetString("Welbetor.DichroicChanger_1xman", resourceCulture);
            }
        }
        
        internal static string Welbetor_DichroicChanger_3xmot {
            get {
                return ResourceManager.GetString("Welbetor.DichroicChanger_3xmot", resourceCulture);
            }
        }
        
        internal static string Welbetor_DiskSpeed {
            get {
                return ResourceManager.GetString("Welbetor.DiskSpeed", resourceCulture);
            }
        }
        
        internal static string Welbetor_EmissionFilterChangerLeft_1xman {
            get {
                return ResourceManager.GetString("Welbetor.EmissionFilterChangerLeft_1xman", resourceCulture);
            }
        }
        
        internal static string Welbetor_EmissionFilterChangerLeft_6xmot {
            get {
                return ResourceManager.GetString("Welbetor.EmissionFilterChangerLeft_6xmot", resourceCulture);
            }
        }
        
        internal static string Welbetor_EmissionFilterChangerTop_1xman {
            get {
                return ResourceManager.GetString("Welbetor.EmissionFilterChangerTop_1xman", resourceCulture);
            }
        }
        
        internal static string Welbetor_PortSwitch_2xman {
            get {
                return ResourceManager.GetString("Welbetor.PortSwitch_2xman", resourceCulture);
            }
        }
        
        internal static string Welbetor_Shutter_mot {
            get {
                return ResourceManager.GetString("Welbetor.Shutter_mot", resourceCulture);
            }
        }
        
        internal static string WelbetorCameraAdapter_1_0x {
            get {
                return ResourceManager.GetString("WelbetorCameraAdapter.1.0x", resourceCulture);
            }
        }
        
        internal static string WelbetorCameraAdapter_1_2x {
            get {
                return ResourceManager.GetString("WelbetorCameraAdapter.1.2x", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_DM_405_488_561 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.DM 405/488/561", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_DM_405_488_561_635 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.DM 405/488/561/635", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_FT_510 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.FT 510", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_FT_560 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.FT 560", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_none {
            get {
                return ResourceManager.GetString("WelbetorDichroic.none", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RDFT_488_532 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RDFT 488/532", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RDFT_488_568 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RDFT 488/568", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RFT_488 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RFT 488", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RQFT_405_488_532_647 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RQFT 405/488/532/647", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RQFT_405_488_568_647 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RQFT 405/488/568/647", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RTFT_405_488_561 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RTFT 405/488/561", resourceCulture);
            }
        }
        
        internal static string WelbetorDichroic_RTFT_457_514_647 {
            get {
                return ResourceManager.GetString("WelbetorDichroic.RTFT 457/514/647", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_450_50 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 450/50", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_485_30 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 485/30", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_525_50 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 525/50", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_535_30 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 535/30", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_562_45 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 562/45", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_629_62 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 629/62", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_BP_690_50 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.BP 690/50", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_DBP_480_22_LP_530 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.DBP 480/22+LP 530", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_DBP_527_54_645_60 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.DBP 527/54+645/60", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_FE01_460_80 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.FE01-460/80", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_FE01_482_35 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.FE01-482/35", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_FE01_520_35 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.FE01-520/35", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_FE01_562_40 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.FE01-562/40", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_FE01_617_73 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.FE01-617/73", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_FE01_685_40 {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.FE01-685/40", resourceCulture);
            }
        }
        
        internal static string WelbetorEmissionFilter_none {
            get {
                return ResourceManager.GetString("WelbetorEmissionFilter.none", resourceCulture);
            }
        }
        
        internal static string WelbetorPortSwitchElement_100_Left {
            get {
                return ResourceManager.GetString("WelbetorPortSwitchElement.100%Left", resourceCulture);
            }
        }
        
        internal static string WelbetorPortSwitchElement_FT_510 {
            get {
                return ResourceManager.GetString("WelbetorPortSwitchElement.FT 510", resourceCulture);
            }
        }
        
        internal static string WelbetorPortSwitchElement_FT_560 {
            get {
                return ResourceManager.GetString("WelbetorPortSwitchElement.FT 560", resourceCulture);
            }
        }
        
        internal static string WelbetorPortSwitchElement_none {
            get {
                return ResourceManager.GetString("WelbetorPortSwitchElement.none", resourceCulture);
            }
        }
        
        internal static string Zoom_man_0_5 {
            get {
                return ResourceManager.GetString("Zoom_man_0_5", resourceCulture);
            }
        }
        
        internal static string Zoom_man_0_63 {
            get {
                return ResourceManager.GetString("Zoom_man_0_63", resourceCulture);
            }
        }
        
        internal static string Zoom_man_0_8 {
            get {
                return ResourceManager.GetString("Zoom_man_0_8", resourceCulture);
            }
        }
        
        internal static string Zoom_man_1_0 {
            get {
                return ResourceManager.GetString("Zoom_man_1_0", resourceCulture);
            }
        }
        
        internal static string Zoom_man_1_25 {
            get {
                return ResourceManager.GetString("Zoom_man_1_25", resourceCulture);
            }
        }
        
        internal static string Zoom_man_1_6 {
            get {
                return ResourceManager.GetString("Zoom_man_1_6", resourceCulture);
            }
        }
        
        internal static string Zoom_man_2_0 {
            get {
                return ResourceManager.GetString("Zoom_man_2_0", resourceCulture);
            }
        }
        
        internal static string Zoom_man_2_5 {
            get {
                return ResourceManager.GetString("Zoom_man_2_5", resourceCulture);
            }
        }
        
        internal static string Zoom_man_3_2 {
            get {
                return ResourceManager.GetString("Zoom_man_3_2", resourceCulture);
            }
        }
        
        internal static string Zoom_man_4_0 {
            get {
                return ResourceManager.GetString("Zoom_man_4_0", resourceCulture);
            }
        }
    }
}
