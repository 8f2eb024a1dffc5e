namespace MiteRex
{
    /// <summary>
    /// How StackTools.SplitMontageImages shares a folder's images between its two output trees.
    /// </summary>
    public enum SplitMode
    {
        TOP_BOTTOM,
        LEFT_RIGHT
    }
}
