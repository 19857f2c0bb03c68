namespace dorbenor.tools.Workers.ZamianaStref
{
    /// <summary>
    /// Polish day names with a separate value for a weekday holiday.
    /// </summary>
    public enum DayOfWeek
    {
        Poniedziałek,
        Wtorek,
        Środa,
        Czwartek,
        Piątek,
        Sobota,
        Niedziela,
        Święto
    }
}
