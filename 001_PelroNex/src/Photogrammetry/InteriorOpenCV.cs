/*
 * Holds nine double coefficients in a value type, with reading from a file or string, saving and
 * text conversion all handed to the generic SaveableObject helpers.
 */
using Geonoesis.Maps.Transforms;
using SharpMap.Layers;

namespace PelroNex.Photogrammetry
{
    public struct InteriorOpenCV : ISaveableObject
    {
        public double fx, fy, cx, cy;
        public double k1, k2, p1, p2, k3;
        /// <summary>
        /// Each call returns a new struct value.
        /// </summary>
        public static InteriorOpenCV FromFile(string filename) => SaveableObject.FromFile<InteriorOpenCV>(filename);
        public static InteriorOpenCV FromString(string s) => SaveableObject.FromString<InteriorOpenCV>(s);
        public void Save(string filename) => SaveableObject.Save(this, filename);
        public override string ToString() => SaveableObject.ToString(this);
    }
}
