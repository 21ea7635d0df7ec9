namespace SharpLabelImage.Components {
    /// <summary>
    /// Where the cursor lies relative to the edges of a tag.
    /// </summary>
    public enum CursorPosition {
        IsOnTop,
        IsOnBottom,
        IsOnLeft,
        IsOnRight,
        IsAway
    }
}
