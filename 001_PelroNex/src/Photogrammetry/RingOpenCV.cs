/*
 * Stores a two-camera rig. RingOpenCV holds the left and right interior parameters, plus a
 * RelativeOpenCV giving the right camera's pose relative to the left as a rotation vector and a
 * translation. The left camera is placed at a default exterior and the right one at the relative
 * pose. Reverse swaps the roles of the two cameras. Both structs save, print and load through
 * SaveableObject.
 */
using System;

using DotNetMatrix;

namespace PelroNex.Photogrammetry
{
    public struct RelativeOpenCV:ISaveableObject,IExterior,IExteriorOpenCV
    {
        /// <summary>
        /// rx, ry and rz form the rotation vector read by RVec; tx, ty and tz form the translation
        /// read by TVec.
        /// </summary>
        public double rx;
        public double ry;
        public double rz;
        public double tx;
        public double ty;
        public double tz;

        /// <summary>
        /// The result comes from subtracting this pose from a default ExteriorOpenCV through that
        /// type's subtraction operator.
        /// </summary>
        public RelativeOpenCV Reverse()
        {
            return new ExteriorOpenCV() - this.ToExteriorOpenCV(); 
        }

        public void Save(string filename)
        {
            SaveableObject.Save(this, filename);
        }

        public override string ToString()
        {
            return SaveableObject.ToString(this);
        }

        public ExteriorOpenCV ToExteriorOpenCV()
        {
            return new ExteriorOpenCV() { rx = this.rx, ry = this.ry, rz = this.rz, tx = this.tx, ty = this.ty, tz = this.tz };
        }

        #region IExteriorOpenCV Members


        public DotNetMatrix.GeneralMatrix RMatrix
        {
            get
            {
                // The rotation matrix is derived from the three-element rotation vector on each
                // read, so nothing is cached.
                return PelroNex.Photogrammetry.Matrix.GetRMatrix(this.RVec);
                
            }
        }

        public DotNetMatrix.GeneralMatrix TVec
        {
            get { return new GeneralMatrix(new double[] { this.tx, this.ty, this.tz }, 3); }
        }

        public DotNetMatrix.GeneralMatrix RVec
        {
            get { return new GeneralMatrix(new double[] { this.rx, this.ry, this.rz }, 3); }
        }
        #endregion

        #region IExterior Members


        /// <summary>
        /// Returns −Rᵀt as {x, y, z}. If R is a rotation, this is the point C that R·C + t maps to
        /// the origin.
        /// </summary>
        public double[] X0
        {
            get
            {
                DotNetMatrix.GeneralMatrix tVec = this.TVec;
                DotNetMatrix.GeneralMatrix RMat = this.RMatrix;

                GeneralMatrix Qres = (RMat.Transpose() * tVec).Multiply(-1);
                return Qres.ColumnPackedCopy;
            }
        }
        #endregion

        public static RelativeOpenCV FromFile(string filename)
        {
            return SaveableObject.FromFile<RelativeOpenCV>(filename);
        }

        public static RelativeOpenCV FromString(string s)
        {
            return SaveableObject.FromString<RelativeOpenCV>(s);
        }
    }

    public struct RingOpenCV:ISaveableObject
    {
        public InteriorOpenCV LeftInterior;
        public InteriorOpenCV RightInterior;
        public RelativeOpenCV Relative;

        /// <summary>
        /// Returns a fresh default exterior on every read; the right camera's pose is measured from
        /// this one.
        /// </summary>
        public CameraOpenCV LeftCamera
        {
            get
            {
                CameraOpenCV camera = new CameraOpenCV();
                camera.Interior = this.LeftInterior;
                camera.Exterior = new ExteriorOpenCV();
                return camera;
            }
        }

        public CameraOpenCV RightCamera
        {
            get
            {
                CameraOpenCV camera = new CameraOpenCV();
                camera.Interior = this.RightInterior;
                // Copies the relative pose field by field, giving the same values that
                // Relative.ToExteriorOpenCV produces.
                camera.Exterior = new ExteriorOpenCV() { rx = this.Relative.rx, ry = this.Relative.ry, rz = this.Relative.rz, tx = this.Relative.tx, ty = this.Relative.ty, tz = this.Relative.tz };
                return camera;
            }
        }

        #region ISaveableObject Members

        public void Save(string filename)
        {
            SaveableObject.Save(this, filename);
        }

        public override string ToString()
        {
            return SaveableObject.ToString(this);
        }
#endregion

        /// <summary>
        /// Swapping the interiors and reversing the relative pose makes the former right camera the
        /// reference camera.
        /// </summary>
        public RingOpenCV Reverse()
        {

            return new RingOpenCV() {  Relative = this.Relative.Reverse(), LeftInterior = this.RightInterior, RightInterior = this.LeftInterior };
        }

        public static RingOpenCV FromFile(string filename)
        {
            return SaveableObject.FromFile<RingOpenCV>(filename);
        }

        public static RingOpenCV FromString(string s)
        {
            return SaveableObject.FromString<RingOpenCV>(s);
        }
    }
}
