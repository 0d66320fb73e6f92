/*
 * Declares loading, saving and deleting interested persons, turning one into a Customer, and
 * building display wrappers for a list of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Wrapper.Customers;

namespace MisaNor.Core.Services.Customers
{
    public interface IInterestedPersonService
    {
        /// <summary>
        /// loadAddress defaults to true and showDistrict below defaults to false, so a caller must
        /// switch address loading off and district display on explicitly.
        /// </summary>
        Task<List<InterestedPerson>> GetInterestedPersonsForUser(string userId, bool loadAddress = true);
        Task<InterestedPerson> GetInterestedPersonById(string id);
        Task<string> SaveInterestedPerson(InterestedPerson interestedPerson);
        Task DeleteInterestedPerson(InterestedPerson interestedPerson);
        Task<Customer> ChangeInterestedPersonToCustomer(InterestedPerson interestedPerson);
        Task<string> CreateNewInterestedPersonId();

        Task<List<InterestedPersonWrapper>> GetInterestedPersonWrappers(List<InterestedPerson> persons,
            bool showDistrict = false);
    }
}
