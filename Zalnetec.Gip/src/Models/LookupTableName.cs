/*
 * Names lookup tables, numbered from zero in declaration order.
 */
namespace Zalnetec.Gip.Models
{
    public enum LookupTableName
    {
        SUBNET = 0,
        /// <summary>
        /// Implicitly 1, so FUNCTIONAL_CLASS ends up as 4.
        /// </summary>
        CONSTRUCTION_STATE,
        REGIONAL_CODE,
        INTREST_BIT,
        FUNCTIONAL_CLASS,
    }
}
