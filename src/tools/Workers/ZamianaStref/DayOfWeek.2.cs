namespace dorbenor.tools.Workers.ZamianaStref;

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
