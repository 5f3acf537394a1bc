/*
 * Turns a UTM easting and northing into latitude and longitude in decimal degrees on the GRS80
 * ellipsoid, through the one static method UtmToGeo, which returns its result in a GeoCoord.
 */
namespace Padronizando.Helpers;

/// <summary>
/// UTM to geographic coordinates on SIRGAS-2000 (GRS80 ellipsoid), the datum the memorial names.
/// </summary>
public static class CoordinateConverter
{
    public class GeoCoord
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    private const double SemiMajorAxis = 6378137.0;
    /// <summary>
    /// GRS80 inverse flattening; the squared eccentricity e2 = f(2 − f) ≈ 0.00669438 follows from
    /// it.
    /// </summary>
    private const double Flattening = 1 / 298.257222101;
    private const double ScaleFactor = 0.9996;
    private const double FalseEasting = 500000.0;
    private const double FalseNorthingSouth = 10000000.0;

    /// <summary>
    /// Inverse transverse Mercator by the full series (footpoint latitude, then the series in
    /// D = x / (N·k0)); latitude and longitude in decimal degrees.
    /// </summary>
    public static GeoCoord UtmToGeo(double northing, double easting, int zone, bool south)
    {
        double e2 = Flattening * (2 - Flattening);
        double ep2 = e2 / (1 - e2);
        double x = easting - FalseEasting;
        // Southern zones carry a false northing: a southern northing of 7,400,000 gives y =
        // −2,600,000 m, so the latitude comes out negative.
        double y = south ? northing - FalseNorthingSouth : northing;

        // Footpoint latitude from the meridian arc.
        double mu = y / ScaleFactor / (SemiMajorAxis * (1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256));
        // e1 drives the series that turns the rectifying latitude mu back into the footpoint
        // latitude phi1.
        double e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));
        double phi1 = mu
            + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
            + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
            + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
            + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

        double sin1 = Math.Sin(phi1), cos1 = Math.Cos(phi1), tan1 = Math.Tan(phi1);
        double n1 = SemiMajorAxis / Math.Sqrt(1 - e2 * sin1 * sin1);
        double r1 = SemiMajorAxis * (1 - e2) / Math.Pow(1 - e2 * sin1 * sin1, 1.5);
        double t1 = tan1 * tan1;
        double c1 = ep2 * cos1 * cos1;
        // d is the easting scaled by the footpoint's transverse radius; the latitude and longitude
        // series below are polynomials in it.
        double d = x / (n1 * ScaleFactor);

        double latitude = phi1 - n1 * tan1 / r1 * (
            d * d / 2
            - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ep2) * Math.Pow(d, 4) / 24
            + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
        double longitude = (d
            - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
            + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos1;

        // The zone's central meridian: zone 23 gives 23·6 − 183 = −45°, and the series longitude,
        // in radians, is added to it.
        double centralMeridian = zone * 6 - 183;
        return new GeoCoord
        {
            Latitude = latitude * 180 / Math.PI,
            Longitude = centralMeridian + longitude * 180 / Math.PI
        };
    }
}
