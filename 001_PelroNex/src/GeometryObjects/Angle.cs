/*
 * Holds an angle in radians, degrees or grads, keeping the value in its own unit. r2a holds the
 * number of units per radian and circle holds one full turn in that unit. Constructors that take a
 * unit set both fields and then fold the value into the range 0 to circle. Every arithmetic
 * operator builds a new Angle through that constructor, so every result is normalized. The
 * two-point constructor instead derives a bearing measured clockwise from the +Y axis.
 */
using System;
using NetTopologySuite.Geometries;

namespace PelroNex.GeometryObjects
{
    public class Angle
    {
        double r2a = 1;
        double circle = 2 * Math.PI;

        public AngleUnits Units { get; private set; } = AngleUnits.Radians;
        #region Constructors
        public Angle(double value, AngleUnits units)
        {
            this.Value = value;
            switch (units)
            {
                case AngleUnits.Degrees:
                    circle = 360;
                    r2a = 360 / (2 * Math.PI); 
                    break;
                case AngleUnits.Grads:
                    circle = 400;
                    r2a = 400 / (2 * Math.PI);
                 
                    break;
                case AngleUnits.Radians:
                    circle = 2 * Math.PI;
                    r2a = 1;
                  
                    break;
            }

            this.Units = units;
            this.Normalize();
        }

        /// <summary>
        /// Without a unit the angle is in radians, since r2a and circle keep their initial values.
        /// </summary>
        public Angle(double value)
        {
            
            this.Value = value;
            this.Normalize();
        }


        /// <summary>
        /// Let dx = p2.X − p1.X and dy = p2.Y − p1.Y; their quadrant gives the bearing clockwise
        /// from +Y. (1,1) gives π/4, (1,−1) gives 3π/4, (−1,−1) gives 5π/4 and (−1,1) gives 7π/4.
        /// When dy is 0, f is π/2, so due +X gives π/2 and due −X gives 3π/2; coincident points
        /// also give π/2. The result stays in radians because r2a still holds its initial value of
        /// 1.
        /// </summary>
        public Angle(Coordinate p1, Coordinate p2)
        {
            double f;

            if (p2.Y - p1.Y == 0) f = Math.PI / 2;
            else
                f = Math.Atan(Math.Abs(p2.X - p1.X) / Math.Abs(p2.Y - p1.Y));

            if ((p2.X - p1.X) >= 0 & (p2.Y - p1.Y) <= 0) Value = Math.PI - f;
            else if ((p2.X - p1.X) < 0 & (p2.Y - p1.Y) <= 0) Value = f + Math.PI;
            else if ((p2.X - p1.X) < 0 & (p2.Y - p1.Y) >= 0) Value = (2 * Math.PI) - f;
            else if (f == 2 * Math.PI) Value = 0;
            else Value = f;
            Value = Value * r2a;
        }

        #endregion

        #region Properties

        public double Value { get; private set; }
        public double RadValue
        {
            get { return Value / r2a; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// A Value equal to circle is kept, because only values strictly above it are reduced. For
        /// example, 370 degrees becomes 10 and −30 becomes 330.
        /// </summary>
        private void Normalize()
        {
            while (Value > circle)
            {
                Value -= circle;
            }
            while (Value < 0)
            {
                Value += circle;
            }
        }

        /// <summary>
        /// Reads the target unit's r2a from a throwaway zero Angle and converts through radians.
        /// For example, π radians requested in Degrees gives π · 360/(2π) = 180.
        /// </summary>
        public Angle GetValue(AngleUnits units)
        {
            return new Angle(this.RadValue * new Angle(0, units).r2a, units);
        }
        #endregion

        #region Operators

      

        /// <summary>
        /// Adds in radians and converts back to the left operand's unit. Only this operator returns
        /// null when an operand is null.
        /// </summary>
        public static Angle operator +(Angle a, Angle b)
        {
            if (a == null || b == null) return null;
            return new Angle(a.RadValue + b.RadValue, AngleUnits.Radians).GetValue(a.Units);
        }
        /// <summary>
        /// The difference is normalized, so 10° − 30° gives 340°.
        /// </summary>
        public static Angle operator -(Angle a, Angle b)
        {
             return new Angle(a.RadValue - b.RadValue, AngleUnits.Radians).GetValue(a.Units);
        }
        public static Angle operator *(Angle a, double b)
        {
            return new Angle(a.Value * b, a.Units);
        }
        public static Angle operator /(Angle a, double b)
        {
            return new Angle(a.Value / b, a.Units);
        }
        /// <summary>
        /// The double operand is read in the Angle's own unit, so a degrees Angle plus 20 adds 20
        /// degrees.
        /// </summary>
        public static Angle operator +(Angle a, double b)
        {
            return new Angle(a.Value + b, a.Units);
        }
        public static Angle operator -(Angle a, double b)
        {
            return new Angle(a.Value - b, a.Units);
        }
        
        public static Angle operator +(double a, Angle b)
        {
            return new Angle(a +b.Value,b.Units);
        }

        public static Angle operator -(double a, Angle b)
        {
            return new Angle(a - b.Value, b.Units);
        }

        #endregion
        /// <summary>
        /// Prints only the number in the angle's own unit, formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }


    }
}
