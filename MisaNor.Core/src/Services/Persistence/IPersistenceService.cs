/*
 * Declares a store of untyped objects addressed by key. GetData returns object, so callers must
 * cast the result. Entries can be cleared by key or by a key substring.
 */
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Wrapper.Orders.Detail;

namespace MisaNor.Core.Services.Persistence
{
    public interface IPersistenceService
    {
        void PersistData(string key, object data);

        object GetData(string key);

        void ClearData(string key = null);

        void ClearDataContainingKey(string subKey);
    }
}
