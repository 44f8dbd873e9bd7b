/*
 * Enums for address kinds, display widths, physical memory types and data display modes.
 */
namespace LANLETRA.HDT.HDTLib
{
    public enum ADDR_TYPE 
    { 
        PHYSICAL = 0, 
        LINEAR = 1, 
        LOGICAL = 2, 
        INDEX = 3, 
        CS_RIP = 4, 
        SS_RSP = 5, 
        /// <summary>
        /// NUM_ITEMS equals the count of members before it: 0-5 gives 6.
        /// </summary>
        NUM_ITEMS = 6 
    } 
 
    public enum DISPLAY_SIZE 
    { 
        S_08_BITS = 0, 
        S_16_BITS = 1, 
        S_32_BITS = 2, 
        S_64_BITS = 3, 
        S_80_BITS = 4, 
        S_96_BITS = 5, 
        S_128_BITS = 6, 
        NUM_ITEMS = 7 
    }

    public enum PHYS_TYPE 
    { 
        CACHE_DRAM = 0, 
        UNC_DRAM = 1, 
        WRTBK_DRAM = 2, 
        PCI_BUS_MEM = 3, 
        AUTO = 4,
        NUM_ITEMS = 5
    } 

    public enum DataDisplayType
    {
        /// <summary>
        /// Values equal bit widths; DISP_NORMAL, 129, sits one past the widest.
        /// </summary>
        DISP_8BIT=8,
        DISP_16BIT=16,
        DISP_32BIT=32,
        DISP_64BIT=64,
        DISP_80BIT=80,
        DISP_96BIT=96,
        DISP_128BIT=128,
        DISP_NORMAL=129
    }
}
