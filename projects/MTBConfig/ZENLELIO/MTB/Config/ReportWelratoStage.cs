/*
 * Extends the Welrato MAC report with one line per stage axis module, written after the controller
 * line from the base class.
 */
using System;
using System.Text;

namespace ZENLELIO.MTB.Config
{
    class ReportWelratoStage : ReportWelratoMAC
    {
        protected override void GetAdditionalInformations(ref StringBuilder sb)
        {
            base.GetAdditionalInformations(ref sb);
            MTBConfigIOWelratoMAC io = new MTBConfigIOWelratoMAC(m_port, m_procID);

            const int nCurrentModule = 1;
            string[] modulesTexts = new string[2] { "StageXAxis", "StageYAxis" };
            for (int i = 0; i < 2; i++)
            {
                byte moduleLanguage;
                string module;
                float moduleVersion;
                DateTime moduleDate;
                // Queries module addresses 1 and 2 as StageXAxis and StageYAxis; a module that
                // does not answer is left out without a message.
                if (io.ReadModuleInfo((byte)(nCurrentModule + i), out module, out moduleLanguage, out moduleVersion, out moduleDate))
                {
                    string hw = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0,-26} Version: {1,-6} Date: {2,-10}\r\n",
                        modulesTexts[i], moduleVersion.ToString(System.Globalization.CultureInfo.InvariantCulture), moduleDate.ToShortDateString());
                    sb.Append(hw);
                }
            }

        }
    }
}
