/*
 * Pairs a qualifier with an ORGID value. BillsRestWrapper takes the first entry whose qualifier is
 * 015 and copies its OrgId into the bill's Type.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class BillInformations
    {
        [IdocProperty("QUALF")]
        public string Qualifier { get; set; }

        [IdocProperty("ORGID")]
        public string OrgId { get; set; }
    }
}
