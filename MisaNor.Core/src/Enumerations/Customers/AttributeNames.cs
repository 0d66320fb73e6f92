namespace MisaNor.Core.Enumerations.Customers
{
    /// <summary>
    /// Ids of the customer attribute names (CustomerAttributeName, seeded by the
    /// InitializationService) that code looks for by meaning.
    /// </summary>
    public enum AttributeNames
    {
        /// <summary>
        /// "Newsletter" (katr8): the information duty; values "04" and "05" ask for a placeholder
        /// e-mail address.
        /// </summary>
        INFOPFLICHT = 6,

        /// <summary>
        /// "Kundenstatus" (katr10).
        /// </summary>
        STATUS = 7
    }
}
