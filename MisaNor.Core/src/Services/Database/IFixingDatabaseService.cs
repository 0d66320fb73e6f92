/*
 * Declares one call that loads data for a numeric schema into a dictionary keyed by object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;

namespace MisaNor.Core.Services.Database
{
    public interface IFixingDatabaseService
    {
        Task<IDictionary<object, object>> LoadDataForSchema(int schema);
    }
}
