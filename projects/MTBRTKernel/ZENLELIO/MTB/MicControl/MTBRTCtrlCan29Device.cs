/*
 * Adds lazily read identification data to the CAN29 device: the serial number and the descriptor
 * file's version, name and compile date. Each getter returns its cached field when it is already
 * set, and otherwise queries the device. Any exception from the query is swallowed, so a failed
 * read keeps the empty or zero default and is tried again on the next call. Because the cache test
 * is emptiness or zero, a device that reports zero or an empty name is queried on every call.
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBRTCtrlCan29Device : MTBCtrlCan29Device
    {
        protected string m_DescriptorFileName;
        protected ushort m_DescriptorFileVersion;
        protected string m_DescriptorFileDate;

        /// <summary>
        /// Resetting the cached values to empty or zero marks them as not yet read, and that is
        /// what triggers the first hardware query in each getter below.
        /// </summary>
        public MTBRTCtrlCan29Device(MTBCtrlRoot root) : base(root)
        {
            //erstmal die Versionsnummern leeren
            m_ApplicationNameDefine = String.Empty;
            m_DescriptorFileName = string.Empty;
            m_DescriptorFileDate = string.Empty;
            m_DescriptorFileVersion = 0;
        }

        public override Type GetSimulationDeviceType(string sClassName)
        {
            System.Reflection.AssemblyName asm = System.Reflection.Assembly.GetEntryAssembly().GetName();
            // Pins the simulation assembly to the same version as the entry assembly. GetType is
            // called with throwOnError true, so a name that cannot be resolved raises an exception
            // instead of returning null.
            return Type.GetType(String.Format("{0},MTBRTSimulation , Version={1}, Culture=neutral, PublicKeyToken=39820acb30580488", sClassName, asm.Version), true);
        }

        public override string GetSerialNumber()
        {
            if (m_SerialNumber.Length <= 0)
            {
                try
                {
                    object answer;

                    // The last argument, 500, is the wait for the answer. A false return or a null
                    // answer leaves m_SerialNumber empty, so the next call asks again.
                    if (CanPort.SendReadCan29Msg((short)CanNodeAddress, 16, 24, 2, 15, null, out answer, CanProcID, 500))
                    {
                        if (answer != null)
                            m_SerialNumber = MTBTool.ConvertCan29String((byte[])answer, 0);
                    }
                }
                catch
                {
                }
            }
            // Strips the null characters of the fixed-width CAN string; this runs on every call,
            // also on a cached value.
            m_SerialNumber = m_SerialNumber.Replace("\0", "");
            return m_SerialNumber;
        }

        /// <summary>
        /// returns the descriptor file version of the connectet device
        /// </summary>
        /// <returns>descriptor file version or 0</returns>
        public virtual ushort GetDescriptorFileVersion()
        {
            if (m_DescriptorFileVersion == 0)
            {
                try
                {
                    // If ReadDescriptor throws or its result cannot be unboxed as ushort, the
                    // catch hides the error and the field stays 0.
                    m_DescriptorFileVersion = (ushort)ReadDescriptor(true, 1, 7, typeof(ushort));
                }
                catch
                {
                }
            }
            return m_DescriptorFileVersion;
        }

        /// <summary>
        /// returns the descriptor file name of the connectet device
        /// </summary>
        /// <returns>descriptor file name or name string.empty</returns>
        public virtual string GetDescriptorFileName()
        {
            if (m_DescriptorFileName.Length <= 0)
            {
                try
                {
                    // On any failure the field stays empty, and the name is requested again on the
                    // next call.
                    m_DescriptorFileName = (string)ReadDescriptor(true, 1, 8, typeof(string));
                }
                catch
                {
                }
            }
            m_DescriptorFileName = m_DescriptorFileName.Replace("\0", "");
            return m_DescriptorFileName;
        }

        /// <summary>
        /// returns the compile date of the descriptor file
        /// </summary>
        /// <returns>descriptor file date or "" </returns>
        public virtual string GetDescriptorFileDate()
        {
            if (m_DescriptorFileDate.Length <= 0)
            {
                try
                {
                    uint ui = (uint)ReadDescriptor(true, 1, 9, typeof(uint));
                    // The number is split by inserting a comma after the fourth digit and then
                    // after the sixth digit, e.g. 20150312 becomes "2015,0312" and then
                    // "2015,03,12".
                    m_DescriptorFileDate = ui.ToString();
                    m_DescriptorFileDate = m_DescriptorFileDate.Insert(4, ",");
                    m_DescriptorFileDate = m_DescriptorFileDate.Insert(7, ",");
                }
                catch
                {
                }
            }
            return m_DescriptorFileDate;
        }
    }
}
