/*
 * Selector kinds a feature entry may name in its Selector attribute.
 */
namespace LANLETRA.HDT.HDTApplication
{    
    public enum SelectorType
    {
        NONE_BASE = 0,
        CORE_BASED,
        NODE_BASED,
        PLATFORM_BASED
    }
}
