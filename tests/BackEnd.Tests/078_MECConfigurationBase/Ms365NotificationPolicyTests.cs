using System;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.MECConfigurationBase
{
    public class Ms365NotificationPolicyTests
    {
        private static readonly DateTime End = new DateTime(2027, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        private static Ms365GraphSettings Settings()
        {
            return new Ms365GraphSettings { TenantId = "t", ClientId = "c", ClientSecret = "s", ClientSecretEndDateUtc = End };
        }

        [Fact]
        public void SecretExpiry_WarnsThirtyDaysBeforeThenAtExpiry_OncePerEndDate()
        {
            var state = new Ms365GraphSyncState();

            Assert.Equal(Ms365SecretExpiryNotice.None, Ms365NotificationPolicy.GetDueSecretExpiryNotice(Settings(), state, End.AddDays(-31)));
            Assert.Equal(Ms365SecretExpiryNotice.Expiring, Ms365NotificationPolicy.GetDueSecretExpiryNotice(Settings(), state, End.AddDays(-30)));

            state.SecretExpiringNotifiedForEndDateUtc = End;
            Assert.Equal(Ms365SecretExpiryNotice.None, Ms365NotificationPolicy.GetDueSecretExpiryNotice(Settings(), state, End.AddDays(-1)));
            Assert.Equal(Ms365SecretExpiryNotice.Expired, Ms365NotificationPolicy.GetDueSecretExpiryNotice(Settings(), state, End));

            state.SecretExpiredNotifiedForEndDateUtc = End;
            Assert.Equal(Ms365SecretExpiryNotice.None, Ms365NotificationPolicy.GetDueSecretExpiryNotice(Settings(), state, End.AddDays(5)));
        }

        [Fact]
        public void SecretExpiry_NothingWithoutCredentials()
        {
            var settings = Settings();
            settings.ClientSecret = " ";
            Assert.Equal(Ms365SecretExpiryNotice.None,
                Ms365NotificationPolicy.GetDueSecretExpiryNotice(settings, new Ms365GraphSyncState(), End.AddDays(1)));
        }

        [Fact]
        public void SyncError_SameCodeRemindsAfter23AndAHalfHours_NewCodeAtOnce()
        {
            var sent = new DateTime(2027, 1, 10, 8, 0, 0, DateTimeKind.Utc);
            var state = new Ms365GraphSyncState
            {
                LastErrorCode = Ms365GraphSyncErrorCodes.AuthFailed,
                LastNotifiedErrorCode = Ms365GraphSyncErrorCodes.AuthFailed,
                LastErrorNotificationUtc = sent
            };

            Assert.False(Ms365NotificationPolicy.IsSyncErrorNotificationDue(state, sent.AddMinutes(1409)));
            Assert.True(Ms365NotificationPolicy.IsSyncErrorNotificationDue(state, sent.AddMinutes(1410)));

            state.LastErrorCode = Ms365GraphSyncErrorCodes.InsufficientPermissions;
            Assert.True(Ms365NotificationPolicy.IsSyncErrorNotificationDue(state, sent.AddMinutes(1)));

            state.LastErrorCode = Ms365GraphSyncErrorCodes.Error;
            Assert.False(Ms365NotificationPolicy.IsSyncErrorNotificationDue(state, sent.AddDays(3)));
        }

        [Theory]
        [InlineData("2027-03-01", "2027-03-01T00:00:00")]
        [InlineData(" 2027-03-01 14:30:59 UTC ", "2027-03-01T14:30:00")]
        [InlineData("2027-03-01T14:30:00Z", "2027-03-01T14:30:00")]
        public void TryParseSecretEndDate_TakesTheEnteredFormatsAsUtc(string input, string expected)
        {
            DateTime? parsed;
            Assert.True(Ms365NotificationPolicy.TryParseSecretEndDate(input, out parsed));
            Assert.Equal(DateTime.Parse(expected), parsed.Value);
            Assert.Equal(DateTimeKind.Utc, parsed.Value.Kind);
        }

        [Fact]
        public void TryParseSecretEndDate_EmptyClearsOtherFormatsFail()
        {
            DateTime? parsed;
            Assert.True(Ms365NotificationPolicy.TryParseSecretEndDate("  ", out parsed));
            Assert.Null(parsed);
            Assert.False(Ms365NotificationPolicy.TryParseSecretEndDate("01/03/2027", out parsed));
        }

        [Fact]
        public void GraphSync_StaleWhenNeverOrOlderThanThirtyDays()
        {
            var now = new DateTime(2027, 2, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.True(Ms365NotificationPolicy.IsGraphSyncStale(null, now));
            Assert.False(Ms365NotificationPolicy.IsGraphSyncStale(now.AddDays(-30), now));
            Assert.True(Ms365NotificationPolicy.IsGraphSyncStale(now.AddDays(-30).AddSeconds(-1), now));
        }
    }
}
