using System.Xml;
using Xunit;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// The real-time layer run from the server's start, answered by the RT controller stand-in
    /// (stubs/RT).
    /// </summary>
    public class RTTests
    {
        [Fact]
        public void RtAutoConfigurationReportsTheControllerBoards()
        {
            using (var server = new ServerRun())
            {
                var connection = new MTBConnection();
                string id;
                connection.Login("en-US", out id);
                IMTBConfiguration configuration = connection.GetConfiguration(id);
                IMTBRTConfiguration rt = (IMTBRTConfiguration)configuration.GetRTConfiguration();

                Assert.True(rt.Connect(), server.Output);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(rt.GetConnectedHardware());
                XmlNodeList boards = doc.SelectNodes("/InterfaceBoard");
                Assert.Equal(1, boards.Count);
                Assert.Equal("eInterfacePCIeG1", boards[0].Attributes["InterfaceBoardType"].Value);
                rt.Disconnect();
                Assert.Equal(string.Empty, rt.GetConnectedHardware());

                connection.Logout(id);
                connection.Close();
                Assert.True(server.Stop());
            }
        }
    }
}
