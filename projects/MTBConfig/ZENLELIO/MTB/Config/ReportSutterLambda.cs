/*
 * Builds the hardware report for a Lambda controller on a string-filtered port. Connect opens the
 * port with replies ending at character 13 and then waits 500 ms, and CheckCommunication sends one
 * raw byte and waits for a one-byte answer. GetAdditionalInformations requests the configuration
 * string and cuts it at fixed positions into device type, wheels and shutters. When that request
 * or the parsing throws, the report falls back to the 10-2 device type.
 */
using System;
using System.Text;
using System.Xml;

namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Common hardware report for all Lambda devices 
    /// </summary>
    public class ReportSutterLambda : ReportBase
    {
        protected short m_mainNode;

        protected override bool Connect(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            bool ret = ConnectFunction(deviceNode, ref report, BelbeNia.CZCom_FormatFilter.CZCom_FormatFilter_String, 13);

            // Sleep 500 msec, to give interface modules change to answer correctly
            System.Threading.Thread.Sleep(500);
            return ret;
        }

        protected override bool CheckCommunication(System.Xml.XmlNode deviceNode, ref StringBuilder report)
        {
            try
            {
                object response;
                // The one-byte reply is not inspected; only an exception fails the check, and that
                // path releases the cached port.
                m_port.SendReadRaw((object)(byte)238, 1, out response, 0);
            }
            catch (Exception)
            {
                if (m_port != null)
                {
                    MTBConfigCanServerCache portCache = new MTBConfigCanServerCache();
                    portCache.ReleasePort(m_port);
                }
                report.Append("->No communication!\r\n");
                return false;
            }

            return true;
        }

        protected override void GetAdditionalInformations(ref StringBuilder report)
        {
            base.GetAdditionalInformations(ref report);
            try
            {
                object data;
                // 0xFD == 253 is the Api_OPCODE_RETURN_CONFIGURATION opcode, so we read the data from LambdaInterfaceModule
                if (m_port.SendReadToCharacterRaw((object)(byte)253, 13, out data, 3000))
                {
                    byte[] response = (byte[])data;

                    if (response != null)
                    {
                        string config = "";
                        if (response.Length > 2)
                        {
                            config = "";
                            // Each byte becomes the char with the same code, skipping the first
                            // and last byte; for example, a 31-byte reply gives a 29-character
                            // string.
                            for (int i = 1; i < (response.Length - 1); i++)
                            {
                                char c = Convert.ToChar(response[i]);
                                config = config + c;
                            }
                            report.Append("\r\nConfiguration string: " + config);
                        }

                        // determin the device type: the first 4 chars will always be the same
                        if (config.Length > 4)
                        {
                            // The first 4 characters give the type, followed by fixed 5-character
                            // fields. For 10-3 the string must hold at least 29 characters; a
                            // shorter one makes Substring throw, and the catch below then reports
                            // 10-2.
                            string type = config.Substring(0, 4);
                            if (type == "10-3")
                            {
                                report.Append("\r\nDevice type:      " + "Lambda " + type);
                                report.Append("\r\nFilterwheel A:    " + config.Substring(4, 5));
                                report.Append("\r\nFilterwheel B:    " + config.Substring(9, 5));
                                report.Append("\r\nFilterwheel C:    " + config.Substring(14, 5));
                                report.Append("\r\nShutter A:        " + config.Substring(19, 5));
                                report.Append("\r\nShutter B:        " + config.Substring(24, 5));
                            }
                            else if (type == "10-B")
                            {
                                report.Append("\r\nDevice type:      " + "Lambda " + type);
                                // For 10-B the fifth character picks the layout: "W" gives a
                                // 4-character wheel field at 4 and a shutter at 8, "S" gives two
                                // shutters at 4 and 9, and any other letter prints only the type.
                                if (config.Substring(4, 1) == "W")
                                {
                                    report.Append("\r\nFilterwheel:    " + config.Substring(4, 4));
                                    report.Append("\r\nShutter:        " + config.Substring(8, 5));
                                }
                                else if (config.Substring(4, 1) == "S")
                                {
                                    report.Append("\r\nShutter A:        " + config.Substring(4, 5));
                                    report.Append("\r\nShutter B:        " + config.Substring(9, 5));
                                }
                            }
                        }
                        else if (response.Length == 1)
                        {
                            report.Append("\r\nDevice type:      " + "Lambda 10-2");
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Reached by any exception from the request or the parsing, including a reply that
                // is not a byte array.
                report.Append("\r\nDevice type:      " + "Lambda 10-2");
            }
        }
    }
}
