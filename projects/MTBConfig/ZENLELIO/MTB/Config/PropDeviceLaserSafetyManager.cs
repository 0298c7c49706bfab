/*
 * When the active configuration is saved, this code reads the stand's laser safety mode and CPLD
 * version over CAN. It turns them into changer positions for the Observation mode, using a table
 * chosen by stand family, and rewrites the SystemModes XML element with them. In simulation mode
 * it writes a fixed position set without touching the hardware. prepareSave fills the SystemModes
 * dictionary and then calls SaveSystemModeSettings, which serializes only that dictionary, so the
 * dictionary must be complete before the call. Unknown CPLD versions or safety mode values throw,
 * and the save is abandoned before any XML is rewritten.
 */
namespace ZENLELIO.MTB.Config {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml;
    using ZENLELIO.MTB.Api;
    using ZENLELIO.MTB.MicControl;
    using System.Linq.Expressions;

    public class PropDeviceLaserSafetyManager : PropDeviceLasermodul {

        /// <summary>
        /// These names are written as the MtbId attribute of each ChangerPosition element, so they
        /// must match the changer identifiers used elsewhere in the configuration.
        /// </summary>
        private const string Rearport = "MTBRLRearportChanger";
        private const string Sideport = "MTBSideportChanger";
        private const string Reflector = "MTBReflectorChanger";
        private const string Baseport = "MTBBaseportChanger";
        private const string Tube = "MTBLSMTubeChanger";
        private const string ElyraXCiteMirror = "MTBLSMElyraXCiteMirror";
        /// <summary>
        /// Shared between prepareSave and SaveSystemModeSettings; in the code here only the
        /// Observation key is ever added, at most once per save.
        /// </summary>
        private readonly Dictionary<MTBRTLaserSafetyMode, Dictionary<string, int>> SystemModes = new Dictionary<MTBRTLaserSafetyMode, Dictionary<string, int>>();
        private System.ComponentModel.IContainer components;

        public PropDeviceLaserSafetyManager() {
            this.InitializeComponent();
        }

        public PropDeviceLaserSafetyManager(System.Windows.Forms.TreeNode configTreeNode, System.Xml.XmlNode configurationXmlNode, System.Xml.XPath.XPathNavigator componentsXmlNode, System.Xml.XmlNode userComponentsXmlNode, IMTBConfiguration MTBConfiguration)
            : base(configTreeNode, configurationXmlNode, componentsXmlNode, userComponentsXmlNode, MTBConfiguration) {
            this.InitializeComponent();
        }

        /// <summary>
        /// The base class saves first; this override then regenerates the SystemModes element of
        /// the laser module's configuration node.
        /// </summary>
        public override void prepareSave() {
            base.prepareSave();

            var configurationXmlNode = this.configurationXmlNode;

            var doc = configurationXmlNode.OwnerDocument;

            // Takes the first ActiveConfiguration element anywhere in the document, so the
            // document is expected to contain one.
            var activeConfig = doc.SelectSingleNode("//ActiveConfiguration");

            var config = this.configurationXmlNode.SelectSingleNode("../.."); // parent concrete config
            // Only the configuration named as active is regenerated; inactive configurations keep
            // their stored SystemModes unchanged and no CAN traffic happens for them.
            if (activeConfig.InnerText != config.Attributes["Name"].InnerText) {
                return;
            }

            // Finds the sibling Device whose Name ends in ".Stand": for "Aurora.Stand" (length
            // 12), substring starts at position 12-5=7 in XPath's 1-based indexing, giving
            // ".Stand".
            var device = this.configurationXmlNode.SelectSingleNode("../Device[substring(@Name,string-length(@Name)-5)='.Stand']");

            // Cleared on every save because Dictionary.Add throws on a duplicate key, and the same
            // instance is reused across repeated saves.
            this.SystemModes.Clear();

            // The comparison ignores case, so "True" and "TRUE" also select simulation.
            if (device.SelectSingleNode("SimulationMode").InnerText.ToLower() == "true") {
                var simulatorSafetyValues = new Dictionary<string, int> { { Sideport, 2 }, { Rearport, 1 }, { Baseport, 3 } };
                this.SystemModes.Add(MTBRTLaserSafetyMode.Observation, simulatorSafetyValues);
                this.SaveSystemModeSettings();
                return;
            }

            // GetPort supplies both the CAN port and, through the out parameter, the device type
            // the controller needs.
            var canCache = new MTBConfigCanServerCache();
            short deviceType;
            var standController = new MTBConfigIOCAN29(canCache.GetPort(device, out deviceType), deviceType);
            int safetyMode;
            var bytes = standController.SendRead(0x2d, 0x18, 0x54, 0x02, new byte[1], 1000, 5);
            // Takes the long decoded from the reply starting at offset 1, shifts it right 16 bits
            // and keeps the low 4 bits, so safetyMode is 0 to 15; for example 0x00030000 gives 3.
            safetyMode = (int)(MTBTool.ConvertCan29Long(bytes, 1) >> 16) & 0x0f;

            int cpldVersion;
            bytes = standController.SendRead(0x2d, 0x18, 0x54, 0x71, new byte[1], 1000, 2);
            // Only the low byte of the short at reply offset 0 is kept, so cpldVersion is 0 to
            // 255; only the Observer path uses it.
            cpldVersion = MTBTool.ConvertCan29Short(bytes, 0) & 0xff;


            // A stand name not listed here adds nothing, leaving SystemModes empty, so
            // SaveSystemModeSettings writes an empty SystemModes element.
            switch (device.Attributes["Name"].InnerText) {
                case "ImagerZ2.Stand":
                case "ImagerM2.Stand":
                case "ImagerZ2Vario.Stand":
                case "ImagerA2Vario.Stand":
                    this.SystemModes.Add(MTBRTLaserSafetyMode.Observation, this.SetImagerSafetyValues(cpldVersion, safetyMode));
                    break;
                case "Aurora.Stand":
                    this.SystemModes.Add(MTBRTLaserSafetyMode.Observation, this.SetExaminerSafetyValues(cpldVersion, safetyMode));
                    break;
                case "AquilaZ.Stand":
                case "AquilaD.Stand":
                    this.SystemModes.Add(MTBRTLaserSafetyMode.Observation, this.SetObserverSafetyValues(cpldVersion, safetyMode));
                    break;
            }

            this.SaveSystemModeSettings();
        }

        /// <summary>
        /// The CPLD version selects the mode table: 109, 112, 114 and 122 use the LSM table, 134
        /// uses the Elyra table, and any other version throws NotImplementedException, which aborts
        /// prepareSave.
        /// </summary>
        private Dictionary<string, int> SetObserverSafetyValues(int cpldVersion, int safetyMode) {
            var modeDefinition = new Dictionary<string, int>();
            switch (cpldVersion) {
                case 0x6d: //cpldVersion 109
                case 112:
                case 0x72: //cpldVersion 114
                case 0x7a: //cpldVersion 122
                    this.SetObserverSafetyValuesLsm(safetyMode, modeDefinition);
                    break;
                case 0x86: //cpldVersion 134
                    this.SetObserverSafetyValuesElyra(safetyMode, modeDefinition);
                    break;
                default:
                    throw new NotImplementedException("cpldVersion: " + cpldVersion);
            }
            return modeDefinition;
        }

        /// <summary>
        /// All three palm modes yield the same two positions, while Off adds nothing, so the Mode
        /// element is then written without ChangerPosition children; values 4 to 15 throw.
        /// </summary>
        private void SetObserverSafetyValuesElyra(int safetyMode, Dictionary<string, int> modeDefinition) {
            switch ((ObserverPalmSafetyModes)safetyMode) {
                case ObserverPalmSafetyModes.Palm1:
                    modeDefinition.Add(Baseport, 1);
                    modeDefinition.Add(ElyraXCiteMirror, 3);
                    break;
                case ObserverPalmSafetyModes.Palm2:
                    modeDefinition.Add(Baseport, 1);
                    modeDefinition.Add(ElyraXCiteMirror, 3);
                    break;
                case ObserverPalmSafetyModes.Palm3:
                    modeDefinition.Add(Baseport, 1);
                    modeDefinition.Add(ElyraXCiteMirror, 3);
                    break;
                case ObserverPalmSafetyModes.Off:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("safetyMode");
            }
        }

        /// <summary>
        /// safetyMode is cast straight to the enum, so its implicit numbering 0 to 8 is the stand's
        /// encoding; for example 3 is Baseport, giving Sideport 3, Baseport 1 and Reflector 6;
        /// values 9 to 15 throw.
        /// </summary>
        private void SetObserverSafetyValuesLsm(int safetyMode, Dictionary<string, int> modeDefinition) {
            switch ((ObserverLsmSafetyModes)safetyMode) {
                case ObserverLsmSafetyModes.Sideport:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Baseport, 1);
                    modeDefinition.Add(Reflector, 6);
                    break;
                case ObserverLsmSafetyModes.SideportRearport:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Baseport, 1);
                    break;
                case ObserverLsmSafetyModes.Baseport:
                    modeDefinition.Add(Sideport, 3);
                    modeDefinition.Add(Baseport, 1);
                    modeDefinition.Add(Reflector, 6);
                    break;
                case ObserverLsmSafetyModes.Rearport:
                    modeDefinition.Add(Sideport, 3);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Baseport, 1);
                    break;
                case ObserverLsmSafetyModes.SideportBaseport:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Baseport, 1);
                    break;
                case ObserverLsmSafetyModes.GeizRearport:
                    modeDefinition.Add(Sideport, 1);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Baseport, 1);
                    break;
                case ObserverLsmSafetyModes.RearportNdd:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Baseport, 1);
                    break;
                case ObserverLsmSafetyModes.SideportRearportNdd:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Baseport, 1);
                    break;
                case ObserverLsmSafetyModes.Off:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("safetyMode");
            }
        }

        /// <summary>
        /// cpldVersion is not consulted here; the mode alone decides, and the Ndd variants give the
        /// same positions as their plain counterparts; values 5 to 15 throw.
        /// </summary>
        private Dictionary<string, int> SetExaminerSafetyValues(int cpldVersion, int safetyMode) {
            var modeDefinition = new Dictionary<string, int>();
            switch ((ExaminerSafetyModes)safetyMode) {
                case ExaminerSafetyModes.LiMi:
                    modeDefinition.Add(Reflector, 1);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ExaminerSafetyModes.LiMiNdd:
                    modeDefinition.Add(Reflector, 1);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ExaminerSafetyModes.Rearport:
                    modeDefinition.Add(Rearport, 2);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ExaminerSafetyModes.RearportNdd:
                    modeDefinition.Add(Rearport, 2);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ExaminerSafetyModes.Off:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("safetyMode");
            }

            return modeDefinition;
        }

        /// <summary>
        /// This table has no Off entry: 0 means All, so every valid value 0 to 6 produces
        /// positions, and 7 to 15 throw; cpldVersion is not consulted.
        /// </summary>
        private Dictionary<string, int> SetImagerSafetyValues(int cpldVersion, int safetyMode) {
            var modeDefinition = new Dictionary<string, int>();
            switch ((ImagerSafetyModes)safetyMode) {
                case ImagerSafetyModes.All:
                    modeDefinition.Add(Sideport, 1);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ImagerSafetyModes.ReflectorSideport:
                    modeDefinition.Add(Sideport, 1);
                    modeDefinition.Add(Tube, 1);
                    modeDefinition.Add(Reflector, 6);
                    break;
                case ImagerSafetyModes.ReflectorSideportRearport:
                    modeDefinition.Add(Sideport, 1);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ImagerSafetyModes.ReflectorRearportDurchlicht:
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Tube, 1);
                    break;
                case ImagerSafetyModes.Reflector:
                    modeDefinition.Add(Tube, 1);
                    modeDefinition.Add(Reflector, 6);
                    break;
                case ImagerSafetyModes.ReflectorNdd:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Tube, 1);
                    modeDefinition.Add(Reflector, 6);
                    break;
                case ImagerSafetyModes.ReflectorRearportNdd:
                    modeDefinition.Add(Sideport, 2);
                    modeDefinition.Add(Rearport, 1);
                    modeDefinition.Add(Tube, 1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("safetyMode");
            }

            return modeDefinition;
        }

        /// <summary>
        /// Writes one Mode element per dictionary entry with Id set to the enum name, each holding
        /// ChangerPosition elements with MtbId and Position attributes, e.g. Mode Id="Observation"
        /// containing ChangerPosition MtbId="MTBSideportChanger" Position="2".
        /// </summary>
        private void SaveSystemModeSettings() {
            // Uses the first SystemModes descendant of the configuration node; the element must
            // already exist, because the cast yields null otherwise.
            var systemModesElement = this.configurationXmlNode.SelectSingleNode(".//SystemModes") as XmlElement;
            // XmlElement.RemoveAll drops both the child elements and the element's own attributes,
            // so earlier modes never accumulate across saves.
            systemModesElement.RemoveAll();

            foreach (KeyValuePair<MTBRTLaserSafetyMode, Dictionary<string, int>> pair in SystemModes) {
                // New nodes are created from the owner document because XmlNode.AppendChild
                // requires nodes belonging to the same document.
                XmlElement modeElement = configurationXmlNode.OwnerDocument.CreateElement("Mode");
                systemModesElement.AppendChild(modeElement);

                var idAttribute = configurationXmlNode.OwnerDocument.CreateAttribute("Id");
                idAttribute.InnerText = pair.Key.ToString();
                modeElement.Attributes.Append(idAttribute);

                foreach (var keyPair in pair.Value) {
                    var changerPositionElement = configurationXmlNode.OwnerDocument.CreateElement("ChangerPosition");
                    modeElement.AppendChild(changerPositionElement);

                    XmlAttribute systemComponentAttribute = configurationXmlNode.OwnerDocument.CreateAttribute("MtbId");
                    systemComponentAttribute.InnerText = keyPair.Key;
                    changerPositionElement.Attributes.Append(systemComponentAttribute);

                    XmlAttribute positonAttribute = configurationXmlNode.OwnerDocument.CreateAttribute("Position");
                    positonAttribute.InnerText = keyPair.Value.ToString();
                    changerPositionElement.Attributes.Append(positonAttribute);
                }
            }
        }

        #region Components

        /// <summary>
        /// Releases designer components only on explicit disposal, then lets the base control clean
        /// up its own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.Name = "PropDeviceLasermodulRGB";
            this.ResumeLayout(false);
        }

        #endregion

        #region SafetyModes

        /// <summary>
        /// The numeric values are the decoded 4-bit stand value, so inserting or reordering members
        /// changes which positions a stand mode maps to.
        /// </summary>
        private enum ObserverLsmSafetyModes {
            Off = 0,
            Sideport,
            SideportRearport,
            Baseport,
            Rearport,
            SideportBaseport,
            GeizRearport,
            RearportNdd,
            SideportRearportNdd
        }

        /// <summary>
        /// Values beyond Palm3 have no member and fall to the default branch of the Elyra mapping.
        /// </summary>
        private enum ObserverPalmSafetyModes {
            Off = 0,
            Palm1,
            Palm2,
            Palm3
        }

        /// <summary>
        /// The implicit numbering 0 to 4 is what the Examiner mapping matches against the value
        /// read from the stand.
        /// </summary>
        private enum ExaminerSafetyModes {
            Off = 0,
            LiMi,
            LiMiNdd,
            Rearport,
            RearportNdd
        }

        /// <summary>
        /// Numbers are explicit; unlike the other tables, 0 is a mode with positions rather than
        /// Off.
        /// </summary>
        private enum ImagerSafetyModes {
            All = 0,
            ReflectorSideport = 1,
            ReflectorSideportRearport = 2,
            ReflectorRearportDurchlicht = 3,
            Reflector = 4,
            ReflectorNdd = 5,
            ReflectorRearportNdd = 6
        }

        #endregion

    }
}
