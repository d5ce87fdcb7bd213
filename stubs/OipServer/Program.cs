// Stand-in for the OIP messaging server (not available): the command line, OipServer.exe PORT.
using System;
using System.Threading;

namespace OipServer
{
    /// <summary>
    /// Runs the OIP server stand-in on http://127.0.0.1:PORT/ until killed (Ctrl+C).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: OipServer.exe PORT");
                return 2;
            }
            OipServerHost host = new OipServerHost();
            host.Start(port);
            Console.WriteLine("OIP server stand-in listening on " + host.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
