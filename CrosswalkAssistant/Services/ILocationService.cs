/*
 * Location contract: asynchronous sending and removal of road-crossing coordinates, setup and
 * resume calls, and reading the device's location.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CrosswalkAssistant.Services
{
    public interface ILocationService
    {
        Task SendRoadCrossingCoordinates(long crosswalkCounter);
        Task RemoveRoadCrossingCoordinates();
        void ResumeService();
        void Init();
        Task<Location> GetDeviceLocation();
    }
}
