using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace IxmeZo.Utility.SANConfig.CommonLib
{
	/// <summary>
	/// Goes after a client formatter on an HTTP channel and hands it each response read whole,
	/// closing the transport's stream. Mono's binary formatter sink reads a response only up to its
	/// end record and never closes it, so the connection stays busy and, two connections to a host
	/// being the limit, the third call to a K2 node waits until it times out.
	/// </summary>
	public class ResponseBufferSinkProvider : IClientChannelSinkProvider
	{
		public IClientChannelSinkProvider Next { get; set; }

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			return new Sink(Next.CreateSink(channel, url, remoteChannelData));
		}

		class Sink : IClientChannelSink
		{
			readonly IClientChannelSink next;

			public Sink(IClientChannelSink next)
			{
				this.next = next;
			}

			public IClientChannelSink NextChannelSink
			{
				get { return next; }
			}

			public IDictionary Properties
			{
				get { return null; }
			}

			public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
			{
				Stream response;
				next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out response);
				responseStream = new MemoryStream();
				using (response)
					response.CopyTo(responseStream);
				responseStream.Position = 0;
			}

			public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
			{
				next.AsyncProcessRequest(sinkStack, msg, headers, stream);
			}

			public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
			{
				sinkStack.AsyncProcessResponse(headers, stream);
			}

			public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
			{
				return next.GetRequestStream(msg, headers);
			}
		}
	}
}
