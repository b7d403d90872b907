// Example program of the stand-in host: loads the add-in as the host does, then runs each keyin
// given on the command line through the add-in's keyin table and prints what happened.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace HostStandIn
{
    public static class ExampleHost
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ExampleHost.exe <add-in assembly> [keyin ...]");
                return 2;
            }
            Host.LoadAddIn(Assembly.LoadFrom(args[0]));
            Console.WriteLine("Loaded add-in " + Path.GetFileName(args[0]) + ".");
            foreach (string keyin in args.Skip(1))
            {
                try
                {
                    Console.WriteLine(Host.Keyin(keyin) ? "Keyin '" + keyin + "' ran." : "Keyin '" + keyin + "' is not in the add-in's keyin table.");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Keyin '" + keyin + "' failed: " + e.GetType().FullName + ": " + e.Message);
                }
            }
            Host.Messages.ForEach(Console.WriteLine);
            return 0;
        }
    }
}
