using System;
using Xunit;
using Rule = System.TimeZoneInfo.AdjustmentRule;
using Transition = System.TimeZoneInfo.TransitionTime;

namespace EVVETIA.GEN.Tools.Tests
{
    /// <summary>
    /// Zones made with CreateCustomTimeZone. Mono's GetAdjustmentRules turns every rule into fixed
    /// dates from its DateStart to its DateEnd, so the rules here are fixed-date rules that span
    /// exactly their daylight period, which reads the same on Windows.
    /// </summary>
    public class TimeZoneTests
    {
        static Rule Period(DateTime start, DateTime end)
        {
            return Rule.CreateAdjustmentRule(start, end, TimeSpan.FromHours(1),
                Transition.CreateFixedDateRule(new DateTime(1, 1, 1), start.Month, start.Day),
                Transition.CreateFixedDateRule(new DateTime(1, 1, 1), end.Month, end.Day));
        }

        static TimeZoneInfo Zone(double hours, params Rule[] rules)
        {
            return TimeZoneInfo.CreateCustomTimeZone("Test " + hours, TimeSpan.FromHours(hours), "Test", "Standard", "Daylight", rules);
        }

        static readonly TimeZoneInfo Eastern = Zone(-5, Period(new DateTime(2024, 4, 1), new DateTime(2024, 10, 15)));

        [Fact]
        public void FixedDateRuleGivesTheYearsTransitions()
        {
            CSymelorTimeZoneInfo tz = new CSymelorTimeZoneInfo(Eastern, 2024);
            Assert.True(tz.SupportsDaylightSavingTimeForYearLoaded);
            Assert.Equal(new DateTime(2024, 4, 1), tz.TransitionStartDateTime);
            Assert.Equal(new DateTime(2024, 10, 15), tz.TransitionEndtDateTime);
            Assert.Equal(TimeSpan.FromHours(1), tz.DaylightDelta);
            Assert.Equal(1, tz.NumberOfAdjustmentRules);
            Assert.Equal(-18000, tz.UTCOffsetSeconds);
            Assert.Equal(Eastern.Id, tz.TZID);

            // No rule covers 2030.
            tz = new CSymelorTimeZoneInfo(Eastern, 2030);
            Assert.True(tz.SupportsDaylightSavingTime);
            Assert.False(tz.SupportsDaylightSavingTimeForYearLoaded);
        }

        [Fact]
        public void SouthernZoneTakesItsEndFromTheNextYearsRule()
        {
            TimeZoneInfo southern = Zone(-3,
                Period(new DateTime(2023, 10, 1), new DateTime(2024, 4, 7)),
                Period(new DateTime(2024, 10, 6), new DateTime(2025, 4, 6)));
            CSymelorTimeZoneInfo tz = new CSymelorTimeZoneInfo(southern, 2024);
            Assert.Equal(2, tz.NumberOfAdjustmentRules);
            Assert.Equal(new DateTime(2024, 10, 1), tz.TransitionStartDateTime);
            Assert.Equal(new DateTime(2025, 4, 6), tz.TransitionEndtDateTime);
        }

        static void Near(DateTime expected, DateTime actual)
        {
            Assert.InRange((actual - expected).TotalSeconds, -5, 5);
        }

        [Fact]
        public void ZoneWithoutDaylightTime()
        {
            CSymelorTimeZoneInfo tz = new CSymelorTimeZoneInfo(Zone(3), 0);
            Assert.False(tz.SupportsDaylightSavingTime);
            Assert.False(tz.SupportsDaylightSavingTimeForYearLoaded);
            Assert.Equal(DateTime.Now.Year, tz.YearLoaded);
            Assert.Equal(10800, tz.UTCOffsetSeconds);
            Assert.Equal(0, tz.DSTOffsetSeconds);
            Near(DateTime.UtcNow, tz.CalculateUTCNow());
            Near(DateTime.UtcNow.AddHours(3), tz.GetCurrentTimezoneDateTime());
            Near(DateTime.UtcNow.AddHours(3), tz.GetCurrentTimezoneUTCDateTime());
        }

        [Fact]
        public void DaylightTimeInForceAddsItsDelta()
        {
            // Daylight time from two days ago to two days ahead, so it is in force now, and a
            // rule for the next year, where a period that spans the new year takes its end.
            DateTime today = DateTime.UtcNow.Date;
            TimeZoneInfo now = Zone(-5, Period(today.AddDays(-2), today.AddDays(2)), Period(today.AddDays(370), today.AddDays(375)));
            CSymelorTimeZoneInfo tz = new CSymelorTimeZoneInfo(now, 0);
            Assert.Equal(3600, tz.DSTOffsetSeconds);
            Near(DateTime.UtcNow, tz.CalculateUTCNow());
            Near(DateTime.UtcNow.AddHours(-4), tz.GetCurrentTimezoneDateTime());
        }

        [Fact]
        public void DaylightTimeIsTestedAtTheZonesOwnTime()
        {
            // In a +12:00 zone, daylight time begins 6 hours after the zone's time now, so it is
            // not in force yet; tested at UTC instead of the zone's time, it would be.
            DateTime today = DateTime.UtcNow.Date;
            DateTime start = DateTime.UtcNow.AddHours(12).AddHours(6);
            DateTime end = start.AddDays(100);
            Rule rule = Rule.CreateAdjustmentRule(today.AddDays(-400), today.AddDays(400), TimeSpan.FromHours(1),
                Transition.CreateFixedDateRule(new DateTime(1, 1, 1, start.Hour, start.Minute, 0), start.Month, start.Day),
                Transition.CreateFixedDateRule(new DateTime(1, 1, 1), end.Month, end.Day));
            CSymelorTimeZoneInfo tz = new CSymelorTimeZoneInfo(Zone(12, rule), 0);
            Assert.Equal(0, tz.DSTOffsetSeconds);
            Near(DateTime.UtcNow.AddHours(12), tz.GetCurrentTimezoneDateTime());
        }

        [Fact]
        public void SecondsSinceTheEpoch()
        {
            CSymelorTimeZoneInfo tz = new CSymelorTimeZoneInfo(Eastern, 2024);
            DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.Equal(epoch, tz.EpochDateTimeReference);
            Assert.InRange(tz.UTCSeconds, (DateTime.UtcNow - epoch).TotalSeconds - 5, (DateTime.UtcNow - epoch).TotalSeconds + 5);
            Assert.Equal(new DateTime(2000, 1, 2), tz.GetUTCDateTime(86400));
            Assert.Equal(new DateTime(2000, 1, 2), tz.GetUTCDateTimeSince(86400));
            Assert.Equal(new DateTime(1999, 12, 31, 19, 0, 0), tz.GetLocalDateTime(0));
            Assert.Equal(new DateTime(1999, 12, 31, 19, 0, 0), tz.GetLocalDateTimeSince(0));

            // The other constructor's epoch is midnight UTC of the date given.
            tz = new CSymelorTimeZoneInfo(new DateTime(2020, 5, 6, 13, 45, 0), Eastern, 2024);
            Assert.Equal(new DateTime(2020, 5, 6, 0, 0, 0, DateTimeKind.Utc), tz.EpochDateTimeReference);
            Assert.Equal(DateTimeKind.Utc, tz.EpochDateTimeReference.Kind);
            Assert.Equal(new DateTime(2020, 5, 6, 1, 0, 0), tz.GetUTCDateTime(3600));
        }
    }
}
