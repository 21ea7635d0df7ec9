/*
 * Pairs an interior calibration with an exterior orientation and converts the pair to the OpenCV
 * camera form.
 */
using PelroNex;

namespace PelroNex.Photogrammetry
{
    public class Camera : SaveableObject
    {
        public InteriorOpenCV Interior;
        public Exterior Exterior;
        public Camera() { }
        public Camera(InteriorOpenCV interior, Exterior exterior)
        {
            this.Interior = interior;
            this.Exterior = exterior;
        }
        /// <summary>
        /// Only the exterior is converted; the interior is passed along as it is, and a null
        /// Exterior throws here.
        /// </summary>
        public CameraOpenCV ToCameraOpenCV()
        {
            return new CameraOpenCV(this.Interior, this.Exterior.ToExteriorOpenCV());
        }
    }
}
