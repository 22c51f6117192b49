/*
 * Plain latitude/longitude pair that converts from Parse geo points and Unity LocationInfo, and
 * back to ParseGeoPoint for saving.
 */
using Parse;
using UnityEngine;
public class CloudGeoPoint
{
    public static CloudGeoPoint FromCoordinates(double lat, double lon)
    {
        return new CloudGeoPoint() {Latitude = lat, Longitude = lon};
    }

    public static CloudGeoPoint FromParseGeoPoint(ParseGeoPoint point)
    {
        return new CloudGeoPoint() { Latitude = point.Latitude, Longitude = point.Longitude };
    }

    public static CloudGeoPoint FromLocationInfo(LocationInfo info)
    {
        // LocationInfo supplies floats, which are widened to double here.
        return new CloudGeoPoint() { Latitude = info.latitude, Longitude = info.longitude };
    }

    public ParseGeoPoint ToParse()
    {
        ParseGeoPoint point = new ParseGeoPoint(Latitude, Longitude);
        return point;
    }

    public double Latitude;
    public double Longitude;
}
