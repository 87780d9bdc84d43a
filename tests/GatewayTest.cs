using System;
using System.IO;
using System.Linq;
using EvdaTia;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvdaTia.Tests
{
    // Each test: the gateway replacement on a free loopback port with the seed's state, logged in as its demo
    // account, and an empty folder for the program's local files (Settings is static: the tests run one by one).
    public abstract class GatewayTest : IDisposable
    {
        private readonly WebApplication gateway;

        protected GatewayTest()
        {
            // Port 0 lets the system pick a free port. Urls is read only after StartAsync, when it
            // holds the bound port.
            gateway = Server.Gateway.Build(new[] { "--urls", "http://127.0.0.1:0" });
            gateway.StartAsync().GetAwaiter().GetResult();
            Settings.BaseAddress = gateway.Urls.First() + "/";
            Settings.Login = "demo";
            Settings.Pass = "demo123";
            Settings.CountryCode = "32";
            // A new folder per test keeps files one test writes, such as the phonebook or fixed
            // messages, from being read by the next.
            Settings.Folder = Path.Combine(Path.GetTempPath(), "evdatia-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Settings.Folder);
            Telephone_sync.Start();
        }

        // from here on the gateway can't be reached
        protected void StopGateway()
        {
            gateway.StopAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            gateway.StopAsync().GetAwaiter().GetResult();
            // Recursive, because the program leaves its own files in the folder.
            Directory.Delete(Settings.Folder, true);
        }
    }
}
