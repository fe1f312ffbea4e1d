// Stand-in for the unit (an IP camera): starts the server of UnitServer.cs until the program is ended.
using System;
using System.Threading;

namespace UnitStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: UnitStandIn.exe <port> <user> <password>");
                return 1;
            }
            using (new UnitServer(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("Unit stand-in answering on http://127.0.0.1:" + args[0] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
