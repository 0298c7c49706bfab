using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using BelbeNia;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Autoconfig a node by using PhxInquire and a Can11Device
    /// </summary>
    /// <example>This sample shows how to call the AutoConfigPhxInq_Can29Device class. In the moment the reaction to a RM header field is the eighth header (10). On the 30700 MTB device there are some switches on header 10 which select a MTB device. RMHeader 10 can deliver 5 different values, for each value the AutoConfigPhxInq_Can29Device can lookup a result:
    /// <code>
    /// &lt;NodeType Pattern="example" ID="98090EC0-A7FB-11D7-B13C-00036D0C50B0">
    /// 	&lt;AutoConfigProc>
    /// 		&lt;Type>MTBConfig.AutoConfigPhxInq_Can29Device&lt;/Type>
    /// 		&lt;Parameter>false&lt;/Parameter>
    /// 		&lt;!-- Phoenix Inquire on Uid 0x81C (Header 10, Scan 0x0) -->
    /// 		&lt;Parameter>81C&lt;/Parameter>
    /// 		&lt;!-- Byte0 1F-->
    /// 		&lt;Parameter>1F&lt;/Parameter>
    /// 		&lt;Parameter>ffffffff&lt;/Parameter>
    /// 		&lt;Parameter>0&lt;/Parameter>
    /// 		&lt;Parameter>1&lt;/Parameter>
    /// 		&lt;Parameter>1&lt;/Parameter>
    /// 		&lt;Parameter>
    /// 			Mask0: 0xBF 
    /// 			Mask1: 0xFE 
    /// 			One of the following modules is selected by on board switches:
    /// 			&lt;!-- MTB 30700 CAN adapter -->
    /// 			&lt;Item Condition="0">
    /// 				&lt;ChildID Count="1">98090EC0-A7FB-11D7-B13C-00036D0C50B0&lt;/ChildID&gt;
    /// 			&lt;/Item>
    /// 			&lt;!-- MTB 30702 CAN adapter -->
    /// 			&lt;Item Condition="1">
    /// 				&lt;ChildID Count="1">E8195A9E-DD2F-11D7-B13C-00036D0C50B0&lt;/ChildID&gt;
    /// 			&lt;/Item>
    /// 			&lt;!-- MTB 30706 CAN adapter -->
    /// 			&lt;Item Condition="2">
    /// 				&lt;ChildID Count="1">18D2B3B4-DE91-11D7-B13C-00036D0C50B0&lt;/ChildID&gt;
    /// 			&lt;/Item>
    /// 			&lt;!-- MTB 30700 CAN adapter -->
    /// 			&lt;Item Condition="3">
    /// 				&lt;ChildID Count="1">98090EC0-A7FB-11D7-B13C-00036D0C50B0&lt;/ChildID&gt;
    /// 			&lt;/Item>
    /// 			&lt;!-- MTB 30709 CAN adapter -->
    /// 			&lt;Item Condition="4">
    /// 				&lt;ChildID Count="1">8C6076A2-00BF-11D8-B13C-00036D0C50B0&lt;/ChildID&gt;
    /// 			&lt;/Item>
    /// 		&lt;/Parameter>
    /// 	&lt;/AutoConfigProc>
    /// &lt;/NodeType>
    /// &lt;/code>
    /// </example>
    public class AutoConfig_PhxInq_CAN11Device : AutoConfig_CAN11Device
    {
        #region Implementation of IAutoConfigProc
        /// <summary>
        /// Scan several query messages to find the device.
        /// </summary>
        /// <param name="connections">A collection of <see cref="ZENLELIO.MTB.Config.AutoConfigConnection"/>s.</param>
        /// <param name="connectionUsed">Used member of the connections collection.</param>
        /// <param name="parameters">Has at least a length of 7.
        /// 
        /// * parameters[0] Data length
        /// 
        /// * parameters[1] Uid
        /// 
        /// * parameters[2] data
        /// 
        /// * parameters[3] Index
        /// 
        /// * parameters[4] SubIndex
        /// 
        /// * parameters[5] Flag
        /// 
        /// * parameters[6...] value (value; format string with odd count where instead of % there is)
        /// 
        /// * parameters[7...] byte0 inquire query, first received byte is 0, before byte0 the header and the Uid follows
        /// 
        /// * parameters[8...] byte1 inquire query, first received byte is 0, before byte0 the header and the Uid follows or instead a modified inquire query as consequence e.g. of the byte0 received
        /// 
        /// * parameters[9] byte2
        /// 
        /// * parameters[10] byte3
        /// 
        /// * parameters[11] byte4
        /// 
        /// * parameters[12] byte5
        /// 
        /// * parameters[13]...[16] Flags if operator is used for byte0...5
        /// 
        /// * parameters[17]...[23] Operator between received byte and given mask. Allowed are text strings "Or", "And".
        /// 
        /// * parameters[24]...[29] Masks.
        /// 
        /// A autoconfiguration with mtb_stage_plus ASCII-Device and CAN-Device in one file was not completed establish or suitable.
        /// This composition is appropriately arranged by outsourced resources in a new class. At first, the msg singularities are separated.
        /// Subsequently, the first class and the second class by the AutoConfigPhxInquire class to be
        /// called and the device is customarily completed.</param>
        /// <returns>null If no device is found otherwise DeviceType,
        /// which is expected to contain one item in the MTBComponents.xml file.</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            string[] parameters1, parameters2;
            string result, value;
            bool isDebug;

            // no clause with five parameters!
            parameters1 = new string[6];
            // Entries 0 to 5 build the Phx inquire, entry 6 is its expected answer, and entries 7
            // and later belong to the CAN11 base scan. This requires at least 7 parameters.
            Array.Copy(parameters, parameters1, 6);
            // 2. Phx query
            parameters2 = new string[parameters.Length - 7];
            // For example, 10 parameters give the base scan the 3 entries at indices 7, 8 and 9.
            // With exactly 7 parameters it gets an empty array.
            Array.Copy(parameters, 7, parameters2, 0, parameters2.Length);

            // Check for the -99 debug marker before the base scan, which may change connectionUsed
            // through ref.
            isDebug = connectionUsed == -99;
            // CAN11 device
            result = base.Scan(connections, ref connectionUsed, parameters2);
            if (isDebug)
            {
                // In debug mode the base result is returned without the Phx check, and it may be
                // null.
                return result;
            }
            // Phx query
            value = new AutoConfig_PhxInquire().Scan(connections, ref connectionUsed, parameters1);
            // An ordinal match is required. A null inquire answer never matches a non-null
            // expected value.
            if (value == parameters[6])
            {
                return result;
            }
            else
            {
                // When the inquire answer differs, the CAN11 result is dropped.
                return null;
            }
        }
        #endregion
    }
}
