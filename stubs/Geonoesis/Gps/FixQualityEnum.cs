// Replaces GeonoesisGps.NMEA.FixQualityEnum of the maker's GPS library (Geonoesis, also named
// SydevexGps.NMEA in a few files), which no package registry serves. This is a replacement
// (stand-in) written from the callers in 001_PelroNex/src.
namespace GeonoesisGps.NMEA
{
    /// <summary>
    /// GPS fix quality, valued as the fix quality field of NMEA GGA sentences (0 invalid, 1 GPS,
    /// 2 DGPS, 4 RTK fixed, 5 RTK float). Extensions.Average takes the lowest value of a mixed set,
    /// so the order is that of the GGA numbers. Fix, Float and SBAS are the RTKLIB status names that
    /// STPoint.FromString maps by name: Fix and Float are RTKFixed and RTKFloat, and SBAS is 2, as
    /// receivers report an SBAS-corrected fix in GGA.
    /// Two names share each of the values 2, 4 and 5; in the order below Mono's ToString gives
    /// DGPS, RTKFixed and RTKFloat for them.
    /// </summary>
    public enum FixQualityEnum
    {
        Invalid = 0,
        GPS = 1,
        SBAS = 2,
        DGPS = 2,
        Fix = 4,
        RTKFixed = 4,
        RTKFloat = 5,
        Float = 5,
    }
}
