/*
 * Discovers servers on the local network with a UDP WS-Discovery probe and returns their addresses
 * as one comma-separated string. Find calls FindService, which keeps only endpoints whose address
 * path contains the prefix. It URL-decodes the rest of that path as JSON and passes each inner
 * object to TryBuildUri to assemble an absolute URI.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.ServiceModel.Discovery;
using System.Web;


namespace Torritix.ToadBI.TICServerDiscovery
{
    public class TICServiceFinder
    {
        private static readonly string PREFIX = "/discovery/tic/";

        /// <summary>
        /// The result is marshalled as a BSTR for COM callers and is empty, not null, when nothing
        /// is found.
        /// </summary>
        public static void Find([MarshalAs(UnmanagedType.BStr)] out string servers)
        {
            servers = "";

            List<string> finderResult = FindService();
            if (finderResult != null)
            {
                servers = string.Join(",", finderResult);
            }
        }

        private static List<string> FindService()
        {
            List<string> ret = new List<string>();

            DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
            // An empty FindCriteria matches any contract, so every endpoint that answers the probe
            // is examined.
            FindCriteria criteria = new FindCriteria();

            FindResponse discResponse;
            try
            {
                discResponse = discoveryClient.Find(criteria);
            }
            finally
            {
                // Closing in finally releases the client even when Find throws, and the exception
                // still reaches the caller.
                discoveryClient.Close();
            }

            if (discResponse.Endpoints.Count == 0)
                return ret;

            foreach (EndpointDiscoveryMetadata epdm in discResponse.Endpoints)
            {
                if (epdm.Address.Uri.LocalPath.IndexOf(PREFIX) != -1)
                {
                    string jsonStr = HttpUtility.UrlDecode(epdm.Address.Uri.LocalPath.Replace(PREFIX, ""));

                    Dictionary<string, Dictionary<string, string>> results;
                    // JSON that cannot be parsed or has the wrong shape skips only this endpoint
                    // and does not abort discovery.
                    try
                    {
                        results = new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, string>>>(jsonStr);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }

                    if (results == null)
                        continue;

                    foreach (KeyValuePair<string, Dictionary<string, string>> kvp in results)
                    {
                        string uri;
                        if (TryBuildUri(kvp.Value, out uri))
                            ret.Add(uri);
                    }
                }
            }

            return ret;
        }

        private static bool TryBuildUri(Dictionary<string, string> info, out string uri)
        {
            uri = null;
            string schema, host, port, localPath;
            if (info == null
                || !info.TryGetValue("schema", out schema)
                || !info.TryGetValue("host", out host)
                || !info.TryGetValue("port", out port)
                || !info.TryGetValue("local_path", out localPath))
                return false;

            string candidate = string.Format("{0}://{1}:{2}{3}", schema, host, port, localPath);
            Uri parsed;
            // A comma is rejected because Find joins results with commas, and a comma would split
            // one address into two.
            if (candidate.IndexOf(',') != -1 || !Uri.TryCreate(candidate, UriKind.Absolute, out parsed))
                return false;

            uri = candidate;
            return true;
        }
    }
}
