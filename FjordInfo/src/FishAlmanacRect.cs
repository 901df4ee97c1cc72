namespace FjordInfo;

/// <summary>
/// Integer rectangle, half-open like XNA's Rectangle: Right and Bottom lie just outside it, so
/// rectangles that only share an edge do not intersect.
/// </summary>
internal readonly record struct FishAlmanacRect(int X, int Y, int Width, int Height)
{
    internal int Right => X + Width;

    internal int Bottom => Y + Height;

    /// <summary>
    /// True when the other rectangle lies wholly inside this one; shared edges count as inside.
    /// </summary>
    internal bool Contains(FishAlmanacRect other)
    {
        return X <= other.X
            && Y <= other.Y
            && other.Right <= Right
            && other.Bottom <= Bottom;
    }

    internal bool Contains(int x, int y)
    {
        return X <= x && x < Right && Y <= y && y < Bottom;
    }

    internal bool Intersects(FishAlmanacRect other)
    {
        return other.X < Right
            && X < other.Right
            && other.Y < Bottom
            && Y < other.Bottom;
    }
}
