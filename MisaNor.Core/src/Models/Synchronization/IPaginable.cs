using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Synchronization
{
    /// <summary>
    /// Interface for files that support Synchronization
    /// </summary>
    public interface IPaginable
    {
        /// <summary>
        /// information from server
        /// </summary>
        [Ignore]
        [JsonProperty("total_number")]
        int TotalNumber { get; set; }

        /// <summary>
        /// information from server for next page of documents
        /// </summary>
        [Ignore]
        [JsonProperty("next_page")]
        string NextPage { get; set; }

        /// <summary>
        /// information from server for previous page of documents
        /// </summary>
        [Ignore]
        [JsonProperty("previous_page")]
        string PrevPage { get; set; }

        /// <summary>
        /// information from server for the page number
        /// </summary>
        [Ignore]
        [JsonProperty("page_number")]
        int? PageNumber { get; set; }

        /// <summary>
        /// information if exist how many pages exist in database
        /// </summary>
        [Ignore]
        [JsonProperty("num_pages")]
        int? NumPages { get; set; }

        /// <summary>
        /// information if exist how many items found
        /// </summary>
        [Ignore]
        [JsonProperty("result_count")]
        int? ResultCount { get; set; }

        /// <summary>
        /// information if exist how many items found per page
        /// </summary>
        [Ignore]
        [JsonProperty("page_count")]
        int? PageCount { get; set; }

        /// <summary>
        /// information if exist about total pages
        /// </summary>
        [Ignore]
        [JsonProperty("total_pages")]
        int? TotalPages { get; set; }

        /// <summary>
        /// information if exist how many pages were returned
        /// </summary>
        [Ignore]
        [JsonProperty("result_pages")]
        int? ResultPages { get; set; }

    }
}
