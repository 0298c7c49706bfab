/*
 * Supplies localized display text as read-only static string properties, one property per resource
 * key. Every property performs a fresh lookup through the class's ResourceManager each time it is
 * read, passing the shared resourceCulture, and nothing is cached here. A change to
 * resourceCulture therefore affects the next read of every property at once. Keys fall into prefix
 * groups (Reflector, REO, REOEM, REOObjective, REOReflector, RLTLSwitch, Shutter, Stage). Each
 * property name is its key with every '.', '-' and '/' turned into '_'. The only precondition is
 * that ResourceManager and resourceCulture are usable whenever a property is read.
 */
namespace ZENLELIO.MTB.Config
{
    using System.CodeDom.Compiler;
    using System.Resources;

    internal partial class MTBComponentNames
    {
        /// <summary>
        /// The property name comes from the key "Reflector.489076-0000-000" by replacing the dot
        /// and both hyphens with underscores, which gives Reflector_489076_0000_000. The numeric
        /// segments are never parsed or compared here. They are only part of the key text, so all
        /// three segments must match the resource entry exactly.
        /// </summary>
        internal static string Reflector_489076_0000_000 => ResourceManager.GetString("Reflector.489076-0000-000", resourceCulture);

        /// <summary>
        /// This key shares its first segment with the previous key but differs in the middle one
        /// (8113 instead of 0000). Each full three-part key is therefore its own entry, and
        /// changing any single segment addresses a different resource.
        /// </summary>
        internal static string Reflector_489076_8113_000 => ResourceManager.GetString("Reflector.489076-8113-000", resourceCulture);

        internal static string Reflector_489077_0000_000 => ResourceManager.GetString("Reflector.489077-0000-000", resourceCulture);

        internal static string Reflector_489078_9000_000 => ResourceManager.GetString("Reflector.489078-9000-000", resourceCulture);

        internal static string Reflector_489078_9010_000 => ResourceManager.GetString("Reflector.489078-9010-000", resourceCulture);

        internal static string Reflector_489079_9000_000 => ResourceManager.GetString("Reflector.489079-9000-000", resourceCulture);

        internal static string Reflector_489079_9010_000 => ResourceManager.GetString("Reflector.489079-9010-000", resourceCulture);

        internal static string Reflector_489081_9010_000 => ResourceManager.GetString("Reflector.489081-9010-000", resourceCulture);

        internal static string Reflector_489084_0000_000 => ResourceManager.GetString("Reflector.489084-0000-000", resourceCulture);

        internal static string Reflector_489085_0000_000 => ResourceManager.GetString("Reflector.489085-0000-000", resourceCulture);

        internal static string Reflector_489086_0000_000 => ResourceManager.GetString("Reflector.489086-0000-000", resourceCulture);

        internal static string Reflector_489087_0000_000 => ResourceManager.GetString("Reflector.489087-0000-000", resourceCulture);

        /// <summary>
        /// This key follows the same three-segment shape as the other numbered Reflector keys. The
        /// code gives it no special handling, so whatever text it yields comes only from the
        /// resource data for that exact key.
        /// </summary>
        internal static string Reflector_999999_9999_999 => ResourceManager.GetString("Reflector.999999-9999-999", resourceCulture);

        /// <summary>
        /// "Reflector.new" and "Reflector.none" are word keys in the same group as the numbered
        /// ones. Only the dot is replaced, and the lowercase word is kept as written because the
        /// name mirrors the key's spelling and case.
        /// </summary>
        internal static string Reflector_new => ResourceManager.GetString("Reflector.new", resourceCulture);

        internal static string Reflector_none => ResourceManager.GetString("Reflector.none", resourceCulture);

        /// <summary>
        /// REO keys put a dot after the prefix, and any suffix such as _Analyzer, _Empty or _mot is
        /// already an underscore inside the key. For example, REO_AnalyzerIntermediateTube_Empty
        /// reads "REO.AnalyzerIntermediateTube_Empty", not "REO.AnalyzerIntermediateTube.Empty".
        /// The name alone cannot tell you which separator the key uses.
        /// </summary>
        internal static string REO_AnalyzerIntermediateTube => ResourceManager.GetString("REO.AnalyzerIntermediateTube", resourceCulture);

        internal static string REO_AnalyzerIntermediateTube_Analyzer => ResourceManager.GetString("REO.AnalyzerIntermediateTube_Analyzer", resourceCulture);

        internal static string REO_AnalyzerIntermediateTube_Empty => ResourceManager.GetString("REO.AnalyzerIntermediateTube_Empty", resourceCulture);

        internal static string REO_AnalyzerIntermediateTube_mot => ResourceManager.GetString("REO.AnalyzerIntermediateTube_mot", resourceCulture);

        internal static string REO_AnalyzerIntermediateTube_none => ResourceManager.GetString("REO.AnalyzerIntermediateTube_none", resourceCulture);

        /// <summary>
        /// REO_DiscoveryV12, REO_DiscoveryV20 and REO_DiscoveryV8 are three independent keys.
        /// Editing the resource value for one has no effect on the others or on the gateway entries
        /// that mention the same model further down.
        /// </summary>
        internal static string REO_DiscoveryV12 => ResourceManager.GetString("REO.DiscoveryV12", resourceCulture);

        internal static string REO_DiscoveryV20 => ResourceManager.GetString("REO.DiscoveryV20", resourceCulture);

        internal static string REO_DiscoveryV8 => ResourceManager.GetString("REO.DiscoveryV8", resourceCulture);

        internal static string REO_Doc => ResourceManager.GetString("REO.Doc", resourceCulture);

        /// <summary>
        /// "REO.Eyepiece_10" and "REO.Eyepiece_10x_20" are distinct keys. The underscore in
        /// "10x_20" is literal key text rather than a converted separator, so both names keep it
        /// unchanged.
        /// </summary>
        internal static string REO_Eyepiece_10 => ResourceManager.GetString("REO.Eyepiece_10", resourceCulture);

        internal static string REO_Eyepiece_10x_20 => ResourceManager.GetString("REO.Eyepiece_10x_20", resourceCulture);

        internal static string REO_Eyepiece_10x_21 => ResourceManager.GetString("REO.Eyepiece_10x_21", resourceCulture);

        internal static string REO_Eyepiece_10x_23 => ResourceManager.GetString("REO.Eyepiece_10x_23", resourceCulture);

        internal static string REO_Eyepiece_16 => ResourceManager.GetString("REO.Eyepiece_16", resourceCulture);

        internal static string REO_Eyepiece_16x_16 => ResourceManager.GetString("REO.Eyepiece_16x_16", resourceCulture);

        internal static string REO_Eyepiece_25x_10 => ResourceManager.GetString("REO.Eyepiece_25x_10", resourceCulture);

        /// <summary>
        /// The _man and _mot endings are literal parts of each key, so each Focus variant is its
        /// own entry. A caller choosing between them must read the matching property, because one
        /// key never falls back to the other.
        /// </summary>
        internal static string REO_Focus_man => ResourceManager.GetString("REO.Focus_man", resourceCulture);

        internal static string REO_Focus_mot => ResourceManager.GetString("REO.Focus_mot", resourceCulture);

        internal static string REO_FocusDevice_mot => ResourceManager.GetString("REO.FocusDevice_mot", resourceCulture);

        internal static string REO_FotoTube_man => ResourceManager.GetString("REO.FotoTube_man", resourceCulture);

        /// <summary>
        /// Gateway keys break the REO pattern: they have an underscore after REO and a dot before
        /// the final part, as in "REO_Gateway_DiscoveryV12.CMD". Building the key by the usual rule
        /// would give "REO.Gateway_DiscoveryV12_CMD", which is a different key. Because both
        /// strings flatten to the same property name, the two could not exist side by side as
        /// properties without renaming one.
        /// </summary>
        internal static string REO_Gateway_DiscoveryV12_CMD => ResourceManager.GetString("REO_Gateway_DiscoveryV12.CMD", resourceCulture);

        internal static string REO_Gateway_DiscoveryV12_EMS => ResourceManager.GetString("REO_Gateway_DiscoveryV12.EMS", resourceCulture);

        internal static string REO_Gateway_DiscoveryV12_EMS3 => ResourceManager.GetString("REO_Gateway_DiscoveryV12.EMS3", resourceCulture);

        /// <summary>
        /// This suffix is spelled "None" with a capital N, while other groups use lowercase "none"
        /// (REO.none, REOObjective.none, REOReflector.none). The lookup uses the key text exactly
        /// as written, so the two spellings are separate entries.
        /// </summary>
        internal static string REO_Gateway_DiscoveryV12_None => ResourceManager.GetString("REO_Gateway_DiscoveryV12.None", resourceCulture);

        internal static string REO_Gateway_DiscoveryV20_CMD => ResourceManager.GetString("REO_Gateway_DiscoveryV20.CMD", resourceCulture);

        internal static string REO_Gateway_DiscoveryV20_EMS => ResourceManager.GetString("REO_Gateway_DiscoveryV20.EMS", resourceCulture);

        internal static string REO_Gateway_DiscoveryV20_EMS3 => ResourceManager.GetString("REO_Gateway_DiscoveryV20.EMS3", resourceCulture);

        internal static string REO_Gateway_DiscoveryV20_None => ResourceManager.GetString("REO_Gateway_DiscoveryV20.None", resourceCulture);

        internal static string REO_Gateway_DiscoveryV8_CMD => ResourceManager.GetString("REO_Gateway_DiscoveryV8.CMD", resourceCulture);

        internal static string REO_Gateway_DiscoveryV8_EMS => ResourceManager.GetString("REO_Gateway_DiscoveryV8.EMS", resourceCulture);

        internal static string REO_Gateway_DiscoveryV8_EMS3 => ResourceManager.GetString("REO_Gateway_DiscoveryV8.EMS3", resourceCulture);

        internal static string REO_Gateway_DiscoveryV8_None => ResourceManager.GetString("REO_Gateway_DiscoveryV8.None", resourceCulture);

        /// <summary>
        /// This class has no CMD property for LumarV12 and only EMS and None for Stemi2000. Through
        /// these properties, callers can reach only the gateway and suffix pairs listed here.
        /// </summary>
        internal static string REO_Gateway_LumarV12_EMS => ResourceManager.GetString("REO_Gateway_LumarV12.EMS", resourceCulture);

        internal static string REO_Gateway_LumarV12_EMS3 => ResourceManager.GetString("REO_Gateway_LumarV12.EMS3", resourceCulture);

        internal static string REO_Gateway_LumarV12_None => ResourceManager.GetString("REO_Gateway_LumarV12.None", resourceCulture);

        internal static string REO_Gateway_Stemi2000_EMS => ResourceManager.GetString("REO_Gateway_Stemi2000.EMS", resourceCulture);

        internal static string REO_Gateway_Stemi2000_None => ResourceManager.GetString("REO_Gateway_Stemi2000.None", resourceCulture);

        /// <summary>
        /// In "1TV" and "2TV" the digit and letters are one literal piece of key text. The _man and
        /// _mot endings then pick the variant, so 1TV has both a man and a mot entry and 2TV has
        /// only man.
        /// </summary>
        internal static string REO_IntermediateTube_1TV_man => ResourceManager.GetString("REO.IntermediateTube_1TV_man", resourceCulture);

        internal static string REO_IntermediateTube_1TV_mot => ResourceManager.GetString("REO.IntermediateTube_1TV_mot", resourceCulture);

        internal static string REO_IntermediateTube_2TV_man => ResourceManager.GetString("REO.IntermediateTube_2TV_man", resourceCulture);

        internal static string REO_IntermediateTube_none => ResourceManager.GetString("REO.IntermediateTube_none", resourceCulture);

        internal static string REO_LampOther => ResourceManager.GetString("REO.LampOther", resourceCulture);

        internal static string REO_LumarOpticsDevice_mot => ResourceManager.GetString("REO.LumarOpticsDevice_mot", resourceCulture);

        internal static string REO_LumarV12 => ResourceManager.GetString("REO.LumarV12", resourceCulture);

        internal static string REO_MicroscopeManager => ResourceManager.GetString("REO.MicroscopeManager", resourceCulture);

        internal static string REO_none => ResourceManager.GetString("REO.none", resourceCulture);

        /// <summary>
        /// Nosepiece suffixes such as 1xman, 3xcod and 3xman are written without separators inside
        /// the key. The only converted character in each name is the dot after REO.
        /// </summary>
        internal static string REO_Nosepiece_1xman => ResourceManager.GetString("REO.Nosepiece_1xman", resourceCulture);

        internal static string REO_Nosepiece_3xcod => ResourceManager.GetString("REO.Nosepiece_3xcod", resourceCulture);

        internal static string REO_Nosepiece_3xman => ResourceManager.GetString("REO.Nosepiece_3xman", resourceCulture);

        internal static string REO_NosepieceDevice_3xcod => ResourceManager.GetString("REO.NosepieceDevice_3xcod", resourceCulture);

        /// <summary>
        /// "REO.NosepieceDeviceSDoc_3xcod" and "REO.NosepieceSDoc_3xcod" differ only by the word
        /// Device. They are separate entries, and swapping the two properties at a call site would
        /// show the other item's text.
        /// </summary>
        internal static string REO_NosepieceDeviceSDoc_3xcod => ResourceManager.GetString("REO.NosepieceDeviceSDoc_3xcod", resourceCulture);

        internal static string REO_NosepieceLumar_1xman => ResourceManager.GetString("REO.NosepieceLumar_1xman", resourceCulture);

        internal static string REO_NosepieceLumarM_1xman => ResourceManager.GetString("REO.NosepieceLumarM_1xman", resourceCulture);

        internal static string REO_NosepieceM_1xman => ResourceManager.GetString("REO.NosepieceM_1xman", resourceCulture);

        internal static string REO_NosepieceM_3xman => ResourceManager.GetString("REO.NosepieceM_3xman", resourceCulture);

        internal static string REO_NosepieceSDoc => ResourceManager.GetString("REO.NosepieceSDoc", resourceCulture);

        internal static string REO_NosepieceSDoc_3xcod => ResourceManager.GetString("REO.NosepieceSDoc_3xcod", resourceCulture);

        internal static string REO_NosepieceStemi_1xman => ResourceManager.GetString("REO.NosepieceStemi_1xman", resourceCulture);

        internal static string REO_OpticsDevice_mot => ResourceManager.GetString("REO.OpticsDevice_mot", resourceCulture);

        internal static string REO_PhotoIntermediateTube => ResourceManager.GetString("REO.PhotoIntermediateTube", resourceCulture);

        /// <summary>
        /// The key contains a slash, "REO.PhotoIntermediateTubeBeamSplitter_0/100", and the slash
        /// becomes an underscore in the name. The 0_100 and 100_0 properties differ only in the
        /// order of the two numbers, so mixing them up displays the opposite entry.
        /// </summary>
        internal static string REO_PhotoIntermediateTubeBeamSplitter_0_100 => ResourceManager.GetString("REO.PhotoIntermediateTubeBeamSplitter_0/100", resourceCulture);

        internal static string REO_PhotoIntermediateTubeBeamSplitter_100_0 => ResourceManager.GetString("REO.PhotoIntermediateTubeBeamSplitter_100/0", resourceCulture);

        internal static string REO_ReflectorChanger_4xmot => ResourceManager.GetString("REO.ReflectorChanger_4xmot", resourceCulture);

        /// <summary>
        /// RL_ and TL_ keys come in mirrored pairs, such as RL_CL6000Device and TL_CL6000Device.
        /// Each side is read through its own key, so a change to one side's resource text never
        /// carries over to the other.
        /// </summary>
        internal static string REO_RL_CL6000Device => ResourceManager.GetString("REO.RL_CL6000Device", resourceCulture);

        internal static string REO_RL_CL9000Device => ResourceManager.GetString("REO.RL_CL9000Device", resourceCulture);

        internal static string REO_RL_CL9000DeviceStandAlone => ResourceManager.GetString("REO.RL_CL9000DeviceStandAlone", resourceCulture);

        /// <summary>
        /// The "x" in CLx000 is literal key text, not a placeholder. It is looked up as written and
        /// is never filled in from other values.
        /// </summary>
        internal static string REO_RL_CLx000 => ResourceManager.GetString("REO.RL_CLx000", resourceCulture);

        internal static string REO_RL_KL2500LCD => ResourceManager.GetString("REO.RL_KL2500LCD", resourceCulture);

        /// <summary>
        /// The single key "REO.Shutter" is separate from the Shutter group keys further down
        /// ("Shutter.Closed", "Shutter.Open"). Those keys carry no REO prefix and are read through
        /// their own properties.
        /// </summary>
        internal static string REO_Shutter => ResourceManager.GetString("REO.Shutter", resourceCulture);

        internal static string REO_Stemi2000 => ResourceManager.GetString("REO.Stemi2000", resourceCulture);

        internal static string REO_StemiFotoTube_man => ResourceManager.GetString("REO.StemiFotoTube_man", resourceCulture);

        internal static string REO_Stereo => ResourceManager.GetString("REO.Stereo", resourceCulture);

        internal static string REO_SyCop => ResourceManager.GetString("REO.SyCop", resourceCulture);

        internal static string REO_TL_CL6000Device => ResourceManager.GetString("REO.TL_CL6000Device", resourceCulture);

        internal static string REO_TL_CL9000Device => ResourceManager.GetString("REO.TL_CL9000Device", resourceCulture);

        internal static string REO_TL_CL9000DeviceStandAlone => ResourceManager.GetString("REO.TL_CL9000DeviceStandAlone", resourceCulture);

        internal static string REO_TL_CLx000 => ResourceManager.GetString("REO.TL_CLx000", resourceCulture);

        internal static string REO_TL_KL2500LCD => ResourceManager.GetString("REO.TL_KL2500LCD", resourceCulture);

        internal static string REO_Tube_man => ResourceManager.GetString("REO.Tube_man", resourceCulture);

        internal static string REO_Tube125_man => ResourceManager.GetString("REO.Tube125_man", resourceCulture);

        internal static string REO_VisCamChanger_man => ResourceManager.GetString("REO.VisCamChanger_man", resourceCulture);

        /// <summary>
        /// Zoom keys already contain underscores between their digits, as in "REO.Zoom_man_0_65".
        /// Only the dot after REO is converted in these names. REOObjective keys such as
        /// "1.5x435200" instead hold a real dot that becomes an underscore. Check the key string
        /// before assuming either form.
        /// </summary>
        internal static string REO_Zoom_man => ResourceManager.GetString("REO.Zoom_man", resourceCulture);

        internal static string REO_Zoom_man_0_65 => ResourceManager.GetString("REO.Zoom_man_0_65", resourceCulture);

        internal static string REO_Zoom_man_0_8 => ResourceManager.GetString("REO.Zoom_man_0_8", resourceCulture);

        internal static string REO_Zoom_man_1_0 => ResourceManager.GetString("REO.Zoom_man_1_0", resourceCulture);

        internal static string REO_Zoom_man_1_25 => ResourceManager.GetString("REO.Zoom_man_1_25", resourceCulture);

        internal static string REO_Zoom_man_1_6 => ResourceManager.GetString("REO.Zoom_man_1_6", resourceCulture);

        internal static string REO_Zoom_man_2_0 => ResourceManager.GetString("REO.Zoom_man_2_0", resourceCulture);

        internal static string REO_Zoom_man_2_5 => ResourceManager.GetString("REO.Zoom_man_2_5", resourceCulture);

        internal static string REO_Zoom_man_3_2 => ResourceManager.GetString("REO.Zoom_man_3_2", resourceCulture);

        internal static string REO_Zoom_man_4_0 => ResourceManager.GetString("REO.Zoom_man_4_0", resourceCulture);

        internal static string REO_Zoom_man_5_0 => ResourceManager.GetString("REO.Zoom_man_5_0", resourceCulture);

        internal static string REO_Zoom_man_6_3 => ResourceManager.GetString("REO.Zoom_man_6_3", resourceCulture);

        internal static string REO_Zoom_man_8_0 => ResourceManager.GetString("REO.Zoom_man_8_0", resourceCulture);

        /// <summary>
        /// "REO.Zoom_mot", "REO.ZoomCoupled_mot" and "REO.ZoomIllumination_mot" are three distinct
        /// keys. The motorized zoom text is not shared among them, so each must have its own
        /// resource value.
        /// </summary>
        internal static string REO_Zoom_mot => ResourceManager.GetString("REO.Zoom_mot", resourceCulture);

        internal static string REO_ZoomCoupled_mot => ResourceManager.GetString("REO.ZoomCoupled_mot", resourceCulture);

        internal static string REO_ZoomIllumination_mot => ResourceManager.GetString("REO.ZoomIllumination_mot", resourceCulture);

        internal static string REO_ZoomStemi_man => ResourceManager.GetString("REO.ZoomStemi_man", resourceCulture);

        internal static string REO_ZoomV8_man => ResourceManager.GetString("REO.ZoomV8_man", resourceCulture);

        /// <summary>
        /// The REOEM prefix is a group of its own, separate from REO, and holds only the Lamps and
        /// none keys. A lookup such as "REO.Lamps" would not reach this entry.
        /// </summary>
        internal static string REOEM_Lamps => ResourceManager.GetString("REOEM.Lamps", resourceCulture);

        internal static string REOEM_none => ResourceManager.GetString("REOEM.none", resourceCulture);

        /// <summary>
        /// These two objective keys begin with a six-zero segment, unlike the 435xxx and 455xxx
        /// keys below. They are handled exactly like the rest: the hyphens become underscores and
        /// the digits are used only as key text.
        /// </summary>
        internal static string REOObjective_000000_1096_714 => ResourceManager.GetString("REOObjective.000000-1096-714", resourceCulture);

        internal static string REOObjective_000000_1098_424 => ResourceManager.GetString("REOObjective.000000-1098-424", resourceCulture);

        /// <summary>
        /// "REOObjective.1.5x435200-0000-000" holds two dots and two hyphens, and all four become
        /// underscores, which gives REOObjective_1_5x435200_0000_000. It is a separate entry from
        /// REOObjective_435200_0000_000 further down, which has no "1.5x" in its key.
        /// </summary>
        internal static string REOObjective_1_5x435200_0000_000 => ResourceManager.GetString("REOObjective.1.5x435200-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435202_0000_000 => ResourceManager.GetString("REOObjective.1.5x435202-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435203_0000_000 => ResourceManager.GetString("REOObjective.1.5x435203-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435214_0000_000 => ResourceManager.GetString("REOObjective.1.5x435214-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435215_0000_000 => ResourceManager.GetString("REOObjective.1.5x435215-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435216_0000_000 => ResourceManager.GetString("REOObjective.1.5x435216-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435217_0000_000 => ResourceManager.GetString("REOObjective.1.5x435217-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435220_0000_000 => ResourceManager.GetString("REOObjective.1.5x435220-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435224_0000_000 => ResourceManager.GetString("REOObjective.1.5x435224-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435226_0000_000 => ResourceManager.GetString("REOObjective.1.5x435226-0000-000", resourceCulture);

        internal static string REOObjective_1_5x435228_0000_000 => ResourceManager.GetString("REOObjective.1.5x435228-0000-000", resourceCulture);

        internal static string REOObjective_435200_0000_000 => ResourceManager.GetString("REOObjective.435200-0000-000", resourceCulture);

        internal static string REOObjective_435202_0000_000 => ResourceManager.GetString("REOObjective.435202-0000-000", resourceCulture);

        /// <summary>
        /// The "OS" ending is attached directly to the last segment in the key ("-000OS"), so the
        /// name ends "_000OS" with no separator. It is independent of the plain
        /// "REOObjective.435202-0000-000" entry just above.
        /// </summary>
        internal static string REOObjective_435202_0000_000OS => ResourceManager.GetString("REOObjective.435202-0000-000OS", resourceCulture);

        internal static string REOObjective_435203_0000_000 => ResourceManager.GetString("REOObjective.435203-0000-000", resourceCulture);

        internal static string REOObjective_435203_0000_000OS => ResourceManager.GetString("REOObjective.435203-0000-000OS", resourceCulture);

        internal static string REOObjective_435206_0000_000 => ResourceManager.GetString("REOObjective.435206-0000-000", resourceCulture);

        internal static string REOObjective_435214_0000_000 => ResourceManager.GetString("REOObjective.435214-0000-000", resourceCulture);

        internal static string REOObjective_435215_0000_000 => ResourceManager.GetString("REOObjective.435215-0000-000", resourceCulture);

        internal static string REOObjective_435216_0000_000 => ResourceManager.GetString("REOObjective.435216-0000-000", resourceCulture);

        internal static string REOObjective_435217_0000_000 => ResourceManager.GetString("REOObjective.435217-0000-000", resourceCulture);

        internal static string REOObjective_435219_0000_000 => ResourceManager.GetString("REOObjective.435219-0000-000", resourceCulture);

        internal static string REOObjective_435220_0000_000 => ResourceManager.GetString("REOObjective.435220-0000-000", resourceCulture);

        internal static string REOObjective_435224_0000_000 => ResourceManager.GetString("REOObjective.435224-0000-000", resourceCulture);

        internal static string REOObjective_435225_0000_000 => ResourceManager.GetString("REOObjective.435225-0000-000", resourceCulture);

        internal static string REOObjective_435226_0000_000 => ResourceManager.GetString("REOObjective.435226-0000-000", resourceCulture);

        internal static string REOObjective_435226_0000_000OS => ResourceManager.GetString("REOObjective.435226-0000-000OS", resourceCulture);

        internal static string REOObjective_435227_0000_000 => ResourceManager.GetString("REOObjective.435227-0000-000", resourceCulture);

        internal static string REOObjective_435228_0000_000 => ResourceManager.GetString("REOObjective.435228-0000-000", resourceCulture);

        internal static string REOObjective_435250_0000_000 => ResourceManager.GetString("REOObjective.435250-0000-000", resourceCulture);

        internal static string REOObjective_455025_0000_000 => ResourceManager.GetString("REOObjective.455025-0000-000", resourceCulture);

        internal static string REOObjective_455026_0000_000 => ResourceManager.GetString("REOObjective.455026-0000-000", resourceCulture);

        internal static string REOObjective_455027_0000_000 => ResourceManager.GetString("REOObjective.455027-0000-000", resourceCulture);

        internal static string REOObjective_455028_0000_000 => ResourceManager.GetString("REOObjective.455028-0000-000", resourceCulture);

        /// <summary>
        /// Each prefix group has its own "none" key, so REOObjective_none, REOReflector_none,
        /// REO_none, REOEM_none and Reflector_none can each carry different text.
        /// </summary>
        internal static string REOObjective_none => ResourceManager.GetString("REOObjective.none", resourceCulture);

        /// <summary>
        /// REOReflector and Reflector are separate prefixes with separate key sets. A number that
        /// appears under one prefix is never looked up under the other.
        /// </summary>
        internal static string REOReflector_485000_0000_000 => ResourceManager.GetString("REOReflector.485000-0000-000", resourceCulture);

        internal static string REOReflector_485001_0000_000 => ResourceManager.GetString("REOReflector.485001-0000-000", resourceCulture);

        internal static string REOReflector_485005_0000_000 => ResourceManager.GetString("REOReflector.485005-0000-000", resourceCulture);

        internal static string REOReflector_485009_0000_000 => ResourceManager.GetString("REOReflector.485009-0000-000", resourceCulture);

        internal static string REOReflector_485010_0000_000 => ResourceManager.GetString("REOReflector.485010-0000-000", resourceCulture);

        internal static string REOReflector_485013_0000_000 => ResourceManager.GetString("REOReflector.485013-0000-000", resourceCulture);

        internal static string REOReflector_485014_0000_000 => ResourceManager.GetString("REOReflector.485014-0000-000", resourceCulture);

        internal static string REOReflector_485015_0000_000 => ResourceManager.GetString("REOReflector.485015-0000-000", resourceCulture);

        internal static string REOReflector_485020_0000_000 => ResourceManager.GetString("REOReflector.485020-0000-000", resourceCulture);

        internal static string REOReflector_485026_0000_000 => ResourceManager.GetString("REOReflector.485026-0000-000", resourceCulture);

        internal static string REOReflector_485031_0000_000 => ResourceManager.GetString("REOReflector.485031-0000-000", resourceCulture);

        internal static string REOReflector_485032_0000_000 => ResourceManager.GetString("REOReflector.485032-0000-000", resourceCulture);

        internal static string REOReflector_485034_0000_000 => ResourceManager.GetString("REOReflector.485034-0000-000", resourceCulture);

        internal static string REOReflector_485037_0000_000 => ResourceManager.GetString("REOReflector.485037-0000-000", resourceCulture);

        internal static string REOReflector_485038_0000_000 => ResourceManager.GetString("REOReflector.485038-0000-000", resourceCulture);

        internal static string REOReflector_485043_0000_000 => ResourceManager.GetString("REOReflector.485043-0000-000", resourceCulture);

        internal static string REOReflector_485045_0000_000 => ResourceManager.GetString("REOReflector.485045-0000-000", resourceCulture);

        internal static string REOReflector_485046_0000_000 => ResourceManager.GetString("REOReflector.485046-0000-000", resourceCulture);

        internal static string REOReflector_485047_0000_000 => ResourceManager.GetString("REOReflector.485047-0000-000", resourceCulture);

        internal static string REOReflector_485049_0000_000 => ResourceManager.GetString("REOReflector.485049-0000-000", resourceCulture);

        internal static string REOReflector_485050_0000_000 => ResourceManager.GetString("REOReflector.485050-0000-000", resourceCulture);

        internal static string REOReflector_486020_0000_000 => ResourceManager.GetString("REOReflector.486020-0000-000", resourceCulture);

        internal static string REOReflector_486038_0000_000 => ResourceManager.GetString("REOReflector.486038-0000-000", resourceCulture);

        internal static string REOReflector_486043_0000_000 => ResourceManager.GetString("REOReflector.486043-0000-000", resourceCulture);

        internal static string REOReflector_486046_0000_000 => ResourceManager.GetString("REOReflector.486046-0000-000", resourceCulture);

        internal static string REOReflector_486047_0000_000 => ResourceManager.GetString("REOReflector.486047-0000-000", resourceCulture);

        /// <summary>
        /// Both the slash and the hyphen in "REOReflector.AL/DL-HF" become underscores, which gives
        /// REOReflector_AL_DL_HF. That name would equally fit a key written with only underscores,
        /// so always read the string, not the name, to find the key.
        /// </summary>
        internal static string REOReflector_AL_DL_HF => ResourceManager.GetString("REOReflector.AL/DL-HF", resourceCulture);

        /// <summary>
        /// Free10 appears right after Free1 because the listing runs by text, not by number. There
        /// is no indexed access: each FreeN slot is its own named key, so adding another slot needs
        /// both a new property and a matching resource entry.
        /// </summary>
        internal static string REOReflector_Free1 => ResourceManager.GetString("REOReflector.Free1", resourceCulture);

        internal static string REOReflector_Free10 => ResourceManager.GetString("REOReflector.Free10", resourceCulture);

        internal static string REOReflector_Free2 => ResourceManager.GetString("REOReflector.Free2", resourceCulture);

        internal static string REOReflector_Free3 => ResourceManager.GetString("REOReflector.Free3", resourceCulture);

        internal static string REOReflector_Free4 => ResourceManager.GetString("REOReflector.Free4", resourceCulture);

        internal static string REOReflector_Free5 => ResourceManager.GetString("REOReflector.Free5", resourceCulture);

        internal static string REOReflector_Free6 => ResourceManager.GetString("REOReflector.Free6", resourceCulture);

        internal static string REOReflector_Free7 => ResourceManager.GetString("REOReflector.Free7", resourceCulture);

        internal static string REOReflector_Free8 => ResourceManager.GetString("REOReflector.Free8", resourceCulture);

        internal static string REOReflector_Free9 => ResourceManager.GetString("REOReflector.Free9", resourceCulture);

        internal static string REOReflector_none => ResourceManager.GetString("REOReflector.none", resourceCulture);

        /// <summary>
        /// "RLTLSwitch.RL" and "RLTLSwitch.TL" give one text for each switch setting. Callers
        /// choose the property themselves, because this class takes no switch state as input.
        /// </summary>
        internal static string RLTLSwitch_RL => ResourceManager.GetString("RLTLSwitch.RL", resourceCulture);

        internal static string RLTLSwitch_TL => ResourceManager.GetString("RLTLSwitch.TL", resourceCulture);

        /// <summary>
        /// The Shutter keys are capitalized ("Shutter.Closed", "Shutter.Open") and must match the
        /// resource entries in that exact form.
        /// </summary>
        internal static string Shutter_Closed => ResourceManager.GetString("Shutter.Closed", resourceCulture);

        internal static string Shutter_Open => ResourceManager.GetString("Shutter.Open", resourceCulture);

        /// <summary>
        /// The Stage group has four keys. "Stage.ITKmotV3" and "Stage.ITKmotV3YAxis" are distinct
        /// entries, so the Y-axis text never falls back to the general V3 text.
        /// </summary>
        internal static string Stage_HandwheelSpeed => ResourceManager.GetString("Stage.HandwheelSpeed", resourceCulture);

        internal static string Stage_ITKmot => ResourceManager.GetString("Stage.ITKmot", resourceCulture);

        internal static string Stage_ITKmotV3 => ResourceManager.GetString("Stage.ITKmotV3", resourceCulture);

        internal static string Stage_ITKmotV3YAxis => ResourceManager.GetString("Stage.ITKmotV3YAxis", resourceCulture);
    }
}
