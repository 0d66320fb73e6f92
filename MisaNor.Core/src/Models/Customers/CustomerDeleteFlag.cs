namespace MisaNor.Core.Models.Customers
{
    /// <summary>
    /// The numbers 0, 1 and 2 are explicit, so their stored and transmitted values stay fixed.
    /// </summary>
    public enum CustomerDeleteFlag
    {
        /// <summary>
        /// Für unverändert übertragene Daten
        /// </summary>
        None = 0,

        /// <summary>
        /// Für gelöschte Datensätze
        /// </summary>
        Deleted = 1,

        /// <summary>
        /// Für gelöschte und in eine andere Vertriebsmitarbeiter verschobene Kunden finden Sie im PrimaryKeys-Property den ursprünglich zum Vertriebsmitarbeiter gehörenden Kunden und im SecondKey-Property den aktuell zugeordneten Mitarbeiter. 
        /// </summary>
        Moved = 2,
    }
}
