// STAND-IN for the oscilloscope (a device), not a simulator. It listens on 127.0.0.1:<port>,
// keeps every setting it is sent and answers it back, answers the queries listed in an answers
// file, and prints every message it receives.
using System;
using System.Threading;

namespace ScopeStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ScopeStandIn <port> [<answers file>]");
                return 2;
            }

            ScopeServer server = new ScopeServer(args.Length > 1 ? args[1] : null, Console.Out);
            server.Start(port);
            Console.Error.WriteLine("Oscilloscope stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
