/*
 * Lists warranty category keys as enum members numbered implicitly from zero.
 */
namespace BRIVAZA
{
    public enum WarrantyCategory
    {
        WSD,
        WED,
        CED,
        BOD,
        HSD,
        HED,
        SSD,
        SED,
        /// <summary>
        /// LastCheck is 8; reordering members changes every later numeric value.
        /// </summary>
        LastCheck,
        HPEWS_Status,
        WSD_Check,
        WSD_Source
    }
}
