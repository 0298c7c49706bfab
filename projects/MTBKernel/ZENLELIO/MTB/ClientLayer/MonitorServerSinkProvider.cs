/*
 * Inserts a server channel sink that reports each call arriving through this channel, together
 * with its result, to the monitor. Both the client and the server sink report through Post, which
 * builds one Hashtable per call and hands it to MTBMonitor.Instance. Calls to the monitor itself
 * and non-method messages are dropped.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.ClientLayer
{
    /// <summary>
    /// Server sink provider placed after the formatter: while a monitor listens, every call that
    /// reaches the server is posted to MTBMonitor.
    /// </summary>
    public class MonitorServerSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider m_Next;

        public MonitorServerSinkProvider(IDictionary properties, ICollection providerData)
        {
        }

        public IServerChannelSinkProvider Next
        {
            get { return m_Next; }
            set { m_Next = value; }
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            // Next must be set before CreateSink, because this sink only wraps the one the next
            // provider creates.
            return new MonitorServerSink(m_Next.CreateSink(channel));
        }

        /// <summary>Posts one call with the monitor dictionary keys (047 reads them).</summary>
        internal static void Post(MTBMonitorMessageSource source, IMessage request, IMessage response)
        {
            // Messages that are not method calls have no type or method to report and are skipped.
            IMethodMessage call = request as IMethodMessage;
            // The monitor's own calls are not posted: each post would raise another one.
            if (!MTBMonitor.Instance.IsEnabled || call == null || call.TypeName.Contains("MTBMonitor"))
            {
                return;
            }
            IMethodReturnMessage ret = response as IMethodReturnMessage;
            Hashtable message = new Hashtable();
            message["Source"] = source;
            // This is local time with milliseconds, for example "14:03:07.125". No date is
            // included.
            message["TimeStamp"] = DateTime.Now.ToString("HH:mm:ss.fff");
            // MTBNamesFromURI maps an object URI to its name. A missing URI or an unknown one
            // leaves InstanceID null.
            message["InstanceID"] = call.Uri == null ? null : MTBMonitor.Instance.MTBNamesFromURI[call.Uri] as string;
            // TypeName is assembly-qualified, so "A.B.IFoo, Asm" reports as "A.B.IFoo".
            message["Interface"] = call.TypeName.Split(',')[0];
            message["Method"] = call.MethodName;
            // Null arguments give an empty string. Arguments 3 and "x" give "3, x".
            message["Parameters"] = String.Join(", ", Array.ConvertAll(call.Args ?? new object[0], Convert.ToString));
            if (ret != null)
            {
                // A failed call reports its exception message instead of a return value. Without a
                // return message, as on the client side, the Return key is absent.
                message["Return"] = ret.Exception != null ? ret.Exception.Message : Convert.ToString(ret.ReturnValue);
            }
            MTBMonitor.Instance.SendMessage(message);
        }

        private class MonitorServerSink : IServerChannelSink
        {
            private IServerChannelSink m_Next;

            public MonitorServerSink(IServerChannelSink next)
            {
                m_Next = next;
            }

            public IServerChannelSink NextChannelSink
            {
                get { return m_Next; }
            }

            public IDictionary Properties
            {
                get { return null; }
            }

            public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
                out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                // The call runs first so that the response exists when it is posted. A call that
                // throws here is not posted.
                ServerProcessing processing = m_Next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
                Post(MTBMonitorMessageSource.Server, requestMsg, responseMsg);
                return processing;
            }

            public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                // Async responses are passed up the stack without being posted.
                sinkStack.AsyncProcessResponse(msg, headers, stream);
            }

            public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
            {
                return null;
            }
        }
    }
}
