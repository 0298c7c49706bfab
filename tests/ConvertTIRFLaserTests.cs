/*
 * Runs the ConvertTIRFLaser program in-process by invoking its assembly's entry point on a
 * temporary directory. It then checks the UserComponents.xml that the program leaves there.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace MTB.Tests
{
    public class ConvertTIRFLaserTests
    {
        static void RunMain(string dir)
        {
            // The outer object[] is Invoke's argument list and the inner string[] becomes Main's
            // args.
            System.Reflection.Assembly.Load("ConvertTIRFLaser").EntryPoint.Invoke(null, new object[] { new[] { dir } });
        }

        [Fact]
        public void CopiesLaserLinesOnceAndNothingWithoutSource()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string user = Path.Combine(dir, "UserComponents.xml");

            RunMain(dir);
            Assert.False(File.Exists(user));

            File.WriteAllText(Path.Combine(dir, "MTBComponents_TIRFLaser.xml"),
                "<MTBComponents><Nodes><LaserLines><LaserLine Wavelength='488'/></LaserLines></Nodes></MTBComponents>");
            RunMain(dir);
            // A second run must not add another LaserLines block, as the count of 1 below shows.
            RunMain(dir);

            XmlDocument doc = new XmlDocument();
            doc.Load(user);
            XmlNodeList lines = doc.SelectNodes("/UserComponents/LaserLines");
            Assert.Equal(1, lines.Count);
            Assert.Equal("488", lines[0].SelectSingleNode("LaserLine/@Wavelength").Value);
            Directory.Delete(dir, true);
        }
    }
}
