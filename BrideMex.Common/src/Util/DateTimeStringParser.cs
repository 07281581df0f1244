/*
 * Parses a few fixed-width ISO 8601 timestamp layouts purely by character position, without
 * DateTime.Parse or format strings. The first 19 characters must be yyyy-MM-ddTHH:mm:ss. The total
 * length then picks the suffix: none, 'Z', seven fractional digits, both, or seven fractional
 * digits plus a ±hh:mm offset. TryParseDateTime reports which out value it filled, and
 * ParseDateTime folds both into one DateTime, converting offsets to UTC.
 */
using System;

namespace BrideMex.Common.Util
{
    public static class DateTimeStringParser
    {
        public static DateTime? ParseDateTime(string value)
        {
            var parserResult = TryParseDateTime(value, out var dt, out var dto);
            // An offset result is converted to UTC. For example,
            // "2022-08-19T06:45:15.0000000+02:00" yields 04:45:15 with Kind Utc.
            return parserResult switch
            {
                DateTimeParseResult.DateTime => dt,
                DateTimeParseResult.DateTimeOffset => dto.UtcDateTime,
                _ => null
            };
        }

        public static DateTimeParseResult TryParseDateTime(string value, out DateTime dt, out DateTimeOffset dto)
        {
            dt = default;
            dto = default;

            // Fast path for "2022-08-19T06:45:15Z"
            if (value == null || value.Length < 19)
            {
                return DateTimeParseResult.Failed;
            }

            // The separator checks run before any digit parsing. They require '-' at positions 4
            // and 7, 'T' at 10, and ':' at 13 and 16.
            if (value[4] != '-' || value[7] != '-' || value[10] != 'T' || value[13] != ':' || value[16] != ':')
            {
                return DateTimeParseResult.Failed;
            }

            if (!TryParseNumber4(value, 0, out var year))
            {
                return DateTimeParseResult.Failed;
            }

            if (!TryParseNumber2(value, 5, out var month))
            {
                return DateTimeParseResult.Failed;
            }

            if (!TryParseNumber2(value, 8, out var day))
            {
                return DateTimeParseResult.Failed;
            }

            if (!TryParseNumber2(value, 11, out var hour))
            {
                return DateTimeParseResult.Failed;
            }

            if (!TryParseNumber2(value, 14, out var minute))
            {
                return DateTimeParseResult.Failed;
            }

            if (!TryParseNumber2(value, 17, out var second))
            {
                return DateTimeParseResult.Failed;
            }

            // The digit checks do not bound the values, so a year 0000, month 13, day 30 of
            // February or hour 25 fails here instead of making the constructors below throw.
            if (year < 1 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)
                || hour > 23 || minute > 59 || second > 59)
            {
                return DateTimeParseResult.Failed;
            }

            // Length selects the layout: 19 is plain, 20 adds Z, 27 adds seven fractional digits,
            // 28 adds fraction and Z, and 33 adds fraction and offset. Any other length fails,
            // including three-digit milliseconds such as "2022-08-19T06:45:15.123Z" (24
            // characters).
            switch (value.Length)
            {
                case 19:
                    // Without a suffix, the Kind is Unspecified.
                    dt = new DateTime(year, month, day, hour, minute, second);
                    return DateTimeParseResult.DateTime;
                case 20:
                    // The trailing zone letter is accepted in either case, so "z" works like "Z".
                    if (char.ToLowerInvariant(value[19]) != 'z')
                    {
                        return DateTimeParseResult.Failed;
                    }

                    dt = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
                    return DateTimeParseResult.DateTime;
                case 27:
                    if (value[19] != '.')
                    {
                        return DateTimeParseResult.Failed;
                    }

                    // The seven digits are 100-nanosecond ticks; for example, ".1234567" adds
                    // 1,234,567 ticks, which is 0.1234567 seconds.
                    if (!TryParseNumber(value, 20, 7, out var ticks))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    dt = new DateTime(year, month, day, hour, minute, second).AddTicks(ticks);
                    return DateTimeParseResult.DateTime;
                case 28:
                    if (value[19] != '.' || char.ToLowerInvariant(value[27]) != 'z')
                    {
                        return DateTimeParseResult.Failed;
                    }

                    if (!TryParseNumber(value, 20, 7, out ticks))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    dt = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc).AddTicks(ticks);
                    return DateTimeParseResult.DateTime;
                case 33:
                    if (value[19] != '.' || value[30] != ':' || (value[27] != '+' && value[27] != '-'))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    if (!TryParseNumber(value, 20, 7, out ticks))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    if (!TryParseNumber2(value, 28, out var offsetHour))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    if (!TryParseNumber2(value, 31, out var offsetMinute))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    // Offset hours and minutes are read unsigned, and the sign at position 27
                    // negates the whole span; for example, "-05:30" becomes minus 5 hours 30
                    // minutes.
                    var offset = new TimeSpan(offsetHour, offsetMinute, 0);
                    if (value[27] == '-')
                    {
                        offset = -offset;
                    }

                    // DateTimeOffset rejects offsets beyond ±14 hours by throwing, so they fail here.
                    if (offset.Duration() > TimeSpan.FromHours(14))
                    {
                        return DateTimeParseResult.Failed;
                    }

                    dto = new DateTimeOffset(year, month, day, hour, minute, second, offset).AddTicks(ticks);
                    return DateTimeParseResult.DateTimeOffset;
                default:
                    return DateTimeParseResult.Failed;
            }
        }

        /// <summary>
        /// Accumulates the digits left to right; for example, "0500000" becomes 500000. Seven
        /// digits at most fit easily in an int.
        /// </summary>
        private static bool TryParseNumber(string value, int index, int size, out int val)
        {
            var i = 0;
            for (var n = 0; n < size; n++)
            {
                i *= 10;
                var x = ToDigit(value[index + n]);
                if (!x.HasValue)
                {
                    val = 0;
                    return false;
                }

                i += x.Value;
            }

            val = i;
            return true;
        }

        private static bool TryParseNumber2(string value, int index, out int val)
        {
            val = 0;
            var p1 = ToDigit(value[index]);
            if (!p1.HasValue)
            {
                return false;
            }

            var p2 = ToDigit(value[index + 1]);
            if (!p2.HasValue)
            {
                return false;
            }

            // For example, "08" gives 0 * 10 + 8 = 8.
            val = p1.Value * 10 + p2.Value;
            return true;
        }

        private static bool TryParseNumber4(string value, int index, out int val)
        {
            val = 0;
            var p1 = ToDigit(value[index]);
            if (!p1.HasValue)
            {
                return false;
            }

            var p2 = ToDigit(value[index + 1]);
            if (!p2.HasValue)
            {
                return false;
            }

            var p3 = ToDigit(value[index + 2]);
            if (!p3.HasValue)
            {
                return false;
            }

            var p4 = ToDigit(value[index + 3]);
            if (!p4.HasValue)
            {
                return false;
            }

            // For example, "2022" gives 2000 + 0 + 20 + 2.
            val = p1.Value * 1000 + p2.Value * 100 + p3.Value * 10 + p4.Value;
            return true;
        }

        /// <summary>
        /// Maps only ASCII '0' to '9' to the values 0 to 9. Every other character, including digits
        /// from other scripts, gives null and fails the parse.
        /// </summary>
        private static int? ToDigit(char ch)
        {
            if (ch is >= '0' and <= '9')
            {
                return ch - '0';
            }

            return null;
        }
    }
}
