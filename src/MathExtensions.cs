using System;

public static class MathExtensions
{
    /// <summary>
    /// Rounds to the nearest multiple, halves away from zero, e.g. (1300, 800) gives 1600.
    /// </summary>
    public static int Round(int value, int multiple)
    {
        return (int)Math.Round((double)value / multiple, MidpointRounding.AwayFromZero) * multiple;
    }
}
