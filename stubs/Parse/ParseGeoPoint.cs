// Stand-in for Parse.ParseGeoPoint and Parse.ParseGeoDistance of the Parse .NET/Unity SDK.
namespace Parse
{
    public struct ParseGeoPoint
    {
        public ParseGeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public struct ParseGeoDistance
    {
        const double EarthMeanRadiusMiles = 3958.8;

        /// <summary>The distance as an angle on the earth, as geo queries send it.</summary>
        internal double Radians { get; private set; }

        public static ParseGeoDistance FromMiles(double miles)
        {
            return new ParseGeoDistance { Radians = miles / EarthMeanRadiusMiles };
        }
    }
}
