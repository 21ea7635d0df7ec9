namespace PelroNex.GeometryObjects
{
    /// <summary>
    /// Radians is value 0, so it is the default of this enum.
    /// </summary>
    public enum AngleUnits { Radians, Degrees, Grads }
}
