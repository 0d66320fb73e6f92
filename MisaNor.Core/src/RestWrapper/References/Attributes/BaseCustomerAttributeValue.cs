/*
 * Abstract customer attribute value; each subclass supplies the value of one attribute through
 * AttributeValue.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Customers;
using SQLite;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    public abstract class BaseCustomerAttributeValue : CustomerAttributeValue
    {
        public abstract string AttributeValue { get; set; }

    }
}
