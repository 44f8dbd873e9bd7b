namespace LANLETRA.HDT.HDTLib
{
    /// <summary>
    /// Limits of the instruction-cache address fields the cache address control accepts.
    /// </summary>
    public class Cache
    {
        public const ulong iIndexMax = 0x1FF;
        public const ulong iOffsetMax = 0x3F;
    }
}
