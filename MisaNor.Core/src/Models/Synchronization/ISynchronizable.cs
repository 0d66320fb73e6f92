namespace MisaNor.Core.Models.Synchronization
{
    /// <summary>
    /// Interface for files that support Synchronization
    /// </summary>
    public interface ISynchronizable
    { /// <summary>
      /// Gets or sets the document number.
      /// </summary>
      /// <value>
      /// The document number.
      /// </value>
        string DocNum { get; set; }

        /// <summary>
        /// Gets or sets the cursor value.
        /// </summary>
        /// <value>
        /// The cursor.
        /// </value>
        string Cursor { get; set; }

        /// <summary>
        /// Gets or sets the synchronization status.
        /// </summary>
        /// <value>
        /// The sync status.
        /// </value>
        SynchronizationStatus SyncStatus { get; set; }

        /// <summary>
        /// Gets or sets the sync error.
        /// </summary>
        /// <value>
        /// The sync error.
        /// </value>
        string SyncError { get; set; }
    }
}
