using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Padronizando.Helpers;
using Padronizando.License;
using Xunit;

namespace Padronizando.Tests
{
    public class CoordinateConverterTests
    {
        [Theory]
        // SIRGAS-2000 / UTM south: São Paulo in zone 23, Curitiba in zone 22.
        [InlineData(7394588.319, 333287.915, 23, -23.5505, -46.6333)]
        [InlineData(7186491.014, 673648.491, 22, -25.4284, -49.2733)]
        public void UtmToGeoGivesTheKnownGeographicPoint(double northing, double easting, int zone, double latitude, double longitude)
        {
            var geo = CoordinateConverter.UtmToGeo(northing, easting, zone, south: true);

            Assert.Equal(latitude, geo.Latitude, 6);
            Assert.Equal(longitude, geo.Longitude, 6);
        }
    }

    public class GeometryHelperTests
    {
        private static double DistanceTo(Point3d p, double x, double y) => Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));

        [Fact]
        public void ABulgedSegmentIsReplacedByItsArcEndingOnTheNextVertex()
        {
            var pline = new Polyline();
            pline.AddVertexAt(0, new Point2d(0, 0), 1, 0, 0); // half circle round (1,0), clockwise below the chord
            pline.AddVertexAt(1, new Point2d(2, 0), 0, 0, 0);

            var points = GeometryHelper.GetPolylineCoords3dTessellated(pline, 4);

            Assert.Equal(5, points.Count);
            Assert.All(points, p => Assert.Equal(1, DistanceTo(p, 1, 0), 9));
            Assert.All(points.Skip(1).Take(3), p => Assert.True(p.Y < 0));
            Assert.Equal(0, DistanceTo(points[4], 2, 0), 9);
        }

        [Fact]
        public void AClosedPolylinesBulgedClosingSegmentIsTessellatedWithoutRepeatingTheFirstPoint()
        {
            var pline = new Polyline { Closed = true };
            pline.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
            pline.AddVertexAt(1, new Point2d(2, 0), 0, 0, 0);
            pline.AddVertexAt(2, new Point2d(2, 2), 0, 0, 0);
            pline.AddVertexAt(3, new Point2d(0, 2), 1, 0, 0); // closing half circle round (0,1), outside the square

            var points = GeometryHelper.GetPolylineCoords3dTessellated(pline, 4);

            Assert.Equal(7, points.Count);
            Assert.All(points.Skip(4), p => Assert.True(p.X < 0 && Math.Abs(DistanceTo(p, 0, 1) - 1) < 1e-9));
            Assert.NotEqual(0, DistanceTo(points[6], 0, 0), 6);
        }

        [Fact]
        public void TessellateCurveByParamRunsFromTheCurvesStartToItsEnd()
        {
            var arc = new Arc { Center = new Point3d(0, 0, 0), Radius = 2, StartAngle = 0, EndAngle = Math.PI / 2 };

            var points = GeometryHelper.TessellateCurveByParam(arc, 8);

            Assert.Equal(9, points.Count);
            Assert.Equal(0, DistanceTo(points[0], 2, 0), 9);
            Assert.Equal(0, DistanceTo(points[8], 0, 2), 9);
        }
    }

    public class LayerHelperTests
    {
        [Theory]
        [InlineData(1, "ff0000ff")]   // red
        [InlineData(160, "ffff3f00")] // hue 225°, full shade: RGB 0,63,255
        [InlineData(31, "ff7fbfff")]  // hue 30°, full shade, half saturated: RGB 255,191,127
        [InlineData(252, "ff848484")] // grey 132
        public void AciToKmlColorWritesOpaqueBlueGreenRed(int aci, string kml)
        {
            Assert.Equal(kml, LayerHelper.AciToKmlColor(aci));
        }
    }

    public class FormatHelperTests
    {
        [Fact]
        public void CommaAndPointReadAlikeAndGarbageGivesTheFallback()
        {
            Assert.Equal(2.5, FormatHelper.ToDouble("2,5", 0));
            Assert.Equal(2.5, FormatHelper.ToDouble(" 2.5 ", 0));
            Assert.Equal(7, FormatHelper.ToDouble("dois", 7));
            Assert.Equal(7, FormatHelper.ToDouble("", 7));
            Assert.Equal(1000, FormatHelper.ToInt("1000", 0));
            Assert.Equal(3, FormatHelper.ToInt("1:1000", 3));
        }

        [Fact]
        public void FormatInvariantWritesAPointUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
                Assert.Equal("0.5", FormatHelper.FormatInvariant(0.5));
                Assert.Equal(2.5, FormatHelper.ToDouble("2.5", 0));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }

    public class VersionCheckTests
    {
        [Theory]
        [InlineData("1.6.18", true)]
        [InlineData("1.6.17", false)]
        [InlineData("1.10.0", true)]
        [InlineData("1.6.9", false)]
        [InlineData("", false)]
        public void IsOutdatedComparesPartByPartAsNumbers(string latest, bool outdated)
        {
            Assert.Equal(outdated, VersionCheck.IsOutdated("1.6.17", latest));
        }
    }

    public class MenuHelperTests
    {
        [Fact]
        public void InspectTellsNoneOursAndStaleApart()
        {
            var groups = ((AcadApplicationObject)Application.AcadApplication).MenuGroups;
            const string cuix = "/opt/padronizando/padronizando.cuix";
            try
            {
                Assert.Equal(MenuGroupState.NotLoaded, MenuHelper.Inspect(cuix));

                groups.Add(new AcadMenuGroup { Name = "PADRONIZANDO", MenuFileName = cuix });
                Assert.Equal(MenuGroupState.Ours, MenuHelper.Inspect(cuix));

                groups[0].MenuFileName = "/opt/padronizando-1.5/padronizando.cuix";
                Assert.Equal(MenuGroupState.Stale, MenuHelper.Inspect(cuix));
            }
            finally
            {
                groups.Clear();
            }
        }
    }
}
