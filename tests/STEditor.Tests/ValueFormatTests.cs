/*
 * Checks that simulation values round-trip between their unsigned integer form and their text
 * form, and what each validator says about good and bad input. The time converter works in
 * milliseconds and the date-time converter in seconds from 2000-01-01. The real converter is
 * checked under a culture that writes decimals with a comma. Every validator case goes through
 * AssertValidation, where an empty expected message means success.
 */
using System.Globalization;
using Jalmenex.STEditor.Infrastructure.Adapters.Converters;
using Jalmenex.STEditor.Infrastructure.Adapters.Validation;
using Xunit;

namespace Jalmenex.STEditor.Tests;

/// <summary>How simulation values are shown and read, and what a wrongly typed value is told.</summary>
public class ValueFormatTests
{
    private const string TimeFormat = "The value must be in the format T#0d0h0m0s0ms.";
    private const string DateTimeFormat = "The value must be in the format DT#2000-01-01-0:00:00.";
    private const string UdintRange = "The value must be in the range from 0 to 4294967295.";

    [Theory]
    [InlineData(0u, "T#0ms")]
    [InlineData(3723000u, "T#1h2m3s")]
    [InlineData(90061005u, "T#1d1h1m1s5ms")]
    public void TimeConverter_ShowsAndReadsTimeLiterals(uint milliseconds, string text)
    {
        var converter = new TimeValueConverter();
        Assert.Equal(text, converter.ConvertToString(milliseconds));
        // Reading the lowercased text shows that the prefix and unit letters are read in any case.
        Assert.Equal(milliseconds, converter.ConvertFromStringToUint(text.ToLowerInvariant()));
    }

    [Theory]
    [InlineData(90061u, "DT#2000-01-02-1:01:01")]
    [InlineData(5097600u, "DT#2000-02-29-0:00:00")]
    [InlineData(31622400u, "DT#2001-01-01-0:00:00")]
    [InlineData(uint.MaxValue, "DT#2136-02-07-6:28:15")]
    public void DateTimeConverter_ShowsAndReadsSecondsSince2000(uint seconds, string text)
    {
        var converter = new DateTimeValueConverter();
        Assert.Equal(text, converter.ConvertToString(seconds));
        Assert.Equal(seconds, converter.ConvertFromStringToUint(text));
    }

    [Theory]
    [InlineData(1.5f, "1.5")]
    [InlineData(1e10f, "1E+10")]
    public void RealConverter_ShowsAPointWhateverTheCulture(float value, string text)
    {
        var culture = CultureInfo.CurrentCulture;
        // German culture writes "1,5", so the expected "1.5" shows that the converter ignores the
        // current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(text, new RealValueConverter().ConvertToString(value));
        }
        finally
        {
            // The culture is restored in finally so that later tests are not affected.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData("T#1d2h3m4s5ms", "")]
    [InlineData("t#90m", "")]
    [InlineData("T#1x", TimeFormat)]
    [InlineData("T#50000d", UdintRange)]
    [InlineData("T#99999999999ms", UdintRange)]
    public void TimeValidator_AcceptsTimeLiteralsWithinUdint(string value, string message) =>
        AssertValidation(new TimeValueValidator(), value, message);

    [Theory]
    [InlineData("DT#2012-05-26-15:01:10", "")]
    [InlineData("DT#2000-02-30-0:00:00", "The day must be from 1 to 29 in that month.")]
    [InlineData("DT#2000-1-1-0:00:00", DateTimeFormat)]
    public void DateTimeValidator_AcceptsRealDatesFrom2000(string value, string message) =>
        AssertValidation(new DateTimeValidator(), value, message);

    [Theory]
    [InlineData("-1.5e-3", "")]
    [InlineData("1,5", "")]
    [InlineData("1a", "The value contains incorrect characters: a.")]
    [InlineData("1-5", "The minus sign must come first.")]
    [InlineData("1.2,3", "The value contains more than one decimal separator.")]
    [InlineData("1e39", "The value must be in the range from -3.4028235E+38 to 3.4028235E+38.")]
    public void RealValidator_AcceptsFloatsWithOneSeparator(string value, string message) =>
        AssertValidation(new RealValueValidator(), value, message);

    [Theory]
    [InlineData("4294967295", "")]
    [InlineData("-1", "The value contains incorrect characters: -.")]
    [InlineData("4294967296", UdintRange)]
    [InlineData("", UdintRange)]
    public void UdintValidator_AcceptsDigitsWithinUdint(string value, string message) =>
        AssertValidation(new UdintValueValidator(), value, message);

    /// <summary>An empty message means the value is valid.</summary>
    private static void AssertValidation(IValueValidator validator, string value, string message)
    {
        var result = validator.Validate(value);
        // Comparing a tuple makes one failure show both the flag and the message.
        Assert.Equal((message.Length == 0, message), (result.IsSuccessful, result.Message));
    }
}
