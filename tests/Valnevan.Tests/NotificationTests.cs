/*
 * Checks that JsonString picks notifications by program version and creation date and sorts them
 * into critical and standard sections. It also reports, through the ref flag, whether any critical
 * notification was shown.
 */
using System;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class NotificationTests
    {
        private const string JSON = "[" +
            "{\"severity\": \"info\", \"body\": \"Old news\", \"created\": \"2026-01-05T10:00:00\", \"target_ver_min\": \"4.0.0\", \"target_ver_max\": \"4.9.9\"}," +
            "{\"severity\": \"info\", \"body\": \"New data files\", \"created\": \"2026-09-01T08:30:00\", \"target_ver_min\": \"4.0.0\", \"target_ver_max\": \"4.9.9\"}," +
            "{\"severity\": \"error\", \"body\": \"Older program only\", \"created\": \"2026-09-02T08:30:00\", \"target_ver_min\": \"3.0.0\", \"target_ver_max\": \"3.9.9\"}]";

        [Fact]
        public void OnlyThisVersionsEntriesSinceTheClearedDateAreShown()
        {
            // With 40000, only the two entries targeting 4.0.0 to 4.9.9 apply, and the January one
            // is older than the 1 June cleared date, so it is left out.
            JsonString notifications = new JsonString(JSON, 40000, 250);      // as MainWindow makes it
            bool critical = true;
            Assert.Equal("CRITICAL NOTIFICATIONS: None found\n\nSTANDARD NOTIFICATIONS\n\n  > 2026-09-01: New data files\n",
                notifications.GetNotificationsString(new DateTime(2026, 6, 1), ref critical));
            Assert.False(critical);

            // Nothing is newer than 1 October, so both sections say none found.
            Assert.Equal("CRITICAL NOTIFICATIONS: None found\n\nSTANDARD NOTIFICATIONS: None found\n",
                notifications.GetNotificationsString(new DateTime(2026, 10, 1), ref critical));

            critical = false;
            // With 30500, only the 3.x entry applies; its error severity lists it as critical and
            // sets the flag.
            Assert.StartsWith("CRITICAL NOTIFICATIONS (Most recent at the top)\n\n  > 2026-09-02: Older program only\n\n",
                new JsonString(JSON, 30500, 250).GetNotificationsString(new DateTime(2026, 6, 1), ref critical));
            Assert.True(critical);
        }
    }
}
