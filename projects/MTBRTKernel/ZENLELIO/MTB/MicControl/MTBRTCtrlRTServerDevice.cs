using System;
using System.Linq;
using log4net;
using log4net.Repository.Hierarchy;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Base for devices that must register with the RT server under their UniqueName using their
    /// required init flags.
    /// </summary>
    public abstract class MTBRTCtrlRTServerDevice : MTBCtrlDevice
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor

        protected MTBRTCtrlRTServerDevice(MTBCtrlRoot root)
            : base(root)
        {
        }
        #endregion
        #region Properties

        /// <summary>
        /// Gets the reference to the RT-Server.
        /// </summary>
        public Interop.RTServerLib.ZiLowLevelProtocolServer RTServer
        {
            get
            {
                return MTBRTRTSConnection.Instance.RTServer;
            }
        }

        public abstract long NeededRTServerInitFlags
        {
            get;
        }
        #endregion
        #region MTBRTCtrlDevice Members

        /// <summary>
        /// Initialization of the RT-Server device.
        /// Opens a connection to the RT-Server and initializes it.
        /// </summary>
        public override void Init()
        {
            // base.Init runs only after a successful connection; on failure the device is marked
            // as configuration changed instead.
            if (ConnectToRtServer())
            {
                base.Init();
                return;
            }

            ConfigurationHasChanged = true;
        }

        /// <summary>
        /// Closes the connection to the RT-Server if applicable.
        /// </summary>
        public override Boolean Disconnect()
        {
            Boolean returnValue = false;
            try
            {
                if (Log.IsInfoEnabled)
                {
                    Log.Info(this + "Disconnect()");
                }

                // Exceptions are logged and swallowed; base.Disconnect runs in every case and
                // false is returned on failure.
                returnValue = DisconnectFromRtServer();
            }
            catch (Exception e)
            {
                Log.Error(this + "Disconnect(): caused exception: '" + e.Message + "'!");
            }
            finally
            {
                base.Disconnect();
            }
            return returnValue;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(UniqueName))
            {
                // Used as a log prefix, hence the trailing space.
                return "[" + UniqueName + "] ";
            }
            return "[unknown] ";
        }

        /// <summary>
        /// Releases the resources used by the RT-Server device.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (Log.IsInfoEnabled)
                {
                    Log.Info(this + "Dispose()");
                }
            }
            catch (Exception e)
            {
                Log.Error(this + "Dispose() caused exception: '" + e.Message + "'!");
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Connects the device to the RT-Server.
        /// </summary>
        /// <returns>True if the connection could be established.</returns>
        private Boolean ConnectToRtServer()
        {
            return MTBRTRTSConnection.Instance.ConnectClientToRtServer(UniqueName, NeededRTServerInitFlags);
        }

        /// <summary>
        /// Disconnects the device from the RT-Server.
        /// </summary>
        /// <returns>True if the connection was terminated.</returns>
        private Boolean DisconnectFromRtServer()
        {
            return MTBRTRTSConnection.Instance.DisconnectClientFromRtServer(UniqueName);
        }
        #endregion
    }
}
