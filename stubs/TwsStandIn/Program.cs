// Console of the TWS stand-in: TwsStandIn [port [first order id]], port 7496 by default; each line
// typed is a command.
using System;

namespace TwsStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            StandIn standIn = new StandIn(args.Length > 1 ? int.Parse(args[1]) : 1);
            int port = standIn.Start(args.Length > 0 ? int.Parse(args[0]) : 7496);
            Console.WriteLine("TWS stand-in listening on 127.0.0.1:{0}", port);
            string line;
            while ((line = Console.ReadLine()) != null)
                standIn.Command(line);
        }
    }
}
