/*
 * Checks that StringToTime reads "HH:mm", a bare hour, a single-digit minute and empty text
 * (zero), and that non-time text throws exactly Exception, since Assert.Throws rejects subclasses.
 */
using dorbenor.tools.Workers;
using Soneta.Types;
using Xunit;

namespace dorbenor.Tests;

public class DzienImportTests
{
    [Theory]
    [InlineData("07:30", 7, 30)]
    [InlineData("8", 8, 0)]
    [InlineData("", 0, 0)]
    [InlineData("7:5", 7, 5)]
    public void StringToTime_reads_the_sheet_forms(string text, int hours, int minutes) =>
        Assert.Equal(new Time(hours, minutes), DzienImport.StringToTime(text));

    [Fact]
    public void StringToTime_refuses_long_text_that_is_no_time() =>
        Assert.Throws<Exception>(() => DzienImport.StringToTime("ósma rano"));
}
