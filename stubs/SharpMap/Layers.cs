// Replaces SharpMap.Layers.LayerCollection and GdalRasterLayer from SharpMap, which no package
// registry serves for this code. This is a replacement (stand-in) written from the callers in
// 001_PelroNex/src. GdalRasterLayer here is a plain stand-in for a renderer's raster layer: it
// keeps its name and its file, and renders nothing.
using System.Collections.ObjectModel;

namespace SharpMap.Layers
{
    /// <summary>The layers of a map, in drawing order.</summary>
    public class LayerCollection : Collection<GdalRasterLayer>
    {
    }

    /// <summary>A raster layer over a file that GDAL reads (for example a .vrt mosaic).</summary>
    public class GdalRasterLayer
    {
        public GdalRasterLayer(string layerName, string imageFilename)
        {
            LayerName = layerName;
            Filename = imageFilename;
        }

        public string LayerName { get; }

        /// <summary>The raster file the layer shows.</summary>
        public string Filename { get; }

        /// <summary>Whether feature queries reach this layer.</summary>
        public bool IsQueryEnabled { get; set; } = true;
    }
}
