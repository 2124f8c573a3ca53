// Stand-in for the geohosting REST service: GeoJSON features under /api/v1/features, kept in memory, bound to
// the loopback address only; each change is printed.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace Geohosting
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
            var app = Start(url);
            Console.WriteLine($"geohosting listening on {app.Urls.First()}");
            app.WaitForShutdown();
        }

        /// <summary>Starts the service on a loopback URL (port 0 takes a free port); Urls tells which.</summary>
        public static WebApplication Start(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !System.Net.IPAddress.TryParse(uri.Host, out var address) || !System.Net.IPAddress.IsLoopback(address))
                throw new ArgumentException($"{url} is not a loopback address");
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var features = new ConcurrentDictionary<string, JsonObject>();

            var api = app.MapGroup("/api/v1/features");
            api.MapPost("/", async (HttpRequest request) =>
            {
                var feature = await ReadFeature(request);
                if (feature == null)
                    return Results.BadRequest();
                var id = Guid.NewGuid().ToString("N");
                feature["id"] = id;
                features[id] = feature;
                Console.WriteLine($"POST {id} {feature.ToJsonString()}");
                return Results.Created($"/api/v1/features/{id}", feature);
            });
            api.MapGet("/{id}", (string id) =>
            {
                Console.WriteLine($"GET {id}");
                return features.TryGetValue(id, out var feature) ? Results.Ok(feature) : Results.NotFound();
            });
            api.MapPut("/{id}", async (string id, HttpRequest request) =>
            {
                var update = await ReadFeature(request);
                if (update == null)
                    return Results.BadRequest();
                if (!features.TryGetValue(id, out var feature))
                    return Results.NotFound();
                foreach (var property in update.ToList())
                {
                    update.Remove(property.Key);
                    feature[property.Key] = property.Value;
                }
                Console.WriteLine($"PUT {id} {feature.ToJsonString()}");
                return Results.Ok(feature);
            });
            api.MapDelete("/{id}", (string id) =>
            {
                if (!features.TryRemove(id, out _))
                    return Results.NotFound();
                Console.WriteLine($"DELETE {id}");
                return Results.NoContent();
            });

            app.Start();
            return app;
        }

        static async Task<JsonObject> ReadFeature(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }
    }
}
