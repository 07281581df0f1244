/*
 * A short tour of BrideMex.Common: each line calls the library and prints what it returns.
 */
using BrideMex.Common.Extensions;
using BrideMex.Common.Util;

int[] numbers = [1, 2, 3, 4, 5, 6, 7];
foreach (var batch in numbers.Batch(3))
{
    Console.WriteLine($"Batch: [{string.Join(", ", batch)}]");
}

var token = CryptoRandom.RandomAlphaNumStr(12);
Console.WriteLine($"CryptoRandom.RandomAlphaNumStr(12): {token} ({token.Length} chars)");

var bytes = new byte[] { 0xFB, 0xFF, 0x00 };
Console.WriteLine($"Base64UrlEncoder.Encode: {Base64UrlEncoder.Encode(bytes)}");

var parsed = DateTimeStringParser.ParseDateTime("2022-08-19T06:45:15.0000000+02:00");
Console.WriteLine($"DateTimeStringParser.ParseDateTime: {parsed:O} ({parsed?.Kind})");

Console.WriteLine($"EmailUtils.IsEmail(\"me@example.com\"): {"me@example.com".IsEmail()}");

var name = FileNameUtil.TruncateAndReplaceInvalidChars("reports/quarterly-financial-report.pdf", 24);
Console.WriteLine($"FileNameUtil.TruncateAndReplaceInvalidChars: {name}");
