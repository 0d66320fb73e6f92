/*
 * Declares saving, loading and deleting contact persons per customer, looking up contact-person
 * functions by id or by text, and creating partner ids.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Services.Customers
{
    public interface IContactPersonService
    {
        Task<bool> SaveContactPerson(ContactPerson contactPerson);

        Task<List<ContactPerson>> GetContactPersonsForCustomerById(Customer customer,
            CancellationToken cancellationToken = default);

        Task DeleteContactPersons(List<ContactPerson> contactPersonsToDelete);
        /// <summary>
        /// The id is typed int?, so a caller can pass an id that may be missing without checking it
        /// first.
        /// </summary>
        Task<ContactPerson> GetContactPersonById(int? id, CancellationToken cancellationToken = default);
        Task<ContactPersonFunction> GetFunctionForFunctionstring(string function, CancellationToken cancellationToken = default);
        Task<List<ContactPersonFunction>> GetAllContactPersonFunctions(CancellationToken cancellationToken = default);
        Task<string> CreatePartnerId();
    }
}
