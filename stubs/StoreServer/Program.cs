// Stand-in store server: the command that starts it by hand.
using System;
using System.IO;
using System.Linq;

namespace StoreServer
{
    public static class Program
    {
        /// <summary>
        /// StoreServer PORT [MORE_PORTS...]: serves on 127.0.0.1 at each port from the data folder
        /// beside the program, keeping what changes in the state folder beside it.
        /// </summary>
        public static void Main(string[] args)
        {
            int[] ports = args.Length > 0 ? args.Select(int.Parse).ToArray() : new[] { 8090 };
            string home = AppDomain.CurrentDomain.BaseDirectory;
            Server server = new Server(Path.Combine(home, "data"), Path.Combine(home, "state"));
            server.Start(ports);
            Console.WriteLine("StoreServer on " + string.Join(", ", ports.Select(p => "http://127.0.0.1:" + p)) + " — press Enter to stop");
            Console.ReadLine();
            server.Stop();
        }
    }
}
