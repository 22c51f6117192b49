// Stands in for UnityEngine.RectTransformUtility. The canvas is a screen-space overlay, so world
// and screen coordinates are the same.
namespace UnityEngine
{
    public class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float minX = corners[0].x, maxX = corners[0].x, minY = corners[0].y, maxY = corners[0].y;
            foreach (Vector3 corner in corners)
            {
                minX = System.Math.Min(minX, corner.x);
                maxX = System.Math.Max(maxX, corner.x);
                minY = System.Math.Min(minY, corner.y);
                maxY = System.Math.Max(maxY, corner.y);
            }
            return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
        }

        /// <summary>
        /// cam is ignored here, whereas Unity returns x and y unchanged only when cam is null and
        /// otherwise projects through the camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }
    }
}
