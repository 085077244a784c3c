// Stand-in for the Plugin.Permissions package (not served here) on the stand-in tablet: granted are
// the permissions named in the setting DEVICE_PERMISSIONS (e.g. "Storage,Camera") and each one
// asked for since, as a user tapping Allow, except those named in DEVICE_REFUSED (a user tapping
// Deny).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Location,
        Microphone,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        readonly HashSet<Permission> allowed = new HashSet<Permission>();

        static bool Named(string setting, Permission permission)
        {
            return (Environment.GetEnvironmentVariable(setting) ?? "")
                .Split(',')
                .Any(name => name.Trim() == permission.ToString());
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            var granted = !Named("DEVICE_REFUSED", permission)
                && (Named("DEVICE_PERMISSIONS", permission) || allowed.Contains(permission));
            return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (!Named("DEVICE_REFUSED", permission))
                {
                    allowed.Add(permission);
                }
                Console.WriteLine("Permission asked: " + permission);
                results[permission] = await CheckPermissionStatusAsync(permission);
            }
            return results;
        }
    }
}
