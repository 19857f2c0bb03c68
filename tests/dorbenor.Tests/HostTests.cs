/*
 * Checks that Main splits its arguments at each "+" into separate commands, reports the unknown
 * middle action as an error while still running the others, and prints the list's changed columns.
 */
using Xunit;

namespace dorbenor.Tests;

/// <summary>The start command of the example host.</summary>
public class HostTests
{
    [Fact]
    public void Program_runs_the_commands_between_pluses_then_prints_what_changed()
    {
        using var demo = new Demo();

        EnovaHost.Program.Main(["strefa", "001", "2024-03-05", "NDO", "16:00", "2:00", "NDOCzas=2:00", "+", "Brak akcji", "+", "bufor", "L/2024/03"]);

        Assert.Contains("Błąd: Nieznana akcja: Brak akcji", demo.Output);
        Assert.Contains("  dzień pracy 2024-03-05: NDO 16:00 2:00 NDOCzas=2:00", demo.Output);
        Assert.Contains("L/2024/03: Zatwierdzona= ZatwierdzonaPrzez= Zweryfikowana= ZweryfikowanaPrzez=", demo.Output);
    }
}
