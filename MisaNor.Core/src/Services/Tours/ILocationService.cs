/*
 * Declares async saving of one or many Location records and loading them back, optionally
 * filtered.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Common;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Tours
{
    public interface ILocationService
    {
        Task SaveLocation(Location location);

        Task SaveLocations(List<Location> locations);

        /// <summary>
        /// The filter is an expression tree over Location and defaults to null.
        /// </summary>
        Task<List<Location>> GetAllLocations(Expression<Func<Location, bool>> func = null);
    }
}
