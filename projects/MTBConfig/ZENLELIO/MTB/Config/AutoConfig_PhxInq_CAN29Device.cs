using System;
using BelbeNia;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Autoconfig a node by using PhxInquire and a Can29Device
    /// </summary>
    /// <example>This sample shows how to call the <see cref="AutoConfig_PhxInq_CAN29Device"/> class.
    /// In the moment the reaction to a RM header field is the eighth header (10). On the 30700 MTB device there are some switches on header 10 which select a MTB device.
    /// RMHeader 10 can deliver 5 different values, for each value the <see cref="AutoConfig_PhxInq_CAN29Device"/> can lookup a result:
    /// <code>
    /// &lt;NodeType Pattern="experimental" ID="A9AEBB60-2D96-479D-9623-DD65EED5A650">
    ///		&lt;AutoConfigProc>       
    ///			&lt;Type>ZENLELIO.MTB.Config.AutoConfig_PhxInq_CAN29Device&lt;/Type>
    ///			&lt;Parameter>false&lt;/Parameter>
    ///			&lt;!-- Phoenix Inquire on Uid 0x81C (Header 10, Scan 0x0) -->
    ///			&lt;Parameter>81C&lt;/Parameter>
    ///			&lt;!-- Byte0 1F-->
    ///			&lt;Parameter>0x1F&lt;/Parameter>
    ///			&lt;Parameter>ffffffff&lt;/Parameter>
    ///			&lt;Parameter>0&lt;/Parameter>
    ///			&lt;Parameter>1&lt;/Parameter>
    ///			&lt;Parameter>1&lt;/Parameter>
    ///			&lt;Parameter>
    ///				&lt;!-- MTB 30700 CAN adapter g4 -->
    ///				&lt;Item Condition="1">
    ///					&lt;ChildID Count="1">A9AEBB60-2D96-479D-9623-DD65EED5A650&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30702 CAN adapter -->
    ///				&lt;Item Condition="2">
    ///					&lt;ChildID Count="1">306B886E-4BFB-4788-8715-5EB5AA4C0713&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30706 CAN adapter -->
    ///				&lt;Item Condition="3">
    ///					&lt;ChildID Count="1">048BBFCF-7C59-4595-96FC-00429F78C97C&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30700 CAN adapter -->
    ///				&lt;Item Condition="4">
    ///					&lt;ChildID Count="1">2288D9CC-3A6E-4427-9F8A-3413792217E1&lt;/ChildID>
    ///				&lt;/Item>
    ///				&lt;!-- MTB 30709 CAN adapter -->
    ///				&lt;Item Condition="5">
    ///					&lt;ChildID Count="1">ABB36EBC-B209-425F-B362-F06E7F3B44E2&lt;/ChildID>
    ///				&lt;/Item>
    ///			&lt;/Parameter>
    ///		&lt;/AutoConfigProc>
    ///	&lt;/NodeType>
    /// &lt;/code>
    /// </example>
    // ReSharper disable CheckNamespace
    public class AutoConfig_PhxInq_CAN29Device : AutoConfig_CAN29Device
    // ReSharper restore CheckNamespace
    {
        #region Implementation of IAutoConfigProc
        /// <summary>
        /// Scan several query messages to find the device.
        /// </summary>
        /// <param name="connections">A collection of <see cref="ZENLELIO.MTB.Config.AutoConfigConnection"/>s.</param>
        /// <param name="connectionUsed">Used member of the <paramref name="connections"/> collection.</param>
        /// <param name="parameters">Has at least a length of 7.
        /// <list type="table">
        /// <item>
        /// <par>parameters[0]</par><par>Data length</par>
        /// </item>
        /// <item>
        /// <par>parameters[1]</par><par>Uid</par>
        /// </item>
        /// <item>
        /// <par>parameters[2]</par><par>data</par>
        /// </item>
        /// <item>
        /// <par>parameters[3]</par><par>Index</par>
        /// </item>
        /// <item>
        /// <par>parameters[4]</par><par>SubIndex</par>
        /// </item>
        /// <item>
        /// <par>parameters[5]</par><par>Flag</par>
        /// </item>
        /// <item><term>parameters[6...]</term><description></description>
        /// <list type="table">
        /// <item>
        /// <term>parameters[6]</term><description>value</description>
        /// </item>
        /// <item>
        /// <term>parameters[7,8,...]</term><description>format string with odd count where instead of % </description>
        /// </item>
        /// </list>
        /// </item>
        /// <item>
        /// <term>parameters[7...]</term><description></description>
        /// <list type="table">
        /// <item>
        /// <term>parameters[7]</term><description>byte0 inquire query, first received byte is 0, before byte0 the header and the Uid follows</description>
        /// </item>
        /// <item>
        /// <term>parameters[8]</term><description>byte1 inquire query, first received byte is 0, before byte0 the header and the Uid follows or instead a modified inquire query as consequence e.g. of the byte0 received</description>
        /// </item>
        /// <item>
        /// <term>parameters[9]</term><description>byte2</description>
        /// </item>
        /// <item>
        /// <term>parameters[10]</term><description>byte3</description>
        /// </item>
        /// <item>
        /// <term>parameters[11]</term><description>byte4</description>
        /// </item>
        /// <item>
        /// <term>parameters[12]</term><description>byte5</description>
        /// </item>
        /// <item>
        /// <term>parameters[13]...[16]</term><description>Flags if operator is used for byte0...5</description>
        /// </item>
        /// <item>
        /// <term>parameters[17]...[23]</term><description>Operator between received byte and given mask. Allowed are text strings "Or", "And".</description>
        /// </item>
        /// <item>
        /// <term>parameters[24]...[29]</term><description>Masks.</description>
        /// </item>
        /// </list>
        /// </item>
        /// </list>
        /// <p>A autoconfiguration with mtb_stage_plus ASCII-Device and CAN-Device in one file was not completed establish or suitable.
        /// This composition is appropriately arranged by outsourced resources in a new class. At first, the msg singularities are separated.
        /// Subsequently, the first class and the second class by <see cref="AutoConfig_PhxInquire"/> class to be
        /// called and the device is customarily completed.
        /// </p></param>
        /// <returns><c>null</c> If no device is found otherwise DeviceType,
        /// which is expected to contain one item in the MTBComponents.xml file.</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            string[] parameters1, parameters2;
            string sResult, sValue;
            bool isDebug;

            // no clause with five parameters!
            parameters1 = new string[6];
            // The first six entries (data length, Uid, data, Index, SubIndex, Flag) form the Phx
            // inquire, entry 6 is the value that inquire must return, and entries from 7 on go to
            // the CAN29 base scan. So parameters needs at least 7 entries.
            Array.Copy(parameters, parameters1, 6);
            // 2. Phx query
            parameters2 = new string[parameters.Length - 7];
            // Entries 7 onwards are copied for the base scan. For example, 12 parameters give
            // parameters2 the 5 entries at indices 7 to 11. With exactly 7 parameters, parameters2
            // is empty.
            Array.Copy(parameters, 7, parameters2, 0, parameters2.Length);

            // The debug marker -99 must be read before base.Scan, because connectionUsed is passed
            // by ref and the base scan may overwrite it.
            isDebug = connectionUsed == -99;
            // CAN29 device
            sResult = base.Scan(connections, ref connectionUsed, parameters2);
            if (isDebug)
            {
                // In debug mode the Phx check is skipped and the base result is returned
                // unchanged, even when it is null.
                return sResult;
            }
            // Phx query
            sValue = new AutoConfig_PhxInquire().Scan(connections, ref connectionUsed, parameters1);
            // This is an exact, case-sensitive string comparison. A null inquire result never
            // equals a non-null parameters[6].
            if (sValue == parameters[6])
            {
                return sResult;
            }
            else
            {
                // If the inquire value does not match, the device type found by the base scan is
                // discarded.
                return null;
            }
        }
        #endregion
    }
}
