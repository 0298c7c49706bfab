/*
 * Runs the MTB server as a Windows service: Main hands one MTBService instance to the service
 * control manager, OnStart loads .NET Remoting settings from the executable's config file and logs
 * the version, and OnStop calls MTBConnectionCenter to shut down.
 */
using System.Reflection;
using System.ServiceProcess;
using log4net;

using ZENLELIO.MTB.ClientLayer;

namespace ZENLELIO.MTB.Service
{

    public class MTBService : ServiceBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private System.ComponentModel.Container components = null;

        public MTBService()
        {
            InitializeComponent();
            ServiceName = "MTBService_" + Assembly.GetExecutingAssembly().GetName().Version;
        }


        static void Main()
        {
            ServiceBase.Run(new MTBService());
        }


        private void InitializeComponent()
        {
            ServiceName = "MTBService";
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        protected override void OnStart(string[] args)
        {
            // The config path is the executable's full path plus ".config"; false passes
            // ensureSecurity as off.
            System.Runtime.Remoting.RemotingConfiguration.Configure(Assembly.GetExecutingAssembly().Location + ".config", false);
            log.Info("-------------------------------------------------------------------");
            log.Info("MTB2011 Server (Version: " + Assembly.GetExecutingAssembly().GetName().Version + ") started.");
        }


        protected override void OnStop()
        {
            MTBConnectionCenter.ShutDownMTB();
        }

    }
}
