using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace ZENLELIO.MTB.ClientLayer
{
    /// <summary>
    /// The server's IPC channel; its port name carries the version (048 and the .config set it).
    /// </summary>
    public class UniqueRemotingIpcChannel : IpcChannel
    {
        public UniqueRemotingIpcChannel(IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider)
            : base(properties, clientSinkProvider, serverSinkProvider)
        {
        }
    }
}
