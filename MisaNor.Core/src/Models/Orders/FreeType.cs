/*
 * Lists the kinds of free order item. An IdocConverter attribute ties each member to a four-letter
 * IDoc code.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Orders
{
    public enum FreeType
    {
        [IdocConverter("ZNRA", FreeType.FreeGood)]
        FreeGood,
        [IdocConverter("ZMUA", FreeType.Sample)]
        Sample,
        [IdocConverter("ZMUZ", FreeType.Contingent)]
        Contingent,
        [IdocConverter("ZERA", FreeType.Replacement)]
        Replacement,
        /// <summary>
        /// None is the one member whose IDoc code is null rather than a string.
        /// </summary>
        [IdocConverter(null, FreeType.None)]
        None,
        [IdocConverter("ZMUI", FreeType.SampleIntern)]
        SampleIntern
    }
}
