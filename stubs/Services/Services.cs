// Starts the stand-ins for the app's outside servers on loopback, in one small web server:
// the fleet API (FleetApi.cs), the address lookup (AddressLookup.cs) and the plate reader
// (PlateReader.cs), with blob storage on azurite (Storage.cs), and points the app's settings at them.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace TalvoLin.Stubs
{
    public static class Services
    {
        public static WebApplication Start(string url = "http://127.0.0.1:0")
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            FleetApi.Map(app);
            AddressLookup.Map(app);
            PlateReader.Map(app);
            Storage.Start();
            app.StartAsync().Wait();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";
            Environment.SetEnvironmentVariable("FLEET_API_URL", address);
            Environment.SetEnvironmentVariable("PLATE_READER_URL", address);
            Environment.SetEnvironmentVariable("ADDRESS_LOOKUP_URL", address);
            return app;
        }
    }
}
