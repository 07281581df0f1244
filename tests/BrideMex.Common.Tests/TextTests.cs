/*
 * Tests of the text helpers: Base64UrlEncoder, CryptoRandom, DateTimeStringParser and EmailUtils.
 */
using BrideMex.Common.Util;
using Microsoft.Extensions.Primitives;

namespace BrideMex.Common.Tests;

public class TextTests
{
    [Fact]
    public void Base64Url_RoundTripsWithUrlSafeCharactersAndNoPadding()
    {
        byte[] bytes = [0xFB, 0xFF, 0x00, 0x10];

        var text = Base64UrlEncoder.Encode(bytes);

        Assert.Equal("-_8AEA", text);
        Assert.Equal(bytes, Base64UrlEncoder.DecodeBytes(text));
        Assert.Equal("_w", Base64UrlEncoder.Encode(bytes, 1, 1));
        Assert.Equal([0xFF], Base64UrlEncoder.DecodeBytes("_w"));
        Assert.Empty(Base64UrlEncoder.DecodeBytes(""));
    }

    [Fact]
    public void Base64Url_RejectsBadInput()
    {
        Assert.Throws<FormatException>(() => Base64UrlEncoder.DecodeBytes("abcde"));
        Assert.Throws<ArgumentNullException>(() => Base64UrlEncoder.DecodeBytes(null!));
        Assert.Throws<ArgumentNullException>(() => Base64UrlEncoder.Encode(null!));
        Assert.Throws<ArgumentOutOfRangeException>(() => Base64UrlEncoder.Encode([1, 2], 1, 2));
    }

    [Theory]
    [InlineData("hex", 8, "^[0-9a-f]{16}$", 16)]
    [InlineData("num", 10, "^[0-9]{10}$", 10)]
    [InlineData("lower", 12, "^[0-9a-z]{12}$", 36)]
    [InlineData("alnum", 12, "^[0-9A-Za-z]{12}$", 62)]
    [InlineData("base64", 16, "^[0-9A-Za-z_-]{22}$", 64)]
    public void CryptoRandom_UsesTheWholeAlphabetAtTheAskedLength(string kind, int length, string pattern, int alphabet)
    {
        Func<int, string> make = kind switch
        {
            "hex" => CryptoRandom.RandomHex,
            "num" => CryptoRandom.RandomNumStr,
            "lower" => CryptoRandom.RandomAlphaNumLowerCaseStr,
            "alnum" => CryptoRandom.RandomAlphaNumStr,
            _ => CryptoRandom.RandomBase64UrlEncode,
        };

        Assert.Matches(pattern, make(length));
        Assert.Equal(alphabet, make(6000).Distinct().Count());
        Assert.NotEqual(make(length), make(length));
        Assert.Equal("", make(0));
        Assert.Equal("", make(-1));
    }

    [Theory]
    [InlineData("2022-08-19T06:45:15", DateTimeParseResult.DateTime, "2022-08-19T06:45:15.0000000")]
    [InlineData("2022-08-19T06:45:15z", DateTimeParseResult.DateTime, "2022-08-19T06:45:15.0000000Z")]
    [InlineData("2022-08-19T06:45:15.1234567", DateTimeParseResult.DateTime, "2022-08-19T06:45:15.1234567")]
    [InlineData("2022-08-19T06:45:15.0500000Z", DateTimeParseResult.DateTime, "2022-08-19T06:45:15.0500000Z")]
    [InlineData("2022-08-19T06:45:15.0000001+02:00", DateTimeParseResult.DateTimeOffset, "2022-08-19T04:45:15.0000001Z")]
    [InlineData("2022-08-19T23:45:15.0000000-05:30", DateTimeParseResult.DateTimeOffset, "2022-08-20T05:15:15.0000000Z")]
    public void DateTimeStringParser_ReadsEachLayout(string value, DateTimeParseResult kind, string roundTrip)
    {
        Assert.Equal(kind, DateTimeStringParser.TryParseDateTime(value, out _, out _));
        Assert.Equal(roundTrip, DateTimeStringParser.ParseDateTime(value)!.Value.ToString("o"));
    }

    [Theory]
    [InlineData("2022-08-19")]
    [InlineData("2022-08-19 06:45:15")]
    [InlineData("2022-08-19T06:45:1a")]
    [InlineData("2022-08-19T06:45:15X")]
    [InlineData("2022-08-19T06:45:15.123Z")]
    [InlineData("2022-08-19T06:45:15,1234567Z")]
    [InlineData("2022-08-19T06:45:15.12345a7")]
    [InlineData("2022-08-19T06:45:15.0000000+02-00")]
    [InlineData("2022-13-19T06:45:15Z")]
    [InlineData("2022-02-30T06:45:15")]
    [InlineData("2022-08-19T06:45:15.0000000+15:00")]
    [InlineData("٢٠٢٢-08-19T06:45:15")]
    public void DateTimeStringParser_RejectsOtherText(string value)
    {
        Assert.Equal(DateTimeParseResult.Failed, DateTimeStringParser.TryParseDateTime(value, out _, out _));
        Assert.Null(DateTimeStringParser.ParseDateTime(value));
    }

    [Theory]
    [InlineData(" first.last@example.com ", true)]
    [InlineData("", false)]
    [InlineData("@example.com", false)]
    [InlineData("a@", false)]
    [InlineData(".a@example.com", false)]
    [InlineData("a.@example.com", false)]
    [InlineData("a@example..com", false)]
    [InlineData("a b@example.com", false)]
    [InlineData("a@b@example.com", false)]
    public void EmailUtils_ChecksBothParts(string value, bool valid)
    {
        Assert.Equal(valid, value.IsEmail());
        Assert.Equal(valid, new StringSegment("x" + value + "x", 1, value.Length).IsEmail());
        Assert.Equal(valid, value.ExtractEmailDomain(out _));
    }

    [Fact]
    public void EmailUtils_ExtractsTheDomain()
    {
        Assert.True(" me@Example.org ".ExtractEmailDomain(out var domain));
        Assert.Equal("Example.org", domain.ToString());
    }
}
