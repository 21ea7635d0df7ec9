/*
 * Round-trip and arithmetic checks on the geometry and photogrammetry value types. They cover
 * exterior orientation in text and OpenCV form, angle units and normalisation, arcs fitted through
 * points, observation text under a decimal-comma culture, and the helpers of Algorithm. Each fact
 * builds its inputs inline with exact expected numbers and needs no files or native code. Expected
 * values are compared at fixed decimal places because they pass through trigonometry and fitting.
 */
using NetTopologySuite.Geometries;
using PelroNex.GeometryObjects;
using PelroNex.Photogrammetry;
using PelroNex.Photogrammetry.Observations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Xunit;

namespace PelroNex.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void ExteriorRoundTripsThroughTextAndOpenCvForm()
        {
            var ext = new Exterior { omega = 10, phi = 20, kappa = 30, Xo = 100, Yo = 200, Zo = 50 };
            var read = Exterior.FromString(ext.ToString());
            // Comparing the two texts rather than the fields checks that FromString reads back
            // every field that ToString writes.
            Assert.Equal(ext.ToString(), read.ToString());
            var back = ext.ToExteriorOpenCV().ToExteriorPhi();
            // The angles survive the trip to the OpenCV form and back only to rounding, so each
            // value is rounded to 6 decimals before comparing.
            Assert.Equal(new[] { 10, 20, 30, 100, 200, 50.0 }, new[] { back.omega, back.phi, back.kappa, back.Xo, back.Yo, back.Zo }.Select(v => Math.Round(v, 6)));
            Assert.Equal(new[] { 100, 200, 50.0 }, ext.ToExteriorOpenCV().X0.Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void AnglesConvertBetweenUnitsAndStayWithinOneTurn()
        {
            // A full turn is 360 degrees or 400 grads, so 90 degrees is 100 grads.
            Assert.Equal(100, new Angle(90, AngleUnits.Degrees).GetValue(AngleUnits.Grads).Value, 9);
            // A negative angle is wrapped into one turn: -90 + 360 = 270.
            Assert.Equal(270, new Angle(-90, AngleUnits.Degrees).Value, 9);
            // The angle between two coordinates gives π/4 towards (1, 1) and 3π/4 towards (1, -1),
            // consistent with a bearing measured clockwise from the +Y axis.
            Assert.Equal(Math.PI / 4, new Angle(new Coordinate(0, 0), new Coordinate(1, 1)).Value, 9);
            Assert.Equal(3 * Math.PI / 4, new Angle(new Coordinate(0, 0), new Coordinate(1, -1)).Value, 9);
            Assert.Equal(Math.PI / 2, (new Angle(Math.PI) - new Angle(Math.PI / 2)).RadValue, 9);
        }

        [Fact]
        public void ArcThroughThreePointsHasItsCircleAndLength()
        {
            // The three points lie on the circle of radius 10 about the origin and span half of
            // it, so the length is π·10.
            var arc = new Arc(new Coordinate(10, 0), new Coordinate(0, 10), new Coordinate(-10, 0));
            Assert.Equal(0, arc.Center.X, 9);
            Assert.Equal(0, arc.Center.Y, 9);
            Assert.Equal(10, arc.Radius, 9);
            Assert.Equal(Math.PI * 10, arc.Length, 6);
            // A quarter circle travelled counter-clockwise is a quarter circle long, through three
            // points and through a list of points.
            var s = Math.Sqrt(50);
            Assert.Equal(Math.PI * 5, new Arc(new Coordinate(10, 0), new Coordinate(s, s), new Coordinate(0, 10)).Length, 6);
            // The ten points sit at 0, 10, …, 90 degrees on the same circle, which is again a
            // quarter turn; the fit from a list is checked only to 4 decimals.
            Assert.Equal(Math.PI * 5, new Arc(Enumerable.Range(0, 10).Select(i => new Coordinate(10 * Math.Cos(i * Math.PI / 18), 10 * Math.Sin(i * Math.PI / 18)))).Length, 4);
        }

        [Fact]
        public void ObservationsRoundTripThroughTextUnderADecimalCommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes 1,5 for 1.5, so the round trip passes only if the text is formatted and
            // parsed culture-independently; the culture is restored in finally so later tests are
            // unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var multi = new WorldMultiImagePoint(new List<PointF> { new PointF(1.5f, 2.25f), new PointF(3.5f, 4.75f) }, 10.5, 20.25, 5.125, PointTypeEnum.Control) { Name = "P" };
                var readMulti = WorldMultiImagePoint.FromString(multi.ToString());
                Assert.Equal(new[] { 10.5, 20.25, 5.125 }, new[] { readMulti.WorldX, readMulti.WorldY, readMulti.WorldZ });
                Assert.Equal(new[] { 1.5f, 4.75f }, new[] { readMulti.WorldImagePoints[0].X, readMulti.WorldImagePoints[1].Y });
                // A line formatted through an object reference, as string interpolation does, is
                // written as its points.
                var line = new WorldStereoImageLine { new WorldStereoImagePoint(1.5f, 2.25f, 3.5f, 4.75f, 10.5, 20.25, 5.125, PointTypeEnum.Control) };
                var readLine = WorldStereoImageLine.FromString($"{line}");
                Assert.Equal(new[] { 10.5, 20.25 }, new[] { readLine[0].WorldX, readLine[0].WorldY });
                Assert.Equal(new[] { 2.25f, 4.75f }, new[] { readLine[0].LeftY, readLine[0].RightY });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AlgorithmsKeepHeightsAndFitLines()
        {
            double err = 0;
            // The three points lie exactly on y = 2x + 1, so the fit error is 0 and the middle
            // point stays at Y = 3; its Z of 6 is carried through unchanged.
            var fitted = Algorithm.DemingRegresion(new List<Coordinate> { new CoordinateZ(0, 1, 5), new CoordinateZ(1, 3, 6), new CoordinateZ(2, 5, 7) }, ref err);
            Assert.Equal(0, err, 9);
            Assert.Equal(3, fitted[1].Y, 9);
            Assert.Equal(6, fitted[1].Z);

            var mid = Algorithm.MidPoint(new CoordinateZ(0, 0, 0), new CoordinateZ(2, 4, 6));
            Assert.Equal(new[] { 1, 2, 3.0 }, new[] { mid.X, mid.Y, mid.Z });

            // Rotating (2, 1) by +π/2 about (1, 1) turns the offset (1, 0) into (0, 1), giving (1,
            // 2): positive angles turn counter-clockwise, and Z is kept.
            var rotated = Algorithm.RotatePoint(new CoordinateZ(2, 1, 9), new Angle(Math.PI / 2), new Coordinate(1, 1));
            Assert.Equal(1, rotated.X, 9);
            Assert.Equal(2, rotated.Y, 9);
            Assert.Equal(9, rotated.Z);
        }
    }
}
