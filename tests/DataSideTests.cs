using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DashBoard.Problems;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers.DashBoard;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// The data side: the offline cache and the security dashboard, with the services registered
    /// in SimpleIoc as App() registers them. (The sync itself waits: under Mono CryptoService's
    /// constructor loads WPF, and the app awaits DispatcherHelper.RunAsync, whose
    /// DispatcherOperation has no GetAwaiter in Mono's WindowsBase.)
    /// </summary>
    public class DataSideTests : IDisposable
    {
        private const string Login = "dana@example.org";

        public DataSideTests()
        {
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<ISettings, Settings>();
            SimpleIoc.Default.GetInstance<ISettings>().LoadCommon();
            SimpleIoc.Default.Register<AesEncoder>();
            SimpleIoc.Default.Register<StorageService>();
        }

        public void Dispose()
        {
            SimpleIoc.Default.GetInstance<StorageService>().ClearCache(Login);
            SimpleIoc.Default.Reset();
        }

        private static T Get<T>()
        {
            return SimpleIoc.Default.GetInstance<T>();
        }

        [Fact]
        public void The_offline_cache_gives_back_the_vaults_it_stored_with_their_records_and_tags_in_order()
        {
            var storage = Get<StorageService>();
            var vaults = new[] { "v2", "v1" }.Select(uuid => new RpcVault
            {
                VaultUUID = uuid, RpcName = "name of " + uuid, Name = "plain", RevisionID = ulong.MaxValue - 1, PermissiomMask = 2047,
                AccountVault = new AccountVault { EcryptedKey = "key", PermissonMask = 2047 },
                CurrentVaultTagsList = new ObservableCollection<TagsModelRpc> { new TagsModelRpc { Tag = "work" } },
                VaultRecords = new[] { new VaultRecord { RecordUUID = uuid + "r", VaultUUID = uuid, PayLoad = "sealed", RecordTagsList = new List<TagsModelRpc>() } },
            }).ToArray();

            storage.SaveVaultsForUser(Login, vaults);
            var stored = storage.LoadVaultsForUser(Login);

            Assert.Equal(new[] { "v2", "v1" }, stored.Select(i => i.VaultUUID));
            Assert.Equal("name of v2", stored[0].RpcName);
            Assert.Null(stored[0].Name);
            Assert.Equal(ulong.MaxValue - 1, stored[0].RevisionID);
            Assert.Equal("key", stored[0].AccountVault.EcryptedKey);
            Assert.Equal("work", stored[0].CurrentVaultTagsList.Single().Tag);
            Assert.Equal("sealed", stored[1].VaultRecords.Single().PayLoad);

            storage.ClearCache(Login);
            Assert.Empty(storage.LoadVaultsForUser(Login));
        }

        /// <summary>A record's password entry as SyncService lists it for the dashboard.</summary>
        private static PasswordRecord Password(string uuid, string password, int daysSinceChange = 0, int? frequency = null, int? every = null)
        {
            var changed = DateTime.UtcNow.AddDays(-daysSinceChange);
            return new PasswordRecord(new VaultRecord { RecordUUID = uuid, VaultUUID = "vault" }, password, uuid, new SettingsExpires
            {
                Frequency = frequency, Every = every, Password_expiration_date = changed,
                Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(changed),
            });
        }

        /// <summary>Lists the entries afresh and looks for problems, as GenerateRecordTypes does.</summary>
        private static DashBoardService Dashboard(params PasswordRecord[] passwords)
        {
            var dashBoard = DashBoardService.GetDashBoard();
            dashBoard.Refresh();
            dashBoard.PasswordRecords.AddRange(passwords);
            dashBoard.UpdateAll();
            return dashBoard;
        }

        [Fact]
        public void The_dashboard_finds_a_weak_a_reused_and_an_expiring_password_and_no_problem_in_a_strong_unique_one()
        {
            // Listed as GenerateRecordTypes lists them, one level below it: it needs an open
            // keychain, which Mono can't give (see above).
            var changes = 0;
            var dashBoard = DashBoardService.GetDashBoard();
            dashBoard.AllProblemsCountChanged += () => changes++;

            Dashboard(Password("weak", "123456"), Password("first", "Tr0ub4dor&3-horse-battery!"), Password("second", "Tr0ub4dor&3-horse-battery!"),
                // Changed weekly (every is kept from 0 by SyncService), last changed 6 days ago.
                Password("weekly", "q8#Lm!zR2vX@p9Wk", 6, 2, 0), Password("strong", "correct-H0rse-staple-9!Qz"));

            Assert.Equal(new[] { "weak" }, dashBoard.WeakProblems.Keys);
            Assert.Equal(new[] { "first", "second" }, dashBoard.ReusedProblems.Keys.OrderBy(i => i));
            Assert.Equal("second", dashBoard.ReusedProblems["first"].others.Single().record.RecordUUID);
            Assert.Equal(ExpiringState.Expiring, dashBoard.ExpiringProblems["weekly"]);
            Assert.Equal(new[] { "strong" }, dashBoard.ExcellentRecords);
            Assert.Equal(4, dashBoard.AllProblemsCount);
            Assert.Equal(20, dashBoard.Progress);
            Assert.True(changes > 0);
        }

        [Fact]
        public void A_password_lasts_its_own_period_else_the_one_in_the_settings_and_a_date_is_expiring_a_week_ahead()
        {
            // "every%frequency": every counts from 0, frequency 3 is monthly.
            Get<ISettings>().Set("period", "0%3");
            var dashBoard = DashBoardService.GetDashBoard();
            dashBoard.Refresh();
            dashBoard.PasswordRecords.AddRange(new[] { Password("old", "q8#Lm!zR2vX@p9Wk", 40), Password("fresh", "Zx!7vQp#2mLk9@Wr", 1),
                Password("yearly", "correct-H0rse-staple-9!Qz", 40, 4, 0), Password("never", "Tr0ub4dor&3-horse-battery!", 400, 0, 0) });
            dashBoard.DateRecords.Add(new DateRecord(new VaultRecord { RecordUUID = "card" }, DateTime.UtcNow.AddDays(3)));
            dashBoard.DateRecords.Add(new DateRecord(new VaultRecord { RecordUUID = "passport" }, DateTime.UtcNow.AddDays(-1)));
            dashBoard.UpdateAll();

            Assert.Equal(new Dictionary<string, ExpiringState> { ["old"] = ExpiringState.Expired, ["card"] = ExpiringState.Expiring,
                ["passport"] = ExpiringState.Expired }, dashBoard.ExpiringProblems);
            Get<ISettings>().Set("period", "");
        }

        [Fact]
        public void A_password_listed_twice_for_one_record_is_not_reused_and_reuse_ends_with_the_other_record_and_follows_a_move()
        {
            var dashBoard = Dashboard(Password("note", "Tr0ub4dor&3-horse-battery!"), Password("note", "Tr0ub4dor&3-horse-battery!"),
                Password("first", "q8#Lm!zR2vX@p9Wk"), Password("second", "q8#Lm!zR2vX@p9Wk"));
            Assert.Equal(new[] { "first", "second" }, dashBoard.ReusedProblems.Keys.OrderBy(i => i));

            dashBoard.PasswordRecords.First(i => i.record.RecordUUID == "first").record.RecordUUID = "moved";
            dashBoard.MovedRecord("first", "moved");
            Assert.Equal(new[] { "moved", "second" }, dashBoard.ReusedProblems.Keys.OrderBy(i => i));

            dashBoard.RemoveRecord("second");
            Assert.Empty(dashBoard.ReusedProblems);
            Assert.Equal(new[] { "note", "moved" }, dashBoard.ExcellentRecords);
        }
    }
}
