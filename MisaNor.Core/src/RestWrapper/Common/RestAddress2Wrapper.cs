/*
 * Holds one contact-person address record read from IDoc-style JSON by IdocJsonConverter, each
 * property filled from the path in its IdocProperty attribute. Address2ListRestWrapper filters on
 * Type and uses ObjectId to find the contact person by PartnerId.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Common;
using Newtonsoft.Json;
using SQLite;
using PrineroSalesOrderRestWrapper = MisaNor.Core.RestWrapper.Orders.OrderRestWrapper;

namespace MisaNor.Core.RestWrapper.Common
{
	[JsonConverter(typeof(IdocJsonConverter))]
	public class RestAddress2Wrapper
	{
		[IdocProperty("IDOC.E1ADR2MAS.OBJ_TYPE")]
		[MaxLength(10)]
		public string Type { get; set; }

		[IdocProperty("IDOC.E1ADR2MAS.OBJ_ID")]
		[MaxLength(70)]
		public string ObjectId { get; set; }

		[IdocProperty("IDOC.EDI_DC40.DOCNUM")]
		public string DocNum { get; set; }

		[IdocProperty("cursor")]
		public string Cursor { get; set; }

		[IdocProperty("IDOC.E1ADR2MAS.E1BPAD2VL.TITLE_P")]
		public string SalutationKey { get; set; }

		/// <summary>
		/// The whole E1BPAD2VL segment is read into an Address, whose Location the import
		/// normalizes and merges with stored data.
		/// </summary>
		[IdocProperty("IDOC.E1ADR2MAS.E1BPAD2VL", true)]
		public Address Address { get; set; }

        /// <summary>
        /// Gibt an ob Adresse neu ist oder gelöscht werden soll
        /// </summary>
        [Ignore]
        [IdocProperty("change_type")]
        [IdocIgnoreProperty(typeof(PrineroSalesOrderRestWrapper))]
        public string ChangeType { get; set; }
    }
}
