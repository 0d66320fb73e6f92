/*
 * Describes customer condition records read from IDoc-style JSON by IdocJsonConverter.
 * CustomerConditionRestWrapper carries the document number, cursor and key fields and nests a
 * ConditionWrapper header with a validity range. That header in turn nests a PositionWrapper
 * holding the amount, unit, delete flag and two lists of scale entries. Top-level properties use
 * full paths from IDOC, while nested classes use short names relative to their parent segment.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using SQLite;
using JsonConverter = Newtonsoft.Json.JsonConverterAttribute;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace MisaNor.Core.RestWrapper.CustomerConditions
{
    [JsonConverter(typeof(IdocJsonConverter))]
    public class CustomerConditionRestWrapper
    {
        [IdocProperty("IDOC.EDI_DC40.DOCNUM")]
        public string DocNum { get; set; }

        [IdocProperty("cursor")]
        public string Cursor { get; set; }

        [IdocProperty("IDOC.EDI_DC40.SERIAL")]
        public string Serial { get; set; }

        [IdocProperty("IDOC.E1KOMG.MATNR")]
        [MaxLength(18)]
        public string MaterialNumber { get; set; }

        [MaxLength(4)]
        [IdocProperty("IDOC.E1KOMG.KSCHL")]
        public string ConditionType { get; set; }

        [MaxLength(10)]
        [IdocProperty("IDOC.E1KOMG.KUNNR")]
        public string CustomerNumber { get; set; }

        [MaxLength(2)]
        [IdocProperty("IDOC.E1KOMG.KDGRP")]
        public string CustomerGroup { get; set; }

        [MaxLength(50)]
        [IdocProperty("IDOC.E1KOMG.VAKEY")]
        public string VarKey { get; set; }

        [MaxLength(3)]
        [IdocProperty("IDOC.E1KOMG.KOTABNR")]
        public string ConditionTable { get; set; }

        /// <summary>
        /// The E1KONH segment under E1KOMG becomes the header object; its properties are then read
        /// by their short field names.
        /// </summary>
        [IdocProperty("IDOC.E1KOMG.E1KONH", true)]
        public ConditionWrapper ConditionWrapper { get; set; }
    }

    public class ConditionWrapper
    {
        [MaxLength(10)]
        [IdocProperty("KNUMH")]
        public string Id { get; set; }
        
        /// <summary>
        /// From and Until are read from DATAB and DATBI into DateTime values and bound the
        /// condition's validity.
        /// </summary>
        [MaxLength(8)]
        [IdocProperty("DATAB")]
        public DateTime From { get; set; }
        
        [MaxLength(8)]
        [IdocProperty("DATBI")]
        public DateTime Until { get; set; }
        
        [IdocProperty("E1KONP", true)]
        public PositionWrapper Position { get; set; }
    }

    public class PositionWrapper
    {
        [MaxLength(1)]
        [IdocProperty("KZBZG")]
        public string ScaledType { get; set; }


        [MaxLength(16)]
        [IdocProperty("KBETR")]
        public decimal ConditionAmount { get; set; }

        [MaxLength(5)]
        [IdocProperty("KONWA")]
        public string ConditionUnit { get; set; }
        
        /// <summary>
        /// The delete flag is kept as the raw string; nothing in these classes interprets it.
        /// </summary>
        [IdocProperty("LOEVM_KO")]
        public string DeleteFlag { get; set; }

        /// <summary>
        /// Net and gross scales come from separate segments, E1KONM and E1KONW, and are kept in
        /// separate lists.
        /// </summary>
        [IdocProperty("E1KONM", true)]
        public List<NetConditionScaledWrapper> NetScaledWrappers { get; set; }

        [IdocProperty("E1KONW", true)]
        public List<GrossConditionScaledWrapper> GrossScaledWrappers { get; set; }
    }

    /// <summary>
    /// One E1KONM scale line: MinAmount from KSTBM and DiscountAmount from KBETR, the same field
    /// name PositionWrapper reads as ConditionAmount.
    /// </summary>
    public class NetConditionScaledWrapper
    {
        [MaxLength(19)]
        [IdocProperty("KSTBM")]
        public decimal MinAmount { get; set; }

        [MaxLength(16)]
        [IdocProperty("KBETR")]
        public decimal DiscountAmount { get; set; }
    }

    /// <summary>
    /// One E1KONW scale line: MinValue from KSTBW and Percent from KBETR.
    /// </summary>
    public class GrossConditionScaledWrapper
    {
        [MaxLength(20)]
        [IdocProperty("KSTBW")]
        public decimal MinValue { get; set; }

        [MaxLength(16)]
        [IdocProperty("KBETR")]
        public decimal Percent { get; set; }
    }
}
