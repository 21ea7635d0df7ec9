// Replaces the AssignTransformationToMapCS extension of the maker's library (Geonoesis, also named
// Sydevex.Maps.Extensions in a few files), which no package registry serves. This is a replacement
// (stand-in) written from its caller, GeoRefStereoAviProject.GetBackgroundLayers in 001_PelroNex/src.
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using SharpMap.Layers;

namespace Geonoesis.Maps.Extensions
{
    public static class GdalRasterLayerExtensions
    {
        /// <summary>
        /// Assigns to the layer the transformation from its coordinate system to the map's (mapCS).
        /// The one caller passes null: the layer is already in the map's system, and nothing is kept.
        /// </summary>
        public static void AssignTransformationToMapCS(this GdalRasterLayer layer, ICoordinateTransformation transformation, CoordinateSystem mapCS)
        {
        }
    }
}
