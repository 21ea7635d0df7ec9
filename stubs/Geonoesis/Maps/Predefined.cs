// Replaces Geonoesis.Maps.Transforms.Predefined of the maker's library (Geonoesis), which no package
// registry serves. This is a replacement (stand-in) written from the callers in 001_PelroNex/src
// (GeometryObjects/CoordinateSystems.cs, STObjects/STObjects.cs): the 14 transformations they use,
// built with ProjNET from the published definitions of the systems.
//   WGS 84 (EPSG:4326): geographic, x = longitude, y = latitude, degrees.
//   GoogleMercator: WGS 84 / Pseudo-Mercator (EPSG:3857), ProjNET's ProjectedCoordinateSystem.WebMercator.
//   CGRS93: CGRS93 / Cyprus Local Transverse Mercator (EPSG:6312): WGS 84 ellipsoid, transverse
//     Mercator, latitude of origin 0, central meridian 33, scale 0.99995, false easting 200000,
//     false northing -3500000; datum shift to WGS 84 from EPSG:7721 "CGRS93 to WGS 84 (1)"
//     (coordinate frame: tx 8.846, ty -4.394, tz -1.122 m, rx 0.00237, ry 0.146528,
//     rz -0.130428 arc-seconds, scale 0.783926 ppm), written below in the position vector sign
//     convention of WKT TOWGS84 (rotations negated).
//   CGRS93Atlas: the code gives no definition of it; it is defined here as CGRS93's projection,
//     so it gives the same coordinates as CGRS93.
//   Hepos: HTRS07 / TM07 (ESRI:103898): GRS80 ellipsoid, transverse Mercator, latitude of origin 0,
//     central meridian 24, scale 0.9996, false easting 500000, false northing -2000000; HTRS07 is
//     taken as WGS 84 (no datum shift).
// Every property returns a new transformation, so a caller never shares state with another one.
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Geonoesis.Maps.Transforms
{
    public static class Predefined
    {
        const string CyprusTM =
            "GEOGCS[\"CGRS93\",DATUM[\"Cyprus_Geodetic_Reference_System_1993\"," +
            "SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]]," +
            "TOWGS84[8.846,-4.394,-1.122,-0.00237,-0.146528,0.130428,0.783926],AUTHORITY[\"EPSG\",\"1112\"]]," +
            "PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.0174532925199433,AUTHORITY[\"EPSG\",\"9122\"]]," +
            "AUTHORITY[\"EPSG\",\"6311\"]]," +
            "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",33]," +
            "PARAMETER[\"scale_factor\",0.99995],PARAMETER[\"false_easting\",200000],PARAMETER[\"false_northing\",-3500000]," +
            "UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]],AXIS[\"Easting\",EAST],AXIS[\"Northing\",NORTH]";

        static readonly CoordinateSystem Wgs84 = GeographicCoordinateSystem.WGS84;
        static readonly CoordinateSystem GoogleMercator = ProjectedCoordinateSystem.WebMercator;
        static readonly CoordinateSystem CGRS93 = FromWkt(
            "PROJCS[\"CGRS93 / Cyprus Local Transverse Mercator\"," + CyprusTM + ",AUTHORITY[\"EPSG\",\"6312\"]]");
        static readonly CoordinateSystem CGRS93Atlas = FromWkt(
            "PROJCS[\"CGRS93 Atlas (CGRS93 / Cyprus Local Transverse Mercator)\"," + CyprusTM + "]");
        static readonly CoordinateSystem Hepos = FromWkt(
            "PROJCS[\"HTRS07 / TM07\",GEOGCS[\"HTRS07\",DATUM[\"Hellenic_Terrestrial_Reference_System_2007\"," +
            "SPHEROID[\"GRS 1980\",6378137,298.257222101],TOWGS84[0,0,0,0,0,0,0]]," +
            "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]," +
            "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",24]," +
            "PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",-2000000]," +
            "UNIT[\"metre\",1],AXIS[\"Easting\",EAST],AXIS[\"Northing\",NORTH],AUTHORITY[\"ESRI\",\"103898\"]]");

        static CoordinateSystem FromWkt(string wkt) => new CoordinateSystemFactory().CreateFromWkt(wkt);

        static ICoordinateTransformation Create(CoordinateSystem source, CoordinateSystem target)
            => new CoordinateTransformationFactory().CreateFromCoordinateSystems(source, target);

        public static ICoordinateTransformation Wgs2Hepos => Create(Wgs84, Hepos);
        public static ICoordinateTransformation Wgs2CGRS93 => Create(Wgs84, CGRS93);
        public static ICoordinateTransformation Wgs2CGRS93Atlas => Create(Wgs84, CGRS93Atlas);
        public static ICoordinateTransformation Wgs2GoogleMercator => Create(Wgs84, GoogleMercator);

        public static ICoordinateTransformation Hepos2Wgs => Create(Hepos, Wgs84);
        public static ICoordinateTransformation CGRS932Wgs => Create(CGRS93, Wgs84);
        public static ICoordinateTransformation CGRS93Atlas2Wgs => Create(CGRS93Atlas, Wgs84);
        public static ICoordinateTransformation GoogleMercator2Wgs => Create(GoogleMercator, Wgs84);

        public static ICoordinateTransformation GoogleMercator2Hepos => Create(GoogleMercator, Hepos);
        public static ICoordinateTransformation GoogleMercator2CGRS93 => Create(GoogleMercator, CGRS93);
        public static ICoordinateTransformation GoogleMercator2CGRS93Atlas => Create(GoogleMercator, CGRS93Atlas);

        public static ICoordinateTransformation Hepos2GoogleMercator => Create(Hepos, GoogleMercator);
        public static ICoordinateTransformation CGRS932GoogleMercator => Create(CGRS93, GoogleMercator);
        public static ICoordinateTransformation CGRS93Atlas2GoogleMercator => Create(CGRS93Atlas, GoogleMercator);
    }
}
