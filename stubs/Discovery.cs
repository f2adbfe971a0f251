// Stand-in for the framework's WS-Discovery client, whose Mono build never reads its probe's replies.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace System.ServiceModel.Discovery
{
    public class UdpDiscoveryEndpoint
    {
    }

    public class FindCriteria
    {
        /// <summary>
        /// Read-only here with a fixed 20 seconds; the framework's FindCriteria has the same
        /// default but lets callers set Duration.
        /// </summary>
        public TimeSpan Duration { get; } = TimeSpan.FromSeconds(20);
    }

    public class EndpointDiscoveryMetadata
    {
        public EndpointAddress Address { get; set; }
    }

    public class FindResponse
    {
        public List<EndpointDiscoveryMetadata> Endpoints { get; } = new List<EndpointDiscoveryMetadata>();
    }

    public class DiscoveryClient
    {
        internal static readonly XNamespace A = "http://www.w3.org/2005/08/addressing", D = "http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01";
        internal static readonly IPEndPoint Group = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 3702);
        private readonly UdpClient _udp = new UdpClient();

        /// <summary>
        /// The endpoint is ignored here, unlike the framework, which takes the discovery version
        /// and multicast address from it.
        /// </summary>
        public DiscoveryClient(UdpDiscoveryEndpoint endpoint)
        {
        }

        internal static byte[] Message(string action, string headers, string body)
        {
            return Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"" + A + "\" xmlns:d=\"" + D
                + "\"><s:Header><a:Action>" + D + "/" + action + "</a:Action><a:MessageID>urn:uuid:" + Guid.NewGuid() + "</a:MessageID>"
                + headers + "</s:Header><s:Body>" + body + "</s:Body></s:Envelope>");
        }

        public FindResponse Find(FindCriteria criteria)
        {
            byte[] probe = Message("Probe", "<a:To>urn:docs-oasis-open-org:ws-dd:ns:discovery:2009:01</a:To>", "<d:Probe/>");
            _udp.Send(probe, probe.Length, Group);

            FindResponse response = new FindResponse();
            DateTime end = DateTime.UtcNow + criteria.Duration;
            TimeSpan left;
            while ((left = end - DateTime.UtcNow) > TimeSpan.Zero && _udp.Client.Poll((int)(left.Ticks / 10), SelectMode.SelectRead))
            {
                IPEndPoint from = null;
                XDocument reply = XDocument.Parse(Encoding.UTF8.GetString(_udp.Receive(ref from)));
                foreach (XElement match in reply.Descendants(D + "ProbeMatch"))
                    response.Endpoints.Add(new EndpointDiscoveryMetadata { Address = new EndpointAddress(match.Element(A + "EndpointReference").Element(A + "Address").Value) });
            }
            return response;
        }

        public void Close()
        {
            _udp.Close();
        }
    }
}
