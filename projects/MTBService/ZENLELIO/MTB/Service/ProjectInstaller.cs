/*
 * Registers the service with Windows at install time, running as LocalSystem and starting
 * automatically, under names carrying the assembly version.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Reflection;
using System;

namespace ZENLELIO.MTB.Service
{

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;


        public ProjectInstaller()
        {
            InitializeComponent();

            // Runs after InitializeComponent so that these versioned names overwrite its
            // unversioned defaults; the service name must equal what MTBService sets.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            serviceInstaller1.DisplayName = "MTB2011 Server (" + version + ")";
            serviceInstaller1.ServiceName = "MTBService_" + version;
            serviceInstaller1.Description = "Server for MTB2011 (Version " + version + ")";
        }

        private void InitializeComponent()
        {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller1 = new ServiceInstaller();

            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;
            serviceInstaller1.DisplayName = "MTB2011 Server";
            serviceInstaller1.ServiceName = "MTBService";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[] { serviceInstaller1, serviceProcessInstaller1 });
        }
    }
}
