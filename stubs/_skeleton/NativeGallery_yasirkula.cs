// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine;
public static class NativeGallery
{
    public static Permission SaveImageToGallery(Texture2D image, string album, string filenameFormatted, MediaSaveCallback callback = null) => throw null;
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1) => throw null;
    public enum Permission
    {
    }
    public delegate void MediaSaveCallback(string error);
    public delegate void MediaPickCallback(string path);
}
