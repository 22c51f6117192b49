// Stands in for UnityEngine.LocationInfo: a location fix. No location service runs here, so no
// fix is ever made and a default one reads 0, 0.
namespace UnityEngine
{
    public struct LocationInfo
    {
        public float latitude { get; }
        public float longitude { get; }
    }
}
