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
        /// Keeps on the layer the transformation from the layer's coordinate system (the source of
        /// transformation) to the map's (mapCS), and the reverse one. A null transformation means the
        /// layer is already in the map's system: both stay null.
        /// </summary>
        public static void AssignTransformationToMapCS(this GdalRasterLayer layer, ICoordinateTransformation transformation, CoordinateSystem mapCS)
        {
            if (transformation == null)
            {
                layer.CoordinateTransformation = null;
                layer.ReverseCoordinateTransformation = null;
                return;
            }
            var factory = new CoordinateTransformationFactory();
            var layerCS = transformation.SourceCS;
            layer.CoordinateTransformation = factory.CreateFromCoordinateSystems(layerCS, mapCS);
            layer.ReverseCoordinateTransformation = factory.CreateFromCoordinateSystems(mapCS, layerCS);
        }
    }
}
