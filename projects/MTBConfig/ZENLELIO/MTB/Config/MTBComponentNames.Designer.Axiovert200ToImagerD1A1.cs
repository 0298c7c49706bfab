namespace ZENLELIO.MTB.Config {
    internal partial class MTBComponentNames {
        
        internal static string Axiovert200_TubeShutter_mot {
            get {
                return ResourceManager.GetString("Axiovert200.TubeShutter_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TubeShutter_none {
            get {
                return ResourceManager.GetString("Axiovert200.TubeShutter_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_VisCamChanger_man {
            get {
                return ResourceManager.GetString("Axiovert200.VisCamChanger_man", resourceCulture);
            }
        }
        
        internal static string Axiovert200man_Stand {
            get {
                return ResourceManager.GetString("Axiovert200man.Stand", resourceCulture);
            }
        }
        
        internal static string Axiovert40_Stand {
            get {
                return ResourceManager.GetString("Axiovert40.Stand", resourceCulture);
            }
        }
        
        internal static string Camera_none {
            get {
                return ResourceManager.GetString("Camera.none", resourceCulture);
            }
        }
        
        internal static string Camera_other {
            get {
                return ResourceManager.GetString("Camera.other", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_0_4x {
            get {
                return ResourceManager.GetString("CameraAdapter.0.4x", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_0_5x {
            get {
                return ResourceManager.GetString("CameraAdapter.0.5x", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_0_63x {
            get {
                return ResourceManager.GetString("CameraAdapter.0.63x", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_1_6x {
            get {
                return ResourceManager.GetString("CameraAdapter.1.6x", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_1x {
            get {
                return ResourceManager.GetString("CameraAdapter.1x", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_1xCSU {
            get {
                return ResourceManager.GetString("CameraAdapter.1xCSU", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_2_5x {
            get {
                return ResourceManager.GetString("CameraAdapter.2.5x", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_2TVman {
            get {
                return ResourceManager.GetString("CameraAdapter.2TVman", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_d30 {
            get {
                return ResourceManager.GetString("CameraAdapter.d30", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_none {
            get {
                return ResourceManager.GetString("CameraAdapter.none", resourceCulture);
            }
        }
        
        internal static string CameraAdapter_T44 {
            get {
                return ResourceManager.GetString("CameraAdapter.T44", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_0_4x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.0.4x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_0_5x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.0.5x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_0_63x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.0.63x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_1_6x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.1.6x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_1x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.1x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_2_5x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.2.5x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_d30 {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.d30", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_none {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.none", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox_T44 {
            get {
                return ResourceManager.GetString("CameraAdapterAurox.T44", resourceCulture);
            }
        }
        
        internal static string CameraAdapterAurox1x_1x {
            get {
                return ResourceManager.GetString("CameraAdapterAurox1x.1x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_0_4x {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.0.4x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_0_5x {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.0.5x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_0_63x {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.0.63x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_1_6x {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.1.6x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_2_5x {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.2.5x", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_d30 {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.d30", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_none {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.none", resourceCulture);
            }
        }
        
        internal static string CameraAdapterCSU_T44 {
            get {
                return ResourceManager.GetString("CameraAdapterCSU.T44", resourceCulture);
            }
        }
        
        internal static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        internal static string Configuration_Active {
            get {
                return ResourceManager.GetString("Configuration.Active", resourceCulture);
            }
        }
        
        internal static string Configuration_Auto {
            get {
                return ResourceManager.GetString("Configuration.Auto", resourceCulture);
            }
        }
        
        internal static string Contrast_BrightField {
            get {
                return ResourceManager.GetString("Contrast.BrightField", resourceCulture);
            }
        }
        
        internal static string Contrast_DarkField {
            get {
                return ResourceManager.GetString("Contrast.DarkField", resourceCulture);
            }
        }
        
        internal static string Contrast_DIC0 {
            get {
                return ResourceManager.GetString("Contrast.DIC0", resourceCulture);
            }
        }
        
        internal static string Contrast_DIC1 {
            get {
                return ResourceManager.GetString("Contrast.DIC1", resourceCulture);
            }
        }
        
        internal static string Contrast_DIC2 {
            get {
                return ResourceManager.GetString("Contrast.DIC2", resourceCulture);
            }
        }
        
        internal static string Contrast_DIC3 {
            get {
                return ResourceManager.GetString("Contrast.DIC3", resourceCulture);
            }
        }
        
        internal static string Contrast_none {
            get {
                return ResourceManager.GetString("Contrast.none", resourceCulture);
            }
        }
        
        internal static string Contrast_PH1 {
            get {
                return ResourceManager.GetString("Contrast.PH1", resourceCulture);
            }
        }
        
        internal static string Contrast_PH2 {
            get {
                return ResourceManager.GetString("Contrast.PH2", resourceCulture);
            }
        }
        
        internal static string Contrast_PH3 {
            get {
                return ResourceManager.GetString("Contrast.PH3", resourceCulture);
            }
        }
        
        internal static string Contrast_Plate {
            get {
                return ResourceManager.GetString("Contrast.Plate", resourceCulture);
            }
        }
        
        internal static string Contrast_Pol {
            get {
                return ResourceManager.GetString("Contrast.Pol", resourceCulture);
            }
        }
        
        internal static string Contrast_RLCDIC1 {
            get {
                return ResourceManager.GetString("Contrast.RLCDIC1", resourceCulture);
            }
        }
        
        internal static string Contrast_RLCDIC2 {
            get {
                return ResourceManager.GetString("Contrast.RLCDIC2", resourceCulture);
            }
        }
        
        internal static string Contrast_RLTIC {
            get {
                return ResourceManager.GetString("Contrast.RLTIC", resourceCulture);
            }
        }
        
        internal static string Deflected {
            get {
                return ResourceManager.GetString("Deflected", resourceCulture);
            }
        }
        
        internal static string Eyepiece_10x_18 {
            get {
                return ResourceManager.GetString("Eyepiece.10x_18", resourceCulture);
            }
        }
        
        internal static string Eyepiece_10x_20 {
            get {
                return ResourceManager.GetString("Eyepiece.10x_20", resourceCulture);
            }
        }
        
        internal static string Eyepiece_10x_21 {
            get {
                return ResourceManager.GetString("Eyepiece.10x_21", resourceCulture);
            }
        }
        
        internal static string Eyepiece_10x_23 {
            get {
                return ResourceManager.GetString("Eyepiece.10x_23", resourceCulture);
            }
        }
        
        internal static string Eyepiece_10x_25 {
            get {
                return ResourceManager.GetString("Eyepiece.10x_25", resourceCulture);
            }
        }
        
        internal static string Eyepiece_16x_16 {
            get {
                return ResourceManager.GetString("Eyepiece.16x_16", resourceCulture);
            }
        }
        
        internal static string Eyepiece_25x_10 {
            get {
                return ResourceManager.GetString("Eyepiece.25x_10", resourceCulture);
            }
        }
        
        internal static string Eyepiece_none {
            get {
                return ResourceManager.GetString("Eyepiece.none", resourceCulture);
            }
        }
        
        internal static string Filter_At100 {
            get {
                return ResourceManager.GetString("Filter.At100", resourceCulture);
            }
        }
        
        internal static string Filter_At2 {
            get {
                return ResourceManager.GetString("Filter.At2", resourceCulture);
            }
        }
        
        internal static string Filter_At20 {
            get {
                return ResourceManager.GetString("Filter.At20", resourceCulture);
            }
        }
        
        internal static string Filter_At40 {
            get {
                return ResourceManager.GetString("Filter.At40", resourceCulture);
            }
        }
        
        internal static string Filter_At50 {
            get {
                return ResourceManager.GetString("Filter.At50", resourceCulture);
            }
        }
        
        internal static string Filter_At70 {
            get {
                return ResourceManager.GetString("Filter.At70", resourceCulture);
            }
        }
        
        internal static string Filter_BlueConv {
            get {
                return ResourceManager.GetString("Filter.BlueConv", resourceCulture);
            }
        }
        
        internal static string Filter_Green {
            get {
                return ResourceManager.GetString("Filter.Green", resourceCulture);
            }
        }
        
        internal static string Filter_ND0 {
            get {
                return ResourceManager.GetString("Filter.ND0", resourceCulture);
            }
        }
        
        internal static string Filter_ND0__100_ {
            get {
                return ResourceManager.GetString("Filter.ND0 (100)", resourceCulture);
            }
        }
        
        internal static string Filter_ND0__12_ {
            get {
                return ResourceManager.GetString("Filter.ND0 (12)", resourceCulture);
            }
        }
        
        internal static string Filter_ND0__25_ {
            get {
                return ResourceManager.GetString("Filter.ND0 (25)", resourceCulture);
            }
        }
        
        internal static string Filter_ND0__50_ {
            get {
                return ResourceManager.GetString("Filter.ND0 (50)", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_002 {
            get {
                return ResourceManager.GetString("Filter.ND0.002", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_005 {
            get {
                return ResourceManager.GetString("Filter.ND0.005", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_01 {
            get {
                return ResourceManager.GetString("Filter.ND0.01", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_02 {
            get {
                return ResourceManager.GetString("Filter.ND0.02", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_05 {
            get {
                return ResourceManager.GetString("Filter.ND0.05", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_09 {
            get {
                return ResourceManager.GetString("Filter.ND0.09", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_1 {
            get {
                return ResourceManager.GetString("Filter.ND0.1", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_2 {
            get {
                return ResourceManager.GetString("Filter.ND0.2", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_36 {
            get {
                return ResourceManager.GetString("Filter.ND0.36", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_4 {
            get {
                return ResourceManager.GetString("Filter.ND0.4", resourceCulture);
            }
        }
        
        internal static string Filter_ND0_8 {
            get {
                return ResourceManager.GetString("Filter.ND0.8", resourceCulture);
            }
        }
        
        internal static string Filter_ND1_5 {
            get {
                return ResourceManager.GetString("Filter.ND1.5", resourceCulture);
            }
        }
        
        internal static string Filter_ND100 {
            get {
                return ResourceManager.GetString("Filter.ND100", resourceCulture);
            }
        }
        
        internal static string Filter_ND12 {
            get {
                return ResourceManager.GetString("Filter.ND12", resourceCulture);
            }
        }
        
        internal static string Filter_ND25 {
            get {
                return ResourceManager.GetString("Filter.ND25", resourceCulture);
            }
        }
        
        internal static string Filter_ND3 {
            get {
                return ResourceManager.GetString("Filter.ND3", resourceCulture);
            }
        }
        
        internal static string Filter_ND50 {
            get {
                return ResourceManager.GetString("Filter.ND50", resourceCulture);
            }
        }
        
        internal static string Filter_ND6 {
            get {
                return ResourceManager.GetString("Filter.ND6", resourceCulture);
            }
        }
        
        internal static string Filter_NG0_05 {
            get {
                return ResourceManager.GetString("Filter.NG0.05", resourceCulture);
            }
        }
        
        internal static string Filter_NG0_1 {
            get {
                return ResourceManager.GetString("Filter.NG0.1", resourceCulture);
            }
        }
        
        internal static string Filter_NG0_2 {
            get {
                return ResourceManager.GetString("Filter.NG0.2", resourceCulture);
            }
        }
        
        internal static string Filter_NG0_4 {
            get {
                return ResourceManager.GetString("Filter.NG0.4", resourceCulture);
            }
        }
        
        internal static string Filter_NG0_8 {
            get {
                return ResourceManager.GetString("Filter.NG0.8", resourceCulture);
            }
        }
        
        internal static string Filter_NG1_5 {
            get {
                return ResourceManager.GetString("Filter.NG1.5", resourceCulture);
            }
        }
        
        internal static string Filter_NG100 {
            get {
                return ResourceManager.GetString("Filter.NG100", resourceCulture);
            }
        }
        
        internal static string Filter_NG12 {
            get {
                return ResourceManager.GetString("Filter.NG12", resourceCulture);
            }
        }
        
        internal static string Filter_NG25 {
            get {
                return ResourceManager.GetString("Filter.NG25", resourceCulture);
            }
        }
        
        internal static string Filter_NG3 {
            get {
                return ResourceManager.GetString("Filter.NG3", resourceCulture);
            }
        }
        
        internal static string Filter_NG50 {
            get {
                return ResourceManager.GetString("Filter.NG50", resourceCulture);
            }
        }
        
        internal static string Filter_NG6 {
            get {
                return ResourceManager.GetString("Filter.NG6", resourceCulture);
            }
        }
        
        internal static string Filterset_487931_0000_000 {
            get {
                return ResourceManager.GetString("Filterset.487931-0000-000", resourceCulture);
            }
        }
        
        internal static string Filterset_487931_9901_000 {
            get {
                return ResourceManager.GetString("Filterset.487931-9901-000", resourceCulture);
            }
        }
        
        internal static string Filterset_487935_9010_000 {
            get {
                return ResourceManager.GetString("Filterset.487935-9010-000", resourceCulture);
            }
        }
        
        internal static string Filterset_487935_9020_000 {
            get {
                return ResourceManager.GetString("Filterset.487935-9020-000", resourceCulture);
            }
        }
        
        internal static string Filterset_UserDefined {
            get {
                return ResourceManager.GetString("Filterset.UserDefined", resourceCulture);
            }
        }
        
        internal static string FluoLamp_FluoArc {
            get {
                return ResourceManager.GetString("FluoLamp.FluoArc", resourceCulture);
            }
        }
        
        internal static string FluoLamp_FluoArcCAN29 {
            get {
                return ResourceManager.GetString("FluoLamp.FluoArcCAN29", resourceCulture);
            }
        }
        
        internal static string FluoLamp_none {
            get {
                return ResourceManager.GetString("FluoLamp.none", resourceCulture);
            }
        }
        
        internal static string FluoLamp_Other {
            get {
                return ResourceManager.GetString("FluoLamp.Other", resourceCulture);
            }
        }
        
        internal static string FocusStabilizer {
            get {
                return ResourceManager.GetString("FocusStabilizer", resourceCulture);
            }
        }
        
        internal static string FotoTube_VIS_Cam_0_100 {
            get {
                return ResourceManager.GetString("FotoTube.VIS_Cam_0/100", resourceCulture);
            }
        }
        
        internal static string FotoTube_VIS_Cam_100_0 {
            get {
                return ResourceManager.GetString("FotoTube.VIS_Cam_100/0", resourceCulture);
            }
        }
        
        internal static string FotoTube_VIS_Cam_30_70 {
            get {
                return ResourceManager.GetString("FotoTube.VIS_Cam_30/70", resourceCulture);
            }
        }
        
        internal static string FotoTube_VIS_Cam_50_50 {
            get {
                return ResourceManager.GetString("FotoTube.VIS_Cam_50/50", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_0_TIRF_100_FRAP {
            get {
                return ResourceManager.GetString("FRAP.Element_0%TIRF_100%FRAP", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_100_TIRF_0_FRAP {
            get {
                return ResourceManager.GetString("FRAP.Element_100%TIRF_0%FRAP", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_20_TIRF_80_FRAP {
            get {
                return ResourceManager.GetString("FRAP.Element_20%TIRF_80%FRAP", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_405TIRF_488FRAP {
            get {
                return ResourceManager.GetString("FRAP.Element_405TIRF_488FRAP", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_488TIRF_405FRAP {
            get {
                return ResourceManager.GetString("FRAP.Element_488TIRF_405FRAP", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_50_TIRF_50_FRAP {
            get {
                return ResourceManager.GetString("FRAP.Element_50%TIRF_50%FRAP", resourceCulture);
            }
        }
        
        internal static string FRAP_Element_none {
            get {
                return ResourceManager.GetString("FRAP.Element_none", resourceCulture);
            }
        }
        
        internal static string FrontLens_In {
            get {
                return ResourceManager.GetString("FrontLens.In", resourceCulture);
            }
        }
        
        internal static string FrontLens_Out {
            get {
                return ResourceManager.GetString("FrontLens.Out", resourceCulture);
            }
        }
        
        internal static string HXP120_Device {
            get {
                return ResourceManager.GetString("HXP120.Device", resourceCulture);
            }
        }
        
        internal static string HXP120_none {
            get {
                return ResourceManager.GetString("HXP120.none", resourceCulture);
            }
        }
        
        internal static string HXP120_Shutter {
            get {
                return ResourceManager.GetString("HXP120.Shutter", resourceCulture);
            }
        }
        
        internal static string Imager_ApertureChanger_8xmot {
            get {
                return ResourceManager.GetString("Imager.ApertureChanger_8xmot", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_0_100 {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter 0/100", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_100_0 {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter 100/0", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_50_50 {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter 50/50", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_Dichroic {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter Dichroic", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_NDD_LP675 {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter NDD LP675", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_NDD_LP745 {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter NDD LP745", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_NDD_MP690_ {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter NDD MP690+", resourceCulture);
            }
        }
        
        internal static string Imager_InfinitySpaceChangerBeamSplitter_NDD_MP760_ {
            get {
                return ResourceManager.GetString("Imager.InfinitySpaceChangerBeamSplitter NDD MP760+", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_1_25x {
            get {
                return ResourceManager.GetString("Imager.Tubelens 1.25x", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_1_6x {
            get {
                return ResourceManager.GetString("Imager.Tubelens 1.6x", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_1x {
            get {
                return ResourceManager.GetString("Imager.Tubelens 1x", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_2_5x {
            get {
                return ResourceManager.GetString("Imager.Tubelens 2.5x", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_4x {
            get {
                return ResourceManager.GetString("Imager.Tubelens 4x", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_Bertrand {
            get {
                return ResourceManager.GetString("Imager.Tubelens Bertrand", resourceCulture);
            }
        }
        
        internal static string Imager_Tubelens_none {
            get {
                return ResourceManager.GetString("Imager.Tubelens none", resourceCulture);
            }
        }
        
        internal static string ImagerA1_ReflectedLight {
            get {
                return ResourceManager.GetString("ImagerA1.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string ImagerA1_Stand {
            get {
                return ResourceManager.GetString("ImagerA1.Stand", resourceCulture);
            }
        }
        
        internal static string ImagerA2_Stand {
            get {
                return ResourceManager.GetString("ImagerA2.Stand", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_Focus_mot {
            get {
                return ResourceManager.GetString("ImagerA2Vario.Focus_mot", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_Focus_motDevice {
            get {
                return ResourceManager.GetString("ImagerA2Vario.Focus_motDevice", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_MicroscopeManager {
            get {
                return ResourceManager.GetString("ImagerA2Vario.MicroscopeManager", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_Nosepiece_6xcod {
            get {
                return ResourceManager.GetString("ImagerA2Vario.Nosepiece_6xcod", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_ReflectedLight {
            get {
                return ResourceManager.GetString("ImagerA2Vario.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_ReflectorChanger_6xcod {
            get {
                return ResourceManager.GetString("ImagerA2Vario.ReflectorChanger_6xcod", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_ReflectorChanger_none {
            get {
                return ResourceManager.GetString("ImagerA2Vario.ReflectorChanger_none", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_RL_HalogenLamp {
            get {
                return ResourceManager.GetString("ImagerA2Vario.RL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_RL_LampMirror_man {
            get {
                return ResourceManager.GetString("ImagerA2Vario.RL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_Stand {
            get {
                return ResourceManager.GetString("ImagerA2Vario.Stand", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_TL_ExtHalogenLamp {
            get {
                return ResourceManager.GetString("ImagerA2Vario.TL_ExtHalogenLamp", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_TL_HalogenLamp {
            get {
                return ResourceManager.GetString("ImagerA2Vario.TL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_TL_LampMirror_man {
            get {
                return ResourceManager.GetString("ImagerA2Vario.TL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_TransmittedLight {
            get {
                return ResourceManager.GetString("ImagerA2Vario.TransmittedLight", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_TubelensChanger_5xcod {
            get {
                return ResourceManager.GetString("ImagerA2Vario.TubelensChanger_5xcod", resourceCulture);
            }
        }
        
        internal static string ImagerA2Vario_TubelensChanger_none {
            get {
                return ResourceManager.GetString("ImagerA2Vario.TubelensChanger_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1_ReflectedLight {
            get {
                return ResourceManager.GetString("ImagerD1.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string ImagerD1_Stand {
            get {
                return ResourceManager.GetString("ImagerD1.Stand", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_2TVTube_mot {
            get {
                return ResourceManager.GetString("ImagerD1A1.2TVTube_mot", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_2TVTube_mot_VisCamChanger {
            get {
                return ResourceManager.GetString("ImagerD1A1.2TVTube_mot_VisCamChanger", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_Condenser_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.Condenser_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_Focus_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.Focus_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_FotoTube_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.FotoTube_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_InfinitySpaceChanger_2xman {
            get {
                return ResourceManager.GetString("ImagerD1A1.InfinitySpaceChanger_2xman", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_InfinitySpaceChanger_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.InfinitySpaceChanger_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_MicroscopeManager {
            get {
                return ResourceManager.GetString("ImagerD1A1.MicroscopeManager", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_Nosepiece_6xcod {
            get {
                return ResourceManager.GetString("ImagerD1A1.Nosepiece_6xcod", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_Nosepiece_6xman {
            get {
                return ResourceManager.GetString("ImagerD1A1.Nosepiece_6xman", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_Nosepiece_7xcod {
            get {
                return ResourceManager.GetString("ImagerD1A1.Nosepiece_7xcod", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_ReflectorChanger_10xmot {
            get {
                return ResourceManager.GetString("ImagerD1A1.ReflectorChanger_10xmot", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_ReflectorChanger_6xcod {
            get {
                return ResourceManager.GetString("ImagerD1A1.ReflectorChanger_6xcod", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_ReflectorChanger_6xman {
            get {
                return ResourceManager.GetString("ImagerD1A1.ReflectorChanger_6xman", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_ReflectorChanger_6xmot {
            get {
                return ResourceManager.GetString("ImagerD1A1.ReflectorChanger_6xmot", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_ReflectorChanger_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.ReflectorChanger_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Aperture_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Aperture_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Aperture_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Aperture_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_ContFilterwheel_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_ContFilterwheel_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Fieldstop_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Fieldstop_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Fieldstop_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Fieldstop_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Filterwheel_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Filterwheel_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Filterwheel_none {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Filterwheel_none", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Filterwheel1_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Filterwheel1_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Filterwheel2_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Filterwheel2_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_FLAttenuator_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_FLAttenuator_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_HalogenLamp {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_LampMirror_man {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string ImagerD1A1_RL_Shutter_mot {
            get {
                return ResourceManager.GetString("ImagerD1A1.RL_Shutter_mot", resourceCulture);
            }
        }
    }
}
