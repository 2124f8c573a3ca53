// Stand-in for Xamarin.Essentials.Permissions: every permission is granted unless its name is in PHONE_DENIED.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(PhoneEnvironment.IsDenied(GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);

            /// <summary>
            /// Shows no prompt: it repeats the check, unlike Xamarin.Essentials, where a request
            /// asks the user on the device.
            /// </summary>
            public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class Camera : BasePlatformPermission
        {
        }

        public class Microphone : BasePlatformPermission
        {
        }

        public class Flashlight : BasePlatformPermission
        {
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }
    }
}
