/*
 * A 3D coordinate with a name. Every assignment to Name, including the one in the constructor,
 * raises NameChanged for any subscribers.
 */
using System;
using NetTopologySuite.Geometries;

namespace PelroNex.GeometryObjects
{
	public class Point : CoordinateZ
	{
		public event EventHandler<EventArgs> NameChanged;

		private string name;

		public string Name 
		{ 
			get
			{
				return name;
			}
			set
			{
				name = value;
				if (NameChanged != null)
						NameChanged(this, new EventArgs());
			}
		}

		public Point(string name, double x, double y, double z) : base(x, y, z)
		{
			Name = name;
		}
	}
}
