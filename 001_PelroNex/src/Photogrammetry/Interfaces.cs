using DotNetMatrix;
using NetTopologySuite.Geometries;

namespace PelroNex.Photogrammetry
{
    /// <summary>
    /// Kinds of measured points; Control is the default.
    /// </summary>
    public enum PointTypeEnum { Control, AutoTemp, FixYaw, MatchPoint, Excluded }

    /// <summary>
    /// An orientation with a projection centre.
    /// </summary>
    public interface IExterior
    {
        double[] X0 { get; }
    }

    /// <summary>
    /// An orientation held as OpenCV's rotation vector and translation.
    /// </summary>
    public interface IExteriorOpenCV
    {
        GeneralMatrix RMatrix { get; }
        GeneralMatrix TVec { get; }
        GeneralMatrix RVec { get; }
    }

    /// <summary>
    /// Image observations tied to one world geometry.
    /// </summary>
    public interface IWorldImageGeometry
    {
        Geometry WorldGeometry { get; }
    }
}
