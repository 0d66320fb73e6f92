namespace MisaNor.Core.Models.Synchronization
{
    /// <summary>
    /// Enumeration of possible synchronization status
    /// </summary>
    public enum SynchronizationStatus
    {
        /// <summary>
        /// Ok is the default. Inserted, Updated and Pending refer to changes on the server; the two
        /// Delete values refer to changes from the server.
        /// </summary>
        Ok,
        /// <summary>
        /// On server
        /// </summary>
        Inserted,
        /// <summary>
        /// On server
        /// </summary>
        Updated,

        /// <summary>
        /// From server
        /// </summary>
        DeleteAfterOk,

        /// <summary>
        /// From server
        /// </summary>
        DeleteAfterUpdate,
        /// <summary>
        /// On server
        /// </summary>
        Pending
    }
}
