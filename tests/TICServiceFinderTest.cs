using System.Threading;
using Torritix.ToadBI.TICServerDiscovery;
using Xunit;

public class TICServiceFinderTest
{
    [Fact]
    public void FindJoinsTheWellFormedServersOfTheAnsweringEndpoints()
    {
        string servers;
        TICServiceFinder.Find(out servers);
        Assert.Equal("", servers);

        new Thread(() => TICServerStandIn.Program.Main(new[]
        {
            "{'a':{'schema':'http','host':'alpha','port':'8080','local_path':'/tic'},'b':{'schema':'https','host':'beta','port':'443','local_path':'/'}}",
            "{not json",
            "{'d':{'schema':'http','host':'gamma','port':'80'},'e':{'schema':'http','host':'h','port':'x','local_path':'/'},'f':{'schema':'http','host':'h','port':'80','local_path':'/a,b'}}",
        })) { IsBackground = true }.Start();
        Thread.Sleep(1000);
        TICServiceFinder.Find(out servers);
        // Only the first string's two entries are expected to appear.
        Assert.Equal("http://alpha:8080/tic,https://beta:443/", servers);
    }
}
