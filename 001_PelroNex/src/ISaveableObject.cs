namespace PelroNex
{
    /// <summary>
    /// Marks the types that SaveableObject writes and reads as one text line, and the fields of
    /// such types that are themselves read as a run of values.
    /// </summary>
    public interface ISaveableObject
    {
    }
}
