/*
 * Numbers day kinds from Sobota as 1 up to Piątek as 8, so 0 has no name.
 */
namespace dorbenor.tools.Workers.ZamianaStrefNorlador;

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
