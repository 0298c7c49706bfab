using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Query the device with phoenix inquire and check if bits are set
    /// </summary>
    /// <example>This sample will send PhoenixInquire with uid 3(?) PhxIndex 98H (Tube) PhxSubIndex 23H (ID) and
    /// parse the answer for Bit0 = 1 and Bit1 = 0. If both conditions are true this nodetype is added as child to its parent. 
    /// <code source="MTBComponents\NodeTypes.xml">
    /// </code></example>
    public class AutoConfig_PhxInquireMask : AutoConfig_Base
    {
        /// <summary>
        /// Send PhoenixInquire and return the answer. 
        /// </summary>
        /// <param name="connections">A collection of <see cref="ZENLELIO.MTB.Config.AutoConfigConnection"/>s.</param>
        /// <param name="connectionUsed">Used member of the connections collection.</param>
        /// <param name="parameters">
        /// <list type="">
        /// <item>
        /// <par>parameters[0]</par><par>uid</par>
        /// </item>
        /// <item>
        /// <par>parameters[1]</par><par>byte0 inquire query, first received byte is 0, before byte0 the header and the Uid follows</par>
        /// </item>
        /// <item>
        /// <par>parameters[2]</par><par>byte1 inquire query, first received byte is 0, before byte0 the header and the Uid follows or instead a modified inquire query as consequence e.g. of the byte0 received</par>
        /// </item>
        /// <item>
        /// <par>parameters[3]</par><par>byte2</par>
        /// </item>
        /// <item>
        /// <par>parameters[4]</par><par>byte3</par>
        /// </item>
        /// <item>
        /// <par>parameters[5]</par><par>byte4</par>
        /// </item>
        /// <item>
        /// <par>parameters[6]</par><par>byte5</par>
        /// </item>
        /// </list></param>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // This reuses the connection picked by an earlier scan, so connectionUsed must already
            // be a valid index.
            BelbeNia.IPort port = connections[connectionUsed].Port;
            short procId = connections[connectionUsed].ProcID;
            // Non-CAN ports return an empty string, not null, and no message is sent.
            if (port.FormatFilter != BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_Can29 && port.FormatFilter != BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_Can)
                return string.Empty;

            // Uid
            byte uid = byte.Parse(parameters[0], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            StringBuilder value = new StringBuilder("");
            // After the uid, parameters come in groups of six: data, scan id, scan sub id, byte
            // offset, width and hex mask. For example, 13 parameters make two groups, starting at
            // 1 and at 7. The count after the uid must be a multiple of six.
            for (int i = 1; i < parameters.Length; i += 6)
            {
                byte[] data = null;
                byte autoScanId, autoScanScanId;
                byte lumaAddress, linkerBase;
                uint bitmask;

                // Data
                if (!string.IsNullOrEmpty(parameters[i]))
                {
                    // Data is written as comma-separated hex bytes, so "1F,00" becomes {0x1F,
                    // 0x00}. An empty entry sends null data.
                    string[] byteValues = parameters[i].Split(',');
                    data = new byte[byteValues.Length];
                    for (int j = 0; j < byteValues.Length; j++)
                    {
                        data[j] = byte.Parse(byteValues[j], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                autoScanId = byte.Parse(parameters[i + 1], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                autoScanScanId = byte.Parse(parameters[i + 2], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                lumaAddress = byte.Parse(parameters[i + 3], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                linkerBase = byte.Parse(parameters[i + 4], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                bitmask = uint.Parse(parameters[i + 5], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                object result;
                if (port.SendReadCan29Msg(uid, 0x10,
                    0x18, autoScanId, autoScanScanId, data, out result, procId, 500))
                {
                    try
                    {
                        byte[] rData = (byte[])result;
                        // Width 1, 2 or 4 reads that many bytes at the offset, then masks the
                        // value. Any other width appends nothing.
                        switch (linkerBase)
                        {
                            case 1:
                                // For example, reply byte 0x0B with mask 0x03 appends "3".
                                value.Append((rData[lumaAddress] & bitmask).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                break;
                            case 2:
                                value.Append((MTBTool.ConvertCan29Short(rData, lumaAddress) & bitmask).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                break;
                            case 4:
                                value.Append((MTBTool.ConvertCan29Long(rData, lumaAddress) & bitmask).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                break;
                        }
                    }
                    catch (Exception) { }
                }
                // The separator is appended even for failed queries, so positions stay aligned.
                // For three groups where the middle one fails, the result is "3//1".
                value.Append("/");
            }
            // This drops the trailing separator.
            value.Remove(value.Length - 1, 1);
            return value.ToString();
        }
    }
}
