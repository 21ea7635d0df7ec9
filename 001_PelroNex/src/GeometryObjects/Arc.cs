/*
 * Describes a circular arc through a start, middle and end point, deriving its centre, radius,
 * turning direction, tangent bearings and length. The three-point constructor solves for the
 * circle through the points directly. The sequence constructor fits a Circle, takes the first,
 * middle and last coordinates, and moves them onto that circle. Both constructors then use CCW to
 * turn the bearing from the centre to each point into a tangent bearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace PelroNex.GeometryObjects
{
    public class Arc
    {
        /// <summary>
        /// These are the start, middle and end points, and CCW reads them on every access.
        /// Reassigning them changes CCW but not Center, Radius, the bearings or Length computed in
        /// the constructors.
        /// </summary>
        public Coordinate p1, p2, p3;
      
      public Arc(Coordinate p1, Coordinate p2,Coordinate p3)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            
            // The differences and squared differences below feed a closed-form solution for the
            // circle through all three points. The locals x and y come out as the negated centre Y
            // and X, hence h = −y and k = −x. For collinear points the denominators are zero, and
            // the double division gives infinities or NaN instead of throwing.
            double a = p1.X - p2.X;
            double b = p1.X - p3.X;
            double d = p1.Y - p2.Y;
            double e = p1.Y - p3.Y;
            double f = p3.Y - p1.Y;
            double g = p2.Y - p1.Y;
            double i = p3.X - p1.X;
            double n = p2.X- p1.X;
            double p = Math.Pow(p1.X, 2) -Math.Pow(p3.X, 2);
            double r = Math.Pow(p1.Y, 2) - Math.Pow(p3.Y, 2);
            double s = Math.Pow(p2.X, 2) - Math.Pow(p1.X, 2);
            double t = Math.Pow(p2.Y, 2) - Math.Pow(p1.Y, 2);
            double x = (p * a + r * a + s * b + t * b) / (2 * (f * a - g * b));
            double y = (p * d + r * d + s * e + t * e) / (2 * (i * d - n * e));
            double z =-( Math.Pow(p1.X, 2) + Math.Pow(p1.Y, 2) + 2 * y * p1.X + 2 * x * p1.Y);
            double h = -y;
            double k = -x;
            double conResult = h * h + k * k - z;
            this.Center = new Coordinate(h,k);
            this.Radius = Math.Sqrt(conResult);
            
            // Bearings grow clockwise, so on a counterclockwise arc the tangent points 90° less
            // than the bearing from the centre to the point. On a clockwise arc 90° is added
            // instead.
            int sign = CCW ? -1 : 1;
            StartAz = new Angle(this.Center, p1) + sign * Math.PI / 2;
            EndAz = new Angle(this.Center, p3) + sign * Math.PI / 2;
            MiddleAz = new Angle(this.Center,p2) + sign * Math.PI / 2;
            // Length is the tangent angle swept, normalized into [0, 2*PI] and multiplied by the
            // radius. Counter-clockwise the azimuth decreases, so the sweep is start minus end.
            Length = (CCW ? this.StartAz - this.EndAz : this.EndAz - this.StartAz).Value * this.Radius;
        }

        /// <summary>
        /// coordinates is enumerated several times (by Circle, First, Last, Count and Skip), so it
        /// must yield the same items each time. The middle point is item Count/2, for example item
        /// 2 of five.
        /// </summary>
        public Arc(IEnumerable<Coordinate> coordinates)
        {
            Circle circle = new Circle(coordinates);
            this.Center = circle.Center;
            this.Radius = circle.Radius;
            this.p1 = coordinates.First();
            this.p3 = coordinates.Last();
            this.p2 = coordinates.Skip(coordinates.Count() / 2).First();
            this.p1 = circle.GetProjectedPoint(p1);
            this.p2 = circle.GetProjectedPoint(p2);
            this.p3 = circle.GetProjectedPoint(p3);
            int sign = CCW ? -1 : 1;
            this.StartAz = new Angle(this.Center, p1) + sign * Math.PI / 2;
            this.EndAz = new Angle(this.Center, p3) + sign * Math.PI / 2;
            this.MiddleAz = new Angle(this.Center, p2) + sign * Math.PI / 2;
            // Equal start and end bearings would make the sweep zero, so the straight-line
            // distance between the end points is used instead.
            if (EndAz.Value == StartAz.Value)
                Length = p1.Distance(p3);
            else
                this.Length = (CCW ? this.StartAz - this.EndAz : this.EndAz - this.StartAz).Value * this.Radius;
        }

        #region Properties
        public Coordinate Center
        {
            get;
            private set;
        }
        public double Radius
        {
            get;
            private set;
        }
        public Angle StartAz
        {
            get;
            private set;
        }
        public Angle EndAz
        {
            get;
            private set;
        }
        public Angle MiddleAz
        {
            get;
            private set;
        }
        public double Length
        {
            get;
            private set;
        }
        public bool CCW
        {
            get
            {
                // This is twice the signed area of the triangle p1, p2, p3; a positive value means
                // counterclockwise when Y points up.
                return (p1.X * (p2.Y - p3.Y) - (p1.Y * (p2.X - p3.X)) + (p2.X * p3.Y - (p3.X * p2.Y))) > 0;
            }
        }


        #endregion
    }
}
