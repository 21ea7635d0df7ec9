/*
 * Maps the four predefined coordinate systems to ready-made ProjNet transformations, both to and
 * from WGS and to and from GoogleMercator. Each getter is a switch that returns a static member of
 * the Predefined transforms class. The string overload first parses the name into the enum. Values
 * outside the enum throw a general Exception in every enum-based getter.
 */
using ProjNet.CoordinateSystems.Transformations;
using Geonoesis.Maps.Transforms;
using System;

namespace PelroNex.GeometryObjects
{
    public static class CoordinateSystems
    {
    /// <summary>
    /// The underlying values 0–3 are explicit, and numeric strings parse to them in the string
    /// overload.
    /// </summary>
    public enum PredefinedSystems {CGRS93=0,CGRS93Atlas=1,Hepos=2,GoogleMercator=3};

    /// <summary>
    /// Enum.TryParse matches member names case-sensitively and also accepts numeric text, so
    /// "Hepos" and "2" both select Hepos. Text that is neither a name nor a number throws
    /// NotImplementedException. A number outside 0–3, such as "7", still parses and then reaches
    /// the default case of the enum overload, which throws Exception.
    /// </summary>
    public static ICoordinateTransformation GetTransformFromWgs(string system)
    {
            PredefinedSystems psystem;
            if (Enum.TryParse<PredefinedSystems>(system, out psystem))
                return GetTransformFromWgs(psystem);
            else
                throw new NotImplementedException("Not implemented");
    }
        /// <summary>
        /// WGS is the source here, and every listed system has a transform, so this overload never
        /// returns null.
        /// </summary>
        public static ICoordinateTransformation GetTransformFromWgs(PredefinedSystems system)
        {
            switch (system)
            {

                case PredefinedSystems.Hepos:
                    return Geonoesis.Maps.Transforms.Predefined.Wgs2Hepos;
                 
                case PredefinedSystems.CGRS93:
                    return Geonoesis.Maps.Transforms.Predefined.Wgs2CGRS93;

                case PredefinedSystems.CGRS93Atlas:
                    return Geonoesis.Maps.Transforms.Predefined.Wgs2CGRS93Atlas;

                case PredefinedSystems.GoogleMercator:
                    return Geonoesis.Maps.Transforms.Predefined.Wgs2GoogleMercator;

                default:
                    throw new Exception("unknown coordinate system");
            }
        }

        /// <summary>
        /// This is the inverse direction of GetTransformFromWgs, with the same four cases and the
        /// same default.
        /// </summary>
        public static ICoordinateTransformation GetTransformToWgs(PredefinedSystems system)
        {
            switch (system)
            {

                case PredefinedSystems.Hepos:
                    return Geonoesis.Maps.Transforms.Predefined.Hepos2Wgs;

                case PredefinedSystems.CGRS93:
                    return Geonoesis.Maps.Transforms.Predefined.CGRS932Wgs;

                case PredefinedSystems.CGRS93Atlas:
                    return Geonoesis.Maps.Transforms.Predefined.CGRS93Atlas2Wgs;

                case PredefinedSystems.GoogleMercator:
                    return Geonoesis.Maps.Transforms.Predefined.GoogleMercator2Wgs;

                default:
                    throw new Exception("unknown coordinate system");
            }
        }


        public static ICoordinateTransformation GetTransformFromGoogleMercator(PredefinedSystems system)
        {
            switch (system)
            {

                case PredefinedSystems.Hepos:
                    return Geonoesis.Maps.Transforms.Predefined.GoogleMercator2Hepos;

                case PredefinedSystems.CGRS93:
                    return Geonoesis.Maps.Transforms.Predefined.GoogleMercator2CGRS93;

                case PredefinedSystems.CGRS93Atlas:
                    return Geonoesis.Maps.Transforms.Predefined.GoogleMercator2CGRS93Atlas;

                // There is no transform from GoogleMercator to itself, so null is returned.
                // Callers passing GoogleMercator must handle a null result instead of applying it.
                case PredefinedSystems.GoogleMercator:
                    return null;

                default:
                    throw new Exception("unknown coordinate system");
            }
        }

        public static ICoordinateTransformation GetTransformToGoogleMercator(PredefinedSystems system)
        {
            switch (system)
            {

                case PredefinedSystems.Hepos:
                    return Geonoesis.Maps.Transforms.Predefined.Hepos2GoogleMercator;

                case PredefinedSystems.CGRS93:
                    return Geonoesis.Maps.Transforms.Predefined.CGRS932GoogleMercator;

                case PredefinedSystems.CGRS93Atlas:
                    return Geonoesis.Maps.Transforms.Predefined.CGRS93Atlas2GoogleMercator;

                // Returns null for the same identical-system case as
                // GetTransformFromGoogleMercator.
                case PredefinedSystems.GoogleMercator:
                    return null;

                default:
                    throw new Exception("unknown coordinate system");
            }
        }
            
    }

}
