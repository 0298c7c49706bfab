/*
 * Inserts a client channel sink that reports each call going out through this channel to the
 * monitor, then passes it on unchanged. The provider wraps whatever sink the next provider
 * creates. Each MonitorClientSink calls MonitorServerSinkProvider.Post with source Client and no
 * response before forwarding to m_Next. Post alone decides whether anything is sent, so this sink
 * always forwards.
 */
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.ClientLayer
{
    /// <summary>
    /// Client sink provider placed after the formatter: while a monitor listens, every call the
    /// server makes to a client (events) is posted to MTBMonitor. The answer is still serialized
    /// here, so no Return is posted.
    /// </summary>
    public class MonitorClientSinkProvider : IClientChannelSinkProvider
    {
        private IClientChannelSinkProvider m_Next;

        /// <summary>
        /// Remoting creates configured sink providers through this constructor signature. The
        /// properties and provider data are not used.
        /// </summary>
        public MonitorClientSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IClientChannelSinkProvider Next
        {
            get { return m_Next; }
            set { m_Next = value; }
        }

        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            // Next must already be set by the channel, because the monitor sink only wraps the
            // sink created further down the chain.
            return new MonitorClientSink(m_Next.CreateSink(channel, url, remoteChannelData));
        }

        private class MonitorClientSink : IClientChannelSink
        {
            private IClientChannelSink m_Next;

            public MonitorClientSink(IClientChannelSink next)
            {
                m_Next = next;
            }

            public IClientChannelSink NextChannelSink
            {
                get { return m_Next; }
            }

            public IDictionary Properties
            {
                get { return null; }
            }

            public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                // The call is posted before it is sent, so no result is known yet and no Return
                // key is filled.
                MonitorServerSinkProvider.Post(MTBMonitorMessageSource.Client, msg, null);
                m_Next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            }

            public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                MonitorServerSinkProvider.Post(MTBMonitorMessageSource.Client, msg, null);
                m_Next.AsyncProcessRequest(sinkStack, msg, headers, stream);
            }

            public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
            {
                // Responses are passed up the stack without being posted.
                sinkStack.AsyncProcessResponse(headers, stream);
            }

            public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
            {
                return m_Next.GetRequestStream(msg, headers);
            }
        }
    }
}
