namespace QuabeRio.Enums
{
    /// <summary>
    /// Type 3 is the all-day service: booked at 08:00 with no time slot.
    /// </summary>
    public enum EServicos
    {
        HOTEL = 3
    }
}
