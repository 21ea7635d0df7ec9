namespace SharpLabelImage.Components {
    /// <summary>
    /// Members have no explicit values, so reordering them changes their integers.
    /// </summary>
    public enum CursorPosition {
        IsOnTop,
        IsOnBottom,
        IsOnLeft,
        IsOnRight,
        IsAway
    }
}
