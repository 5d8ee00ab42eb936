using System;
using System.IO;
using Stubs;
using Xunit;

// Every test that talks to the stub uses its one port, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    internal static class Stub
    {
        public const string Url = "http://localhost:8080/pinsafe";

        public const string Secret = "secret";

        public static AdminXmlServer Start()
        {
            var server = new AdminXmlServer(Path.Combine(AppContext.BaseDirectory, "users.xml"));
            server.Start();
            return server;
        }

        // What the action prints on the console, the stub's deliveries included, one entry a line.
        public static string[] Console(Action action)
        {
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(console);
            }

            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
