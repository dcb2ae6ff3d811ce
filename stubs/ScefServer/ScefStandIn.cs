// Stand-in for a mobile operator's SCEF NIDD API (the 3GPP T8 resources the configurator uses):
// configurations per SCS/AS id (list, create, delete; one configuration per external id, a further
// destination joins it), downlink data deliveries per configuration, and uplink data POSTed as a
// notification to each of the configuration's notification destinations.
// Basic credentials are checked against its own settings (Scef:Username, Scef:Password, Scef:ScsAsId).
// Behind each configuration runs the LPWAN module stand-in (stubs/LpWanDevice), so downlink
// packages get real answers.
// Usage: dotnet run --project stubs/ScefServer -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using LpWanDevice;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace ScefServer
{
    public sealed class ScefStandIn
    {
        public const string BasePath = "/3gpp-nidd/v1";
        private static readonly HttpClient Notifier = new HttpClient();
        private readonly ConcurrentDictionary<string, NiddConfiguration> _configurations = new ConcurrentDictionary<string, NiddConfiguration>();
        private int _nextId;

        public string Username { get; set; } = "user";
        public string Password { get; set; } = "password";
        public string ScsAsId { get; set; } = "scsas";

        /// <summary>The module stand-in behind the configuration of this external id (made on create).</summary>
        public LpWanModuleStandIn Module(string externalId) => _configurations.Values.First(c => c.ExternalId == externalId).Module;

        public static int Main(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var scef = new ScefStandIn();
            app.Configuration.GetSection("Scef").Bind(scef);
            scef.Map(app);
            app.Run();
            return 0;
        }

        public void Map(WebApplication app)
        {
            var configurations = app.MapGroup(BasePath + "/{scsAsId}/configurations");
            configurations.AddEndpointFilter(async (context, next) =>
            {
                if (!Authorized(context.HttpContext.Request)) return Results.Unauthorized();
                if ((string)context.HttpContext.Request.RouteValues["scsAsId"] != ScsAsId) return Results.NotFound();
                return await next(context);
            });
            configurations.MapGet("", (HttpRequest request) => Results.Json(_configurations.Values.SelectMany(c => c.ToJson(request))));
            // A further destination of an external id joins that external id's configuration: one id, one module.
            configurations.MapPost("", (HttpRequest request, JsonElement body) =>
            {
                var externalId = body.GetProperty("externalId").GetString();
                var destination = (body.GetProperty("notificationDestination").GetString(), body.GetProperty("duration").GetString());
                lock (_configurations)
                {
                    var configuration = _configurations.Values.FirstOrDefault(c => c.ExternalId == externalId);
                    if (configuration == null)
                    {
                        var id = Interlocked.Increment(ref _nextId).ToString();
                        configuration = new NiddConfiguration { Id = id, ExternalId = externalId };
                        var self = SelfLink(request, id);
                        configuration.Module = new LpWanModuleStandIn(new NiddPipe(data => Notify(configuration, self, data)));
                        _configurations[id] = configuration;
                    }
                    lock (configuration.Destinations) configuration.Destinations.Add(destination);
                    return Results.Created(SelfLink(request, configuration.Id), configuration.ToJson(request).Last());
                }
            });
            configurations.MapDelete("/{configId}", (string configId) =>
            {
                NiddConfiguration configuration;
                lock (_configurations)
                    if (!_configurations.TryRemove(configId, out configuration)) return Results.NotFound();
                configuration.Module.Dispose();
                return Results.NoContent();
            });
            configurations.MapPost("/{configId}/downlink-data-deliveries", (string configId, JsonElement body) =>
            {
                if (!_configurations.TryGetValue(configId, out var configuration)) return Results.NotFound();
                ((NiddPipe)configuration.Module.Port).Deliver(body.GetProperty("data").GetBytesFromBase64());
                // Every delivery is answered as acknowledged as soon as it is queued to the pipe,
                // whatever becomes of the data afterwards; a real SCEF can report failed
                // deliveries as well.
                return Results.Json(new { deliveryStatus = "SUCCESS_NEXT_HOP_ACKNOWLEDGED" }, statusCode: 201);
            });
        }

        private bool Authorized(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic ")) return false;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            return credentials == Username + ":" + Password;
        }

        private static string SelfLink(HttpRequest request, string id) =>
            $"{request.Scheme}://{request.Host}{BasePath}/{request.RouteValues["scsAsId"]}/configurations/{id}";

        private static void Notify(NiddConfiguration configuration, string self, byte[] data)
        {
            var body = JsonSerializer.Serialize(new { niddConfiguration = self, externalId = configuration.ExternalId, data = Convert.ToBase64String(data) });
            string[] destinations;
            lock (configuration.Destinations) destinations = configuration.Destinations.Select(d => d.Destination).ToArray();
            foreach (var destination in destinations)
            {
                try { Notifier.PostAsync(destination, new StringContent(body, Encoding.UTF8, "application/json")).Wait(); }
                catch (Exception ex) { Console.Error.WriteLine("ScefServer: notification to {0} failed: {1}", destination, ex.Message); }
            }
        }

        private sealed class NiddConfiguration
        {
            public string Id, ExternalId;
            public readonly List<(string Destination, string Duration)> Destinations = new List<(string Destination, string Duration)>();
            public LpWanModuleStandIn Module;

            /// <summary>One entry for each notification destination, all with the configuration's link.</summary>
            public object[] ToJson(HttpRequest request)
            {
                lock (Destinations)
                    return Destinations.Select(d => (object)new
                    {
                        self = SelfLink(request, Id),
                        externalId = ExternalId,
                        duration = d.Duration,
                        notificationDestination = d.Destination,
                        status = "ACTIVE"
                    }).ToArray();
            }
        }
    }
}
