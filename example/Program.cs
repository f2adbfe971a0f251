/*
 * Runs TICServiceFinder.Find once and prints the servers string it returns.
 */
using System;
using Torritix.ToadBI.TICServerDiscovery;

public static class Program
{
    public static void Main()
    {
        string servers;
        TICServiceFinder.Find(out servers);
        Console.WriteLine(servers);
    }
}
