namespace ZENLELIO.MTB.Config
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;
    using BelbeNia;
    using ZENLELIO.MTB.MicControl;

    /// <summary>
    /// Scan for one CAN 11 service parameter and interpret as string
    /// </summary>
    public class AutoConfig_CAN11ParamStr : AutoConfig_Base
    {
        /// <summary>Create instance</summary>
        public AutoConfig_CAN11ParamStr()
        {
        }




        /// <summary>Scan connection</summary>
        /// <param name="connections">Connections</param>
        /// <param name="connectionUsed">Connection used</param>
        /// <param name="parameters">'Node' / 'Param' / optional 'Idx' / optional 'Element'</param>
        /// <returns>Test result</returns>
        public override string Scan(Collection<AutoConfigConnection> connections, ref int connectionUsed, string[] parameters)
        {
            // Each "/"-separated part must be a hex byte; an empty scan result yields one empty
            // part and byte.Parse then throws.
            string[] parts = new AutoConfig_CAN11Param().Scan(connections, ref connectionUsed, parameters).Split('/');
            System.Text.StringBuilder result = new System.Text.StringBuilder(parts.Length);

            for (int i = 0; i < parts.Length; i++)
            {
                // Each byte becomes one character, e.g. "41/42" gives "AB".
                result.Append((char)byte.Parse(parts[i], System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            return result.ToString();
        }

    }
}
