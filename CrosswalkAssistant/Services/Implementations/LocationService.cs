/*
 * Publishes the device position as a point on a REST geo server and later removes it. The first
 * SendRoadCrossingCoordinates call creates the point with POST and keeps its id. Later calls check
 * the point with GET and move it with PUT, or recreate it after a 404.
 * RemoveRoadCrossingCoordinates cancels the shared token and deletes the point. Sending is gated
 * by the _suspended flag and by a cancellation source that only ResumeService renews, and all
 * server calls run under one lock so a send and a delete never interleave.
 */
namespace CrosswalkAssistant.Services.Implementations
{
    using RestSharp;
    using RestSharp.Serializers.NewtonsoftJson;
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Utils;
    using Xamarin.Essentials;
    using static Xamarin.Essentials.Permissions;

    public class LocationService : ILocationService
    {
        private const string GeohostingApiUrl = "https://api.geohosting.example:2087/api/v1";

        private readonly RestClient _geoServer;

        private readonly object _lock = new object();
        /// <summary>
        /// This is the token of _coordSendingCancellationTrigger. Once a removal cancels it, it
        /// stays cancelled until ResetCancellationTrigger replaces both, so sends are skipped until
        /// ResumeService runs.
        /// </summary>
        private CancellationToken _cancellationToken;
        private CancellationTokenSource _coordSendingCancellationTrigger;
        private PermissionStatus? _locationPermissionStatus;
        /// <summary>
        /// Server id of the published point; null or empty means no point exists and the next send
        /// creates one.
        /// </summary>
        private string _geoPointId;
        /// <summary>
        /// Set inside the lock, so a send that arrives while another is making its server calls
        /// returns at once instead of queuing.
        /// </summary>
        private bool _busy;
        private bool _suspended;


        private Location _cachedLocation;

        public LocationService()
        {
            // The GEOHOSTING_API_URL environment variable, when set, replaces the built-in base
            // URL.
            _geoServer = new RestClient(Environment.GetEnvironmentVariable("GEOHOSTING_API_URL") ?? GeohostingApiUrl);
            _geoServer.UseNewtonsoftJson();
            ResetCancellationTrigger();
        }

        private void ResetCancellationTrigger()
        {
            _coordSendingCancellationTrigger = new CancellationTokenSource();
            _cancellationToken = _coordSendingCancellationTrigger.Token;
        }

        public async Task<bool> CheckLocationPermission()
        {
            _locationPermissionStatus = await Utils.CheckPermissionAsync(new LocationWhenInUse());
            return _locationPermissionStatus == PermissionStatus.Granted || _locationPermissionStatus == PermissionStatus.Restricted;
        }

        public Task SendRoadCrossingCoordinates(long crosswalkCounter)
        {
            if (_busy || _suspended)
                return Task.CompletedTask;

            // Only the server calls are serialized; the location fetch happens outside the lock.
            // Passing the token means a task not yet started when removal cancels never runs.
            return Task.Run(async () =>
            {
                var deviceLocation = await GetDeviceLocation();
                if (deviceLocation != null)
                    lock (_lock)
                    {
                        try
                        {
                            // Re-checked inside the lock because a removal or suspension may have
                            // happened while the location was being fetched.
                            if (!_cancellationToken.IsCancellationRequested && !_suspended)
                            {
                                _busy = true;
                                // get current geo point from the server
                                if (!string.IsNullOrWhiteSpace(_geoPointId))
                                {
                                    var pointCheckRequest = new RestRequest($"features/{_geoPointId}", Method.GET);
                                    var pointCheckResult = _geoServer.Execute(pointCheckRequest);

                                    if (pointCheckResult.IsSuccessful)
                                    {
                                        var updateLocationRequest = new RestRequest($"features/{_geoPointId}", Method.PUT) { RequestFormat = DataFormat.Json };
                                        // Coordinates go longitude first, then latitude, as
                                        // GeoJSON orders them.
                                        updateLocationRequest.AddJsonBody(new { Geometry = new { Coordinates = new[] {deviceLocation.Longitude, deviceLocation.Latitude}, Type = "Point" } });
                                        _geoServer.Execute(updateLocationRequest);
                                    }
                                    // The point is gone from the server: it is created anew below.
                                    else if (pointCheckResult.StatusCode == HttpStatusCode.NotFound)
                                        _geoPointId = string.Empty;
                                }

                                // Reached on first use and after a 404 cleared the id. A failed
                                // GET with any other status keeps the id and creates nothing.
                                if (string.IsNullOrWhiteSpace(_geoPointId))
                                {
                                    var sendRoadCrossingPointRequest = new RestRequest("features", Method.POST) { RequestFormat = DataFormat.Json };
                                    sendRoadCrossingPointRequest.AddJsonBody(new { Type = "Feature", Tag = "Pedestrian", Geometry = new { Coordinates = new[] {deviceLocation.Longitude, deviceLocation.Latitude}, Type = "Point" }, Properties = new { Tag = "Crosswalk", Source = $"{DeviceInfo.Platform} {DeviceInfo.VersionString}", Activation = crosswalkCounter } });
                                    var sendLocationResult = _geoServer.Execute<GeoPoint>(sendRoadCrossingPointRequest);

                                    if (sendLocationResult.IsSuccessful)
                                    {
                                        // Only the Id of the deserialized response is kept. A
                                        // failed POST leaves the id empty, so the next send tries
                                        // to create the point again.
                                        _geoPointId = sendLocationResult.Data.Id;
                                    }
                                }

                                _busy = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            _busy = false;
                            Console.WriteLine($"Error during coords sending/updating. Details: {ex.Message}");
                        }
                    }
            }, _cancellationToken);
        }

        public Task RemoveRoadCrossingCoordinates()
        {
            // Cancelling first stops pending sends. The lock then makes the delete wait for a send
            // already in progress, so a point that send creates is still deleted.
            _coordSendingCancellationTrigger.Cancel();

            return Task.Run(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(_geoPointId))
                        {
                            var removeLocationRequest = new RestRequest($"features/{_geoPointId}", Method.DELETE);
                            var removeLocationResult = _geoServer.Execute(removeLocationRequest);

                            // Only a 204 No Content response clears the id; any other result keeps
                            // it for a later delete.
                            if (removeLocationResult.StatusCode == HttpStatusCode.NoContent)
                                _geoPointId = string.Empty;
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error during coords deletion. Details: {ex.Message}");
                    }
                }

                _busy = false;
            });
        }

        public void SuspendService()
        {
            _suspended = true;
            // The delete task is not awaited; _suspended blocks sends at once while the delete
            // runs in the background.
            RemoveRoadCrossingCoordinates();
        }

        public void ResumeService()
        {
            // A new source is needed because the old one stays cancelled after a removal.
            ResetCancellationTrigger();
            _suspended = false;
            _busy = false;
        }

        public void Init()
        {
        }

        /// <summary>
        /// Return cached values if found to make app as responsive as possible
        /// </summary>
        /// <returns>Location of the device</returns>
        public async Task<Location> GetDeviceLocation()
        {
            Location lastKnownLocation;
            try
            {
                // A last known fix is returned when present, so the caller gets a result without
                // waiting. A cached fresh reading with a smaller Accuracy radius replaces it.
                lastKnownLocation = await Geolocation.GetLastKnownLocationAsync();

                if (_cachedLocation != null && _cachedLocation.Accuracy < lastKnownLocation.Accuracy)
                    lastKnownLocation = _cachedLocation;
            }
            catch
            {
                lastKnownLocation = null;
            }

            // A Best-accuracy request is started on every call. Its result is stored in
            // _cachedLocation for later calls, even when this call returns the last known fix.
            var newLocationTask = Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best)).ContinueWith(async t =>
                                                                                                                               {
                                                                                                                                   _cachedLocation = await t;
                                                                                                                                   return _cachedLocation;
                                                                                                                               });
            if (lastKnownLocation != null)
                return lastKnownLocation;
            return await newLocationTask.Result;
        }

        public class GeoPoint
        {
            public string Type;
            public string Tag;
            public string Id;
        }
    }
}
