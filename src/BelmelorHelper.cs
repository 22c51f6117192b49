/*
 * Static UI helpers that keep an AspectRatioFitter matched to a RawImage's texture, turn a
 * RectTransform into a screen-space rectangle, and wrap a whole texture in a centred sprite.
 */
using UnityEngine;

public class BelmelorHelper
{
    public static void UpdateRawAspectRatio(UnityEngine.UI.RawImage img)
    {
        if(img == null || img.texture == null)
        {
            return;
        }
        UnityEngine.UI.AspectRatioFitter aspectFitter = img.GetComponent<UnityEngine.UI.AspectRatioFitter>();
        if(aspectFitter)
        {
            // Width over height as floats, so integer division does not truncate; a 1920x1080
            // texture gives about 1.78.
            aspectFitter.aspectRatio = (float)img.texture.width / (float)img.texture.height;
        }
    }

    public static Rect GetScreenRectFromRectTransform(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Starting the mins at +infinity and the maxes at -infinity lets the first corner set all
        // four bounds.
        float minX = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;
        float minY = float.PositiveInfinity;
        float maxY = float.NegativeInfinity;

        for (int i = 0; i < 4; i++)
        {
            // For Canvas mode Screen Space - Overlay there is no Camera; best solution I've found
            // is to use RectTransformUtility.WorldToScreenPoint) with a null camera.
            Vector3 screenCoord = RectTransformUtility.WorldToScreenPoint(null, corners[i]);

            if (screenCoord.x < minX)
                minX = screenCoord.x;
            if (screenCoord.x > maxX)
                maxX = screenCoord.x;
            if (screenCoord.y < minY)
                minY = screenCoord.y;
            if (screenCoord.y > maxY)
                maxY = screenCoord.y;
        }

        // Screen points grow upward, so subtracting maxY from Screen.height gives a top-left
        // origin. For example, on a 1000-pixel screen, corners spanning y 700 to 900 give y = 100
        // and height = 200.
        Rect screenRect = new Rect(minX, Screen.height - maxY, maxX - minX, maxY - minY);
        return screenRect;
    }

    public static Sprite CreateSprite(Texture2D img)
    {
        // The pivot (0.5, 0.5) centres the sprite on the full texture.
        return Sprite.Create(img, new Rect(0,0, img.width, img.height), new Vector2(0.5f, 0.5f));
    }
}
