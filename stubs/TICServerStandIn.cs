// Stand-in for TIC servers: answers every WS-Discovery Probe with one ProbeMatch per argument (its JSON server details).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Discovery;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace TICServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string matches = string.Concat(args.Select(details => "<d:ProbeMatch><a:EndpointReference><a:Address>http://" + Dns.GetHostName()
                + "/discovery/tic/" + HttpUtility.UrlEncode(details) + "</a:Address></a:EndpointReference><d:MetadataVersion>1</d:MetadataVersion></d:ProbeMatch>"));
            UdpClient udp = new UdpClient(DiscoveryClient.Group.Port);
            udp.JoinMulticastGroup(DiscoveryClient.Group.Address);
            while (true)
            {
                IPEndPoint prober = null;
                XDocument probe = XDocument.Parse(Encoding.UTF8.GetString(udp.Receive(ref prober)));
                if (!probe.Descendants(DiscoveryClient.D + "Probe").Any())
                    continue;
                byte[] reply = DiscoveryClient.Message("ProbeMatches", "<a:RelatesTo>" + probe.Descendants(DiscoveryClient.A + "MessageID").First().Value + "</a:RelatesTo>",
                    "<d:ProbeMatches>" + matches + "</d:ProbeMatches>");
                udp.Send(reply, reply.Length, prober);
            }
        }
    }
}
