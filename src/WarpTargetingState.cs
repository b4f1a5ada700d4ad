namespace ProtossMech
{
    /// <summary>
    /// Set by MainTabWindow_Warp while the player picks a warp cell; CompProtossPylon reads it to
    /// draw its range ring.
    /// </summary>
    public static class WarpTargetingState
    {
        public static bool IsTargetingForWarp { get; set; }
    }
}
