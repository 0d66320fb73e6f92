namespace MisaNor.Core.Models.Users
{
    /// <summary>
    /// Enum to specify the flavor of an <see cref="Indication"/>
    /// </summary>
    public enum IndicationFlavor
    {
        /// <summary>
        /// Update is -1, outside the 0-based range used by the other flavors.
        /// </summary>
        Update = -1,
        Appointment = 0,
        OpenOrder = 1,
        MissingTourAllocation = 2,
        MissingCustomerState = 3,
        HasToDecideHolidayRequest = 4,
        PendingHolidayRequest = 5,
        DecidedHolidayRequest = 6,
        OpenSeminarOrder = 7
    }
}
