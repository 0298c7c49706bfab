/*
 * Keeps a process-wide registry of realtime I/O objects, keyed by RtId and read from XML nodes,
 * and registers them with the realtime controller's hardware tree. After Initialize and
 * AddRtIoObject, BuildHardwareTree adds interface boards first, then ports, DACs, switches, ADCs,
 * integrators, attenuators, detectors, scanners, detector groups and triggers, giving each a
 * per-category index and controller interface. Later categories find earlier ones by RtId, so the
 * order matters. A successful build writes start values and starts polling. When the last client
 * calls Uninitialize, polling stops, objects are detached and the registry is emptied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZENLELIO.MTB.Api;
using Interop.RTWrapperLib;
using Interop.RTServerLib;
using log4net;
using System.Reflection;
using System.Xml.Linq;
using System.Globalization;

namespace ZENLELIO.MTB.MicControl
{
    public partial class MTBRTCtrlRTWrapperManager : MarshalByRefObject, IMTBRTCtrlRTWrapperManager, IMTBRTGlobalSettings
    {
        /// <summary>
        /// Carries no data. BuildHardwareTree passes a new instance to HardwareBuildDoneEvent
        /// handlers only after a successful build, so receiving it is the whole signal.
        /// </summary>
        public class HardwareTreeBuildDoneEventArgs : EventArgs
        {
            public HardwareTreeBuildDoneEventArgs() { }
        }

        /// <summary>
        /// Common base for every realtime I/O object. It holds the RtId that keys the manager's
        /// registry, the controller Index that BuildRtHardwareTree assigns, the polling flag read
        /// from XML, and the gate that holds back ValueChanged while the object is used in a
        /// protocol. Subclasses extend InitFromXML by calling this version first and stopping when
        /// it returns false. They override LLPSetCommandKey to take part in set-value commands.
        /// </summary>
        [Serializable]
        public abstract class RtIoObject
        {
            #region const
            public const string InvalidRtId = "";
            /// <summary>
            /// Stored as 65535 in a uint, not as uint.MaxValue. AddedToHardwareTree compares Index
            /// against it, and the board lookup during the build tests against the same 65535, so
            /// both checks agree on what "not added" means.
            /// </summary>
            public const uint InvalidIndex = ushort.MaxValue;
            #endregion const

            #region private
            /// <summary>
            /// RtIoBaseObject declares its own logger, which hides this one for its subclasses. All
            /// other subclasses log through this logger.
            /// </summary>
            private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            /// <summary>
            /// Only InitFromXML writes this, and only UseInPolling exposes it. It is reset to false
            /// on every InitFromXML call that gets past the RtId checks, before UsePolling is read.
            /// </summary>
            bool m_UseInPolling = false;
            /// <summary>
            /// Cleared by the constructor and changed only by
            /// RTServerChannelOnUsedInProtocolChanged. It feeds LockValueChangedEvents.
            /// </summary>
            bool m_UsedInProtocol = false;
            #endregion private

            /// <summary>
            /// Starts with no RtId and no controller index. InitFromXML fills in the RtId, and the
            /// hardware tree build fills in the index.
            /// </summary>
            protected RtIoObject()
                : this(InvalidRtId, InvalidIndex)
            {
            }
            /// <summary>
            /// An object built this way has no controller index until the hardware tree build
            /// assigns one.
            /// </summary>
            protected RtIoObject(string rtId = MTBRTCtrlRTWrapperManager.RtIoObject.InvalidRtId, uint index = MTBRTCtrlRTWrapperManager.RtIoObject.InvalidIndex)
            {
                RtId = rtId;
                Index = index;
                m_UsedInProtocol = false;
            }

            #region public properties
            /// <summary>
            /// The manager's registry stores the object under the RtId it holds when AddRtIoObject
            /// runs. InitFromXML is the only other writer, so it must run before the object is
            /// added. Otherwise the dictionary key and the RtId no longer match.
            /// </summary>
            public string RtId
            {
                get;
                private set;
            }
            /// <summary>
            /// The public setter lets BuildRtHardwareTree write the controller index. Counting
            /// starts at 0 separately within each object category. Every controller call made by
            /// the object passes this value cast to int.
            /// </summary>
            public uint Index
            {
                get;
                set;
            }
            /// <summary>
            /// Index keeps InvalidIndex until the build assigns a controller index. After a failed
            /// add, this stays false.
            /// </summary>
            public bool AddedToHardwareTree
            {
                get
                {
                    return (Index != MTBRTCtrlRTWrapperManager.RtIoObject.InvalidIndex);
                }
            }
            /// <summary>
            /// True only when the XML gave UsePolling as text that Boolean.TryParse accepts as
            /// true, such as "true" or "True". Whitespace around the word is allowed.
            /// </summary>
            public bool UseInPolling
            {
                get
                {
                    return m_UseInPolling;
                }
            }
            public bool LockValueChangedEvents
            {
                get
                {
                    // Value events are held back while the object is used in a protocol, unless
                    // ThrowEventsDuringTriggeredExperiments is set.
                    return m_UsedInProtocol && !ThrowEventsDuringTriggeredExperiments;
                }
            }
            /// <summary>
            /// Defaults to false, so value events stop during protocol use unless a caller opts in
            /// by setting this.
            /// </summary>
            public bool ThrowEventsDuringTriggeredExperiments
            {
                get;
                set;
            }
            #endregion public properties

            #region public methods
            /// <summary>
            /// Returns false for a missing node or a missing or empty RtId. Subclasses read further
            /// required attributes directly, and a missing one throws NullReferenceException
            /// instead of returning false.
            /// </summary>
            public virtual bool InitFromXML(XmlNode node)
            {
                // Each failed check logs an error with the object's ToString prefix and returns
                // false. The null-node and attribute checks change no property. Only the later
                // RtId checks can leave a changed RtId behind.
                if (null == node)
                {
                    Log.Error(String.Concat(this, "InitFromXML(): invalid parameter. node == null!"));
                    return false;
                }
                // read required attributes
                if (null == node.Attributes)
                {
                    Log.Error(String.Concat(this, "InitFromXML(): no attributes found in node!"));
                    return false;
                }
                // A present but empty RtId attribute passes this test and is caught by the
                // emptiness check further down.
                if (null == node.Attributes["RtId"])
                {
                    Log.Error(String.Concat(this, "InitFromXML(): missing \"RtId\" attribute in node!"));
                    return false;
                }

                // RtId is overwritten before the emptiness check, so a failed init leaves the
                // empty value in place.
                RtId = node.Attributes["RtId"].InnerXml;
                if (String.IsNullOrEmpty(RtId))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): invalid \"RtId\" attribute in node!"));
                    return false;
                }

                // The reset makes a second InitFromXML call without UsePolling turn polling off
                // again, instead of keeping an earlier true.
                m_UseInPolling = false;
                if (null != node.Attributes["UsePolling"])
                {
                    // UsePolling is optional. A missing attribute or a value TryParse cannot read
                    // results in false.
                    Boolean.TryParse(node.Attributes["UsePolling"].InnerText, out m_UseInPolling);
                }
                return true;
            }
            /// <summary>
            /// Used as the prefix of every log line built with String.Concat(this, ...). For
            /// example, an object with RtId "Shutter1" logs as "[Shutter1] InitFromXML(): ...",
            /// with the trailing space separating prefix and message.
            /// </summary>
            public override string ToString()
            {
                if (!String.IsNullOrEmpty(RtId))
                    return "[" + RtId + "] ";

                // A null or empty RtId still produces a prefix, so log lines from objects that are
                // not yet initialized stay readable.
                return "[unknown] ";
            }
            #endregion public methods

            #region events
            /// <summary>
            /// Declared as a plain EventHandler, but the only place that raises it is
            /// OnValueChanged, which passes a ValueChangedEventArgs. Subscribers therefore cast the
            /// args to read NewValue and TimeStamp.
            /// </summary>
            public event EventHandler ValueChanged;
            #endregion events

            #region protected properties
            /// <summary>
            /// Types without their own key log an error and yield an empty key, which makes
            /// LLPSaveSetValueSubCmdToXML return null.
            /// </summary>
            protected virtual string LLPSetCommandKey { get { Log.Error(this + "LLPSetCommandKey(): LLP is not supported with this object type!"); return string.Empty; } }
            #endregion protected properties

            #region public callbacks
            /// <summary>
            /// Receives the used-in-protocol state. Passing true holds back ValueChanged until a
            /// later call passes false, unless ThrowEventsDuringTriggeredExperiments is set. Each
            /// call is logged at info level with the new state.
            /// </summary>
            public void RTServerChannelOnUsedInProtocolChanged(bool vbUsed)
            {
                Log.Info(String.Concat(this, "RTServerChannelOnUsedInProtocolChanged(\"", vbUsed.ToString(), "\"): is called."));
                m_UsedInProtocol = vbUsed;
            }
            #endregion public callbacks

            #region protected methods
            /// <summary>
            /// Writes the object type, RtId and controller index as attributes, so the command can
            /// be matched back to the hardware object.
            /// </summary>
            protected virtual bool GetLLPCode(XElement xmlNode)
            {
                if (null != xmlNode)
                {
                    // GetType().Name gives the concrete class name, so a DAC writes "RtIoDac"
                    // here, not the base class name. A reader can use it to find the matching
                    // object type.
                    xmlNode.SetAttributeValue("RtIoObjectType", this.GetType().Name);
                    xmlNode.SetAttributeValue("RtId", RtId);
                    // Index is written as it stands, so an object that is not yet in the tree
                    // writes 65535.
                    xmlNode.SetAttributeValue("RtIndex", Index);
                    return true;
                }
                // A null element fails without writing anything. The callers shown here always
                // pass a freshly created element, so this path only logs.
                Log.Error(String.Concat(this, "GetLLPCode(): parameter xmlNode == null!"));
                return false;
            }
            /// <summary>
            /// Returns null if the type has no command key.
            /// </summary>
            protected virtual XElement LLPSaveSetValueSubCmdToXML(string description, object value)
            {
                // For a type without its own key, the base getter logs an error and this test
                // fails, and then the failure below is logged as well. That gives two error
                // entries for one call.
                if (!string.IsNullOrEmpty(LLPSetCommandKey))
                {
                    // For example, a DAC with RtId "D1" and index 0, called with description "Set"
                    // and value 2.5, yields <RtIoSetDacSubCmd RtIoObjectType="RtIoDac" RtId="D1"
                    // RtIndex="0" Name="Set" Value="2.5" />. SetAttributeValue removes an
                    // attribute whose value is null, so a null value leaves Value out.
                    XElement xmlNode = new XElement(LLPSetCommandKey);
                    if (GetLLPCode(xmlNode))
                    {
                        xmlNode.SetAttributeValue("Name", description);
                        xmlNode.SetAttributeValue("Value", value);
                        return xmlNode;
                    }
                }
                Log.Error(String.Concat(this, "LLPSaveSetValueSubCmdToXML(): failed!"));
                return null;
            }
            #endregion protected methods

            #region public static methods
            /// <summary>
            /// Convenience overload that wraps this object and its value in a one-entry dictionary.
            /// </summary>
            public XElement LLPSaveSetValueCmdToXML(string description, object value)
            {
                // The dictionary is keyed by object, so one object cannot appear twice in a single
                // command. This overload only covers the one-object case, and its result follows
                // the same null rules as the dictionary version.
                Dictionary<MTBRTCtrlRTWrapperManager.RtIoObject, object> ObjectsAndValues = new Dictionary<MTBRTCtrlRTWrapperManager.RtIoObject, object>();
                ObjectsAndValues.Add(this, value);
                return LLPSaveSetValueCmdToXML(description, ObjectsAndValues);
            }
            /// <summary>
            /// Returns null for an empty dictionary. Null keys and sub-commands that fail are left
            /// out, so the parent element can come back with no children. A null dictionary throws.
            /// </summary>
            public static XElement LLPSaveSetValueCmdToXML(string description, Dictionary<RtIoObject, object> ObjectsAndValues)
            {
                if (ObjectsAndValues.Count > 0)
                {
                    // The root repeats its element name in a Type attribute. Sub-commands follow
                    // the dictionary's enumeration order, and each receives the same description
                    // as the root in its own Name attribute.
                    XElement xmlNode = new XElement("LowLevelProtocolRtIoSetValueCommand");
                    xmlNode.SetAttributeValue("Type", "LowLevelProtocolRtIoSetValueCommand");
                    xmlNode.SetAttributeValue("Name", description);
                    foreach (KeyValuePair<RtIoObject, object> kv in ObjectsAndValues)
                    {
                        if (null != kv.Key)
                        {
                            XElement subCmd = kv.Key.LLPSaveSetValueSubCmdToXML(description, kv.Value);
                            if (null != subCmd)
                                xmlNode.Add(subCmd);
                        }
                    }
                    return xmlNode;
                }
                return null;
            }

            /// <summary>
            /// Builds a single wait step. With description "Settle" and 250.5 ms, the result is
            /// &lt;LowLevelProtocolWaitCommand Type="LowLevelProtocolWaitCommand" Name="Settle"
            /// WaitTimeInMs="250.5" WaitRelative="true" /&gt;.
            /// </summary>
            public static XElement LLPSaveWaitCmdToXML(string description, double waitTimeInMilliseconds)
            {
                XElement xmlNode = new XElement("LowLevelProtocolWaitCommand");
                xmlNode.SetAttributeValue("Type", "LowLevelProtocolWaitCommand");
                xmlNode.SetAttributeValue("Name", description);
                // The invariant culture keeps the decimal point: 1.5 is written as "1.5" on every
                // system locale.
                xmlNode.SetAttributeValue("WaitTimeInMs", waitTimeInMilliseconds.ToString(CultureInfo.InvariantCulture));
                xmlNode.SetAttributeValue("WaitRelative", "true");
                return xmlNode;
            }
            #endregion static methods

            /// <summary>
            /// Copies the delegate to a local before the null test, so an unsubscribe on another
            /// thread between the test and the call cannot lead to a null call. While
            /// LockValueChangedEvents is true, the value is dropped, not queued, so subscribers
            /// miss those changes entirely.
            /// </summary>
            public void OnValueChanged(object newValue, object timeStamp)
            {
                if (!LockValueChangedEvents)
                {
                    EventHandler handler = ValueChanged;
                    if (handler != null)
                        handler(this, new ValueChangedEventArgs(newValue, timeStamp));
                }
            }
        }

        /// <summary>
        /// An interface board has no Value. It supplies the controller index that bus objects need.
        /// Bus objects name their board by BoardNumber, and GetInterfaceBoardIndexAndLinkIndex maps
        /// that number to the board's Index once the build has assigned it.
        /// </summary>
        [Serializable]
        public class RtIoInterfaceBoard : RtIoObject
        {
            /// <summary>
            /// Declared as an int holding 65535. Where a uint index is expected, it carries the
            /// same value as InvalidIndex.
            /// </summary>
            public const int InvalidBoardNumber = ushort.MaxValue;

            public RtIoInterfaceBoard()
                : base(InvalidRtId, InvalidIndex)
            {
                // BoardNumber starts at 65535. Only InitFromXML or the internal setter replaces
                // it.
                BoardNumber = InvalidIndex;
            }

            #region public properties
            public string BusId
            {
                get;
                private set;
            }
            public uint BoardNumber
            {
                get;
                internal set;
            }
            #endregion public properties

            #region public methods
            /// <summary>
            /// The link index equals the LVDS link number: link 3 gives 3. A link number still at
            /// 65535 therefore makes GetInterfaceBoardIndexAndLinkIndex report failure.
            /// </summary>
            public uint GetLinkIndex(uint lvdsLinkNumber)
            {
                return lvdsLinkNumber;
            }
            #endregion public methods

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                if (null == node.Attributes["BusId"])
                {
                    Log.Error(String.Concat(this, "InitFromXML(): missing \"BusId\" attribute in node!"));
                    return false;
                }
                BusId = node.Attributes["BusId"].InnerXml;
                // An empty BusId fails the init here. The base call has already set RtId and the
                // polling flag at that point.
                if (String.IsNullOrEmpty(BusId))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): invalid \"BusId\" attribute in node!"));
                    return false;
                }
                // BoardNumber is required but not checked, so a missing attribute throws
                // NullReferenceException. The value is read as hex.
                BoardNumber = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["BoardNumber"].InnerXml);
                return true;
            }
            #endregion public methods
        }

        /// <summary>
        /// Objects that sit at a bus address. The board number and LVDS link choose the board and
        /// link, and BaseAddress plus AddressOffset form the DeviceAddress sent to the controller's
        /// add calls. The build only adds such an object when a board with its number has received
        /// an index.
        /// </summary>
        [Serializable]
        public abstract class RtIoBaseObject : RtIoObject
        {
            public const uint InvalidAddress = ushort.MaxValue;
            public const int InvalidLinkNumber = ushort.MaxValue;
            public const string InvalidLinkKey = "";

            private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            /// <summary>
            /// The index argument is InvalidBoardNumber, which is the same 65535 as InvalidIndex,
            /// so a new object starts outside the tree. Only interfaceBoardNumber, linkNumber,
            /// baseAddress and addressOffset are stored here.
            /// </summary>
            protected RtIoBaseObject(string rtId = RtIoObject.InvalidRtId,
                                uint interfaceBoardNumber = RtIoInterfaceBoard.InvalidBoardNumber,
                                uint linkNumber = MTBRTCtrlRTWrapperManager.RtIoBaseObject.InvalidLinkNumber,
                                uint baseAddress = MTBRTCtrlRTWrapperManager.RtIoBaseObject.InvalidAddress,
                                uint addressOffset = MTBRTCtrlRTWrapperManager.RtIoBaseObject.InvalidAddress)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                InterfaceBoardNumber = interfaceBoardNumber;
                LinkNumber = linkNumber;
                BaseAddress = baseAddress;
                AddressOffset = addressOffset;
            }

            #region public properties
            public uint DeviceAddress
            {
                get
                {
                    // uint addition, so for example base 0x100 plus offset 0x4 gives 0x104.
                    return BaseAddress + AddressOffset;
                }
            }
            public uint AddressOffset
            {
                get;
                private set;
            }
            public uint InterfaceBoardNumber
            {
                get;
                internal set;
            }
            public uint LinkNumber
            {
                get;
                internal set;
            }
            /// <summary>
            /// InitFromXML does not read a base address. Only the constructor or the internal
            /// setter changes it, and DeviceAddress adds it to the offset.
            /// </summary>
            public uint BaseAddress
            {
                get;
                internal set;
            }
            #endregion public properties

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                // Once the base checks pass, AddressOffset is required and read as hex: "0x10" and
                // "10" both give 16. A missing AddressOffset throws NullReferenceException rather
                // than returning false.
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes

                AddressOffset = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["AddressOffset"].InnerXml);

                // optional attributes
                XmlNode attributeNode = node.Attributes["InterfaceBoardNumber"];
                // The board number and link number attributes are optional. An empty attribute is
                // logged, keeps the earlier value, and still lets the init succeed.
                if (null != attributeNode)
                {
                    if (String.IsNullOrEmpty(attributeNode.InnerXml))
                    {
                        Log.Error(String.Concat(this, "InitFromXML(): invalid \"InterfaceBoardNumber\" attribute in node!"));
                    }
                    else
                    {
                        InterfaceBoardNumber = MTBRTCtrlRTWrapperManager.UInt32FromHexString(attributeNode.InnerXml);
                    }
                }
                attributeNode = node.Attributes["LvdsLinkNumber"];
                if (null != attributeNode)
                {
                    if (String.IsNullOrEmpty(attributeNode.InnerXml))
                    {
                        Log.Error(String.Concat(this, "InitFromXML(): invalid \"LvdsLinkNumber\" attribute in node!"));
                    }
                    else
                    {
                        LinkNumber = MTBRTCtrlRTWrapperManager.UInt32FromHexString(attributeNode.InnerXml);
                    }
                }
                return true;
            }
            #endregion public methods
        }

        /// <summary>
        /// A single switch bit. The build gives it an index, the controller interfaces and its bus
        /// location. Value then reads through GetSwitch and writes through SetSwitches, both using
        /// that index.
        /// </summary>
        [Serializable]
        public class RtIoSwitch : RtIoBaseObject
        {
            #region private
            /// <summary>
            /// Last state read from the controller. It starts as false and is returned whenever no
            /// controller is attached or a read throws.
            /// </summary>
            private bool m_OldValue;
            #endregion private

            public RtIoSwitch(string rtId = RtIoObject.InvalidRtId,
                                    uint interfaceBoardNumber = RtIoBaseObject.InvalidLinkNumber,
                                    uint linkNumber = RtIoBaseObject.InvalidLinkNumber,
                                    uint addressOffset = RtIoBaseObject.InvalidAddress,
                                    uint bit = 0,
                                    bool polarity = true,
                                    bool postInit = false,
                                    bool postInitValue = false)
                : base(rtId, interfaceBoardNumber, linkNumber, addressOffset)
            {
                Bit = bit;
                Polarity = polarity;
                PostInit = postInit;
                PostInitValue = postInitValue;
                m_OldValue = false;
            }

            #region public properties
            /// <summary>
            /// Passed with DeviceAddress to the controller's add call. This class never masks with
            /// it itself.
            /// </summary>
            public uint Bit
            {
                get;
                private set;
            }
            public bool Polarity
            {
                get;
                private set;
            }
            /// <summary>
            /// When true, ResetIoObjectsToDefaultValues writes PostInitValue through Value right
            /// after a successful build. When false, the switch is left untouched.
            /// </summary>
            public bool PostInit
            {
                get;
                private set;
            }
            public bool PostInitValue
            {
                get;
                private set;
            }
            /// <summary>
            /// Set by the build only after a successful add, and cleared by ReleaseHardwareTree.
            /// While it is null, reads return the cache and writes are dropped without a log entry.
            /// </summary>
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            public IAimRealtimeControllerHardwareTree HardwareTree
            {
                get;
                set;
            }
            public bool Value
            {
                get
                {
                    try
                    {
                        // Index is cast to int for the call. After a build, a switch that failed
                        // to add still has 65535, but it also has no controller, so this call is
                        // skipped.
                        if (null != AsynchCtrl)
                        {
                            int value;
                            AsynchCtrl.GetSwitch((int)Index, out value);
                            // Any non-zero switch state reads as true. The result is cached for
                            // use when no controller is set or the call throws.
                            m_OldValue = (0 != value);
                        }
                        return m_OldValue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::get(): Exception occurred: ",ex.Message));
                        return m_OldValue;
                    }
                }
                set
                {
                    try
                    {
                        if (null != AsynchCtrl)
                        {
                            // SetSwitches takes parallel index and value arrays. Here each array
                            // holds one entry, and the count argument is 1.
                            int[] switchIndices = { (int)Index };
                            // Example: a switch with index 4 set to true sends indices {4} and
                            // values {1}; set to false it sends {4} and {0}.
                            int[] switchValues = { value? 1 : 0 };
                            AsynchCtrl.SetSwitches(1, ref switchIndices, ref switchValues);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::set(", value.ToString(), "): Exception occurred: ", ex.Message));
                    }
                }
            }
            /// <summary>
            /// Gives switches a set-value sub-command. The switch override below nests the value in
            /// a SwitchData element.
            /// </summary>
            protected override string LLPSetCommandKey { get { return "RtIoSetSwitchesSubCmd"; } }
            #endregion public properties

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                // Once the base checks pass, Bit is read as decimal through Convert.ToUInt32,
                // unlike the hex address fields: "12" gives 12, while "0x0C" throws
                // FormatException. Bit, Polarity, PostInit and PostInitValue are all required, and
                // a missing one throws NullReferenceException.
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                Bit = Convert.ToUInt32(node.Attributes["Bit"].InnerXml);
                // Only "high_active", in any letter case, sets Polarity to true. Any other text
                // gives false.
                Polarity = (0 == String.Compare(node.Attributes["Polarity"].InnerXml, "high_active", true));
                // Boolean.Parse accepts "true" or "false" in any letter case and throws
                // FormatException on any other text. A bad value therefore aborts the init with an
                // exception instead of a false result.
                PostInit = Boolean.Parse(node.Attributes["PostInit"].InnerXml);
                PostInitValue = Boolean.Parse(node.Attributes["PostInitValue"].InnerXml);
                return true;
            }
            protected override XElement LLPSaveSetValueSubCmdToXML(string description, object value)
            {
                if (!string.IsNullOrEmpty(LLPSetCommandKey))
                {
                    // Only Name is added to the outer element. The value itself goes into the
                    // nested element.
                    XElement xmlNode = new XElement(LLPSetCommandKey);
                    if (GetLLPCode(xmlNode))
                    {
                        xmlNode.SetAttributeValue("Name", description);
                        // Switches put the value on a nested SwitchData element, which repeats the
                        // object attributes, rather than on the sub-command itself.
                        XElement switchNode = new XElement("SwitchData");
                        GetLLPCode(switchNode);
                        // Example for value true: <RtIoSetSwitchesSubCmd
                        // RtIoObjectType="RtIoSwitch" RtId="S1" RtIndex="2"
                        // Name="Open"><SwitchData RtIoObjectType="RtIoSwitch" RtId="S1"
                        // RtIndex="2" Value="true" /></RtIoSetSwitchesSubCmd>.
                        switchNode.SetAttributeValue("Value", value);
                        xmlNode.Add(switchNode);
                        return xmlNode;
                    }
                }
                Log.Error(String.Concat(this, "LLPSaveSetValueSubCmdToXML(): failed!"));
                return null;
            }
            #endregion public methods
        }

        /// <summary>
        /// An I/O port is a masked word at a device address with a direction mode. The mode decides
        /// how Value reads and whether it writes. Triggers reach the hardware through a port named
        /// by their IoPortRtId.
        /// </summary>
        [Serializable]
        public class RtIoPort : RtIoBaseObject
        {
            #region private
            /// <summary>
            /// Only the ReadIoPort path updates this cache. Results from GetIoPort are returned
            /// without being stored.
            /// </summary>
            private uint m_OldValue;
            #endregion private

            public RtIoPort(string rtId = RtIoObject.InvalidRtId,
                                    uint interfaceBoardNumber = RtIoBaseObject.InvalidLinkNumber,
                                    uint linkNumber = RtIoBaseObject.InvalidLinkNumber,
                                    uint addressOffset = RtIoBaseObject.InvalidAddress,
                                    uint mask = 0,
                                    bool postInit = false,
                                    uint postInitValue = 0,
                                    enumRtIOPortMode portMode = enumRtIOPortMode.eRtIOPortMode_Invalid)
                : base(rtId, interfaceBoardNumber, linkNumber, addressOffset)
            {
                Mask = mask;
                PortMode = portMode;
                PostInit = postInit;
                PostInitValue = postInitValue;
                m_OldValue = 0;
            }
            #region public properties
            /// <summary>
            /// Passed to the controller's add call, and read from XML as hex: "0xFF" gives 255.
            /// </summary>
            public uint Mask
            {
                get;
                private set;
            }
            /// <summary>
            /// Invalid until InitFromXML reads Mode. The value is passed to the controller at build
            /// time, decides which ports get a start value, and sets the trigger direction in
            /// RtIoTrigger.TriggerMode.
            /// </summary>
            public enumRtIOPortMode PortMode
            {
                get;
                private set;
            }
            public bool PostInit
            {
                get;
                private set;
            }
            public uint PostInitValue
            {
                get;
                private set;
            }
            /// <summary>
            /// Set by the build only after the port was added. It is null after a release, or when
            /// the add failed.
            /// </summary>
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            public uint Value
            {
                get
                {
                    try
                    {
                        if (null != AsynchCtrl)
                        {
                            // An output port reads its value from GetIoPort and does not refresh
                            // the cache. In and InOut ports on links 0 and 5 are read with
                            // ReadIoPort and cached. Ports on other links use GetIoPort.
                            if (PortMode == enumRtIOPortMode.eRtIOPortMode_Out)
                            {
                                return AsynchCtrl.GetIoPort((int)Index);
                            }
                            else
                            {
                                if (LinkNumber == 0 || LinkNumber == 5)
                                {
                                    uint value = AsynchCtrl.ReadIoPort((int)Index);
                                    m_OldValue = value;
                                }
                                else
                                {
                                    return AsynchCtrl.GetIoPort((int)Index);
                                }
                            }
                        }
                        // Without a controller, or after an exception, the last value cached by
                        // ReadIoPort is returned, starting at 0.
                        return m_OldValue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::get():  Exception occurred: ", ex.Message));
                        return m_OldValue;
                    }
                }
                set
                {
                    try
                    {
                        if (null != AsynchCtrl)
                        {
                            // Writes to In ports are dropped without a log entry.
                            if ((PortMode == enumRtIOPortMode.eRtIOPortMode_Out)
                                || (PortMode == enumRtIOPortMode.eRtIOPortMode_InOut))
                                AsynchCtrl.SetIoPort((int)Index, value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::set(", value, "):  Exception occurred: ", ex.Message));
                    }
                }
            }
            protected override string LLPSetCommandKey { get { return "RtIoSetIoPortSubCmd"; } }
            #endregion public properties

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                // Once the base checks pass, Mask and Mode are required, and a missing one throws
                // NullReferenceException. The post-init fields are reset before the optional read,
                // so a second init without those attributes clears an earlier start value.
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                Mask = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["Mask"].InnerXml);

                // The mode must match "Out", "In" or "InOut" exactly, with case. Any other text
                // fails the init.
                switch (node.Attributes["Mode"].InnerXml)
                {
                    case "Out":
                        PortMode = enumRtIOPortMode.eRtIOPortMode_Out;
                        break;
                    case "In":
                        PortMode = enumRtIOPortMode.eRtIOPortMode_In;
                        break;
                    case "InOut":
                        PortMode = enumRtIOPortMode.eRtIOPortMode_InOut;
                        break;
                    default:
                        Log.Error(String.Concat(this, "InitFromXML(): unsupported \"Mode = \"", node.Attributes["Mode"].InnerXml, "\" attribute in node!"));
                        return false;
                }
                
                // read optional attributes
                PostInit = false; 
                // Together with the reset just above, this makes a port without post-init
                // attributes get no start value, whatever an earlier init read.
                PostInitValue = 0;
                // PostInit is only read when both attributes are present. If either is missing,
                // the port gets no start value.
                if (null != node.Attributes["PostInit"] && null != node.Attributes["PostInitValue"])
                {
                    PostInit = Boolean.Parse(node.Attributes["PostInit"].InnerXml);
                    // Convert with base 16 reads "FF" and also "0xFF" as 255.
                    PostInitValue = Convert.ToUInt32(node.Attributes["PostInitValue"].InnerXml, 16);
                }
                return true;
            }
            #endregion public methods
        }

        /// <summary>
        /// An analog output with a numeric range. Value writes only values inside
        /// MinValue..MaxValue. The build passes the range, swapped when ChangeDirection is set,
        /// together with the resolution and the mechanical flag.
        /// </summary>
        [Serializable]
        public class RtIoDac : RtIoBaseObject
        {
            #region private
            /// <summary>
            /// Last value returned by GetDac. It starts at 0.
            /// </summary>
            private double m_OldValue;
            #endregion private

            public RtIoDac(string rtId = RtIoObject.InvalidRtId,
                                   uint interfaceBoardNumber = RtIoBaseObject.InvalidLinkNumber,
                                   uint linkNumber = RtIoBaseObject.InvalidLinkNumber,
                                   uint addressOffset = RtIoBaseObject.InvalidAddress,
                                   uint resolution = 0,
                                   bool isMechanical = false,
                                   double minValue = 0,
                                   double maxValue = 0,
                                   bool postInit = false,
                                   double postInitValue = 0,
                                    bool changeDirection = false)
                : base(rtId, interfaceBoardNumber, linkNumber, addressOffset)
            {
                Resolution = resolution;
                IsMechanical = isMechanical;
                MinValue = minValue;
                MaxValue = maxValue;
                PostInit = postInit;
                PostInitValue = postInitValue;
                ChangeDirection = changeDirection;
                m_OldValue = 0;
            }
            #region public properties
            public uint Resolution
            {
                get;
                private set;
            }
            /// <summary>
            /// Sent to the controller as 1 or 0.
            /// </summary>
            public bool IsMechanical
            {
                get;
                private set;
            }
            /// <summary>
            /// MinValue and MaxValue both default to 0, so a DAC made by the constructor alone
            /// accepts only the value 0 until InitFromXML sets a range.
            /// </summary>
            public double MinValue
            {
                get;
                private set;
            }
            public double MaxValue
            {
                get;
                private set;
            }
            public bool PostInit
            {
                get;
                private set;
            }
            public double PostInitValue
            {
                get;
                private set;
            }
            public bool ChangeDirection
            {
                get;
                private set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            /// <summary>
            /// Set by the build together with AsynchCtrl and cleared on release. The members shown
            /// here do not call it themselves.
            /// </summary>
            public IAimRealtimeControllerHardwareTree HardwareTree
            {
                get;
                set;
            }
            public double Value
            {
                get
                {
                    try
                    {
                        if (null != AsynchCtrl)
                        {
                            // Every read with a controller attached replaces the cache with the
                            // GetDac result.
                            double value = AsynchCtrl.GetDac((int)Index);
                            m_OldValue = value;
                        }
                        return m_OldValue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::get():  Exception occurred: ", ex.Message));
                        return m_OldValue;
                    }
                }
                set
                {
                    // The range check includes both ends. With MinValue 0 and MaxValue 10, the
                    // value 10 is written and 10.5 is silently dropped.
                    if ((value >= MinValue) && (value <= MaxValue))
                    {
                        try
                        {
                            if (null != AsynchCtrl)
                                AsynchCtrl.SetDac((int)Index, value);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(String.Concat(this, "Value::set(", value, "): Exception occurred: ", ex.Message));
                        }
                    }
                }
            }
            protected override string LLPSetCommandKey { get { return "RtIoSetDacSubCmd"; } }
            #endregion public properties

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                // Once the base checks pass, Resolution is required and read as decimal text
                // through UInt32.Parse. A missing attribute throws NullReferenceException, and
                // text such as "0x10" throws FormatException.
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                Resolution = UInt32.Parse(node.Attributes["Resolution"].InnerXml);
                // IsMechanical is optional and keeps the constructor value when it is missing.
                if (null != node.Attributes["IsMechanical"])
                {
                    IsMechanical = Boolean.Parse(node.Attributes["IsMechanical"].InnerXml);
                }
                // Limits are parsed with the invariant culture, so "0.5" works on any system
                // locale. Resolution uses UInt32.Parse with the current culture.
                MinValue = Double.Parse(node.Attributes["MinValue"].InnerXml, CultureInfo.InvariantCulture);
                MaxValue = Double.Parse(node.Attributes["MaxValue"].InnerXml, CultureInfo.InvariantCulture);
                // PostInit, PostInitValue and ChangeDirection are required. PostInitValue is not
                // compared with the range here, so the check happens only when the Value setter
                // receives it.
                PostInit = Boolean.Parse(node.Attributes["PostInit"].InnerXml);
                PostInitValue = Double.Parse(node.Attributes["PostInitValue"].InnerXml, CultureInfo.InvariantCulture);
                ChangeDirection = Boolean.Parse(node.Attributes["ChangeDirection"].InnerXml);
                return true;
            }
            #endregion public methods
        }

        /// <summary>
        /// A read-only analog input. The build passes its range, its mode and the index of its
        /// enable switch. Value reads the converted value through ReadAdc and caches it.
        /// </summary>
        [Serializable]
        public class RtIoAdc : RtIoBaseObject
        {
            #region private
            private double m_OldValue;
            #endregion private

            public RtIoAdc(string rtId = RtIoObject.InvalidRtId,
                                        uint interfaceBoardNumber = RtIoBaseObject.InvalidLinkNumber,
                                        uint linkNumber = RtIoBaseObject.InvalidLinkNumber,
                                        uint addressOffset = RtIoBaseObject.InvalidAddress,
                                        double minValue = 0,
                                        double maxValue = 0,
                                        enumRtAdcMode adcMode = enumRtAdcMode.enumRtAdcMode_Invalid,
                                        string enableSwitchRtId = "")
                : base(rtId, interfaceBoardNumber, linkNumber, addressOffset)
            {
                MinValue = minValue;
                MaxValue = maxValue;
                AdcMode = adcMode;
                EnableSwitchRtId = enableSwitchRtId;
                m_OldValue = 0;
            }
            #region public properties
            public double MinValue
            {
                get;
                private set;
            }
            public double MaxValue
            {
                get;
                private set;
            }
            public enumRtAdcMode AdcMode
            {
                get;
                private set;
            }
            /// <summary>
            /// Resolved at build time through GetRtIoObject. An id that names no switch, or names
            /// an object of another type, sends -1 to the controller.
            /// </summary>
            public string EnableSwitchRtId
            {
                get;
                private set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            public double Value
            {
                get
                {
                    try
                    {
                        if (null != AsynchCtrl)
                        {
                            double value = AsynchCtrl.ReadAdc((int)Index);
                            m_OldValue = value;
                        }
                        return m_OldValue;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::get():  Exception occurred: ",ex.Message));
                        return m_OldValue;
                    }
                }
            }
            #endregion public properties

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                if (!base.InitFromXML(node))
                {
                    Log.Error("InitFromXML(): base class call returned false!");
                    return false;
                }

                // read required attributes
                MinValue = Double.Parse(node.Attributes["MinValue"].InnerXml, CultureInfo.InvariantCulture);
                MaxValue = Double.Parse(node.Attributes["MaxValue"].InnerXml, CultureInfo.InvariantCulture);

                // EnableSwitchRtId is required, and the build looks up the enable switch by this
                // id.
                EnableSwitchRtId = node.Attributes["EnableSwitchRtId"].InnerXml; 
                
                // Mode names must match exactly, with case. Any other text fails the init.
                switch (node.Attributes["Mode"].InnerXml)
                {
                    case "DirectRead":
                        AdcMode = enumRtAdcMode.eRtIOPortMode_DirectRead;
                        break;
                    case "RequestEvent":
                        AdcMode = enumRtAdcMode.eRtIOPortMode_RequestEvent;
                        break;
                    case "SyncronSampling":
                        AdcMode = enumRtAdcMode.eRtIOPortMode_SyncronSampling;
                        break;
                    case "AsyncronSampling":
                        AdcMode = enumRtAdcMode.eRtIOPortMode_AsyncronSampling;
                        break;
                    default:
                        Log.Error(String.Concat(this, "InitFromXML(): unsupported \"Mode = \"", node.Attributes["Mode"].InnerXml, "\" attribute in node!"));
                        return false;
                }
                return true;
            }
            #endregion public methods
        }

        /// <summary>
        /// A trigger signal is one bit of an I/O port and has no bus address of its own. The build
        /// links it to the port named by IoPortRtId and adds it with that port's controller index.
        /// Optional scan-job settings come from InitTriggerProperties.
        /// </summary>
        [Serializable]
        public class RtIoTrigger : RtIoObject
        {
            #region private
            private bool m_OldValue;
            private ZiMicoIFChannel m_RTServerChannel;
            #endregion private

            public RtIoTrigger(string rtId = RtIoObject.InvalidRtId,
                                            string ioPortRtId = RtIoObject.InvalidRtId,
                                            uint bit = 0,
                                            bool polarity = false)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                Polarity = polarity;
                IoPortRtId = ioPortRtId;
                Bit = bit;
                m_OldValue = false;

                // NOTE: init scan trigger specific settings
                IsUsedForScanJobs = false;
                // Pulse length and spacing default to 1 in pixel units. UiName "Invalid" matches
                // none of the name checks in TriggerMode.
                TriggerPulseLength = 1;
                TriggerPulseLengthInPixel = true;
                TriggerMinSpacing = 1;
                TriggerMinSpacingInPixel = true;
                PositionToFirstPixel = 0;
                UiName = "Invalid";
            }
            #region public properties
            public bool Polarity
            {
                get;
                private set;
            }
            public string IoPortRtId
            {
                get;
                private set;
            }
            public uint Bit
            {
                get;
                private set;
            }
            /// <summary>
            /// Set only by InitTriggerProperties. It decides both the name-based TriggerMode and
            /// whether the build sends pulse and spacing settings.
            /// </summary>
            public bool IsUsedForScanJobs
            {
                get;
                private set;
            }
            public double TriggerPulseLength
            {
                get;
                private set;
            }
            public bool TriggerPulseLengthInPixel
            {
                get;
                private set;
            }
            public double TriggerMinSpacing
            {
                get;
                private set;
            }
            public bool TriggerMinSpacingInPixel
            {
                get;
                private set;
            }
            public double PositionToFirstPixel
            {
                get;
                private set; 
            }
            public string UiName
            {
                get;
                private set;
            }
            public MTBRTTriggerMode TriggerMode
            {
                get
                {
                    // -1 is returned when no port is resolved or the port mode is invalid.
                    MTBRTTriggerMode modeToReturn = (MTBRTTriggerMode)(-1);
                    if (null != Port)
                    {
                        // Maps the port direction first. For scan-job triggers, the name checks
                        // below may then replace the result.
                        switch (Port.PortMode)
                        {
                            case enumRtIOPortMode.eRtIOPortMode_Invalid:
                                modeToReturn = (MTBRTTriggerMode)(-1);
                                break;
                            case enumRtIOPortMode.eRtIOPortMode_In:
                                modeToReturn = MTBRTTriggerMode.Input;
                                break;
                            case enumRtIOPortMode.eRtIOPortMode_Out:
                                modeToReturn = MTBRTTriggerMode.Output;
                                break;
                            case enumRtIOPortMode.eRtIOPortMode_InOut:
                                modeToReturn = MTBRTTriggerMode.InputOutput;
                                break;
                            default: break;
                        }
                        // The name checks run in sequence and the last match wins. "Line Stack"
                        // yields Stack, and any name containing "grabbing" yields
                        // StartGrabbingBackup. The checks are case-insensitive.
                        if (IsUsedForScanJobs)
                        {
                            if (UiName.ToLower().Contains("frame"))
                                modeToReturn = MTBRTTriggerMode.Frame;

                            if (UiName.ToLower().Contains("line"))
                                modeToReturn = MTBRTTriggerMode.Line;
                            
                            if (UiName.ToLower().Contains("stack"))
                                modeToReturn = MTBRTTriggerMode.Stack;
                            
                            if ((UiName.ToLower().Contains("grabbing")))
                                modeToReturn = MTBRTTriggerMode.StartGrabbingBackup;
                        }
                    }
                    return modeToReturn;
                }
            }
            public enumRtIOPortMode PortMode
            {
                get
                {
                    if (null == Port)
                        return enumRtIOPortMode.eRtIOPortMode_Invalid;
                    else
                        return Port.PortMode;
                }
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            public ZiMicoIFChannel RTServerChannel
            {
                get
                {
                    return m_RTServerChannel;
                }
                internal set
                {
                    m_RTServerChannel = value;
                }
            }
            /// <summary>
            /// Assigned by the build when the port named by IoPortRtId is found. Value, PortMode
            /// and TriggerMode all depend on it being set.
            /// </summary>
            public RtIoPort Port
            {
                get;
                internal set;
            }
            public int Mask
            {
                get
                {
                    // Single-bit mask for Bit; for example, Bit 3 gives 8. C# uses only the low 5
                    // bits of the shift count, so Bit 33 gives 2.
                    return 1 << (int)Bit;
                }
            }
            public bool Value
            {
                get
                {
                    try
                    {
                        if (null != Port)
                        {
                            bool value;
                            // On link 0, an output port is read through the port value. Any other
                            // mode asks the controller for the trigger level, and only a level of
                            // exactly 1 counts as true. On other links the port bit is always
                            // used.
                            if (0 == Port.LinkNumber) // LVDS 0 => micoif
                            {
                                if (enumRtIOPortMode.eRtIOPortMode_Out == Port.PortMode)
                                {
                                    value = (Port.Value & Mask) != 0;
                                    m_OldValue = value;
                                    return m_OldValue;
                                }
                                else
                                {
                                    if (null != AsynchCtrl)
                                    {
                                        int trigger;
                                        // ReadTriggerLevel takes the trigger's own index, not the
                                        // index of its port.
                                        AsynchCtrl.ReadTriggerLevel((int)Index, out trigger);
                                        m_OldValue = (1 == trigger);
                                    }
                                    return m_OldValue;
                                }
                            }
                            else
                            {
                                // Example: a port value of 0x0C with Bit 3 (Mask 8) gives 8, which
                                // reads as true. With Bit 0 (Mask 1) it gives 0, which reads as
                                // false.
                                value = (Port.Value & Mask) != 0;
                                m_OldValue = value;
                                return m_OldValue;
                            }
                        }
                        // Without a resolved port the result is false, with no log entry and no
                        // cache update.
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::get(): Exception occurred: ", ex.Message));
                        return m_OldValue;
                    }
                }
                set
                {
                    try
                    {
                        if (null != Port)
                        {
                            if (null != AsynchCtrl)
                            {
                                // Level writes go only to Out or InOut ports. For an In port, or
                                // without a controller, the value is dropped without a log entry.
                                if ((Port.PortMode == enumRtIOPortMode.eRtIOPortMode_Out)
                                    || (Port.PortMode == enumRtIOPortMode.eRtIOPortMode_InOut))
                                {
                                    // Sends the level as 1 or 0 under the trigger's own index.
                                    AsynchCtrl.SetTriggerLevel((int)Index, value ? 1 : 0);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(String.Concat(this, "Value::set(", value.ToString(), "): Exception occurred: ", ex.Message));
                    }
                }
            }
            public IAimRealtimeControllerHardwareTree HardwareTree
            {
                get;
                set;
            }
            #endregion public properties

            #region public methods
            public override bool InitFromXML(XmlNode node)
            {
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                IoPortRtId = node.Attributes["IoPortRtId"].InnerXml;
                // IoPortRtId, Bit and Polarity are all required, and a missing one throws
                // NullReferenceException. Bit is decimal text, and Polarity is true only for
                // "high_active" in any letter case.
                Bit = Convert.ToUInt32(node.Attributes["Bit"].InnerXml);
                Polarity = (0 == String.Compare(node.Attributes["Polarity"].InnerXml, "high_active", true));
                return true;
            }
            public void InitTriggerProperties(XmlNode node)
            {
                // Only a node whose RtId matches this trigger marks it for scan jobs. Any other
                // node clears the mark and leaves the pulse and spacing values unchanged. The
                // build only sends these values when this has run beforehand.
                if (node.Attributes["RtId"].InnerXml != RtId)
                {
                    IsUsedForScanJobs = false;
                    return;
                }
                // Set before the reads below. If a later attribute is missing or malformed, the
                // trigger stays marked for scan jobs while only some of its values are updated.
                IsUsedForScanJobs = true;

                // read additional trigger specific attributes
                UiName = node.Attributes["Name"].InnerXml;
                // Name and the five attributes after it are required once the RtId matches, and a
                // missing one throws NullReferenceException. The doubles use the invariant
                // culture, so "0.5" parses on any locale, and the two flags go through
                // Boolean.Parse.
                TriggerPulseLength = Double.Parse(node.Attributes["TriggerPulseLength"].InnerXml, CultureInfo.InvariantCulture);
                TriggerPulseLengthInPixel = Boolean.Parse(node.Attributes["TriggerPulseLengthInPixel"].InnerXml);
                TriggerMinSpacing = Double.Parse(node.Attributes["TriggerMinSpacing"].InnerXml, CultureInfo.InvariantCulture);
                TriggerMinSpacingInPixel = Boolean.Parse(node.Attributes["TriggerMinSpacingInPixel"].InnerXml);
                PositionToFirstPixel = Double.Parse(node.Attributes["PositionToFirstPixel"].InnerXml, CultureInfo.InvariantCulture);
            }

            //set trigger spacing
            public void SetTriggerPulseLength(double dTime)
            {
                // HardwareTree is only assigned during the build, so these setters throw
                // NullReferenceException before that.
                HardwareTree.RtTriggerSignalsSetTriggerOutPulseLength((int)Index, dTime);
            }
            public void SetTriggerOutPulseLengthPixel(long lPixels)
            {
                // The long pixel count is cast to int without a check, so values above
                // int.MaxValue wrap around.
                HardwareTree.RtTriggerSignalsSetTriggerOutPulseLengthPixel((int)Index, (int)lPixels);
            }
            /// <summary>
            /// Sends the minimum spacing in time units for this trigger's index. The pixel variant
            /// below casts the long count to int in the same way as the pulse-length pixel setter.
            /// </summary>
            public void SetTriggerOutMinSpacing(double dTime)
            {
                HardwareTree.RtTriggerSignalsSetTriggerOutMinSpacing((int)Index, dTime);
            }
            public void SetTriggerOutMinSpacingPixel(long lPixels)
            {
                HardwareTree.RtTriggerSignalsSetTriggerOutMinSpacingPixel((int)Index, (int)lPixels);
            }
            #endregion public methods
        }

        /// <summary>
        /// A detector names its enable switch, DACs, mode port and group by RtId. The build
        /// resolves those ids, derives the supported modes, adds the detector and stores the DACs
        /// and switch it found. The detector group pass then sets DetectorType.
        /// </summary>
        [Serializable]
        public class RtIoDetector : RtIoObject
        {
            #region member variables
            private RtIoDac m_AmplifierDac;
            private RtIoDac m_HVGainDac;
            private RtIoDac m_OffsetDac;
            private RtIoSwitch m_EnableSwitch;
            #endregion member variables
            #region public methods
            public RtIoDetector(string rtId = RtIoObject.InvalidRtId)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                Index = InvalidIndex;
                // Holds 65535 until InitFromXML reads it. The build offers FCS mode whenever it is
                // not zero and passes it to the controller as an int.
                FcsReceiveAddress = InvalidIndex;
                EnableSwitchId = string.Empty;
                HVGainDacId = string.Empty;
                AmplifierDacId = string.Empty;
                OffsetDacId = string.Empty;
                ModeDioId = string.Empty;
                DetectorGroupId = string.Empty;
                NumberInDetectorGroup = InvalidIndex;
                NumberGrabberChannels =0;
                // Stays -1 until a detector group includes this detector in its numbered sequence
                // during the build.
                DetectorType = (MTBRTDetectorGroupType)(-1);
            }
            #region properties
            public uint FcsReceiveAddress
            {
                get;
                private set;
            }
            public string EnableSwitchId
            {
                get;
                private set;
            }
            public string HVGainDacId
            {
                get;
                private set;
            }
            public string AmplifierDacId
            {
                get;
                private set;
            }
            public string OffsetDacId
            {
                get;
                private set;
            }
            public string ModeDioId
            {
                get;
                private set;
            }
            public string DetectorGroupId
            {
                get;
                private set;
            }
            /// <summary>
            /// Position within the group, starting at 1. The group build collects members 1, 2, 3
            /// and so on, and stops at the first missing number.
            /// </summary>
            public uint NumberInDetectorGroup
            {
                get;
                private set;
            }
            public uint NumberGrabberChannels
            {
                get;
                private set;
            }
            public MTBRTDetectorGroupType DetectorType
            {
                get;
                set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            #endregion
            /// <summary>
            /// Every attribute here is required. A missing one throws NullReferenceException
            /// instead of returning false.
            /// </summary>
            public override bool InitFromXML(XmlNode node)
            {
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                FcsReceiveAddress = Convert.ToUInt32(node.Attributes["FcsReceiveAddress"].InnerXml);
                EnableSwitchId = node.Attributes["EnableSwitchId"].InnerXml;
                HVGainDacId = node.Attributes["HVGainDacId"].InnerXml;
                AmplifierDacId = node.Attributes["AmplifierDacId"].InnerXml;
                OffsetDacId = node.Attributes["OffsetDacId"].InnerXml;
                ModeDioId = node.Attributes["ModeDioId"].InnerXml;
                DetectorGroupId = node.Attributes["DetectorGroupId"].InnerXml;
                NumberInDetectorGroup = Convert.ToUInt32(node.Attributes["NumberInDetectorGroup"].InnerXml);
                NumberGrabberChannels = Convert.ToUInt32(node.Attributes["NumberGrabberChannels"].InnerXml);
                return true;
            }
            /// <summary>
            /// The Set methods are called by BuildRtHardwareTree after the detector is added.
            /// Before that, or for an id that matched nothing, the getters return null.
            /// </summary>
            public void SetHvGainDac(RtIoDac gainDac)
            {
                m_HVGainDac = gainDac;
            }
            public RtIoDac GetHvGainDac()
            {
                return m_HVGainDac;
            }
            public void SetAmplifierDac(RtIoDac amplifierDac)
            {
                m_AmplifierDac = amplifierDac;
            }
            public RtIoDac GetAmplifierDac()
            {
                return m_AmplifierDac;
            }
            public void SetOffsetDac(RtIoDac offsetDac)
            {
                m_OffsetDac = offsetDac;
            }
            public RtIoDac GetOffsetDac()
            {
                return m_OffsetDac;
            }
            public void SetEnableSwitch(RtIoSwitch enableSwitch)
            {
                m_EnableSwitch = enableSwitch;
            }
            public RtIoSwitch GetEnableSwitch()
            {
                return m_EnableSwitch;
            }
            #endregion public methods
        }

        #region nested classes
        /// <summary>
        /// A group of detectors of one type. The build finds its members through each detector's
        /// DetectorGroupId and NumberInDetectorGroup, passes their indices with the data mode and
        /// pipeline delay, and copies DetectorType to each member.
        /// </summary>
        [Serializable]
        public class RtIoDetectorGroup : RtIoObject
        {
            #region member variables
            /// <summary>
            /// Defaults to Acdc14bit. Only a DataMode attribute that parses replaces it.
            /// </summary>
            private MTBRTDetectorLvdsDataModes m_LvdsDataMode;
            /// <summary>
            /// Stays 0 when PipelineDelay is missing, and becomes 1 when the attribute does not
            /// parse.
            /// </summary>
            private int m_PipelineDelay;
            #endregion member variables

            public RtIoDetectorGroup(string rtId = RtIoObject.InvalidRtId)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                Index = InvalidIndex;
                DetectorType = (MTBRTDetectorGroupType)(-1);
                RtIoDetectorList = new List<string>();
                m_LvdsDataMode = MTBRTDetectorLvdsDataModes.Acdc14bit;
            }
            #region public properties
            public MTBRTDetectorGroupType DetectorType
            {
                get;
                private set;
            }
            public List<string> RtIoDetectorList
            {
                get;
                private set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            public MTBRTDetectorLvdsDataModes LvdsDataMode { get { return m_LvdsDataMode; } }
            public int PipelineDelay { get { return m_PipelineDelay; } }
            #endregion

            #region public methods

            /// <summary>
            /// Type is required and parsed ignoring case, and an unknown name throws. DataMode and
            /// PipelineDelay are optional.
            /// </summary>
            public override bool InitFromXML(XmlNode node)
            {
                // Once the base checks pass, the required Type is parsed with Enum.Parse. It also
                // accepts a numeric string, so "2" yields the value 2 whether or not a name exists
                // for it. A missing Type throws NullReferenceException.
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }
                // read required attributes

                DetectorType = (MTBRTDetectorGroupType)(Enum.Parse(typeof(MTBRTDetectorGroupType), node.Attributes["Type"].InnerXml, true));

                // read optional attributes
                if (node.Attributes["DataMode"] != null && !Enum.TryParse(node.Attributes["DataMode"].InnerText.Replace('|', ','), true, out m_LvdsDataMode))
                {
                    // '|' in DataMode is turned into ',' so that a flag list like "A|B" parses as
                    // a combination. A value that does not parse falls back to Acdc14bit.
                    m_LvdsDataMode = MTBRTDetectorLvdsDataModes.Acdc14bit;
                }

                if (node.Attributes["PipelineDelay"] != null && !int.TryParse(node.Attributes["PipelineDelay"].InnerText, out m_PipelineDelay))
                {
                    // A PipelineDelay that does not parse becomes 1. A missing attribute leaves
                    // the field at 0.
                    m_PipelineDelay = 1;
                }
                return true;
            }

            #endregion public methods
        }

        /// <summary>
        /// An integrator uses an I/O port and an optional enable switch, both named by RtId and
        /// resolved at build time. It also carries two time-constant indices that are passed to the
        /// controller unchanged.
        /// </summary>
        [Serializable]
        public class RtIoIntegrator : RtIoObject
        {
            public RtIoIntegrator(string rtId = RtIoObject.InvalidRtId)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                Index = InvalidIndex;
                // Type holds 65535 until InitFromXML. The build converts it to the controller's
                // integrator type enum by its number.
                Type = InvalidIndex;
                EnableSwitchId = string.Empty;
                IoPortId = string.Empty;
                IoPortTimeConstIndex = ushort.MaxValue;
                DacTimeConstIndex = ushort.MaxValue;
            }
            #region public properties
            public uint Type
            {
                get;
                private set;
            }
            public string EnableSwitchId
            {
                get;
                private set;
            }
            public string IoPortId
            {
                get;
                private set;
            }
            public int IoPortTimeConstIndex
            {
                get;
                private set;
            }
            public int DacTimeConstIndex
            {
                get;
                private set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            #endregion

            /// <summary>
            /// EnableSwitchId is optional. IoPortId, Type and both time-constant indices are
            /// required, and a missing one throws.
            /// </summary>
            public override bool InitFromXML(XmlNode node)
            {
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                if (null != node.Attributes["EnableSwitchId"])
                {
                    EnableSwitchId = node.Attributes["EnableSwitchId"].InnerXml;
                }
                IoPortId = node.Attributes["IoPortId"].InnerXml;
                // Type and both indices are decimal text. Type must fit a uint and the indices an
                // int, otherwise Convert throws.
                Type = Convert.ToUInt32(node.Attributes["Type"].InnerXml);
                IoPortTimeConstIndex = Convert.ToInt32(node.Attributes["IoPortTimeConstIndex"].InnerXml);
                DacTimeConstIndex = Convert.ToInt32(node.Attributes["DacTimeConstIndex"].InnerXml);
                return true;
            }
        }
        /// <summary>
        /// A scanner names its DAC, enable switch, power switch and readback detector by RtId. The
        /// build resolves the DAC, the enable switch and the detector, and passes ScannerType as
        /// its number.
        /// </summary>
        [Serializable]
        public class RtIoScanner : RtIoObject
        {
            public RtIoScanner(string rtId = RtIoObject.InvalidRtId)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                Index = InvalidIndex;
                ScannerDacId = string.Empty;
                EnableSwitchId = string.Empty;
                PowerSwitchId = string.Empty;
                ReadbackDetectorId = string.Empty;
                ScannerType = MTBRTScannerType.Galvo;
                VelosityCorrectionID = string.Empty;
                PositionCorrectionID = string.Empty;
                ErrorCorrectionID = string.Empty;
                GainCorrectionID = string.Empty;
                OffsetCorrectionID = string.Empty;
            }
            #region public properties
            public string ScannerDacId
            {
                get;
                private set;
            }
            public string EnableSwitchId
            {
                get;
                private set;
            }
            public string PowerSwitchId
            {
                get;
                private set;
            }
            public string ReadbackDetectorId
            {
                get;
                private set;
            }
            public MTBRTScannerType ScannerType
            {
                get;
                private set;
            }
            public string VelosityCorrectionID
            {
                get;
                private set;
            }
            public string PositionCorrectionID
            {
                get;
                private set;
            }
            public string ErrorCorrectionID
            {
                get;
                private set;
            }
            public string GainCorrectionID
            {
                get;
                private set;
            }
            public string OffsetCorrectionID
            {
                get;
                private set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl
            {
                get;
                set;
            }
            public IAimRealtimeControllerHardwareTree HardwareTree
            {
                get;
                set;
            }
            #endregion

            public override bool InitFromXML(XmlNode node)
            {
                // After the base checks, EnableSwitchId, PowerSwitchId, ScannerDacId,
                // ReadbackDetectorId and ScannerType are required, and a missing one throws
                // NullReferenceException. Empty text is accepted, later matches no object, and
                // produces -1 at build time.
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                EnableSwitchId = node.Attributes["EnableSwitchId"].InnerXml;
                PowerSwitchId = node.Attributes["PowerSwitchId"].InnerXml;
                ScannerDacId = node.Attributes["ScannerDacId"].InnerXml;
                ReadbackDetectorId = node.Attributes["ReadbackDetectorId"].InnerXml;
                MTBRTScannerType scannerType;
                // The scanner type is parsed with case. A failed parse silently gives the enum's
                // default value and replaces the constructor's Galvo.
                Enum.TryParse(node.Attributes["ScannerType"].InnerXml, out scannerType);
                ScannerType = scannerType;
                // read optional attributes
                XmlNode optionalNamedNode = node["VelosityCorrectionID"];
                // The correction ids are read from child elements, not attributes. Missing
                // children leave them empty.
                if (optionalNamedNode != null)
                {
                    VelosityCorrectionID = optionalNamedNode.InnerText;
                }
                
                optionalNamedNode = node["PositionCorrectionID"];
                if (optionalNamedNode != null)
                {
                    PositionCorrectionID = optionalNamedNode.InnerText;
                }
                
                optionalNamedNode = node["ErrorCorrectionID"];
                if (optionalNamedNode != null)
                {
                    ErrorCorrectionID = optionalNamedNode.InnerText;
                }

                optionalNamedNode = node["GainCorrectionID"];
                if (optionalNamedNode != null)
                {
                    GainCorrectionID = optionalNamedNode.InnerText;
                }

                optionalNamedNode = node["OffsetCorrectionID"];
                if (optionalNamedNode != null)
                {
                    OffsetCorrectionID = optionalNamedNode.InnerText;
                }

                return true;
            }
        }

        /// <summary>
        /// An attenuator names its DAC and enable switch by RtId. The build passes their indices,
        /// or -1 for an id that matches nothing.
        /// </summary>
        [Serializable]
        public class RtIoAttenuator : RtIoObject
        {
            public RtIoAttenuator(string rtId = RtIoObject.InvalidRtId)
                : base(rtId, RtIoInterfaceBoard.InvalidBoardNumber)
            {
                Index = InvalidIndex;
                AttenuatorDacId = string.Empty;
                EnableSwitchId = string.Empty;
                ChannelNumber = ushort.MaxValue;
            }
            #region public properties
            public string AttenuatorDacId 
            { 
                get; 
                private set; 
            }
            public string EnableSwitchId
            {
                get;
                private set;
            }
            public int ChannelNumber
            {
                get;
                private set;
            }
            public IAimRealtimeControllerAsynchronControl AsynchCtrl { get; set; }
            #endregion

            public override bool InitFromXML(XmlNode node)
            {
                if (!base.InitFromXML(node))
                {
                    Log.Error(String.Concat(this, "InitFromXML(): base class call returned false!"));
                    return false;
                }

                // read required attributes
                if (null != node.Attributes["EnableSwitchId"])
                {
                    EnableSwitchId = node.Attributes["EnableSwitchId"].InnerXml;
                }
                // All attenuator attributes are optional, and missing ones keep the constructor
                // defaults.
                if (null != node.Attributes["AttenuatorDacId"])
                {
                    AttenuatorDacId = node.Attributes["AttenuatorDacId"].InnerXml;
                }
                if (null != node.Attributes["ChannelNumber"])
                {
                    // Decimal text. Non-numeric text, or a value outside the int range, throws.
                    ChannelNumber = Convert.ToInt32(node.Attributes["ChannelNumber"].InnerXml);
                }
                return true;
            }
        }

        /// <summary>
        /// An immutable pair handed to ValueChanged handlers. Both values pass through as object
        /// without conversion, so handlers must know the type each object reports.
        /// </summary>
        public class ValueChangedEventArgs : EventArgs
        {
            private readonly object m_NewValue;
            private readonly object m_TimeStamp;

            public ValueChangedEventArgs(object newValue, object timeStamp)
            {
                m_NewValue = newValue;
                m_TimeStamp = timeStamp;
            }
            public object NewValue
            {
                get
                {
                    return m_NewValue;
                }
            }
            public object TimeStamp
            {
                get
                {
                    return m_TimeStamp;
                }
            }
        }

        public delegate void OnValuesChangedHandler(string portKey, object newValue, object timeStamp);
        #endregion nested classes

        #region singleton
        private static MTBRTCtrlRTWrapperManager instance;

        /// <summary>
        /// The singleton pattern does not guarantee the instance to be unique.
        /// Multiple AppDomains may end up creating multiple instances.
        /// </summary>
        public static MTBRTCtrlRTWrapperManager Instance
        {
            get
            {
                // Created on first access. The constructor also takes the MTBRTRTSConnection
                // singleton.
                return instance ?? (instance = new MTBRTCtrlRTWrapperManager());
            }
        }
        #endregion singleton

        #region private
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards Initialize, Uninitialize and BuildHardwareTree. AddRtIoObject, GetRtIoObject and
        /// the other registry readers run without taking it.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// One entry per client id, with no duplicates. Teardown waits until the list is empty.
        /// </summary>
        private readonly List<string> clients = new List<string>(); // registered client ids (transparency);
        /// <summary>
        /// The registry of all objects, keyed by RtId. It is not readonly because it is passed by
        /// ref to the polling manager. ReleaseHardwareTree empties it in place, so the manager
        /// keeps seeing the same dictionary instance.
        /// </summary>
        private Dictionary<string, RtIoObject> m_RtIoObjects = new Dictionary<string, RtIoObject>();
        /// <summary>
        /// Taken once from the connection singleton in the constructor. Every controller interface
        /// property below reads through it.
        /// </summary>
        private readonly MTBRTRTSConnection rtsConnection;
        private ZENLELIO.MTB.Api.RtInterfaceType usedInterfaceType;
        /// <summary>
        /// Null until the first SetResync call, which then fixes the choice for this instance.
        /// </summary>
        private bool? useResync;
        /// <summary>
        /// Exists only between a successful build and the next teardown. PollingFrequency and
        /// ForcePolling do nothing while it is null.
        /// </summary>
        private MTBRTCtrlPollingManager pollingManager;
        #endregion private

        #region ctor
        private MTBRTCtrlRTWrapperManager()
        {
            rtsConnection = MTBRTRTSConnection.Instance;
        }
        #endregion ctor

        #region eventhandler
        public event MarkerReceivedHandler OnMarkerReceivedEvent;
        public event EventHandler OnMicoIfHsTemperatureEmergency;
        public event EventHandler InterfaceBoardDetectionDone;
        public event EventHandler DeviceDetectionDone;
        /// <summary>
        /// Raised under lockObj at the start of every build that actually runs, before any object
        /// is added. When the tree is already built, the event is skipped.
        /// </summary>
        public event EventHandler HardwareTreePrepareBuildEvent;
        /// <summary>
        /// Raised under lockObj only after a successful build, once start values are written and
        /// before polling starts.
        /// </summary>
        public event EventHandler HardwareBuildDoneEvent;
        #endregion

        #region public properties

        /// <summary>
        /// These forwarders return null when there is no connection object, so callers test for
        /// null instead of catching exceptions.
        /// </summary>
        public RealtimeControllerWrapper RTWrapper
        {
            get
            {
                return null != rtsConnection ?
                                rtsConnection.RTWrapper :
                                null;
            }
        }
        public MTBRTRTSConnection.IRtsHardwareInfo DetectedHardwareInfo
        {
            get
            {
                return null != rtsConnection ?
                                rtsConnection.FoundHardwareInfo :
                                null;
            }
        }
        public bool IsInitialized
        {
            get
            {
                // All four controller interfaces must be present. The scan-task and scan-job calls
                // below do nothing until then.
                return (null != RTWrapper &&
                        null != RTHardwareTree &&
                        null != AsynchCtrl &&
                        null != GlobalSettings);
            }
        }


        public bool SimulationMode
        {
            get
            {
                // Without a connection object, this reports simulation mode.
                return null != rtsConnection ?
                                rtsConnection.SimulationMode :
                                true;
            }
        }
        /// <summary>
        /// True between a successful BuildRtHardwareTree and ReleaseHardwareTree. AddRtIoObject,
        /// BuildHardwareTree and ResetIoObjectsToDefaultValues all test it.
        /// </summary>
        public bool IsHardwareTreeBuild
        {
            get;
            private set;
        }
        /// <summary>
        /// Read by SetInterfaceType to refuse a type change while connected.
        /// </summary>
        internal bool IsConnectedToRtSystem
        {
            get;
            private set;
        }
        #endregion public properties

        #region private properties
        private IAimRealtimeControllerAsynchronControl AsynchCtrl
        {
            get
            {
                return null != rtsConnection ?
                                rtsConnection.AsynchCtrl :
                                null;
            }
        }
        private IAimRealtimeControllerGlobalSettings GlobalSettings
        {
            get
            {
                return null != rtsConnection ?
                                rtsConnection.GlobalSettings :
                                null;
            }
        }

        private IAimRealtimeControllerHardwareTree RTHardwareTree
        {
            get
            {
                return null != rtsConnection ?
                                rtsConnection.RTHardwareTree :
                                null;
            }
        }
        #endregion private properties

        public static uint UInt32FromHexString(string data)
        {
            // Only a lowercase "0x" prefix is stripped. "0X10" makes Parse throw FormatException.
            // Examples: "0x1F" and "1F" give 31, and "" and "0x" give 0. A null argument throws.
            if (data.StartsWith("0x"))
                data = data.Substring(2);
            return UInt32.Parse(data.Length == 0 ? "0" : data, NumberStyles.AllowHexSpecifier);
        }
        public static string UInt32ToHexString(uint value)
        {
            // For example, 255 becomes "0xFF" and 0 becomes "0x0".
            return string.Format("0x{0:X}", value);
        }

        #region IMTBRTCtrlRTWrapperManager
        /// <summary>
        /// Registers a client under lockObj: it sets the simulation mode, initializes the
        /// connection, then records clientId. A null clientId is accepted and logged as
        /// "[unknown]".
        /// </summary>
        public bool Initialize(String clientId, bool simulated)
        {
            Log.InfoFormat("Initialize({0}, {1})", clientId, simulated);
            lock (lockObj)
            {
                try
                {
                    // The simulation mode is set before the connection initializes. If either step
                    // fails, the client is not registered.
                    rtsConnection.SimulationMode = simulated;
                    Log.Info("Initialize(): client \"" + (clientId ?? "[unknown]") + "\" set RTConnection simulation mode successfully to \"" + simulated + "\".");
                }
                catch (MTBException e)
                {
                    Log.Error("Initialize(): client \"" + (clientId ?? "[unknown]") + "\" failed to change RTConnection simulation mode to \"" + simulated + "\". Exception occured: " + e.Message);
                    return false;
                }
                // The connection is initialized on every call, even for a client that is already
                // registered. A false result leaves the client unregistered, although the
                // simulation mode has already been changed.
                if (!rtsConnection.Initialize())
                    return false;
                // Repeated calls by the same client register it only once, so a single
                // Uninitialize call removes it.
                if (!clients.Contains(clientId))
                    clients.Add(clientId);
                return (true);
            }
        }

        /// <summary>
        /// Unregisters a client under lockObj and runs teardown only when no client is left. Unlike
        /// Initialize, any exception is logged and rethrown instead of turned into false.
        /// </summary>
        public bool Uninitialize(String clientId)
        {
            Log.InfoFormat("Uninitialize({0})", clientId);
            try
            {
                lock (lockObj)
                {
                   
                    // Removing an unknown client only logs a warning. If the list is already
                    // empty, the full teardown runs again.
                    if (!clients.Remove(clientId))
                        Log.Warn("Uninitialize(): client \"" + clientId + "\" not found in client list!");

                    // Teardown runs only when the last registered client leaves. Polling is
                    // stopped before the tree is released because the polling manager works on the
                    // same object dictionary.
                    if (0 == clients.Count)
                    {
                        Log.Info("Uninitialize(): m_Clients.Count == 0 => start uninitialize ...");
                        UninitializePollingManager();
                        ReleaseHardwareTree();
                        DisconnectFromRtSystem();
                        // The connection is uninitialized last, after polling has stopped and all
                        // objects have let go of its interfaces.
                        rtsConnection.Uninitialize();
                        Log.Info("Uninitialize(): uninitialization done.");
                    }
                    else
                    {
                        if (Log.IsInfoEnabled)
                          Log.Info("Uninitialize(): m_Clients.Count == " + clients.Count + " => nothing to do.");
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Uninitialize(): Exception occurred: " + e.Message, e);
                // The exception is logged and then rethrown to the caller.
                throw;
            }
        }
        /// <summary>
        /// Request a hardware dump of realtime wrapper and interface board driver to the logs.
        /// <para>This should be called on an unsuccessful realtime start to create information on the hardware components to be used for diagnostics.</para>
        /// </summary>
        public void LogRtWrapperAndRtsDump()
        {
            // Writes the RT server dump before the wrapper dump. Nothing is logged when there is
            // no connection object.
            if (null != rtsConnection)
            {
                rtsConnection.LogRtsDump();
                rtsConnection.LogWrapperDump();
            }
        }
        public bool BuildHardwareTree()
        {
            lock (lockObj)
            {
                // Once built, the tree is never rebuilt here. ReleaseHardwareTree must run first.
                // The steps that follow keep a fixed order: announce the prepare, build, write
                // start values, and only on success raise HardwareBuildDoneEvent and start
                // polling. Start values are only written when the tree counts as built.
                if (IsRtHardwareTreeBuild())
                    return true;

                // inform components that hardware tree is not usable any more 
                OnHardwareTreePrepareBuild(new EventArgs());

                // build hardware tree
				bool success = BuildRtHardwareTree();

                // reset all io objects to detfault value
                ResetIoObjectsToDefaultValues();
				
				// INFORM COMPONENTS THAT REALTIME-HW-BUILD IS COMPLETED
				if (success)
                {
					// Polling starts after the build-done handlers have run, so subscribers see
					// the tree before the first polled value.
					OnHardwareBuildDone(new HardwareTreeBuildDoneEventArgs());

					// initialize polling manager
					InitializePollingManager();
				}
				// On false, the prepare event has already fired, but no build-done event follows
				// and polling stays off.
				return success;
            }
        }

        /// <summary>
        /// Looks up a detected board by its number. Every failure returns false with boardInfo set
        /// to null and logs a warning instead of throwing.
        /// </summary>
        public bool GetInterfaceBoardInfo(uint boardNumber, out MTBRTRTSConnection.IInterfaceBoard boardInfo)
        {
            boardInfo = null;
            if (null == DetectedHardwareInfo)
            {
                Log.WarnFormat("GetInterfaceBoardInfo({0}): hardware detection not yet done!", boardNumber);
                return false;
            }
            // Detected boards are indexed by board number: with two detected boards, numbers 0 and
            // 1 are found.
            if (boardNumber < 0 || boardNumber + 1 > DetectedHardwareInfo.InterfaceBoards.Count)
            {
                Log.WarnFormat("GetInterfaceBoardInfo({0}): interface board with number {0} not found!", boardNumber);
                return false;
            }
            // The range check above keeps this index inside the detected list, so the lookup
            // itself cannot go out of range.
            boardInfo = DetectedHardwareInfo.InterfaceBoards[(int)boardNumber];
            if (boardInfo == null)
            {
                Log.WarnFormat("GetInterfaceBoardInfo({0}): interface board with number {0} holds an empty board info!", boardNumber);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The configured location of an LVDS device read from XML, plus the detected device info
        /// that ResolveLvdsConfig attaches. Can29BusSelect packs the detected location into one
        /// value, computed once on the first read.
        /// </summary>
        public class LvdsDeviceConfig
        {
            /// <summary>
            /// uint.MaxValue marks a value not yet computed. Can29BusSelect fills it in, or a
            /// BusSelect attribute sets it directly.
            /// </summary>
            private uint m_BusSelect = uint.MaxValue;
            /// <summary>
            /// Added to the base address when the bus select is computed. A BusSelectOffset
            /// attribute replaces it.
            /// </summary>
            private uint m_BusSelectOffset = 2;

            public LvdsDeviceConfig()
            {
                // Fields the XML leaves out keep 65535 and are passed as they are to the
                // detected-hardware lookup in ResolveLvdsConfig.
                ConfiguredInterfaceBoardNumber = ushort.MaxValue;
                ConfiguredLvdsLinkNumber = ushort.MaxValue;
                ConfiguredDeviceName = "";
                ConfiguredBaseAddress = ushort.MaxValue;
                DetectedDeviceInfo = null;
            }

            public uint ConfiguredInterfaceBoardNumber
            {
                get;
                private set;
            }
            public uint ConfiguredLvdsLinkNumber
            {
                get;
                private set;
            }
            public string ConfiguredDeviceName
            {
                get;
                private set;
            }
            public uint ConfiguredBaseAddress
            {
                get;
                private set;
            }

            public virtual void InitFromXML(XmlNode node)
            {
                // HardwareName is required once a node is given. The other attributes are optional
                // and read as hex.
                if (null == node)
                    return; // keep defaults

                // When a node is given, a missing HardwareName throws NullReferenceException. The
                // numeric attributes are read as hex, so "0x1" and "1" both give 1.
                ConfiguredDeviceName = node.Attributes["HardwareName"].InnerXml;
                if (null != node.Attributes["BaseAddress"])
                {
                    ConfiguredBaseAddress = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["BaseAddress"].InnerXml);
                }

                if (null != node.Attributes["InterfaceBoardNumber"])
                {
                    ConfiguredInterfaceBoardNumber = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["InterfaceBoardNumber"].InnerXml);
                }
                if (null != node.Attributes["LvdsLinkNumber"])
                {
                    ConfiguredLvdsLinkNumber = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["LvdsLinkNumber"].InnerXml);
                }
                if (null != node.Attributes["BusSelectOffset"])
                {
                    m_BusSelectOffset = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["BusSelectOffset"].InnerXml);
                }
                if (null != node.Attributes["BusSelect"])
                {
                    m_BusSelect = MTBRTCtrlRTWrapperManager.UInt32FromHexString(node.Attributes["BusSelect"].InnerXml);
                }
            }

            public MTBRTRTSConnection.ILvdsDeviceInfo DetectedDeviceInfo
            {
                get;
                set;
            }
            public int Can29BusSelect
            {
                get
                {
                    // uint.MaxValue means the value is not known yet. The value is computed once
                    // and cached in m_BusSelect, so later changes to DetectedDeviceInfo have no
                    // effect. A "BusSelect" attribute in the XML replaces the computation, and
                    // BusSelectOffset is then never used.
                    if (m_BusSelect == uint.MaxValue)
                    {
                        if (null != DetectedDeviceInfo)
                        {
                            // Any detected field still at ushort.MaxValue throws instead of
                            // producing a bus select from a placeholder. This happens on the first
                            // read, not when the config is resolved.
                            if (DetectedDeviceInfo.InterfaceBoardNumber == ushort.MaxValue)
                                throw new ArgumentOutOfRangeException(DetectedDeviceInfo.DeviceName + ": InterfaceBoardNumber '" + DetectedDeviceInfo.InterfaceBoardNumber + "' is not valid!");
                            if (DetectedDeviceInfo.LvdsLinkNumber == ushort.MaxValue)
                                throw new ArgumentOutOfRangeException(DetectedDeviceInfo.DeviceName + ": LvdsLinkNumber '" + DetectedDeviceInfo.LvdsLinkNumber + "' is not valid!");
                            if (DetectedDeviceInfo.BaseAddress == ushort.MaxValue)
                                throw new ArgumentOutOfRangeException(DetectedDeviceInfo.DeviceName + ": BaseAddress '" + DetectedDeviceInfo.BaseAddress + "' is not valid!");

                            // Packs the detected location into one word: board number in bits 24
                            // and up, LVDS link in bits 16 to 23, then base address plus offset
                            // added on top. For example, board 1, link 2, base address 0x100 and
                            // the default offset 2 give 0x01000000 | 0x00020000 = 0x01020000, plus
                            // 0x102, which is 0x01020102.
                            m_BusSelect = ((DetectedDeviceInfo.InterfaceBoardNumber << 24) |
                                                   (DetectedDeviceInfo.LvdsLinkNumber << 16)) +
                                                   DetectedDeviceInfo.BaseAddress + m_BusSelectOffset;
                        }
                        else
                        {
                            MTBRTCtrlRTWrapperManager.Log.ErrorFormat("Can29BusSelect_get(): device info of '{0}' not detected yet!", ConfiguredDeviceName);
                        }
                    }
                    // If no device info was detected, uint.MaxValue stays in place and is returned
                    // as -1. Any computed value of 0x80000000 or more also comes out negative
                    // after the int cast.
                    return (int)m_BusSelect;
                }
            }
        }

        /// <summary>
        /// Finds the detected device that matches the configured board, link, base address and
        /// name, and attaches it to the config. A null config throws NullReferenceException in the
        /// first log call.
        /// </summary>
        public bool ResolveLvdsConfig(LvdsDeviceConfig config)
        {
            Log.DebugFormat("ResolveLvdsConfig(): search detected hardware of device '{0}' ...", config.ConfiguredDeviceName);
            // An empty device name throws, and so does a missing hardware detection. A device that
            // is not found returns false and leaves DetectedDeviceInfo as it was.
            if (String.IsNullOrEmpty(config.ConfiguredDeviceName))
                throw new ArgumentOutOfRangeException("config", "Missing LVDS device name!");
            if (null == rtsConnection || null == rtsConnection.FoundHardwareInfo)
            {
                Log.Error("ResolveLvdsConfig(): Realtime hardware detection not yet done!");
                throw new MTBException("Realtime hardware detection not yet done!");
            }
            MTBRTRTSConnection.ILvdsDeviceInfo devInfo = rtsConnection.FoundHardwareInfo.GetLvdsDeviceInfo(
                config.ConfiguredInterfaceBoardNumber,
                config.ConfiguredLvdsLinkNumber,
                config.ConfiguredBaseAddress, 
                config.ConfiguredDeviceName);
            if (null == devInfo)
            {
                Log.WarnFormat("ResolveLvdsConfig(): no hardware for device {0} detected!", config.ConfiguredDeviceName);
                return false;
            }
            Log.DebugFormat("ResolveLvdsConfig(): hardware for device {0} detected.", config.ConfiguredDeviceName);
            // Once this is set, reading config.Can29BusSelect computes a value instead of
            // returning -1, as long as no field was cached earlier.
            config.DetectedDeviceInfo = devInfo;
            return true;
        }

        /// <summary>
        /// Not guarded by lockObj. The object is registered under its current RtId, so InitFromXML
        /// must have run first.
        /// </summary>
        public bool AddRtIoObject(RtIoObject rtObject)
        {
            // Objects can only be added before the tree is built. Adding one afterwards would
            // leave it without a controller index.
            if (IsHardwareTreeBuild)
            {
                Log.Warn("AddRtIoObject(): failed to add RtIoObject \"" + rtObject + "\" because the hardware tree has already been build!");
                return false;
            }
            // RtId is the dictionary key, so a second object with the same RtId is refused and the
            // first one stays. A null rtObject throws.
            if (m_RtIoObjects.ContainsKey(rtObject.RtId))
            {
                Log.Warn("AddRtIoObject(): failed to add RtIoObject \"" + rtObject + "\" because an object with this RtId has already been added!");
                return false;
            }
            // The object is stored as given, and the build later writes its Index and controller
            // references.
            m_RtIoObjects.Add(rtObject.RtId, rtObject);
            return true;
        }

        /// <summary>
        /// Used by the build to resolve cross-references. Callers cast the result with as, so an id
        /// that names an object of another type also yields null.
        /// </summary>
        public RtIoObject GetRtIoObject(string rtIoObjectKey)
        {
            RtIoObject obj;
            // Returns null for an unknown key. A null key makes TryGetValue throw
            // ArgumentNullException.
            m_RtIoObjects.TryGetValue(rtIoObjectKey, out obj);
            return obj;
        }

        public string GetHardwareTreeInfo()
        {
            string result = string.Empty;
            // Groups the base objects by board, then link number, then base address. Objects whose
            // board number matches no configured board are only logged.
            var Boards = m_RtIoObjects.Values.Select((RtIoObject obj) => { return obj as RtIoInterfaceBoard; }).Where(ifBoard => null != ifBoard).ToDictionary(ifBoard => ifBoard, (MTBRTCtrlRTWrapperManager.RtIoInterfaceBoard ifBoard) => new Dictionary<uint, Dictionary<uint, List<MTBRTCtrlRTWrapperManager.RtIoBaseObject>>>());
            foreach (MTBRTCtrlRTWrapperManager.RtIoObject rtObj in m_RtIoObjects.Values)
            {
                RtIoBaseObject rtIoObject = rtObj as RtIoBaseObject;
                if (null != rtIoObject)
                {
                    // find the board
                    var board = Boards.Keys.FirstOrDefault(key => key.BoardNumber == rtIoObject.InterfaceBoardNumber);
                    if (null != board)
                    {
                        var lvdsLinks = Boards[board];
                        if (!lvdsLinks.ContainsKey(rtIoObject.LinkNumber))
                        {
                            // add lvds link number to list
                            lvdsLinks.Add(rtIoObject.LinkNumber, new Dictionary<uint, List<MTBRTCtrlRTWrapperManager.RtIoBaseObject>>());
                        }
                        var baseAddresses = lvdsLinks[rtIoObject.LinkNumber];
                        if (!baseAddresses.Keys.Contains(rtIoObject.BaseAddress))
                        {
                            // add base address to list
                            baseAddresses.Add(rtIoObject.BaseAddress, new List<MTBRTCtrlRTWrapperManager.RtIoBaseObject>());
                        }
                        // add rtobject to base address list
                        baseAddresses[rtIoObject.BaseAddress].Add(rtIoObject);
                    }
                    else
                    {
                        Log.Warn("GetHardwareTreeInfo(): no RtIoInterfaceBoard found for RtIoBaseObject '" + rtIoObject.RtId + "'!");
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns scanner RtIds in the registry's enumeration order. The list is empty when there
        /// are no scanners.
        /// </summary>
        public List<string> GetAllScannerRtId()
        {
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> objKV in m_RtIoObjects)
            {
                MTBRTCtrlRTWrapperManager.RtIoScanner scanner = objKV.Value as MTBRTCtrlRTWrapperManager.RtIoScanner;
                if (null != scanner)
                {
                    result.Add(scanner.RtId);
                }
            }
            return result;
        }
        #endregion //IMTBRTCtrlRTWrapperManager

        #region Primer
        /// <summary>
        /// Writes start values after a build: switches and output ports only when PostInit is set,
        /// DACs every time. An object without a controller drops the write inside its own Value
        /// setter.
        /// </summary>
        private void ResetIoObjectsToDefaultValues()
        {
            // Without a hardware tree interface, the method returns at once without logging.
            if (null == RTHardwareTree)
                return;

            // Start values are only written into a built tree. A failed build therefore skips this
            // step.
            if (!IsHardwareTreeBuild)
            {
                Log.Warn(this + "::ResetIoObjectsToDefaultValues(): hardware tree is not build yet!");
                return;
            }

            // The try block wraps the whole loop, so one exception stops the start values for all
            // objects that come after it in enumeration order.
            try
            {
                // reset hardware objects here
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> kv in m_RtIoObjects)
                {
                    // These types have no start value. They are skipped without the "no
                    // defaultvalues" info log.
                    if (kv.Value is MTBRTCtrlRTWrapperManager.RtIoInterfaceBoard
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoAdc
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoIntegrator
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoScanner
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoAttenuator
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoDetector
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoDetectorGroup
                        || kv.Value is MTBRTCtrlRTWrapperManager.RtIoTrigger)
                    {
                        continue;
                    }
                    if (kv.Value is MTBRTCtrlRTWrapperManager.RtIoSwitch)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoSwitch obj = kv.Value as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                        if (obj.PostInit)
                        {
                            // Assigning Value calls SetSwitches with this switch's index.
                            obj.Value = obj.PostInitValue;
                        }
                    }
                    else if (kv.Value is MTBRTCtrlRTWrapperManager.RtIoPort)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoPort obj = kv.Value as MTBRTCtrlRTWrapperManager.RtIoPort;
                        // Only output ports with PostInit get a start value. In and InOut ports
                        // are left as they are.
                        if (obj.PortMode == enumRtIOPortMode.eRtIOPortMode_Out && obj.PostInit)
                        {
                            obj.Value = obj.PostInitValue;
                        }
                    }
                    else if (kv.Value is MTBRTCtrlRTWrapperManager.RtIoDac)
                    {
                        // Example: with MinValue 0, MaxValue 10 and PostInit false, 0 is written.
                        // With MinValue 1 and no PostInit, 0 lies outside the range and nothing is
                        // sent.
                        MTBRTCtrlRTWrapperManager.RtIoDac obj = kv.Value as MTBRTCtrlRTWrapperManager.RtIoDac;
                        // A DAC is always written: PostInitValue when PostInit is set, otherwise
                        // 0. A value outside MinValue..MaxValue is silently dropped by the setter.
                        obj.Value = obj.PostInit ? obj.PostInitValue : 0;
                    }
                    else
                    {
                        Log.Info(this + "::ResetIoObjectsToDefaultValues(): no defaultvalues available for \"" + kv.Value + "\"!.");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(this + "::ResetIoObjectsToDefaultValues(): settings default values caused exception: '" + e.Message + "'!");
            }
        }
        /// <summary>
        /// Translates a configured board and link number into the controller indices that the add
        /// calls need.
        /// </summary>
        private bool GetInterfaceBoardIndexAndLinkIndex(
            uint interfaceBoardNumber,
            uint lvdsLinkNumber,
            out uint interfaceBoardIndex,
            out uint linkIndex)
        {
            // Both outputs start at 65535. Example: boards numbered 0 and 2, enumerated in that
            // order, get Index 0 and 1. An object on board 2, link 5 then gets board index 1 and
            // link index 5.
            interfaceBoardIndex = ushort.MaxValue;
            linkIndex = ushort.MaxValue;
            foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> kv in m_RtIoObjects)
            {
                MTBRTCtrlRTWrapperManager.RtIoInterfaceBoard ib = kv.Value as MTBRTCtrlRTWrapperManager.RtIoInterfaceBoard;
                if (null != ib && ib.BoardNumber == interfaceBoardNumber)
                {
                    interfaceBoardIndex = ib.Index;
                    linkIndex = ib.GetLinkIndex(lvdsLinkNumber);
                    // The lookup stops at the first board with this number. It fails when that
                    // board never got an index, or when the link number is still ushort.MaxValue.
                    return (interfaceBoardIndex != ushort.MaxValue && linkIndex != ushort.MaxValue);
                }
            }
            return false;
        }
        private void OnInterfaceBoardDetectionDone()
        {
            if (null != InterfaceBoardDetectionDone)
            {
                // Subscribers receive null instead of an EventArgs instance.
                InterfaceBoardDetectionDone(this, null);
            }
        }
        private void OnDeviceDetectionDone()
        {
            if (null != DeviceDetectionDone)
            {
                DeviceDetectionDone(this, null);
            }
        }
        /// <summary>
        /// Passes e on unchanged. BuildHardwareTree supplies a new EventArgs each time.
        /// </summary>
        private void OnHardwareTreePrepareBuild(EventArgs e)
        {
            //inform the user that the hardwaretree will be built
            if (null != HardwareTreePrepareBuildEvent)
            {
                HardwareTreePrepareBuildEvent(this, e);
            }
        }
        private void OnHardwareBuildDone(EventArgs e)
        {
            //inform the user that the hardwaretree is ready to use
            if (null != HardwareBuildDoneEvent)
            {
                HardwareBuildDoneEvent(this, e);
            }
        }

        // for debugoutput help
        public void GetNameRtIoPorts(out List<string> RtIoPortNames)
        {
            // Builds a new list on each call, in registry enumeration order. The four methods
            // below follow the same pattern for ADCs, DACs, switches and triggers.
            RtIoPortNames = new List<string>();
            foreach (var ioPortsArray in m_RtIoObjects)
            {
                var ioPort = ioPortsArray.Value as MTBRTCtrlRTWrapperManager.RtIoPort;
                if (ioPort != null)
                    RtIoPortNames.Add(ioPort.RtId);
            }
        }
        public void GetNameRtAdcs(out List<string> RtAdcNames)
        {
            RtAdcNames = new List<string>();
            foreach (var ioAdcArray in m_RtIoObjects)
            {
                var ioAdc = ioAdcArray.Value as MTBRTCtrlRTWrapperManager.RtIoAdc;
                if (ioAdc != null)
                    RtAdcNames.Add(ioAdc.RtId);
            }
        }
        public void GetNameRtDacs(out List<string> RtDacNames)
        {
            RtDacNames = new List<string>();
            foreach (var ioDacsArray in m_RtIoObjects)
            {
                var ioDac = ioDacsArray.Value as MTBRTCtrlRTWrapperManager.RtIoDac;
                if (ioDac != null)
                    RtDacNames.Add(ioDac.RtId);
            }
        }
        public void GetNameRtSwitches(out List<string> RtSwitchNames)
        {
            RtSwitchNames = new List<string>();
            foreach (var switchesArray in m_RtIoObjects)
            {
                var rtSwitch = switchesArray.Value as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                if (rtSwitch != null)
                    RtSwitchNames.Add(rtSwitch.RtId);
            }
        }
        public void GetNameRtTriggers(out List<string> RtTriggerNames)
        {
            RtTriggerNames = new List<string>();
            foreach (var triggerSignalArray in m_RtIoObjects)
            {
                var triggerSignal = triggerSignalArray.Value as MTBRTCtrlRTWrapperManager.RtIoTrigger;
                if (triggerSignal != null)
                    RtTriggerNames.Add(triggerSignal.RtId);
            }
        }
        /// <summary>
        /// Asks the controller, not the registry, so the count reflects what was added to the tree.
        /// With no tree, or when the call throws, the result is 0 and nothing is logged.
        /// </summary>
        public int GetNumberOfRtAttenuators()
        {
            if (RTHardwareTree != null)
            {
                try
                {
                    int pSize;
                    RTHardwareTree.RtAttenuatorsGetSize(out pSize);
                    return pSize;
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }
        /// <summary>
        /// Forwards to the wrapper only while IsInitialized holds. Exceptions are logged and not
        /// passed on.
        /// </summary>
        public void SetScanTaskArraySize(int iSize)
        {
            try
            {
                // Before initialization, or when the call throws, nothing is sent. The getters
                // below return 0 or null in the same cases.
                if (IsInitialized)
                    RTWrapper.SetScanTaskArraySize(iSize);
            }
            catch (Exception e)
            {
                Log.Error("SetScanTaskArraySize() caused exception: '" + e.Message + "'!");
            }
        }
        public int GetScanTaskArraySize()
        {
            try
            {
                if (IsInitialized)
                    return RTWrapper.GetScanTaskArraySize();
            }
            catch (Exception e)
            {
                Log.Error("GetScanTaskArraySize() caused exception: '" + e.Message + "'!");
            }
            return 0;
        }
        public void SetScanJobArraySize(int indexTask, int iSize)
        {
            try
            {
                if (IsInitialized)
                    RTWrapper.SetScanJobArraySize(indexTask, iSize);
            }
            catch (Exception e)
            {
                Log.Error("SetScanJobArraySize() caused exception: '" + e.Message + "'!");
            }
        }
        public int GetScanJobArraySize(int indexTask)
        {
            try
            {
                if (IsInitialized)
                    return RTWrapper.GetScanJobArraySize(indexTask);
            }
            catch (Exception e)
            {
                Log.Error("GetScanJobArraySize() caused exception: '" + e.Message + "'!");
            }
            return 0;
        }
        /// <summary>
        /// Returns null when the manager is not initialized, when the wrapper's object is not a
        /// scan job, or when the call throws.
        /// </summary>
        public IAimRealtimeControllerScanJob GetScanJobInterface(int indexTask, int indexJob)
        {

            try
            {
                if (IsInitialized)
                {
                    // The wrapper returns an object, and the as cast yields null for anything that
                    // is not a scan job.
                    IAimRealtimeControllerScanJob Obj = RTWrapper.GetScanJob(indexTask, indexJob) as IAimRealtimeControllerScanJob;
                    if (null != Obj)
                        return Obj;
                }
            }
            catch (Exception e)
            {
                Log.Error("GetScanJobInterface() caused exception: '" + e.Message + "'!");
            }
            return null;
        }

        public void SetParkPosition(int scannerIndex, double position)
        {
            if (null == GlobalSettings)
            {
                // All the global-setting forwarders below skip the call when GlobalSettings is
                // missing, and they log exceptions instead of throwing.
                Log.Info("SetParkPosition(): GlobalSettings is NULL!");
                return;
            }
            try
            {
                GlobalSettings.SetParkPosition(scannerIndex, position);
            }
            catch (Exception e)
            {
                Log.Error("SetParkPosition() call of GlobalSettings.SetParkPosition() caused exception: '" + e.Message + "'!");
            }
        }
        public void EnableAttenuator(int attenuatorIndex, bool enable)
        {
            if (null == GlobalSettings)
            {
                Log.Info("EnableAttenuator(): GlobalSettings is NULL!");
                return;
            }
            try
            {
                GlobalSettings.EnableAttenuator(attenuatorIndex, enable);
            }
            catch (Exception e)
            {
                Log.Error("EnableAttenuator() call of GlobalSettings.EnableAttenuator() caused exception: '" + e.Message + "'!");
            }
        }
        public void SetAttenuator(int attenuatorIndex, double power)
        {
            if (null == GlobalSettings)
            {
                Log.Info("SetAttenuator(): GlobalSettings is NULL!");
                return;
            }
            try
            {
                GlobalSettings.SetAttenuator(attenuatorIndex, power);
            }
            catch (Exception e)
            {
                Log.Error("SetAttenuator(): call of GlobalSettings.SetAttenuator() caused exception: '" + e.Message + "'!");
            }
        }
        public void SetWaitMode(MTBRTGlobalSettingsWaitMode mode)
        {
            if (null == GlobalSettings)
            {
                Log.Info("SetWaitMode(): GlobalSettings is NULL!");
                return;
            }
            try
            {
                // Converted by numeric value, so MTBRTGlobalSettingsWaitMode and enumRtWaitMode
                // must keep matching numbers.
                GlobalSettings.SetWaitMode((enumRtWaitMode)mode);
            }
            catch (Exception e)

            {
                Log.Error("SetWaitMode() call of GlobalSettings.SetWaitMode() caused exception: '" + e.Message + "'!");
            }
        }
        /// <summary>
        /// Forwards the pulse length to GlobalSettings by trigger index.
        /// RtIoTrigger.SetTriggerPulseLength goes through the hardware tree instead.
        /// </summary>
        public void SetTriggerOutPulseLenght(int triggerIndex, double time)
        {
            if (null == GlobalSettings)
            {
                Log.Info("SetTriggerOutPulseLenght(): GlobalSettings is NULL!");
                return;
            }
            try
            {
                GlobalSettings.SetTriggerOutPulseLenght(triggerIndex, time);
            }
            catch (Exception e)
            {
                Log.Error("SetTriggerOutPulseLenght() call of GlobalSettings.SetTriggerOutPulseLenght() caused exception: '" + e.Message + "'!");
            }
        }
        /// <summary>
        /// eventSource is converted to enumRtEventSource by numeric value, so both enums must keep
        /// matching numbers.
        /// </summary>
        public void ConfigureEvent(MTBRTGlobalSettingsEventSource eventSource, int index, double timeInterval, MTBRTGlobalSettingsEventAction eventActionFlags, int actionReportMarker)
        {
            if (null == GlobalSettings)
            {
                Log.Info("ConfigureEvent(): GlobalSettings is NULL!");
                return;
            }
            try
            {
                // The flag enum is passed as its plain int value.
                GlobalSettings.ConfigureEvent((enumRtEventSource)eventSource, index, timeInterval, (int)eventActionFlags, actionReportMarker);
            }
            catch (Exception e)
            {
                Log.Error("ConfigureEvent() call of GlobalSettings.ConfigureEvent() caused exception: '" + e.Message + "'!");
            }
        }
        /// <summary>
        /// Reports Unknown when no polling manager exists, and writes are dropped in that case.
        /// After a successful build the frequency starts at Low.
        /// </summary>
        public MTBRTPortPollingFrequency PollingFrequency
        {
            get
            {
                if (pollingManager != null)
                    return pollingManager.PollingFrequency;
                return MTBRTPortPollingFrequency.Unknown;
            }
            set
            {
                if (pollingManager != null)
                    pollingManager.PollingFrequency = value;
            }
        }

        /// <summary>
        /// Creates the manager once per successful build. A call while one already exists does
        /// nothing.
        /// </summary>
        private void InitializePollingManager()
        {
            if (pollingManager == null)
            {
                if (m_RtIoObjects == null)
                    return;

                // The manager gets the same dictionary by reference and works on the live objects.
                pollingManager = new MTBRTCtrlPollingManager(ref m_RtIoObjects, RTWrapper);
                if (pollingManager == null)
                    return;

                pollingManager.Initialize();
                // Polling starts at Low after Initialize. The frequency only applies while a
                // manager exists, because the property getter reports Unknown and the setter is
                // ignored without one.
                pollingManager.PollingFrequency = MTBRTPortPollingFrequency.Low;
            }
        }
        /// <summary>
        /// Requests an immediate polling pass. It does nothing before a successful build or after
        /// teardown.
        /// </summary>
        public void ForcePolling()
        {
            if (pollingManager != null)
                pollingManager.ForcePollingWork();
        }
        private void UninitializePollingManager()
        {
            if (pollingManager != null)
            {
                // Polling is disabled before the manager is shut down. The field is cleared so the
                // next successful build creates a fresh manager.
                pollingManager.PollingFrequency = MTBRTPortPollingFrequency.Off;
                pollingManager.Uninitialze();
                pollingManager = null;
            }
        }

        public bool SetResync(bool useResync)
        {
            // The first call sets the value. Repeating the same value only warns. A different
            // value is refused once set.
            if (!this.useResync.HasValue)
            {
                Log.InfoFormat("SetResync({0})", useResync);
                this.useResync = useResync;
                return true;
            }
            if (this.useResync == useResync)
            {
                Log.WarnFormat("SetResync(): UseResync = \"{0}\" should not be set twice even it has the same value.", useResync);
                return true;
            }
            Log.ErrorFormat("SetResync(): UseResync has already been set to {0}! It must not be changed to {1} while RTS is allocated!", this.useResync, useResync);
            return false;
        }

        public bool SetInterfaceType(RtInterfaceType interfaceType)
        {
            if (interfaceType == usedInterfaceType)
            {
                Log.WarnFormat("SetInterfaceType({0}): interface type should not be set twice even it has the same value.", interfaceType);
                return true;
            }
            // The interface type can change freely while it is None or no RT system is connected.
            // The same value is accepted again with a warning.
            if (RtInterfaceType.None != usedInterfaceType && IsConnectedToRtSystem)
            {
                Log.ErrorFormat("SetInterfaceType({0}): interface type has already been set to {1}! It must not be changed to {2} while RTS is allocated!", interfaceType, usedInterfaceType, interfaceType);
                return false;
            }
            Log.InfoFormat("SetInterfaceType({0})", interfaceType);
            usedInterfaceType = interfaceType;
            return true;
        }

        #endregion Primer

        #region transparency event handler

        /// <summary>
        /// Logs at debug level and passes the marker id and time to subscribers unchanged.
        /// </summary>
        void RTWrapper_OnMarkerReceived(int MarkerID, double MarkerTime)
        {
            Log.Debug("OnMarkerReceived: " + MarkerID + " " + MarkerTime);
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // causing a null call.
            MarkerReceivedHandler handler = OnMarkerReceivedEvent;
            if (handler != null)
                handler(MarkerID, MarkerTime);
        }
        /// <summary>
        /// Logs an error and raises OnMicoIfHsTemperatureEmergency with null event args.
        /// </summary>
        void RTWrapper_OnMicoIfHsTemperatureEmergency()
        {
            Log.Error("Received overheat notification notification from MicoIF HS");
            // pass event to rtwrapper user
            if (OnMicoIfHsTemperatureEmergency != null)
                OnMicoIfHsTemperatureEmergency(this, null);
        }
        #endregion

        #region Builder
        /// <summary>
        /// A thin wrapper over the flag, used by BuildHardwareTree to skip an already built tree.
        /// </summary>
        private bool IsRtHardwareTreeBuild()
        {
            return IsHardwareTreeBuild;
        }

        /// <summary>
        /// Adds every configured object type to the controller and assigns each its per-category
        /// index and controller interfaces.
        /// </summary>
        private bool BuildRtHardwareTree()
        {
            // Starts as false, so every early return below reports failure.
            bool result = false;
            if (null == RTHardwareTree)
                return result;

            if (IsHardwareTreeBuild)
            {
                Log.Error("BuildRtHardwareTree(): hardware tree is already build!");
                return result;
            }

            try
            {
                // The additions are bracketed by LockHardwareTree(0) and LockHardwareTree(1). The
                // finally block makes sure the second call runs even when the object loops throw.
                RTHardwareTree.LockHardwareTree(0);

                try
                {
                    // Each category below restarts this counter at 0, so indices are per category:
                    // the first port, DAC and switch all get index 0.
                    int i = 0;

                    
                    // interface boards must be added before objects that require interface board index and link index
                    foreach (var rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoInterfaceBoard rtIoInterfaceBoard = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoInterfaceBoard;
                        if (rtIoInterfaceBoard != null)
                        {
                            if (Log.IsDebugEnabled)
                                Log.Debug("BuildRtHardwareTree(): Adding interface board: Index: " + i + "; Number: " + rtIoInterfaceBoard.BoardNumber + "; Resync: \"" + (rtsConnection.UseResync ? "ON" : "OFF") + "\"; RtId: \"" + rtIoInterfaceBoard.RtId + "\"");
                            try
                            {
                                if (rtIoInterfaceBoard.BoardNumber != 0)
                                {
                                    // Resync on is passed as -1 and off as 0.
                                    int useResync = rtsConnection.UseResync ? -1 : 0; 
                                    // The board is added under the running index i together with
                                    // its BoardNumber.
                                    RTHardwareTree.RtInterfaceBoardsAddBoard(i, (int)rtIoInterfaceBoard.BoardNumber, useResync);
                                }
                                else
                                {
                                    if (Log.IsDebugEnabled)
                                        Log.Debug("BuildRtHardwareTree(): interface board index 0 has already been added during connecting!");
                                }
                                // Board number 0 is not sent to the controller, but it still takes
                                // the next index. A board's Index therefore counts the boards in
                                // m_RtIoObjects enumeration order and does not equal its
                                // BoardNumber.
                                rtIoInterfaceBoard.Index = (uint)i;
                                i++;
                            }
                            catch (Exception e)
                            {
                                Log.Error("BuildRtHardwareTree(): adding interface board failed with exception: " + e.Message);
                            }
                        }
                    }
                    // INITIALIZE RTPORTS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoPort;
                        if (rtIoPort != null)
                        {
                            try
                            {
                                uint interfaceBoardIndex;
                                uint linkIndex;
                                // Example: of three ports, if the second has no matching board,
                                // the first and third get indices 0 and 1. The second keeps 65535
                                // and receives no controller.
                                if (GetInterfaceBoardIndexAndLinkIndex(rtIoPort.InterfaceBoardNumber, rtIoPort.LinkNumber, out interfaceBoardIndex, out linkIndex))
                                {
                                    Log.Debug("Adding i/o port: Index: " + i + "; interfaceBoardIndex: " + interfaceBoardIndex + "; linkIndex: " + linkIndex + "; port.DeviceAddress: " + UInt32ToHexString(rtIoPort.DeviceAddress) + "; port.Mask: " + UInt32ToHexString(rtIoPort.Mask) + "; port.PortMode: " + rtIoPort.PortMode + "; RtId: \"" + rtIoPort.RtId + "\"");
                                    // The port mode enum is passed directly. DeviceAddress and
                                    // Mask are cast to int as the object holds them.
                                    RTHardwareTree.RtIOPortsAddPort(i, (int)interfaceBoardIndex, (int)linkIndex, (int)rtIoPort.DeviceAddress, (int)rtIoPort.Mask, rtIoPort.PortMode);
                                    rtIoPort.Index = (uint)i;
                                    rtIoPort.AsynchCtrl = AsynchCtrl;
                                    // The counter only advances after a successful add, so indices
                                    // stay dense and an object that fails keeps InvalidIndex
                                    // (AddedToHardwareTree false).
                                    i++;
                                }
                                else
                                {
                                    // A port whose board or link was not found is only logged at
                                    // debug level and stays out of the tree.
                                    Log.Debug("..FAIL");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE RTDACS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoDac;
                        if (rtIoDac != null)
                        {
                            try
                            {
                                uint interfaceBoardIndex;
                                uint linkIndex;
                                if (GetInterfaceBoardIndexAndLinkIndex(rtIoDac.InterfaceBoardNumber, rtIoDac.LinkNumber, out interfaceBoardIndex, out linkIndex))
                                {
                                    Log.Debug("Adding dac: Index: " + i + "; interfaceBoardIndex: " + interfaceBoardIndex + "; linkIndex: " + linkIndex + "; dac.DeviceAddress: " + UInt32ToHexString(rtIoDac.DeviceAddress) + "; dac.Resolution: " + rtIoDac.Resolution + "; dac.IsMechanical: " + rtIoDac.IsMechanical + "; dac.MinValue: " + rtIoDac.MinValue + "; dac.MaxValue: " + rtIoDac.MaxValue +"; dac.ChangeDirection: " + rtIoDac.ChangeDirection + "; RtId: \"" + rtIoDac.RtId + "\"");
                                    // With ChangeDirection set, the minimum and maximum are
                                    // swapped for the controller. For example, MinValue -5 and
                                    // MaxValue 5 are passed as 5 and -5. The object's own MinValue
                                    // and MaxValue, used by the Value setter, stay unswapped.
                                    RTHardwareTree.RtDacsAddDac(i, (int)interfaceBoardIndex, (int)linkIndex, (int)rtIoDac.DeviceAddress, (int)rtIoDac.Resolution, rtIoDac.IsMechanical ? 1 : 0, rtIoDac.ChangeDirection? rtIoDac.MaxValue : rtIoDac.MinValue, rtIoDac.ChangeDirection? rtIoDac.MinValue :  rtIoDac.MaxValue);
                                    // DACs also get the hardware tree reference, as switches,
                                    // scanners and triggers do further down.
                                    rtIoDac.Index = (uint)i;
                                    rtIoDac.AsynchCtrl = AsynchCtrl;
                                    rtIoDac.HardwareTree = RTHardwareTree;
                                    i++;
                                }
                                else
                                {
                                    Log.Debug("..FAIL");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE RTSWITCHES
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoSwitch rtSwitch = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                        if (rtSwitch != null)
                        {
                            try
                            {
                                uint interfaceBoardIndex;
                                uint linkIndex;
                                if (GetInterfaceBoardIndexAndLinkIndex(rtSwitch.InterfaceBoardNumber, rtSwitch.LinkNumber, out interfaceBoardIndex, out linkIndex))
                                {
                                    Log.Debug("Adding switch: Index: " + i + "; interfaceBoardIndex: " + interfaceBoardIndex + "; linkIndex: " + linkIndex + "; rtswitch.DeviceAddress: " + UInt32ToHexString(rtSwitch.DeviceAddress) + "; rtswitch.Bit: " + rtSwitch.Bit + "; rtswitch.Polarity: " + rtSwitch.Polarity + "; RtId: \"" + rtSwitch.RtId + "\".");
                                    // Polarity is sent as 1 when the XML said "high_active" and as
                                    // 0 otherwise.
                                    RTHardwareTree.RtSwitchesAddSwitch(i, (int)interfaceBoardIndex, (int)linkIndex, (int)rtSwitch.DeviceAddress, (int)rtSwitch.Bit, rtSwitch.Polarity ? 1 : 0);
                                    rtSwitch.Index = (uint)i;
                                    rtSwitch.AsynchCtrl = AsynchCtrl;
                                    rtSwitch.HardwareTree = RTHardwareTree;
                                    i++;
                                }
                                else
                                {
                                    Log.Debug("..FAIL");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }

                    // INITIALIZE RTADCS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoAdc;
                        if (rtIoAdc != null)
                        {
                            try
                            {
                                uint interfaceBoardIndex;
                                uint linkIndex;
                                if (GetInterfaceBoardIndexAndLinkIndex(rtIoAdc.InterfaceBoardNumber, rtIoAdc.LinkNumber, out interfaceBoardIndex, out linkIndex))
                                {
                                    // Switches are added before ADCs, so a found enable switch
                                    // already has its controller index. A missing switch is sent
                                    // as -1.
                                    MTBRTCtrlRTWrapperManager.RtIoSwitch rtSwitch = GetRtIoObject(rtIoAdc.EnableSwitchRtId) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                                    Log.Debug("Adding adc: Index: " + i + "; interfaceBoardIndex: " + interfaceBoardIndex + "; linkIndex: " + linkIndex + "; adc.DeviceAddress: " + UInt32ToHexString(rtIoAdc.DeviceAddress) + "; adc.MinValue: " + rtIoAdc.MinValue + "; adc.MaxValue: " + rtIoAdc.MaxValue + "; adc.AdcMode: " + rtIoAdc.AdcMode + "; SwitchIndex: " + (null == rtSwitch ? "none" : rtSwitch.Index.ToString()) + "; RtId: \"" + rtIoAdc.RtId + "\"");
                                    RTHardwareTree.RtAdcsAddAdc(i, (int)interfaceBoardIndex, (int)linkIndex, (int)rtIoAdc.DeviceAddress, rtIoAdc.MinValue, rtIoAdc.MaxValue, rtIoAdc.AdcMode, (null == rtSwitch ? -1 : (int)rtSwitch.Index));
                                    rtIoAdc.Index = (uint)i;
                                    rtIoAdc.AsynchCtrl = AsynchCtrl;
                                    i++;
                                }
                                else
                                {
                                    Log.Debug("..FAIL");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE RTINTEGRATORS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoIntegrator rtIoIntegrator = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoIntegrator;
                        if (rtIoIntegrator != null)
                        {
                            try
                            {
                                // possibly not set
                                MTBRTCtrlRTWrapperManager.RtIoSwitch rtSwitch = GetRtIoObject(rtIoIntegrator.EnableSwitchId) as MTBRTCtrlRTWrapperManager.RtIoSwitch;

                                // must be set
                                MTBRTCtrlRTWrapperManager.RtIoPort ioPort = GetRtIoObject(rtIoIntegrator.IoPortId) as MTBRTCtrlRTWrapperManager.RtIoPort;

                                Log.Debug("Adding integrator: Index: " + i + "; SwitchIndex: " + (null == rtSwitch ? "none" : rtSwitch.Index.ToString()) + "; IoPort: " + (null == ioPort ? "none" : ioPort.Index.ToString()) + "; RtId: \"" + rtIoIntegrator.RtId + "\".");
                                // An integrator whose port or enable switch is not found is still
                                // added, with -1 for that index.
                                RTHardwareTree.RtIntegratorsAddIntegrator(i, (enumRtIntegratorType)rtIoIntegrator.Type, (null != ioPort ? (int)ioPort.Index : -1), rtIoIntegrator.IoPortTimeConstIndex, rtIoIntegrator.DacTimeConstIndex, (null != rtSwitch ? (int)rtSwitch.Index : -1));
                                rtIoIntegrator.Index = (uint)i;
                                rtIoIntegrator.AsynchCtrl = AsynchCtrl;
                                i++;
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE ATTENUATORS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoAttenuator rtAttenuator = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoAttenuator;
                        if (rtAttenuator != null)
                        {
                            try
                            {
                                MTBRTCtrlRTWrapperManager.RtIoSwitch rtSwitch = GetRtIoObject(rtAttenuator.EnableSwitchId) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                                MTBRTCtrlRTWrapperManager.RtIoDac rtAttenuatorDac = GetRtIoObject(rtAttenuator.AttenuatorDacId) as MTBRTCtrlRTWrapperManager.RtIoDac;
                                Log.Debug("Adding attenuator: Index: " + i + "; SwitchIndex: " + (null == rtSwitch ? "none" : rtSwitch.Index.ToString()) + "; DacIndex: " + (null == rtAttenuatorDac ? "none" : rtAttenuatorDac.Index.ToString()) + "; Channel: " + rtAttenuator.ChannelNumber + "; RtId: \"" + rtAttenuator.RtId + "\"");
                                // The DAC and switch indices are -1 when not found. The last
                                // argument is -1 for every attenuator.
                                RTHardwareTree.RtAttenuatorsAddAttenuator(i, (null != rtAttenuatorDac ? (int)rtAttenuatorDac.Index : -1), (null != rtSwitch ? (int)rtSwitch.Index : -1), -1);
                                rtAttenuator.Index = (uint)i;
                                rtAttenuator.AsynchCtrl = AsynchCtrl;
                                i++;
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    
                   
                    // INITIALIZE RTDETECTORS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoDetector rtDetector = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoDetector;
                        if (rtDetector != null)
                        {
                            try
                            {
                                MTBRTCtrlRTWrapperManager.RtIoSwitch rtSwitch = GetRtIoObject(rtDetector.EnableSwitchId) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                                MTBRTCtrlRTWrapperManager.RtIoDac rtAmplifierDac = GetRtIoObject(rtDetector.AmplifierDacId) as MTBRTCtrlRTWrapperManager.RtIoDac;
                                MTBRTCtrlRTWrapperManager.RtIoDac rtOffsetDac = GetRtIoObject(rtDetector.OffsetDacId) as MTBRTCtrlRTWrapperManager.RtIoDac;
                                MTBRTCtrlRTWrapperManager.RtIoDac rtHVGainDac = GetRtIoObject(rtDetector.HVGainDacId) as MTBRTCtrlRTWrapperManager.RtIoDac;
                                MTBRTCtrlRTWrapperManager.RtIoPort mode = GetRtIoObject(rtDetector.ModeDioId) as MTBRTCtrlRTWrapperManager.RtIoPort;

                                // Built fresh for each detector. When no mode applies, modes and
                                // addresses are empty arrays and a length of 0 is sent.
                                IList<enumRtDetectorMode> supportedModes = new List<enumRtDetectorMode>();
                                // Integration mode is offered when an amplifier or HV gain DAC is
                                // found, photon counting when a mode port is found, and FCS when
                                // FcsReceiveAddress is not zero.
                                if ( ( rtAmplifierDac != null && (int)rtAmplifierDac.Index >= 0 )
                                    || ( rtHVGainDac != null && (int)rtHVGainDac.Index >= 0) )
                                {
                                    supportedModes.Add(enumRtDetectorMode.eRtDetectorModeIntegration);
                                }
                                if (mode != null && (int)mode.Index >= 0)
                                {
                                    supportedModes.Add(enumRtDetectorMode.eRtDetectorModePhotonCounting);
                                }
                                if (rtDetector.FcsReceiveAddress != 0)
                                {
                                    supportedModes.Add(enumRtDetectorMode.eRtDetectorModeFCS);
                                }

                                enumRtDetectorMode[] modes = supportedModes.ToArray();
                                // The address array is filled with each mode's own enum value, one
                                // entry per mode, so both arrays always have modes.Length entries.
                                uint[] addresses = supportedModes.Select(x => (uint)x).ToArray();

                                Log.Debug("Adding detector: Index: " + i + "; SwitchIndex: " + (null == rtSwitch ? "none" : rtSwitch.Index.ToString()) + "; GainDacIndex: " + (null == rtAmplifierDac ? "none" : rtAmplifierDac.Index.ToString()) + "; OffsetDacIndex: " + (null == rtOffsetDac ? "none" : rtOffsetDac.Index.ToString()) + "; RtId: \"" + rtDetector.RtId + "\"");
                                // The amplifier DAC goes in the gain slot. The HV gain DAC only
                                // affects which modes are offered and is stored on the detector
                                // afterwards.
                                RTHardwareTree.RtDetectorsAddDetector(
                                    i, 
                                    (int)rtDetector.FcsReceiveAddress,
                                    (null != rtSwitch ? (int)rtSwitch.Index : -1),
                                    (null != rtAmplifierDac ? (int)rtAmplifierDac.Index : -1),
                                    (null != rtOffsetDac ? (int)rtOffsetDac.Index : -1),
                                    (null != mode ? (int)mode.Index : -1),
                                     modes.Length, ref modes, ref addresses,
                                    (int)rtDetector.NumberInDetectorGroup); 

                                rtDetector.Index = (uint)i;
                                rtDetector.AsynchCtrl = AsynchCtrl;
                                // The detector keeps direct references to the resolved DACs and
                                // switch. A null stands for an id that matched no object of that
                                // type.
                                rtDetector.SetAmplifierDac(rtAmplifierDac);
                                rtDetector.SetOffsetDac(rtOffsetDac);
                                rtDetector.SetHvGainDac(rtHVGainDac);
                                rtDetector.SetEnableSwitch(rtSwitch);
                                i++;
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE RT SCANNERS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        //RtIoScanner can be galvo or resonant scanner
                        MTBRTCtrlRTWrapperManager.RtIoScanner rtScanner = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoScanner;
                        if (rtScanner != null)
                        {
                            try
                            {
                                // The DAC and enable switch come from earlier categories, and the
                                // readback detector from the detector pass just above, so their
                                // indices are already assigned here.
                                MTBRTCtrlRTWrapperManager.RtIoSwitch rtSwitch = GetRtIoObject(rtScanner.EnableSwitchId) as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                                MTBRTCtrlRTWrapperManager.RtIoDac rtScannerDac = GetRtIoObject(rtScanner.ScannerDacId) as MTBRTCtrlRTWrapperManager.RtIoDac;
                                MTBRTCtrlRTWrapperManager.RtIoDetector scannerReadbackDetector = GetRtIoObject(rtScanner.ReadbackDetectorId) as MTBRTCtrlRTWrapperManager.RtIoDetector;
                                Log.Debug("Adding scanner: Index: " + i + "; SwitchIndex: " + (null == rtSwitch ? "none" : rtSwitch.Index.ToString()) + "; ScannerDacIndex: " + (null == rtScannerDac ? "none" : rtScannerDac.Index.ToString()) + "; ReadbackDetectorIndex: " + (null == scannerReadbackDetector ? "none" : scannerReadbackDetector.Index.ToString()) + "; RtId: \"" + rtScanner.RtId + "\"");
                                // ScannerType is sent as its enum number.
                                RTHardwareTree.RtScannersAddScanner(
                                    i,
                                    (null != rtScannerDac ? (int)rtScannerDac.Index : -1),
                                    (null != rtSwitch ? (int)rtSwitch.Index : -1),
                                    (null != scannerReadbackDetector ? (int)scannerReadbackDetector.Index : -1),
                                    (int)rtScanner.ScannerType);
                                rtScanner.Index = (uint)i;
                                rtScanner.AsynchCtrl = AsynchCtrl;
                                rtScanner.HardwareTree = RTHardwareTree;
                                i++;
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE RTDETECTORGROUPS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoDetectorGroup rtDetectorGroup = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoDetectorGroup;
                        if (rtDetectorGroup != null)
                        {
                            try
                            {
                                // Collects the controller indices of the members in group order.
                                // The list stays empty when no detector of this group has number
                                // 1.
                                List<int> DetectorList = new List<int>();
                                int detectorOrder = 1;
                                bool searchMore = false;
                                // The loop runs while searchMore is false. It collects detectors
                                // of this group in order of NumberInDetectorGroup 1, 2, 3, ... and
                                // stops at the first number no detector has. With members numbered
                                // 1, 2 and 4, only 1 and 2 are passed to the controller, and
                                // member 4 keeps its own DetectorType.
                                while (searchMore == false)
                                {
                                    bool foundDetector = false;
                                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry2 in m_RtIoObjects)
                                    {
                                        MTBRTCtrlRTWrapperManager.RtIoDetector rtDetector = rtObjEntry2.Value as MTBRTCtrlRTWrapperManager.RtIoDetector;
                                        if (rtDetector != null)
                                        {
                                            // A detector matches when its DetectorGroupId equals
                                            // this group's RtId exactly, compared
                                            // case-sensitively, and its number equals the current
                                            // position.
                                            if (rtDetector.DetectorGroupId == rtDetectorGroup.RtId && rtDetector.NumberInDetectorGroup == detectorOrder)
                                            {
                                                foundDetector = true;
                                                // Detectors are added before groups, so
                                                // rtDetector.Index already holds the controller
                                                // index here.
                                                DetectorList.Add((int)rtDetector.Index);
                                                // A detector's DetectorType is only set here, from
                                                // its group, so it stays at -1 for a detector that
                                                // is in no group or outside the sequence.
                                                rtDetector.DetectorType = rtDetectorGroup.DetectorType;
                                                break;
                                            }
                                        }
                                    }
                                    if (foundDetector == true)
                                    {
                                        detectorOrder++;
                                    }
                                    else 
                                    {
                                        searchMore = true;
                                    }
                                }
                                int[] detectors = DetectorList.ToArray();

                                // No pulse samples are sent: an empty array with length 0 and
                                // divPSType -1, plus -1 for two further arguments.
                                int[] pulseSamples = new int[0];
                                int divPSType = -1;

                                Log.Debug("Adding detectorgroup: Index: " + i + "; Type: " + rtDetectorGroup.DetectorType + "; Data: " + rtDetectorGroup.LvdsDataMode + "; RtId: \"" + rtDetectorGroup.RtId + "\"");
                                // DetectorType is converted to the controller's group type enum by
                                // number. PipelineDelay and LvdsDataMode are sent as ints.
                                RTHardwareTree.RtDetectorGroupsAddDetectorGroup(i, (enumRtDetectorGroupType)rtDetectorGroup.DetectorType, detectors.Length, ref detectors, (int)-1, (int)-1, pulseSamples.Length, ref pulseSamples, (int)divPSType, (int)rtDetectorGroup.PipelineDelay, (int)rtDetectorGroup.LvdsDataMode);
                                rtDetectorGroup.Index = (uint)i;
                                rtDetectorGroup.AsynchCtrl = AsynchCtrl;
                                i++;
                            }
                            catch (Exception e)
                            {
                                Log.Debug("..FAIL:" + e);
                            }
                        }
                    }
                    // INITIALIZE RT TRIGGERS
                    i = 0;
                    foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                    {
                        MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoTrigger;
                        if (null != rtTrigger)
                        {
                            try
                            {
                                // Ports are added earlier in this method, so rtPort.Index is the
                                // controller index of the port. A trigger without a matching port
                                // is logged and keeps InvalidIndex.
                                MTBRTCtrlRTWrapperManager.RtIoPort rtPort = GetRtIoObject(rtTrigger.IoPortRtId) as MTBRTCtrlRTWrapperManager.RtIoPort;
                                if (null != rtPort)
                                {
                                    Log.Debug("Adding trigger: Index: " + i + "; port.Index: " + rtPort.Index + "; trigger.Bit: " + rtTrigger.Bit + "; trigger.Polarity: " + rtTrigger.Polarity + "; RtId: \"" + rtTrigger.RtId + "\"");
                                    // The port's Index is sent as it stands, so a port whose own
                                    // add failed still carries 65535 here.
                                    RTHardwareTree.RtTriggerSignalsAddTrigger(i, (int)rtPort.Index, (int)rtTrigger.Bit, rtTrigger.Polarity ? 1 : 0);
                                    rtTrigger.Index = (uint)i;
                                    rtTrigger.AsynchCtrl = AsynchCtrl;
                                    // Port must be assigned before TriggerMode is read on the next
                                    // lines. Without a port, TriggerMode returns -1, and the
                                    // scan-job settings below would also be sent for a "grabbing"
                                    // trigger.
                                    rtTrigger.Port = rtPort;
                                    rtTrigger.HardwareTree = RTHardwareTree;
                                    // Pulse length and minimum spacing are only sent for triggers
                                    // marked by InitTriggerProperties, and not for
                                    // StartGrabbingBackup. The *InPixel flags pick the pixel or
                                    // the time variant of each call.
                                    if (rtTrigger.IsUsedForScanJobs && rtTrigger.TriggerMode != MTBRTTriggerMode.StartGrabbingBackup)
                                    {
                                        if (rtTrigger.TriggerPulseLengthInPixel == true)
                                        {
                                            // Math.Round uses banker's rounding, so 2.5 pixels
                                            // becomes 2 and 3.5 becomes 4.
                                            RTHardwareTree.RtTriggerSignalsSetTriggerOutPulseLengthPixel(i, (int)Math.Round(rtTrigger.TriggerPulseLength));
                                        }
                                        else
                                        {
                                            RTHardwareTree.RtTriggerSignalsSetTriggerOutPulseLength(i, rtTrigger.TriggerPulseLength);
                                        }
                                        if (rtTrigger.TriggerMinSpacingInPixel == true)
                                        {
                                            RTHardwareTree.RtTriggerSignalsSetTriggerOutMinSpacingPixel(i, (int)Math.Round(rtTrigger.TriggerMinSpacing));
                                        }
                                        else
                                        {
                                            RTHardwareTree.RtTriggerSignalsSetTriggerOutMinSpacing(i, rtTrigger.TriggerMinSpacing);
                                        }
                                    }
                                    // The index advances only for triggers whose port was found,
                                    // so failed triggers leave no gap.
                                    i++;
                                }
                                else
                                {
                                    // Logged as an error, unlike the debug-level failures of the
                                    // other categories.
                                    Log.Error("BuildHardwareTree(): adding trigger signal to hardware tree failed because i/o port '" + rtTrigger.IoPortRtId + "' is missing!");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error("BuildRtHardwareTree(): Exception has occured: " + e.Message);
                            }
                        }
                    }
                 


                }
                catch (Exception e)
                {
                    // Reached only if something throws outside the per-object try blocks. The
                    // remaining categories are then skipped, and the tree still counts as built.
                    Log.Error("BuildRtHardwareTree(): adding rt objects caused exception: '" + e.Message + "'!");
                }
                finally
                {
                    RTHardwareTree.LockHardwareTree(1);
                }

                // The tree counts as built even when single objects failed to add, because those
                // errors are caught and logged inside. Only a null tree, a tree already built, or
                // an exception from a LockHardwareTree call leaves this false.
                IsHardwareTreeBuild = true;
                result = true;
            }
            catch (Exception e)
            {
                Log.Error("BuildRtHardwareTree(): calling LockHardwareTree(0) caused exception: '" + e.Message + "'!");
            }
            return result;
        }
        #endregion Builder

        #region Releaser
        /// <summary>
        /// Disconnects all objects from the controller and empties the object list, so
        /// AddRtIoObject works again.
        /// </summary>
        private bool ReleaseHardwareTree()
        {
            // AsynchCtrl is cut on every object, so Value getters fall back to their last cached
            // value and setters do nothing.
            if (IsHardwareTreeBuild)
            {
                // One loop per type. The loop order does not matter, because each loop only clears
                // references on objects of its own type.
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoDetectorGroup rtDetectorGroup = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoDetectorGroup;
                    if (rtDetectorGroup != null)
                        rtDetectorGroup.AsynchCtrl = null;
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoDetector rtDetector = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoDetector;
                    if (rtDetector != null)
                        rtDetector.AsynchCtrl = null;
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoAttenuator rtAttenuator = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoAttenuator;
                    if (rtAttenuator != null)
                        rtAttenuator.AsynchCtrl = null;
                }

                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoScanner rtScanner = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoScanner;
                    if (rtScanner != null)
                        rtScanner.AsynchCtrl = null;
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoIntegrator rtIoIntegrator = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoIntegrator;
                    if (rtIoIntegrator != null)
                        rtIoIntegrator.AsynchCtrl = null;
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoAdc rtIoAdc = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoAdc;
                    if (rtIoAdc != null)
                        rtIoAdc.AsynchCtrl = null;
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoDac rtIoDac = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoDac;
                    if (rtIoDac != null)
                    {
                        rtIoDac.AsynchCtrl = null;
                        rtIoDac.HardwareTree = null;
                    }
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoSwitch rtIoSwitch = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoSwitch;
                    if (rtIoSwitch != null)
                        rtIoSwitch.AsynchCtrl = null;
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoTrigger rtTrigger = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoTrigger;
                    if (rtTrigger != null)
                    {
                        rtTrigger.AsynchCtrl = null;
                        // Triggers also lose their RT server channel reference.
                        rtTrigger.RTServerChannel = null;
                    }
                }
                foreach (KeyValuePair<string, MTBRTCtrlRTWrapperManager.RtIoObject> rtObjEntry in m_RtIoObjects)
                {
                    MTBRTCtrlRTWrapperManager.RtIoPort rtIoPort = rtObjEntry.Value as MTBRTCtrlRTWrapperManager.RtIoPort;
                    if (rtIoPort != null)
                        rtIoPort.AsynchCtrl = null;
                }
            }
            // Reset even when no tree was built, so the next BuildHardwareTree starts a fresh
            // build.
            IsHardwareTreeBuild = false;
            // The object list is cleared even when no tree was built. Objects must be added again
            // with AddRtIoObject before the next build.
            m_RtIoObjects.Clear();
            return true;
        }
        #endregion Releaser
    }
}
