/*
 * Holds a circle as a center and a radius. The circle is either given directly or fitted by least
 * squares to three or more coordinates, and it can project any coordinate onto its circumference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetMatrix;
using NetTopologySuite.Geometries;

namespace PelroNex.GeometryObjects
{
	public class Circle
	{
		public Coordinate Center { get; private set; }
		public Double Radius { get; private set; }

		public Circle(Coordinate center, double radius)
		{
			Center = center;
			Radius = radius;
		}

		public Circle(IEnumerable<Coordinate> coordinates)
		{
			if (coordinates.Count() < 3) throw new Exception("cannot create circle with less than 3 points");

			var minx = coordinates.Min(x => x.X);
			var miny = coordinates.Min(x => x.Y);
			// The points are shifted so the smallest X and Y become zero, which keeps the squared
			// terms small. The shift is added back to the center after solving.
			coordinates = coordinates.Select(x => new Coordinate(x.X - minx, x.Y - miny));

			int n = coordinates.Count();

			GeneralMatrix A = new GeneralMatrix(n, 3);
			GeneralMatrix b = new GeneralMatrix(n, 1);

			int k = 0;
			foreach (var c in coordinates)
			{
				A.SetElement(k, 0, c.X);
				A.SetElement(k, 1, c.Y);
				A.SetElement(k, 2, 1);

				// Each row encodes x²+y² = 2a·x + 2b·y + c for a center (a,b). So the solution
				// gives 2a, 2b and c, and c + a² + b² is the radius squared.
				b.SetElement(k, 0, (c.X*c.X) + (c.Y*c.Y));
				k++;
			}

			var At = A.Transpose();
			var AA = At.Multiply(A);
			var Ab = At.Multiply(b);

			double xcenter = 0;
			double ycenter = 0;
			double radius = 0;

			// If the normal matrix is exactly singular, as with collinear points, the center stays
			// at (0,0) and the radius stays 0.
			if (AA.Determinant() != 0)
			{
				var sol = AA.Inverse().Multiply(Ab);
				xcenter = sol.GetElement(0, 0)*0.5;
				ycenter = sol.GetElement(1, 0)*0.5;

				radius = Math.Sqrt(sol.GetElement(2, 0) + (xcenter * xcenter) + (ycenter * ycenter));
				xcenter += minx;
				ycenter += miny;
			}

			Center = new Coordinate(xcenter, ycenter);
			Radius = radius;
		}

		public Coordinate GetProjectedPoint(Coordinate p)
		{
			var dx = p.X - Center.X;
			var dy = p.Y - Center.Y;
			var distance = p.Distance(Center);

			// Scales the offset from the center to length Radius. For center (0,0) and radius 2,
			// the point (3,4) is at distance 5 and maps to (1.2,1.6).
			return new Coordinate(Center.X + dx * Radius / distance, Center.Y + dy * Radius / distance);
		}
	}
}
