using System;
using System.Collections.Generic;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Users;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Users
{
    /// <summary>
    /// Manages user notices (indications) such as messages and update hints.
    /// </summary>
    public interface IUserIndicationService
    {
        /// <summary>
        /// A null filter loads every pending indication.
        /// </summary>
        Task<IEnumerable<Indication>> LoadPendingIndications(Expression<Func<Indication, bool>> func = null);

        /// <summary>
        /// Saves an indication
        /// </summary>
        /// <param name="indication">Indication to save</param>
        Task SaveIndication(Indication indication);

        /// <summary>
        ///     Updates an indication and check if it's completed
        /// </summary>
        Task UpdateIndication(IndicationFlavor flavor, string objectReference, bool completed, string title = null, string userMessage = null, User user=null);

        /// <summary>
        ///     Removes all indications who are for the flavor
        /// </summary>
        Task RemoveAllIndicationsOfFlavor(IndicationFlavor flavor);

        /// <summary>
        /// Fetches all messages and stores them as indications.
        /// </summary>
        Task GetAllMessages();

        /// <summary>
        /// Marks a single indication as read.
        /// </summary>
        Task MarkAsOpened(Indication indication);

        /// <summary>
        /// Marks all indications of one flavor as read at once.
        /// </summary>
        Task MarkAllIndicationsOfFlavorAsOpened(IndicationFlavor flavor);

        /// <summary>
        ///     Handles the indication from a remove event
        /// </summary>
        /// <param name="item">Item to handle</param>
        void SetItemRemoved(Indication item);

        /// <summary>
        /// Creates or replaces the update notice; due is when it applies, a null end means no end
        /// date.
        /// </summary>
        Task InsertOrUpdateVersionUpdateIndication(string version, DateTime due, DateTime? end);

        /// <summary>
        /// True if an update indication is present.
        /// </summary>
        Task<bool> CheckUpdateVersionIndication();

        /// <summary>
        /// Version text held by the update indication.
        /// </summary>
        Task<string> GetLastUpdateVersionInfo();

        /// <summary>
        ///     Removes the update indication
        /// </summary>
        Task RemoveUpdateIndication();

        /// <summary>
        ///     Clears all indications (deletes it)
        /// </summary>
        void ClearIndications();
    }
}
