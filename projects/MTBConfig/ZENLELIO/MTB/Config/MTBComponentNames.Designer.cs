#pragma warning disable 1591

namespace ZENLELIO.MTB.Config {
    internal partial class MTBComponentNames {

        internal static string Aquila_TubeShutter_mot {
            get {
                return ResourceManager.GetString("Aquila.TubeShutter_mot", resourceCulture);
            }
        }
        
        internal static string Aquila_TubeShutter_none {
            get {
                return ResourceManager.GetString("Aquila.TubeShutter_none", resourceCulture);
            }
        }
        
        internal static string Aquila_VisCamChanger_man {
            get {
                return ResourceManager.GetString("Aquila.VisCamChanger_man", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_DIC1 {
            get {
                return ResourceManager.GetString("AquilaContrast.DIC1", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_DIC2 {
            get {
                return ResourceManager.GetString("AquilaContrast.DIC2", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_DIC3 {
            get {
                return ResourceManager.GetString("AquilaContrast.DIC3", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_none {
            get {
                return ResourceManager.GetString("AquilaContrast.none", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_PlasDIC35 {
            get {
                return ResourceManager.GetString("AquilaContrast.PlasDIC35", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_PlasDIC5 {
            get {
                return ResourceManager.GetString("AquilaContrast.PlasDIC5", resourceCulture);
            }
        }
        
        internal static string AquilaContrast_Plate {
            get {
                return ResourceManager.GetString("AquilaContrast.Plate", resourceCulture);
            }
        }
        
        internal static string AquilaD_ReflectedLight {
            get {
                return ResourceManager.GetString("AquilaD.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string AquilaD_Stand {
            get {
                return ResourceManager.GetString("AquilaD.Stand", resourceCulture);
            }
        }
        
        internal static string AquilaD_TransmittedLight {
            get {
                return ResourceManager.GetString("AquilaD.TransmittedLight", resourceCulture);
            }
        }
        
        internal static string AquilaZ_ReflectedLight {
            get {
                return ResourceManager.GetString("AquilaZ.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string AquilaZ_Stand {
            get {
                return ResourceManager.GetString("AquilaZ.Stand", resourceCulture);
            }
        }
        
        internal static string AquilaZ_TransmittedLight {
            get {
                return ResourceManager.GetString("AquilaZ.TransmittedLight", resourceCulture);
            }
        }
        
        internal static string Aurora_2TVTube_mot {
            get {
                return ResourceManager.GetString("Aurora.2TVTube_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_2TVTube_mot_VisCamChanger {
            get {
                return ResourceManager.GetString("Aurora.2TVTube_mot_VisCamChanger", resourceCulture);
            }
        }
        
        internal static string Aurora_2TVTubeShutter_mot {
            get {
                return ResourceManager.GetString("Aurora.2TVTubeShutter_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_AutoFunctions {
            get {
                return ResourceManager.GetString("Aurora.AutoFunctions", resourceCulture);
            }
        }
        
        internal static string Aurora_Buttons {
            get {
                return ResourceManager.GetString("Aurora.Buttons", resourceCulture);
            }
        }
        
        internal static string Aurora_Condenser_08man {
            get {
                return ResourceManager.GetString("Aurora.Condenser_08man", resourceCulture);
            }
        }
        
        internal static string Aurora_Condenser_09man {
            get {
                return ResourceManager.GetString("Aurora.Condenser_09man", resourceCulture);
            }
        }
        
        internal static string Aurora_Condenser_12man {
            get {
                return ResourceManager.GetString("Aurora.Condenser_12man", resourceCulture);
            }
        }
        
        internal static string Aurora_Condenser_none {
            get {
                return ResourceManager.GetString("Aurora.Condenser_none", resourceCulture);
            }
        }
        
        internal static string Aurora_CondenserFocus_mot {
            get {
                return ResourceManager.GetString("Aurora.CondenserFocus_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_CondenserFocus_none {
            get {
                return ResourceManager.GetString("Aurora.CondenserFocus_none", resourceCulture);
            }
        }
        
        internal static string Aurora_Focus_mot {
            get {
                return ResourceManager.GetString("Aurora.Focus_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_FotoTube_man {
            get {
                return ResourceManager.GetString("Aurora.FotoTube_man", resourceCulture);
            }
        }
        
        internal static string Aurora_FotoTubeShutter_mot {
            get {
                return ResourceManager.GetString("Aurora.FotoTubeShutter_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_MicroscopeManager {
            get {
                return ResourceManager.GetString("Aurora.MicroscopeManager", resourceCulture);
            }
        }
        
        internal static string Aurora_Nosepiece_1xcod {
            get {
                return ResourceManager.GetString("Aurora.Nosepiece_1xcod", resourceCulture);
            }
        }
        
        internal static string Aurora_Nosepiece_1xman {
            get {
                return ResourceManager.GetString("Aurora.Nosepiece_1xman", resourceCulture);
            }
        }
        
        internal static string Aurora_Nosepiece_2xcod {
            get {
                return ResourceManager.GetString("Aurora.Nosepiece_2xcod", resourceCulture);
            }
        }
        
        internal static string Aurora_Nosepiece_2xman {
            get {
                return ResourceManager.GetString("Aurora.Nosepiece_2xman", resourceCulture);
            }
        }
        
        internal static string Aurora_Nosepiece_4xcod {
            get {
                return ResourceManager.GetString("Aurora.Nosepiece_4xcod", resourceCulture);
            }
        }
        
        internal static string Aurora_Nosepiece_4xman {
            get {
                return ResourceManager.GetString("Aurora.Nosepiece_4xman", resourceCulture);
            }
        }
        
        internal static string Aurora_ReflectedLight {
            get {
                return ResourceManager.GetString("Aurora.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string Aurora_ReflectorChanger_5xman {
            get {
                return ResourceManager.GetString("Aurora.ReflectorChanger_5xman", resourceCulture);
            }
        }
        
        internal static string Aurora_ReflectorChanger_5xmot {
            get {
                return ResourceManager.GetString("Aurora.ReflectorChanger_5xmot", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Aperture_man {
            get {
                return ResourceManager.GetString("Aurora.RL_Aperture_man", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Aperture_none {
            get {
                return ResourceManager.GetString("Aurora.RL_Aperture_none", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_ExtFilterWheel_8xmot {
            get {
                return ResourceManager.GetString("Aurora.RL_ExtFilterWheel_8xmot", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_ExtFilterWheel_none {
            get {
                return ResourceManager.GetString("Aurora.RL_ExtFilterWheel_none", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Fieldstop_man {
            get {
                return ResourceManager.GetString("Aurora.RL_Fieldstop_man", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Fieldstop_none {
            get {
                return ResourceManager.GetString("Aurora.RL_Fieldstop_none", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_FLAttenuator_man {
            get {
                return ResourceManager.GetString("Aurora.RL_FLAttenuator_man", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_HalogenLamp {
            get {
                return ResourceManager.GetString("Aurora.RL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_LampMirror_man {
            get {
                return ResourceManager.GetString("Aurora.RL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_LampMirror_mot {
            get {
                return ResourceManager.GetString("Aurora.RL_LampMirror_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Rearport_2xmot {
            get {
                return ResourceManager.GetString("Aurora.RL_Rearport_2xmot", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Rearport_FL {
            get {
                return ResourceManager.GetString("Aurora.RL_Rearport_FL", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Rearport_LSM {
            get {
                return ResourceManager.GetString("Aurora.RL_Rearport_LSM", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Rearport_none {
            get {
                return ResourceManager.GetString("Aurora.RL_Rearport_none", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Shutter_mot {
            get {
                return ResourceManager.GetString("Aurora.RL_Shutter_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_Shutter_none {
            get {
                return ResourceManager.GetString("Aurora.RL_Shutter_none", resourceCulture);
            }
        }
        
        internal static string Aurora_RL_UniblitzShutter_mot {
            get {
                return ResourceManager.GetString("Aurora.RL_UniblitzShutter_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_RLTLSwitch {
            get {
                return ResourceManager.GetString("Aurora.RLTLSwitch", resourceCulture);
            }
        }
        
        internal static string Aurora_SideportChanger_2xman {
            get {
                return ResourceManager.GetString("Aurora.SideportChanger_2xman", resourceCulture);
            }
        }
        
        internal static string Aurora_SideportChanger_none {
            get {
                return ResourceManager.GetString("Aurora.SideportChanger_none", resourceCulture);
            }
        }
        
        internal static string Aurora_SideportChangerBeamSplitter_0_100 {
            get {
                return ResourceManager.GetString("Aurora.SideportChangerBeamSplitter 0/100", resourceCulture);
            }
        }
        
        internal static string Aurora_SideportChangerBeamSplitter_100_0 {
            get {
                return ResourceManager.GetString("Aurora.SideportChangerBeamSplitter 100/0", resourceCulture);
            }
        }
        
        internal static string Aurora_SideportChangerBeamSplitter_50_50 {
            get {
                return ResourceManager.GetString("Aurora.SideportChangerBeamSplitter 50/50", resourceCulture);
            }
        }
        
        internal static string Aurora_SideportChangerBeamSplitter_Dichroic {
            get {
                return ResourceManager.GetString("Aurora.SideportChangerBeamSplitter Dichroic", resourceCulture);
            }
        }
        
        internal static string Aurora_Stand {
            get {
                return ResourceManager.GetString("Aurora.Stand", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_Fieldstop_man {
            get {
                return ResourceManager.GetString("Aurora.TL_Fieldstop_man", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_Fieldstop_none {
            get {
                return ResourceManager.GetString("Aurora.TL_Fieldstop_none", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_HalogenLamp {
            get {
                return ResourceManager.GetString("Aurora.TL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_LampMirror_man {
            get {
                return ResourceManager.GetString("Aurora.TL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_LampMirror_mot {
            get {
                return ResourceManager.GetString("Aurora.TL_LampMirror_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_Shutter_mot {
            get {
                return ResourceManager.GetString("Aurora.TL_Shutter_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_Shutter_none {
            get {
                return ResourceManager.GetString("Aurora.TL_Shutter_none", resourceCulture);
            }
        }
        
        internal static string Aurora_TL_UniblitzShutter_mot {
            get {
                return ResourceManager.GetString("Aurora.TL_UniblitzShutter_mot", resourceCulture);
            }
        }
        
        internal static string Aurora_TransmittedLight {
            get {
                return ResourceManager.GetString("Aurora.TransmittedLight", resourceCulture);
            }
        }
        
        internal static string Aurora_Tube_man {
            get {
                return ResourceManager.GetString("Aurora.Tube_man", resourceCulture);
            }
        }
        
        internal static string Aurora_VisCamChanger_man {
            get {
                return ResourceManager.GetString("Aurora.VisCamChanger_man", resourceCulture);
            }
        }
        
        internal static string Aurora_ZoomTube_man {
            get {
                return ResourceManager.GetString("Aurora.ZoomTube_man", resourceCulture);
            }
        }
        
        internal static string Aurora_ZoomTubeZoom_man {
            get {
                return ResourceManager.GetString("Aurora.ZoomTubeZoom_man", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9010_000 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9010-000", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9010_000_1 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9010-000-1", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9010_000_2 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9010-000-2", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9010_000_3 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9010-000-3", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9020_000 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9020-000", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9020_000_1 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9020-000-1", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9020_000_2 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9020-000-2", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9030_000 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9030-000", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9030_000_1 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9030-000-1", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9030_000_2 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9030-000-2", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9040_000 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9040-000", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9040_000_1 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9040-000-1", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9040_000_2 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9040-000-2", resourceCulture);
            }
        }
        
        internal static string AuroxFilter_423639_9040_000_3 {
            get {
                return ResourceManager.GetString("AuroxFilter.423639-9040-000-3", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_2xGridChanger_mot {
            get {
                return ResourceManager.GetString("AuroxSD62.2xGridChanger_mot", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_3xFilterChanger_mot {
            get {
                return ResourceManager.GetString("AuroxSD62.3xFilterChanger_mot", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_CalibrationOnOffChanger_mot {
            get {
                return ResourceManager.GetString("AuroxSD62.CalibrationOnOffChanger_mot", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_Device {
            get {
                return ResourceManager.GetString("AuroxSD62.Device", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_Grid1 {
            get {
                return ResourceManager.GetString("AuroxSD62.Grid1", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_Grid2 {
            get {
                return ResourceManager.GetString("AuroxSD62.Grid2", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_LEDOnOffChanger_mot {
            get {
                return ResourceManager.GetString("AuroxSD62.LEDOnOffChanger_mot", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_none {
            get {
                return ResourceManager.GetString("AuroxSD62.none", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_OnOffChanger_mot {
            get {
                return ResourceManager.GetString("AuroxSD62.OnOffChanger_mot", resourceCulture);
            }
        }
        
        internal static string AuroxSD62_Shutter_mot {
            get {
                return ResourceManager.GetString("AuroxSD62.Shutter_mot", resourceCulture);
            }
        }
        
        internal static string AxioLabA1_Stand {
            get {
                return ResourceManager.GetString("AxioLabA1.Stand", resourceCulture);
            }
        }
        
        internal static string AxioObserverA1_Stand {
            get {
                return ResourceManager.GetString("AxioObserverA1.Stand", resourceCulture);
            }
        }
        
        internal static string Axioplan2_Stand {
            get {
                return ResourceManager.GetString("Axioplan2.Stand", resourceCulture);
            }
        }
        
        internal static string AxioScope_Focus_mot {
            get {
                return ResourceManager.GetString("AxioScope.Focus_mot", resourceCulture);
            }
        }
        
        internal static string AxioScope_Nosepiece_6xman {
            get {
                return ResourceManager.GetString("AxioScope.Nosepiece_6xman", resourceCulture);
            }
        }
        
        internal static string AxioScope_Nosepiece_none {
            get {
                return ResourceManager.GetString("AxioScope.Nosepiece_none", resourceCulture);
            }
        }
        
        internal static string AxioScope_ReflectorChanger_2xman {
            get {
                return ResourceManager.GetString("AxioScope.ReflectorChanger_2xman", resourceCulture);
            }
        }
        
        internal static string AxioScope_ReflectorChanger_4xman {
            get {
                return ResourceManager.GetString("AxioScope.ReflectorChanger_4xman", resourceCulture);
            }
        }
        
        internal static string AxioScope_ReflectorChanger_6xman {
            get {
                return ResourceManager.GetString("AxioScope.ReflectorChanger_6xman", resourceCulture);
            }
        }
        
        internal static string AxioScope_ReflectorChanger_none {
            get {
                return ResourceManager.GetString("AxioScope.ReflectorChanger_none", resourceCulture);
            }
        }
        
        internal static string AxioScope_Stand {
            get {
                return ResourceManager.GetString("AxioScope.Stand", resourceCulture);
            }
        }
        
        internal static string AxioScopeMotLSM_Stand {
            get {
                return ResourceManager.GetString("AxioScopeMotLSM.Stand", resourceCulture);
            }
        }
        
        internal static string Axioskop2_Stand {
            get {
                return ResourceManager.GetString("Axioskop2.Stand", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Baseport_3xman {
            get {
                return ResourceManager.GetString("Axiovert200.Baseport_3xman", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Baseport_3xmot {
            get {
                return ResourceManager.GetString("Axiovert200.Baseport_3xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Baseport_none {
            get {
                return ResourceManager.GetString("Axiovert200.Baseport_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_BaseportElement_Bino {
            get {
                return ResourceManager.GetString("Axiovert200.BaseportElement_Bino", resourceCulture);
            }
        }
        
        internal static string Axiovert200_BaseportElement_BP {
            get {
                return ResourceManager.GetString("Axiovert200.BaseportElement_BP", resourceCulture);
            }
        }
        
        internal static string Axiovert200_BaseportElement_FP {
            get {
                return ResourceManager.GetString("Axiovert200.BaseportElement_FP", resourceCulture);
            }
        }
        
        internal static string Axiovert200_BaseportElement_none {
            get {
                return ResourceManager.GetString("Axiovert200.BaseportElement_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Condenser_Aperture_mot {
            get {
                return ResourceManager.GetString("Axiovert200.Condenser_Aperture_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Condenser_mot {
            get {
                return ResourceManager.GetString("Axiovert200.Condenser_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Condenser_none {
            get {
                return ResourceManager.GetString("Axiovert200.Condenser_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_ExcitationFilterElement_none {
            get {
                return ResourceManager.GetString("Axiovert200.ExcitationFilterElement_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Focus_man {
            get {
                return ResourceManager.GetString("Axiovert200.Focus_man", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Focus_mot {
            get {
                return ResourceManager.GetString("Axiovert200.Focus_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_FotoTube_man {
            get {
                return ResourceManager.GetString("Axiovert200.FotoTube_man", resourceCulture);
            }
        }
        
        internal static string Axiovert200_MicroscopeManager {
            get {
                return ResourceManager.GetString("Axiovert200.MicroscopeManager", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Nosepiece_6xcod {
            get {
                return ResourceManager.GetString("Axiovert200.Nosepiece_6xcod", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Nosepiece_6xman {
            get {
                return ResourceManager.GetString("Axiovert200.Nosepiece_6xman", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Nosepiece_6xmot {
            get {
                return ResourceManager.GetString("Axiovert200.Nosepiece_6xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Nosepiece_none {
            get {
                return ResourceManager.GetString("Axiovert200.Nosepiece_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Optovar_3xcod {
            get {
                return ResourceManager.GetString("Axiovert200.Optovar_3xcod", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Optovar_3xman {
            get {
                return ResourceManager.GetString("Axiovert200.Optovar_3xman", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Optovar_3xmot {
            get {
                return ResourceManager.GetString("Axiovert200.Optovar_3xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Optovar_none {
            get {
                return ResourceManager.GetString("Axiovert200.Optovar_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_ReflectedLight {
            get {
                return ResourceManager.GetString("Axiovert200.ReflectedLight", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Reflector_none {
            get {
                return ResourceManager.GetString("Axiovert200.Reflector_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_ReflectorChanger_5xman {
            get {
                return ResourceManager.GetString("Axiovert200.ReflectorChanger_5xman", resourceCulture);
            }
        }
        
        internal static string Axiovert200_ReflectorChanger_5xmot {
            get {
                return ResourceManager.GetString("Axiovert200.ReflectorChanger_5xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_ExtFilterWheel_8xmot {
            get {
                return ResourceManager.GetString("Axiovert200.RL_ExtFilterWheel_8xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_ExtFilterWheel_none {
            get {
                return ResourceManager.GetString("Axiovert200.RL_ExtFilterWheel_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_HalogenLamp {
            get {
                return ResourceManager.GetString("Axiovert200.RL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_LampMirror_man {
            get {
                return ResourceManager.GetString("Axiovert200.RL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_LampMirror_mot {
            get {
                return ResourceManager.GetString("Axiovert200.RL_LampMirror_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_Rearport_2xmot {
            get {
                return ResourceManager.GetString("Axiovert200.RL_Rearport_2xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_Rearport_FL {
            get {
                return ResourceManager.GetString("Axiovert200.RL_Rearport_FL", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_Rearport_LSM {
            get {
                return ResourceManager.GetString("Axiovert200.RL_Rearport_LSM", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_Rearport_none {
            get {
                return ResourceManager.GetString("Axiovert200.RL_Rearport_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_Shutter_mot {
            get {
                return ResourceManager.GetString("Axiovert200.RL_Shutter_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_RL_Shutter_none {
            get {
                return ResourceManager.GetString("Axiovert200.RL_Shutter_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Sideport_3xman {
            get {
                return ResourceManager.GetString("Axiovert200.Sideport_3xman", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Sideport_3xmot {
            get {
                return ResourceManager.GetString("Axiovert200.Sideport_3xmot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Sideport_none {
            get {
                return ResourceManager.GetString("Axiovert200.Sideport_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_BP {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%BP", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_BPFCS {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%BPFCS", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_BPLSM {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%BPLSM", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_BPNDD {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%BPNDD", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_FCS {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%FCS", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_L {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%L", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_LSM {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%LSM", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_LUVIRin {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%LUVIRin", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_R {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%R", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_100_RTS {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_100%RTS", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_20_BP_80_L {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_20%BP_80%L", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_20_BP_80_R {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_20%BP_80%R", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_50_BP_50_L {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_50%BP_50%L", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_50_BP_50_R {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_50%BP_50%R", resourceCulture);
            }
        }
        
        internal static string Axiovert200_SideportElement_none {
            get {
                return ResourceManager.GetString("Axiovert200.SideportElement_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Stand {
            get {
                return ResourceManager.GetString("Axiovert200.Stand", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TL_ExtShutter_mot {
            get {
                return ResourceManager.GetString("Axiovert200.TL_ExtShutter_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TL_ExtShutter_none {
            get {
                return ResourceManager.GetString("Axiovert200.TL_ExtShutter_none", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TL_HalogenLamp {
            get {
                return ResourceManager.GetString("Axiovert200.TL_HalogenLamp", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TL_LampMirror_man {
            get {
                return ResourceManager.GetString("Axiovert200.TL_LampMirror_man", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TL_LampMirror_mot {
            get {
                return ResourceManager.GetString("Axiovert200.TL_LampMirror_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TL_Shutter_mot {
            get {
                return ResourceManager.GetString("Axiovert200.TL_Shutter_mot", resourceCulture);
            }
        }
        
        internal static string Axiovert200_TransmittedLight {
            get {
                return ResourceManager.GetString("Axiovert200.TransmittedLight", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tube_man {
            get {
                return ResourceManager.GetString("Axiovert200.Tube_man", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_1_0x {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens 1.0x", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_1_25x {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens 1.25x", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_1_6x {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens 1.6x", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_2_5x {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens 2.5x", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_LSM {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens LSM", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_LSMlive {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens LSMlive", resourceCulture);
            }
        }
        
        internal static string Axiovert200_Tubelens_none {
            get {
                return ResourceManager.GetString("Axiovert200.Tubelens none", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
