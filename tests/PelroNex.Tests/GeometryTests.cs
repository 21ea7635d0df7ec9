using NetTopologySuite.Geometries;
using PelroNex.GeometryObjects;
using PelroNex.Photogrammetry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PelroNex.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void RingIsSavedAsTwentyFourValuesAndReadBack()
        {
            var ring = new RingOpenCV
            {
                LeftInterior = new InteriorOpenCV { fx = 1000, fy = 1001, cx = 320, cy = 240, k1 = -0.1, k2 = 0.01, p1 = 0.001, p2 = -0.002, k3 = 0.0001 },
                RightInterior = new InteriorOpenCV { fx = 990, fy = 991, cx = 322, cy = 238, k1 = -0.2 },
                Relative = new RelativeOpenCV { rx = 0.01, ry = -0.02, rz = 0.03, tx = -0.5, ty = 0.001, tz = 0.002 }
            };
            Assert.Equal(24, ring.ToString().Split(';').Length);
            var file = Path.GetTempFileName();
            ring.Save(file);
            var read = RingOpenCV.FromFile(file);
            Assert.Equal(ring.ToString(), read.ToString());
            Assert.Equal(-0.002, read.LeftInterior.p2);
            Assert.Equal(-0.5, read.Relative.tx);
        }

        [Fact]
        public void ExteriorRoundTripsThroughTextAndOpenCvForm()
        {
            var ext = new Exterior { omega = 10, phi = 20, kappa = 30, Xo = 100, Yo = 200, Zo = 50 };
            var read = Exterior.FromString(ext.ToString());
            Assert.Equal(ext.ToString(), read.ToString());
            var back = ext.ToExteriorOpenCV().ToExteriorPhi();
            Assert.Equal(new[] { 10, 20, 30, 100, 200, 50.0 }, new[] { back.omega, back.phi, back.kappa, back.Xo, back.Yo, back.Zo }.Select(v => Math.Round(v, 6)));
            Assert.Equal(new[] { 100, 200, 50.0 }, ext.ToExteriorOpenCV().X0.Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void AnglesConvertBetweenUnitsAndStayWithinOneTurn()
        {
            Assert.Equal(100, new Angle(90, AngleUnits.Degrees).GetValue(AngleUnits.Grads).Value, 9);
            Assert.Equal(270, new Angle(-90, AngleUnits.Degrees).Value, 9);
            Assert.Equal(Math.PI / 4, new Angle(new Coordinate(0, 0), new Coordinate(1, 1)).Value, 9);
            Assert.Equal(3 * Math.PI / 4, new Angle(new Coordinate(0, 0), new Coordinate(1, -1)).Value, 9);
            Assert.Equal(Math.PI / 2, (new Angle(Math.PI) - new Angle(Math.PI / 2)).RadValue, 9);
        }

        [Fact]
        public void ArcThroughThreePointsHasItsCircleAndLength()
        {
            var arc = new Arc(new Coordinate(10, 0), new Coordinate(0, 10), new Coordinate(-10, 0));
            Assert.Equal(0, arc.Center.X, 9);
            Assert.Equal(0, arc.Center.Y, 9);
            Assert.Equal(10, arc.Radius, 9);
            Assert.Equal(Math.PI * 10, arc.Length, 6);
        }

        [Fact]
        public void AlgorithmsKeepHeightsAndFitLines()
        {
            double err = 0;
            var fitted = Algorithm.DemingRegresion(new List<Coordinate> { new CoordinateZ(0, 1, 5), new CoordinateZ(1, 3, 6), new CoordinateZ(2, 5, 7) }, ref err);
            Assert.Equal(0, err, 9);
            Assert.Equal(3, fitted[1].Y, 9);
            Assert.Equal(6, fitted[1].Z);

            var mid = Algorithm.MidPoint(new CoordinateZ(0, 0, 0), new CoordinateZ(2, 4, 6));
            Assert.Equal(new[] { 1, 2, 3.0 }, new[] { mid.X, mid.Y, mid.Z });

            var rotated = Algorithm.RotatePoint(new CoordinateZ(2, 1, 9), new Angle(Math.PI / 2), new Coordinate(1, 1));
            Assert.Equal(1, rotated.X, 9);
            Assert.Equal(2, rotated.Y, 9);
            Assert.Equal(9, rotated.Z);
        }

        [Theory]
        [InlineData(CoordinateSystems.PredefinedSystems.CGRS93, 33.3823, 35.1856)]
        [InlineData(CoordinateSystems.PredefinedSystems.CGRS93Atlas, 33.0, 34.7)]
        [InlineData(CoordinateSystems.PredefinedSystems.Hepos, 23.7275, 37.9838)]
        [InlineData(CoordinateSystems.PredefinedSystems.GoogleMercator, 23.7275, 37.9838)]
        public void EachSystemTransformsFromWgsAndBack(CoordinateSystems.PredefinedSystems system, double lon, double lat)
        {
            var (x, y) = CoordinateSystems.GetTransformFromWgs(system).MathTransform.Transform(lon, lat);
            Assert.True(Math.Abs(x) > 1000 && Math.Abs(y) > 1000);
            var (lon2, lat2) = CoordinateSystems.GetTransformToWgs(system).MathTransform.Transform(x, y);
            Assert.Equal(lon, lon2, 6);
            Assert.Equal(lat, lat2, 6);
            // Google Mercator has no transformation to itself: callers get null.
            var toMercator = CoordinateSystems.GetTransformToGoogleMercator(system);
            if (toMercator == null) return;
            var (mx, my) = toMercator.MathTransform.Transform(x, y);
            var (x2, y2) = CoordinateSystems.GetTransformFromGoogleMercator(system).MathTransform.Transform(mx, my);
            Assert.True(Math.Abs(x - x2) < 0.05 && Math.Abs(y - y2) < 0.05, $"{x - x2} {y - y2}");
        }
    }
}
