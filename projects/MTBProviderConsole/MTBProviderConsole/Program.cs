/*
 * Hosts a .NET Remoting server in a console window. It prints a version banner, then either builds
 * an IPC channel in code and publishes MTBConnectionCenter as a singleton, or loads the whole
 * remoting setup from the executable's .config file. Startup errors are written to the console and
 * the log but do not end the program. In every case it then waits for Enter and calls
 * MTBConnectionCenter.ShutDownMTB.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Security;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using log4net;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.ClientLayer;
using ZENLELIO.MTB.MicControl;


namespace MTBProviderConsole
{
	class MTBProviderConsole
	{
		/// <summary>
		/// Logger named after the declaring type, found by reflection so the line names no type.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		#region Main

		[STAThread]
		static void Main( string[] args )
		{
			log.Info("Entering MTBProviderConsole");

			Assembly execAssembly	= Assembly.GetExecutingAssembly();
			// This file version feeds the banner, the window title, the IPC port name and the
			// assembly-qualified type name below, so all of them follow the executable's version.
			FileVersionInfo	fvi		= FileVersionInfo.GetVersionInfo(execAssembly.Location);

			Console.WriteLine("MTB2011 Server Provider Console (Version: " + fvi.FileVersion + ")");
			Console.WriteLine("---------------------------------------------------");
			Console.WriteLine( fvi.LegalCopyright );
			Console.Title = execAssembly.GetName().Name + " (MTB2011 Server Provider Console [Version: " + fvi.FileVersion + "])";

			try
			{
				log.Info("-------------------------------------------------------------------");
				log.Info("MTB2011 Server Provider Console (Version: " + fvi.FileVersion + ") started.");

				/// check whether the argument "37081" is given.
				/// if yes, start server with unique channel id (containing version).
				if( args.Length > 0 && args[0] == "37081" ) 
				{
					log.Info("MTBProviderConsole started with command line parameter '37081'");

					Hashtable channelPropertiesIpc	= new Hashtable();
					// The port name carries the version, so a different file version gives a
					// different port name.
					channelPropertiesIpc["portName"]		= "MTBServer_"+fvi.FileVersion;
					channelPropertiesIpc["name"]			= "uniqueIpc";
					channelPropertiesIpc["authorizedGroup"]	= "Everyone";
					channelPropertiesIpc["typeFilterLevel"] = "Full";

					// The formatters get only their own key: Mono refuses the channel's keys there.
					Hashtable formatterPropertiesIpc	= new Hashtable();
					formatterPropertiesIpc["typeFilterLevel"] = "Full";

					IClientChannelSinkProvider clientProv	= new BinaryClientFormatterSinkProvider( formatterPropertiesIpc, null );
					// In the client chain the binary formatter comes first and passes messages on
					// to MonitorClientSinkProvider.
					clientProv.Next							= new MonitorClientSinkProvider( null, null );

					IServerChannelSinkProvider serverProv	= new BinaryServerFormatterSinkProvider( formatterPropertiesIpc, null );
					// In the server chain the binary formatter is followed by
					// MonitorServerSinkProvider.
					serverProv.Next							= new MonitorServerSinkProvider( null, null );

					UniqueRemotingIpcChannel		ipcChannel	= new UniqueRemotingIpcChannel( channelPropertiesIpc, clientProv, serverProv );
					ChannelServices.RegisterChannel( ipcChannel, false );

					// With throwOnError true, a missing MTBKernel of exactly the file version
					// throws here and the general catch reports it. In Singleton mode one
					// MTBConnectionCenter instance serves every client at the URI "MTBServer".
					RemotingConfiguration.RegisterWellKnownServiceType(
						Type.GetType( string.Format("ZENLELIO.MTB.ClientLayer.MTBConnectionCenter, MTBKernel, Version={0}, Culture=neutral, PublicKeyToken=39820acb30580488", fvi.FileVersion), true ),
						"MTBServer",
						WellKnownObjectMode.Singleton );
				}
				else
				{
					// Without the argument, channels and services are read from the file
					// "<executable path>.config".
					RemotingConfiguration.Configure( execAssembly.Location + ".config", false );
				}

			}
			catch ( SecurityException se )
			{
				Console.WriteLine();
				Console.WriteLine("Not possible to start the MTB Provider Console." );
				Console.WriteLine("A security problem has occurred." );
				Console.WriteLine("Please check your remoting security configuration." );
				Console.WriteLine();
				Console.WriteLine("Exception: System.Security.SecurityException" );
				log.Error("Error starting MTBProviderConsole", se);
			}
			catch ( Exception exc )
			{
				Console.WriteLine();
				Console.WriteLine("Not possible to start the MTB Provider Console." );
				Console.WriteLine("Please ensure that" );
				Console.WriteLine("\t- the MTB2011 service 'MTBService.exe' is not running," );
				Console.WriteLine("\t- no other instance of 'MTBProviderConsole.exe' is running." );
				Console.WriteLine();
				Console.WriteLine("Exception: " + exc.GetType().ToString() );
				log.Error("Error starting MTBProviderConsole", exc);
			}

			// Reached after success or failure alike. Remote calls keep being served on remoting
			// threads while this waits.
			Console.WriteLine("\n\nHit <enter> to exit...");
			Console.ReadLine(); 
			// Also runs when startup failed.
			MTBConnectionCenter.ShutDownMTB();
			log.Info("Exiting MTBProviderConsole");
		}
		#endregion Main
	}
}
