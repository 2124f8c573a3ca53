using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace CrosswalkAssistant.Utils
{
    using System;
    using System.Threading.Tasks;

    public static class Utils
    {
        /// <summary>
        /// Returns the final status; on iOS a permission that was already denied is returned as is,
        /// without prompting.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                    return status;

                status = await permission.RequestAsync();
            }
            return status;
        }

        /// <summary>
        /// Reads the status only and never prompts.
        /// </summary>
        public static Task<PermissionStatus> CheckPermissionAsync<T>(T permission) where T : BasePermission => permission.CheckStatusAsync();

        /// <summary>
        ///     runs on main thread]
        ///     checks and/or requests all permissions
        /// </summary>
        /// <param name="permissions"> the specific permissions to be accessed </param>
        public static async Task<bool> CheckAndRequestAllPermissionsGranted(BasePermission[] permissions)
        {
            // Starts at true, so an empty array gives true.
            var permissionsGranted = true;
            try
            {
                foreach (var permission in permissions)
                {
                    var status = await permission.CheckStatusAsync();
                    if (status != PermissionStatus.Granted)
                    {
                        // Prompt the user to turn on in settings
                        // On iOS once a permission has been denied it may not be requested again from the application
                        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                            continue;
                        // The request runs on the main thread and is awaited, so the user's answer
                        // is the status read below.
                        status = await Device.InvokeOnMainThreadAsync(permission.RequestAsync);
                    }

                    // Uses &&, so a single permission that is not granted makes the whole result
                    // false.
                    permissionsGranted = permissionsGranted && status == PermissionStatus.Granted;
                }
            }
            catch (Exception)
            {
                permissionsGranted = false;
            }

            return permissionsGranted;
        }

        /// <summary>
        /// True only if every permission is already granted; it never prompts, and any exception
        /// gives false.
        /// </summary>
        public static async Task<bool> CheckAllPermissionsGranted(BasePermission[] permissions)
        {
            var permissionsGranted = true;
            try
            {
                foreach (var permission in permissions)
                {
                    var status = await permission.CheckStatusAsync();
                    // Uses &&, so a single permission that is not granted makes the whole result
                    // false.
                    permissionsGranted = permissionsGranted && status == PermissionStatus.Granted;
                }
            }
            catch (Exception)
            {
                permissionsGranted = false;
            }

            return permissionsGranted;
        }
    }
}
