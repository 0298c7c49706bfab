namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// Masks on the accessibility of a kernel object.
    /// </summary>
    public static class MTBControl
    {
        /// <summary>
        /// Available (0x02) or Simulated (0x04): the object can be controlled.
        /// </summary>
        public const int AccessRightMask = 0x06;
    }
}
