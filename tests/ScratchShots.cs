using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Xunit;

namespace MTB.Tests
{
    [Collection("MTBServer")]
    public class ScratchShots
    {
        static void Snap(Form f, string name)
        {
            f.Show();
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            using (var bmp = new Bitmap(f.Width, f.Height))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.CopyFromScreen(f.Location, Point.Empty, f.Size);
                bmp.Save("/tmp/iso-iss11/shot-" + name + ".png");
            }
            Dump(f, "", name);
        }
        static void Dump(Control c, string indent, string name)
        {
            File.AppendAllText("/tmp/iso-iss11/shot-" + name + ".txt", indent + c.GetType().Name + " " + c.Name + " '" + c.Text + "' " + c.Bounds + (c.Visible ? "" : " hidden") + "\n");
            foreach (Control child in c.Controls) Dump(child, indent + "  ", name);
        }

        [Fact]
        public void Shots()
        {
            using (var server = new ServerRun())
            {
                var connection = new ZENLELIO.MTB.Api.MTBConnection();
                string id;
                connection.Login("en", out id);
                var configuration = connection.GetConfiguration(id);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(configuration.ReadConfiguration());
                var components = new XPathDocument(new StringReader(configuration.ReadComponents())).CreateNavigator();
                Snap(new ZENLELIO.MTB.Config.NewReflector(configuration, doc, components), "NewReflector");
                Snap(new ZENLELIO.MTB.Config.NewExcitationEmissionFilter(configuration, doc), "NewExcEm");
                Snap(new ZENLELIO.MTB.Config.NewSpectralInfluencer(configuration, doc), "NewSpectral");
                Snap(new ZENLELIO.MTB.Config.NewDualCameraSplitter(configuration, doc), "NewDual");
                Snap(new ZENLELIO.MTB.Config.NewPiezoFocus(configuration, doc), "NewPiezo");
                Snap(new ZENLELIO.MTB.Config.EditAOTFData(configuration, doc), "AOTF");
                connection.Logout(id);
            }
        }
    }
}
