/*
 * Writes status-bar text: Init stores two panels in static fields, and each Show method looks up a
 * resource string, formats it with its arguments, and writes it to one panel. Init must run before
 * any Show call.
 */
using System.Windows.Forms;
using System.Xml.XPath;
using System.Globalization;

namespace ZENLELIO.MTB.Config
{
    public class MTBConfigStatusBar
    {
        static private StatusBarPanel m_Action;

        static private StatusBarPanel m_Connection;

        public void Init(StatusBarPanel action, StatusBarPanel connection)
        {
            m_Action = action;
            m_Connection = connection;
        }

        static public void ShowAction(string resId, params object[] args)
        {
            // If no resource matches resId, GetResString returns resId itself, so that text
            // becomes the format string.
            m_Action.Text = string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString(resId), args);
        }

        static public void ShowConnection(string resId, params object[] args)
        {
            m_Connection.Text = string.Format(CultureInfo.InvariantCulture, MTBConfigResource.GetResString(resId), args);
        }
    }
}
