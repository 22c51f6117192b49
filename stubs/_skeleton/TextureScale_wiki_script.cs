// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine;
public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight) { }
    public static Texture2D rotateTexture(Texture2D tex) => throw null;
}
