/*
 * Describes an order and its sub-records for the IDoc mapping, with each property bound to a
 * segment or field name through IdocProperty. OrderRestWrapper extends Order and maps to the
 * "orders" table. Every property it adds is marked Ignore, so SQLite creates no columns for them,
 * and they carry data only for the IDoc mapping. Each smaller class holds the fields of one
 * segment. Attributes such as IdocIgnoreNull, IdocIgnoreProperty, StringToUppercase and
 * excludeFromParsing adjust how the mapping treats single properties or classes.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    [SynchronizableIgnore]
    [Table("orders")]
    public class OrderRestWrapper : Order
    {
        /// <summary>
        /// Every property that holds a nested segment or a list of segments passes true as the
        /// second argument, while plain field properties leave it out.
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1EDP01", true)]
        public List<ShoppingCartRestWrapper<ShoppingCartItem>> ShoppingCartRestWrappers { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1EDK18", true)]
        public List<IdocPaymentConditionsWrapper> IdocPaymentConditions { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1EDK01", true)]
        public OrderInfoWrapper OrderInfos { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1EDKA1", true)]
        public List<OrderContactPersonWrapper> OrderContactPersonWrapper { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1EDK03", true)]
        public List<OrderIdocDateQualifier> IdocDateQualifiers { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1EDK14", true)]
        public List<OrderIdocOrganization> IdocOrganizations { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1EDK02", true)]
        public List<OrderReferenceWrapper> OrderReferences { get; set; }

        /// <summary>
        /// This is the only property that carries IdocIgnoreProperty, and its argument names this
        /// same class.
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1EDS01", true)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        public List<IdocTotalOrderValueWrapper> TotalOrderValueWrappers { get; set; }

        /// <summary>
        /// Unlike the list segments, the text block is a single object, and it is marked to be
        /// skipped when it is null.
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1EDKT1", true)]
        [IdocIgnoreNull]
        public OrderTextRestWrapper TextWrapper { get; set; }
    }

    public class OrderTextRestWrapper
    {
        [Ignore]
        [IdocProperty("TDID")]
        public string Id { get; set; }

        /// <summary>
        /// Expression-bodied getters without setters give every text block the fixed values "D" and
        /// "DE", whatever data is loaded into it.
        /// </summary>
        [Ignore]
        [IdocProperty("TSSPRAS")]
        public string Tsspras => "D";

        [Ignore]
        [IdocProperty("TSSPRAS_ISO")]
        public string TssprasIso => "DE";

        /// <summary>
        /// The text lines are a nested segment list inside the text block, which is why true is
        /// passed here as well.
        /// </summary>
        [Ignore]
        [IdocProperty("E1EDKT2", true)]
        public List<OrderTextLineRestWrapper> TextLineWrappers { get; set; }
    }

    public class OrderTextLineRestWrapper
    {
        [Ignore]
        [IdocProperty("TDFORMAT")]
        public string Format { get; set; }

        [Ignore]
        [IdocProperty("TDLINE")]
        public string Line { get; set; }
    }

    public class IdocPaymentConditionsWrapper
    {
        [IdocProperty("QUALF")]
        public string QualifiedKey { get; set; }

        /// <summary>
        /// The percentage is a double, while the order total below is a decimal.
        /// </summary>
        [IdocProperty("PRZNT")]
        public double Percent { get; set; }

        [IdocProperty("TAGE")]
        public int Days { get; set; }

        [IdocProperty("ZTERM_TXT")]
        public string PaymentKeyText { get; set; }
    }

    public class IdocTotalOrderValueWrapper
    {
        [IdocProperty("SUMME")]
        public decimal Sum { get; set; }
    }

    /// <summary>
    /// Every string declares a maximum length, from 2 characters for PaymentLock and ShippingKey up
    /// to 35 for PaymentNumber.
    /// </summary>
    public class OrderInfoWrapper
    {
        [IdocProperty("ZTERM")]
        [MaxLength(17)]
        public string PaymentKey { get; set; }

        [IdocProperty("BSART")]
        [MaxLength(4)]
        public string PaymentType { get; set; }

        [IdocProperty("LIFSK")]
        [MaxLength(2)]
        public string PaymentLock { get; set; }

        [IdocProperty("BELNR")]
        [MaxLength(35)]
        public string PaymentNumber { get; set; }

        [IdocProperty("BSTZD")]
        [MaxLength(4)]
        public string OrderType { get; set; }

        [IdocProperty("VSART")]
        [MaxLength(2)]
        public string ShippingKey { get; set; }

        [IdocProperty("VSART_BEZ")]
        [MaxLength(20)]
        public string ShippingDescription { get; set; }
    }

    /// <summary>
    /// The uppercase attribute sits on the class rather than on a property, and both properties are
    /// excluded from parsing, so neither carries a field name of its own.
    /// </summary>
    [StringToUppercase]
    public class OrderContactPersonWrapper
    {
        [IdocProperty(excludeFromParsing: true)]
        [IdocIgnoreNull]
        public Customer Customer { get; set; }

        [IdocProperty(excludeFromParsing: true)]
        public CustomerPartnerroleAssignment PartnerRoles { get; set; }
    }

    public class OrderIdocDateQualifier
    {
        [IdocProperty("IDDAT")]
        public string Qualifier { get; set; }

        [IdocProperty("DATUM")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Date is required, while Time is nullable and marked to be skipped when it is null.
        /// </summary>
        [IdocProperty("UZEIT")]
        [IdocIgnoreNull]
        public TimeSpan? Time { get; set; }
    }

    public class OrderIdocOrganization
    {
        [IdocProperty("QUALF")]
        public string Qualifier { get; set; }

        [IdocProperty("ORGID")]
        public string Content { get; set; }
    }

    public class OrderReferenceWrapper
    {
        [IdocProperty("QUALF")]
        public string Qualifier { get; set; }

        [IdocProperty("BELNR")]
        public string Number { get; set; }

        /// <summary>
        /// Qualifier and Number are always mapped, and Date is optional and skipped when it is
        /// null.
        /// </summary>
        [IdocProperty("DATUM")]
        [IdocIgnoreNull]
        public DateTime? Date { get; set; }
    }

    /// <summary>
    /// Field lengths are capped at 3, 3 and 70 characters.
    /// </summary>
    public class OrderShippingConditionWrapper
    {
        [IdocProperty("QUALF")]
        [MaxLength(3)]
        public string Qualifier { get; set; }

        [IdocProperty("LKOND")]
        [MaxLength(3)]
        public string Code { get; set; }

        [IdocProperty("LKTEXT")]
        [MaxLength(70)]
        public string Text { get; set; }
    }
}
