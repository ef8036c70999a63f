// Stand-in for the app's web servers: one ASP.NET Core program on 127.0.0.1 answering every host the app names
// (api.ixvalin.example, api.arplatform.example and www.ixvalin.example), routed by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StubServer
{
    /// <summary>A running server: its address, port and records.</summary>
    public sealed class StubServerInstance : IAsyncDisposable
    {
        internal StubServerInstance(WebApplication app, Store store, List<Resource> resources)
        {
            App = app;
            Store = store;
            Resources = resources;
            Address = app.Urls.First().TrimEnd('/');
            Port = new Uri(Address).Port;
        }

        public WebApplication App { get; private set; }
        public Store Store { get; private set; }
        /// <summary>The resource list served at /content/&lt;app&gt;/.resources.arx.</summary>
        public List<Resource> Resources { get; private set; }
        /// <summary>e.g. "http://127.0.0.1:5080".</summary>
        public string Address { get; private set; }
        public int Port { get; private set; }

        /// <summary>The value for STUB_HOSTS (UnityStub.Settings.Hosts) that sends every named host here.</summary>
        public string HostsSetting
        {
            get { return string.Join(";", StubServerHost.Hosts.Select(h => h + "=127.0.0.1:" + Port)); }
        }

        public Task StopAsync() => App.StopAsync();

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }

    public static class StubServerHost
    {
        /// <summary>The hosts the app's code names.</summary>
        public static readonly string[] Hosts =
        {
            "api.ixvalin.example", "api.arplatform.example", "www.ixvalin.example"
        };

        /// <summary>Folder with seed/ and content/: the data/ copied beside the server assembly.</summary>
        public static string DefaultDataDirectory
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(StubServerHost).Assembly.Location), "data"); }
        }

        /// <summary>
        /// Builds and starts the server on <paramref name="url"/> (port 0 picks a free port) with records seeded from
        /// <paramref name="dataDirectory"/> (default <see cref="DefaultDataDirectory"/>), kept in
        /// <paramref name="stateDirectory"/> when one is given. Stop it with StopAsync/DisposeAsync.
        /// </summary>
        public static StubServerInstance Start(string url = "http://127.0.0.1:0", string dataDirectory = null, bool log = false,
            string stateDirectory = null)
        {
            dataDirectory = dataDirectory ?? DefaultDataDirectory;
            var store = Store.Load(dataDirectory, stateDirectory);
            var resources = Content.LoadResources(store.DataDirectory);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(StubServerHost).Assembly.GetName().Name
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            if (log)
                builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Information);
            var app = builder.Build();
            // The web API's records are written back after each of its requests.
            app.Use(async (context, next) =>
            {
                await next();
                if (context.Request.Path.StartsWithSegments("/artools") || context.Request.Path.StartsWithSegments("/cydaria"))
                    store.Save();
            });
            Api.Map(app, store);
            Collections.Map(app, store);
            Content.Map(app, store, resources);
            app.StartAsync().GetAwaiter().GetResult();
            return new StubServerInstance(app, store, resources);
        }

        public static StubServerInstance Start(int port) => Start("http://127.0.0.1:" + port);
    }

    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data folder]; with STUB_DATA set, the
        /// records are kept in $STUB_DATA/server.
        /// </summary>
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080", data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                    url = args[i + 1].Split(';')[0];
                else if (args[i] == "--data")
                    data = args[i + 1];
            }
            string stubData = Environment.GetEnvironmentVariable("STUB_DATA");
            var server = StubServerHost.Start(url, data, true, string.IsNullOrEmpty(stubData) ? null : Path.Combine(stubData, "server"));
            Console.WriteLine("Stub server on " + server.Address);
            Console.WriteLine("STUB_HOSTS=" + server.HostsSetting);
            server.App.WaitForShutdown();
        }
    }
}
