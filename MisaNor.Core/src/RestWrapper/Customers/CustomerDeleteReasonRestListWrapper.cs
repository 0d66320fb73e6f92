using System;
using System.Collections.Generic;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Extensions;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;

namespace MisaNor.Core.RestWrapper.Customers
{
	/// <summary>
	/// Wrapper Klasse für <see cref="CustomerDeleteReason"/> Datensätze welches für eine Listen Rest-Response genutzt wird
	/// </summary>
	[Name("Kundenlösch-Begründungen")]
    [Endpoint(HttpMethod.Get, "customerdeletereasons")]
    [Endpoint(HttpMethod.Post, "customerdeletereasons")]
    [Endpoint(HttpMethod.Put, "customerdeletereasons")]
    public class CustomerDeleteReasonRestListWrapper : BaseRestWrapper<CustomerDeleteReason>
    {
	    /// <summary>
	    /// Liste mit den <see cref="CustomerDeleteReason"/> Datensätzen
	    /// </summary>
	    [JsonProperty("customer_delete_reasons")]
        public List<CustomerDeleteReason> Reasons { get; set; }

		/// <summary>
        /// Diese Methode migriert alle Nutzdaten aus die Datenbank bzw. speichert/aktualisiert diese
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
			Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
			var success = true;

			// A null list counts as success: nothing is written, no transaction is opened and no
			// time is logged.
			if (Reasons == null) return success;

		    var totalWatch = Stopwatch.StartNew();

		    // All reasons are stored or updated inside one transaction, so they are committed
		    // together as one step.
		    await connection.BeginTransaction();

		    // An empty list still opens and commits a transaction.
		    try
		    {
			    await connection.UpdateItems(Reasons);

			    await connection.Commit();
		    }
		    catch
		    {
			    await connection.Rollback();
			    throw;
		    }

		    // The measured time covers only the transaction, from its start through the commit.
		    totalWatch.Stop();
		    totalWatch.Log();

		    return success;
		}
    }
}
