// Stand-in for yasirkula's NativeGallery plug-in: saving writes a PNG into the stand-in gallery
// folder (<StandIn.Settings.DataFolder>/gallery); picking asks the user for a picture file through
// StandIn.Device ("picture file", answered with a path; empty for none).
using System.IO;
using StandIn;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2,
    }

    public delegate void MediaSaveCallback(string error);
    public delegate void MediaPickCallback(string path);

    public static Permission SaveImageToGallery(Texture2D image, string album, string filenameFormatted, MediaSaveCallback callback = null)
    {
        string folder = Path.Combine(Settings.DataFolder, "gallery");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, filenameFormatted);
        File.WriteAllBytes(path, image.EncodeToPNG());
        Kept.Keep("gallery", "saved " + path);
        callback?.Invoke(null);
        return Permission.Granted;
    }

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        Device.Ask("picture file", answer => callback(string.IsNullOrEmpty(answer) ? null : answer));
        return Permission.Granted;
    }
}
