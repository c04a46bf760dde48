// Stands in for the game's server: starts the in-memory stand-in (GameServer.cs) until the process ends.
using System;
using System.Threading;

namespace Tanks2Server
{
    public static class Program
    {
        /// <summary>
        /// Usage: GameServer [port] (default 5080). Point the game at it with TANKS2_SERVER=http://127.0.0.1:port/.
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
            server.Start();
            Console.WriteLine("Game server stand-in listening on " + server.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
