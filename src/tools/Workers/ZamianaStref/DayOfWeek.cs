/*
 * Day kinds numbered from 1, with holidays as a separate kind.
 */
namespace dorbenor.tools.Workers.ZamianaStref
{
    public enum DayOfWeek
    {
        Sobota = 1,
        Niedziela,
        Święto,
        Poniedziałek,
        Wtorek,
        Środa,
        Czwartek,
        Piątek
    }
}
