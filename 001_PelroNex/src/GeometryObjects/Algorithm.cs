/*
 * Fits a straight line through 2D points by Deming regression with equal error weight in X and Y,
 * then moves each point perpendicularly onto that line. It also offers midpoint and rotation
 * helpers for Coordinates. DemingRegresion first computes the means, then the sample variances and
 * covariance, then the slope and intercept. It passes each point to DemingXi to find the point's
 * foot on the line, and Z passes through unchanged.
 */
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;

namespace PelroNex.GeometryObjects
{
    public static class Algorithm
    {
        /// <summary>
        /// The squared offset between each input point and its projected point is added to err,
        /// which is never cleared here, so the caller supplies the starting value. Example: points
        /// (0,0), (1,1) and (2,2) give means of 1, and variances and covariance of 1 each (divided
        /// by n − 1 = 2). That gives b1 = (0 + √4)/2 = 1 and b0 = 1 − 1·1 = 0.
        /// </summary>
        public static List<Coordinate> DemingRegresion(List<Coordinate> points, ref double err)
        {
            double xAverage = 0;
            double yAverage = 0;
            double x2Average = 0;
            double y2Average = 0;
            double xyAvergae = 0;
            foreach (Coordinate item in points)
            {
                xAverage = xAverage + item.X;
                yAverage = yAverage + item.Y;
            }
            xAverage = xAverage / points.Count;
            yAverage = yAverage / points.Count;


            foreach (Coordinate item in points)
            {
                x2Average = x2Average + ((item.X - xAverage) * (item.X - xAverage));
                y2Average = y2Average + ((item.Y - yAverage) * (item.Y - yAverage));
                xyAvergae = xyAvergae + ((item.X - xAverage) * (item.Y - yAverage));
            }
            // The variances and covariance use the sample divisor n − 1, not n.
            x2Average = x2Average / (points.Count - 1);
            y2Average = y2Average / (points.Count - 1);
            xyAvergae = xyAvergae / (points.Count - 1);

            double b1 = ((y2Average - x2Average + (Math.Sqrt((y2Average - x2Average) * (y2Average - x2Average) + (4 * xyAvergae * xyAvergae)))) / (2 * xyAvergae));
            double b0 = yAverage - ((b1) * xAverage);
            List<Coordinate> resList = new List<Coordinate>();
            foreach (Coordinate item in points)
            {
                double xi = DemingXi(item.X, item.Y, b1, b0);
                Coordinate coordinate = new CoordinateZ(xi, (b0 + (b1 * xi)), item.Z);
                err = err + ((coordinate.X - item.X) * (coordinate.X - item.X) + (coordinate.Y - item.Y) * (coordinate.Y - item.Y));
                resList.Add(coordinate);
            }
            return resList;
        }

        /// <summary>
        /// Returns the X of the foot of the perpendicular from (x, y) to the line y = b0 + b1·x.
        /// For b1 = 1 and b0 = 0, the point (1, 0) gives 1 + 0.5·(0 − 0 − 1) = 0.5, so its foot is
        /// (0.5, 0.5).
        /// </summary>
        private static double DemingXi(double x, double y, double b1, double b0)
        {
            return (x + (((b1) / ((b1) * (b1) + 1)) * (y - b0 - (b1) * x)));

        }

        /// <summary>
        /// Halfway between the two points on every axis, Z included.
        /// </summary>
        public static Coordinate MidPoint(Coordinate co1, Coordinate co2)
        {
            Coordinate mid = new CoordinateZ();
            mid.X = (co1.X + ((co2.X - co1.X) / 2));
            mid.Y = (co1.Y + ((co2.Y - co1.Y) / 2));
            mid.Z = (co1.Z + ((co2.Z - co1.Z) / 2));
            return mid;
        }

        /// <summary>
        /// Turns Point about PivotPoint by the angle in the X-Y plane. Positive angles turn
        /// counterclockwise when X points right and Y points up, and Z is copied from Point.
        /// Example: (1,0) turned about the origin by π/2 becomes (0,1).
        /// </summary>
        public static Coordinate RotatePoint(Coordinate Point, Angle angle, Coordinate PivotPoint)
        {
            double sinTheta = Math.Sin(angle.RadValue);
            double cosTheta = Math.Cos(angle.RadValue);
            Coordinate local = new CoordinateZ(Point);
            local.X -= PivotPoint.X;
            local.Y -= PivotPoint.Y;
            Double xNew = local.X * cosTheta - local.Y * sinTheta;
            Double yNew = local.X * sinTheta + local.Y * cosTheta;
            local.X = xNew + PivotPoint.X;
            local.Y = yNew + PivotPoint.Y;
            return local;
        }

    }
}
