// Stand-in for Xamarin.Essentials' Flashlight and its exceptions: the phone's torch.
using System;
using System.Threading.Tasks;
using AndroidHost;
using Permission = Android.Manifest.Permission;

namespace Xamarin.Essentials;

public static class Flashlight
{
    public static Task TurnOnAsync() => Switch(true);

    public static Task TurnOffAsync() => Switch(false);

    /// <summary>Needs FLASHLIGHT declared and CAMERA granted, as Essentials checks.</summary>
    private static Task Switch(bool on)
    {
        // Essentials also throws FeatureNotSupportedException on a phone without a flash, but this
        // stub never does.
        if (!Device.IsGranted(Permission.Flashlight))
        {
            return Task.FromException(new PermissionException($"You need to declare using the permission: `{Permission.Flashlight}` in your AndroidManifest.xml"));
        }
        if (!Device.IsGranted(Permission.Camera))
        {
            return Task.FromException(new PermissionException("Flashlight permission was not granted: Denied"));
        }
        Device.Record(on ? "flashlight on" : "flashlight off", "");
        return Task.CompletedTask;
    }
}

public class FeatureNotSupportedException : NotSupportedException;

public class PermissionException(string message) : UnauthorizedAccessException(message);
