namespace Sect_Prof_On_Plan.Geometry
{
    /// <summary>The side of a sample.</summary>
    /// <remarks>
    /// Integer constants instead of an enum, so side arguments and comparisons
    /// need no casts.
    /// </remarks>
    public static class SampleSide
    {
        #region Constants and Data

        /// <summary>Sample on the Left side.</summary>
        public const int Left = 0;

        /// <summary>Sample on the Right side.</summary>
        public const int Right = 1;

        /// <summary>Sample on the Centre.</summary>
        public const int Center = 2;

        #endregion
    }
}
