using Devolutions.Zxcvbn;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DashBoard.Problems;
using Passwarden.App.Models;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// The security dashboard. SyncService lists the passwords, logins and dates of the live
    /// records; from them this finds weak, reused and expiring passwords and, while extended
    /// protection is on, accounts found in breaches. Problems are kept by record UUID; their
    /// cards are made when a view asks for them.
    /// </summary>
    public class DashBoardService
    {
        /// <summary>A password scoring below this (0 to 4) is weak.</summary>
        private const int StrongScore = 3;

        /// <summary>A date this close is expiring soon.</summary>
        private static readonly TimeSpan ExpiringSoon = TimeSpan.FromDays(7);

        private static readonly object sync = new object();
        private static DashBoardService dashBoard;

        private int[] published = new int[6];

        public event Action AllProblemsCountChanged;
        public event Action WeakProblemsCountChanged;
        public event Action ReusedProblemsCountChanged;
        public event Action ExpiringProblemsCountChanged;
        public event Action VulnerableProblemsCountChanged;
        public event Action CompromisedProblemsCountChanged;
        public event Action ExcellentCountChanged;

        public List<PasswordRecord> PasswordRecords { get; } = new List<PasswordRecord>();
        public List<LoginEmailRecord> LoginEmailRecords { get; } = new List<LoginEmailRecord>();
        public List<DateRecord> DateRecords { get; } = new List<DateRecord>();

        public Dictionary<string, PasswordRecord> WeakProblems { get; private set; } = new Dictionary<string, PasswordRecord>();
        /// <summary>Each record with the other records that use its password.</summary>
        public Dictionary<string, (PasswordRecord record, List<PasswordRecord> others)> ReusedProblems { get; private set; } = new Dictionary<string, (PasswordRecord, List<PasswordRecord>)>();
        public Dictionary<string, ExpiringState> ExpiringProblems { get; private set; } = new Dictionary<string, ExpiringState>();
        /// <summary>Logins at a service that had a breach of its own.</summary>
        public Dictionary<string, LoginEmailRecord> VulnerableProblems { get; private set; } = new Dictionary<string, LoginEmailRecord>();
        /// <summary>Logins whose account is in breaches of other services, not marked irrelevant.</summary>
        public Dictionary<string, (LoginEmailRecord login, List<HaveIBeenPwnedInfo> breaches)> CompromisedProblems { get; private set; } = new Dictionary<string, (LoginEmailRecord, List<HaveIBeenPwnedInfo>)>();
        /// <summary>Records whose passwords have no problem.</summary>
        public List<string> ExcellentRecords { get; private set; } = new List<string>();

        public int WeakProblemsCount
        {
            get { return WeakProblems.Count; }
        }
        public int ReusedProblemsCount
        {
            get { return ReusedProblems.Count; }
        }
        public int ExpiringProblemsCount
        {
            get { return ExpiringProblems.Count; }
        }
        public int VulnerableProblemsCount
        {
            get { return VulnerableProblems.Count; }
        }
        public int CompromisedProblemsCount
        {
            get { return CompromisedProblems.Count; }
        }
        public int AllProblemsCount
        {
            get { return WeakProblemsCount + ReusedProblemsCount + ExpiringProblemsCount + VulnerableProblemsCount + CompromisedProblemsCount; }
        }
        public int ExcellentRecordsCount
        {
            get { return ExcellentRecords.Count; }
        }

        /// <summary>Share of records with passwords that have no problem, 0 to 100.</summary>
        public double Progress { get; private set; } = 100;
        public bool WeakProgress { get; private set; }
        public bool ReusedProgress { get; private set; }
        public bool ExpiringProgress { get; private set; }
        public bool VulnerableProgress { get; private set; }
        public bool CompromisedProgress { get; private set; }

        /// <summary>The problems record views show; None shows none.</summary>
        public ProblemType SelectedProblems { get; set; } = ProblemType.None;

        /// <summary>Extended protection: breach checks run only while it is on.</summary>
        public bool isEnabled { get; private set; }

        private DashBoardService()
        {
            isEnabled = Settings.Get("dashboardenable", false);
        }

        private static ISettings Settings
        {
            get { return SimpleIoc.Default.GetInstance<ISettings>(); }
        }

        public static DashBoardService GetDashBoard()
        {
            lock (sync)
            {
                if (dashBoard == null)
                {
                    dashBoard = new DashBoardService();
                }
                return dashBoard;
            }
        }

        public void DashBoardServiceEnabledChanged(bool enabled)
        {
            isEnabled = enabled;
            if (enabled)
            {
                _ = CheckBreaches(LoginEmailRecords.ToList(), true);
                return;
            }
            VulnerableProblems = new Dictionary<string, LoginEmailRecord>();
            CompromisedProblems = new Dictionary<string, (LoginEmailRecord, List<HaveIBeenPwnedInfo>)>();
            Publish();
        }

        /// <summary>
        /// Empties the lists before SyncService fills them again.
        /// </summary>
        public void Refresh()
        {
            PasswordRecords.Clear();
            LoginEmailRecords.Clear();
            DateRecords.Clear();
        }

        /// <summary>
        /// Finds every problem in the current lists; the breach check goes on in the background.
        /// </summary>
        public void UpdateAll()
        {
            RegenerateWeakProblems();
            RegenerateReusedProblems();
            RegenerateExpiredPasswords();
            if (isEnabled)
            {
                _ = CheckBreaches(LoginEmailRecords.ToList(), true);
            }
        }

        /// <summary>
        /// Checks one login again after its record changed.
        /// </summary>
        public void UpdateRecord(LoginEmailRecord login)
        {
            if (isEnabled)
            {
                _ = CheckBreaches(new List<LoginEmailRecord> { login }, false);
            }
        }

        public void OnCloudRecordAdded(VaultRecord record)
        {
            UpdateAll();
        }

        public void OnCloudVaultAdded(Vault vault)
        {
            UpdateAll();
        }

        public void OnVaultRestored(RpcVault vault)
        {
            UpdateAll();
        }

        public void RemoveRecord(string recordUUID)
        {
            Remove(i => i.RecordUUID == recordUUID);
        }

        public void RemoveVault(RpcVault vault)
        {
            Remove(i => i.VaultUUID == vault.VaultUUID);
        }

        /// <summary>
        /// A record moved to another vault has a new UUID; its problems follow it.
        /// </summary>
        public void MovedRecord(string oldUUID, string newUUID)
        {
            WeakProblems = Rekey(WeakProblems, oldUUID, newUUID);
            ReusedProblems = Rekey(ReusedProblems, oldUUID, newUUID);
            ExpiringProblems = Rekey(ExpiringProblems, oldUUID, newUUID);
            VulnerableProblems = Rekey(VulnerableProblems, oldUUID, newUUID);
            CompromisedProblems = Rekey(CompromisedProblems, oldUUID, newUUID);
            Publish();
        }

        public void RegenerateReusedProblems()
        {
            ReusedProgress = true;
            var reused = new Dictionary<string, (PasswordRecord, List<PasswordRecord>)>();
            foreach (var group in PasswordRecords.ToList().GroupBy(i => i.password))
            {
                foreach (var item in group)
                {
                    var others = group.Where(i => i.record.RecordUUID != item.record.RecordUUID)
                        .GroupBy(i => i.record.RecordUUID).Select(i => i.First()).ToList();
                    if (others.Count > 0 && !reused.ContainsKey(item.record.RecordUUID))
                    {
                        reused[item.record.RecordUUID] = (item, others);
                    }
                }
            }
            ReusedProblems = reused;
            ReusedProgress = false;
            Publish();
        }

        /// <summary>
        /// A password lasts the period set on its record, or else the period in the settings
        /// ("every%frequency": frequency 1 day, 2 week, 3 month, 4 year, 0 never; every counts
        /// from 0); a date record lasts to its date. Past the end it has expired; within
        /// ExpiringSoon of it, it is expiring.
        /// </summary>
        public void RegenerateExpiredPasswords()
        {
            ExpiringProgress = true;
            var now = DateTime.UtcNow;
            var expiring = new Dictionary<string, ExpiringState>();
            var ends = PasswordRecords.ToList().Select(i => (i.record, end: PasswordEnd(i.settings)))
                .Concat(DateRecords.ToList().Select(i => (i.record, end: (DateTime?)i.date)));
            foreach (var (record, end) in ends.Where(i => i.end - now <= ExpiringSoon))
            {
                var state = end <= now ? ExpiringState.Expired : ExpiringState.Expiring;
                if (!expiring.TryGetValue(record.RecordUUID, out var known) || state > known)
                {
                    expiring[record.RecordUUID] = state;
                }
            }
            ExpiringProblems = expiring;
            ExpiringProgress = false;
            Publish();
        }

        public List<Problem> GetWeakProblemsByUUID(string uuid)
        {
            return WeakProblems.ContainsKey(uuid)
                ? new List<Problem> { new WeakPasswordProblem("WEAK_PASSWORD_TITLE".GetLocalizedString(), "WEAK_PASSWORD_TEXT".GetLocalizedString()) } : null;
        }

        public List<Problem> GetReusedProblemsByUUID(string uuid)
        {
            return ReusedProblems.TryGetValue(uuid, out var reused)
                ? new List<Problem> { ReusedProblem(reused.record, reused.others) } : null;
        }

        public List<Problem> GetExpiringProblemsByUUID(string uuid)
        {
            return ExpiringProblems.TryGetValue(uuid, out var state)
                ? new List<Problem> { new ExpiringDateProblem(state) } : null;
        }

        public List<Problem> GetVulnerableProblemsByUUID(string uuid)
        {
            return VulnerableProblems.TryGetValue(uuid, out var login)
                ? new List<Problem> { new VulnerablePasswordProblem("VULNERABLE_PASSWORD_TITLE".GetLocalizedString(), "VULNERABLE_PASSWORD_TEXT".GetLocalizedString(), login.record.VaultUUID) } : null;
        }

        public List<Problem> GetCompromisedProblemsByUUID(string uuid)
        {
            return CompromisedProblems.TryGetValue(uuid, out var found)
                ? found.breaches.Select(i => (Problem)new CompromisedAccountProblem(i, found.login.record.VaultUUID)).ToList() : null;
        }

        public List<Problem> GetProblemsByUUID(string uuid)
        {
            var problems = new[] { GetCompromisedProblemsByUUID(uuid), GetVulnerableProblemsByUUID(uuid), GetWeakProblemsByUUID(uuid),
                GetReusedProblemsByUUID(uuid), GetExpiringProblemsByUUID(uuid) }.Where(i => i != null).SelectMany(i => i).ToList();
            return problems.Count == 0 ? null : problems;
        }

        public List<Problem> GetReusedProblemsByPassword(string password)
        {
            return ReusedProblems.Values
                .Where(i => i.record.password == password).Select(i => ReusedProblem(i.record, i.others)).ToList();
        }

        /// <summary>
        /// The icon of the record's gravest problem, or null when it has none.
        /// </summary>
        public DrawingImage GetIconForProblem(string uuid)
        {
            return IconsHelper.GetDrawingImage(
                CompromisedProblems.ContainsKey(uuid) ? "Active_Compromized_DrawingImage"
                : VulnerableProblems.ContainsKey(uuid) ? "Active_Vulnerable_DrawingImage"
                : WeakProblems.ContainsKey(uuid) ? "Active_Weak_DrawingImage"
                : ReusedProblems.ContainsKey(uuid) ? "Active_Reused_DrawingImage"
                : ExpiringProblems.ContainsKey(uuid) ? "Active_Expired_DrawingImage" : null);
        }

        private static Problem ReusedProblem(PasswordRecord record, List<PasswordRecord> others)
        {
            return new ReusedPasswordProblem("REUSED_PASSWORD_TITLE".GetLocalizedString(), "REUSED_PASSWORD_TEXT".GetLocalizedString(), others, record);
        }

        private void RegenerateWeakProblems()
        {
            WeakProgress = true;
            var weak = new Dictionary<string, PasswordRecord>();
            foreach (var item in PasswordRecords.ToList().Where(i => Zxcvbn.Evaluate(i.password).Score < StrongScore))
            {
                weak[item.record.RecordUUID] = item;
            }
            WeakProblems = weak;
            WeakProgress = false;
        }

        public DateTime? PasswordEnd(SettingsExpires expires)
        {
            var period = expires.Frequency != null ? new[] { expires.Every ?? 0, expires.Frequency.Value }
                : Settings.Get("period", "").Split('%').Select(i => int.TryParse(i, out var n) ? n : 0).ToArray();
            if (period.Length != 2 || expires.Password_expiration_date == null)
            {
                return null;
            }
            var start = expires.Password_expiration_date.Value;
            var count = period[0] + 1;
            switch (period[1])
            {
                case 1: return start.AddDays(count);
                case 2: return start.AddDays(7 * count);
                case 3: return start.AddMonths(count);
                case 4: return start.AddYears(count);
                default: return null;
            }
        }

        /// <summary>
        /// Looks up the accounts of the given logins in known breaches, through the account's
        /// breach cache (a day old at most). A breach at the login's own service makes the login
        /// vulnerable; the other breaches, unless marked irrelevant, make it compromised. With
        /// all set, the results replace the earlier ones; otherwise only these logins change.
        /// </summary>
        private async Task CheckBreaches(List<LoginEmailRecord> logins, bool all)
        {
            // Extended protection needs a paid account, as when it is switched on. An unpaid one
            // keeps no results, not even those an earlier paid account of this process left.
            if (!(SimpleIoc.Default.GetInstance<AccountService>().AccountStatus?.IsPaidUser ?? false))
            {
                VulnerableProblems = new Dictionary<string, LoginEmailRecord>();
                CompromisedProblems = new Dictionary<string, (LoginEmailRecord, List<HaveIBeenPwnedInfo>)>();
                Publish();
                return;
            }
            VulnerableProgress = CompromisedProgress = true;
            try
            {
                var rpcService = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
                var cacheManager = new DashBoardCacheManager();
                var cache = cacheManager.localStorage;
                cache.Clear();
                var vulnerable = all ? new Dictionary<string, LoginEmailRecord>() : new Dictionary<string, LoginEmailRecord>(VulnerableProblems);
                var compromised = all ? new Dictionary<string, (LoginEmailRecord, List<HaveIBeenPwnedInfo>)>()
                    : new Dictionary<string, (LoginEmailRecord, List<HaveIBeenPwnedInfo>)>(CompromisedProblems);
                foreach (var login in logins)
                {
                    var uuid = login.record.RecordUUID;
                    vulnerable.Remove(uuid);
                    compromised.Remove(uuid);
                    if (!cache.cache.TryGetValue(login.data, out var found))
                    {
                        try
                        {
                            found = new HaveIBeenPwnedInfoCollection { Date = DateTime.Now, Items = await rpcService.CompromizedAccount(login.data) ?? new HaveIBeenPwnedInfo[0] };
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        cache.cache[login.data] = found;
                    }
                    var breaches = found.Items.Where(i => !(login.irrelevant?.Contains(i.Name) ?? false)).ToList();
                    if (breaches.Any(i => !string.IsNullOrEmpty(login.url) && login.url.IndexOf(i.Name, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        vulnerable[uuid] = login;
                        breaches.RemoveAll(i => login.url.IndexOf(i.Name, StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                    if (breaches.Count > 0)
                    {
                        compromised[uuid] = (login, breaches);
                    }
                }
                cacheManager.Save();
                if (!isEnabled)
                {
                    return;
                }
                VulnerableProblems = vulnerable;
                CompromisedProblems = compromised;
            }
            finally
            {
                VulnerableProgress = CompromisedProgress = false;
                Publish();
            }
        }

        private void Remove(Func<VaultRecord, bool> match)
        {
            PasswordRecords.RemoveAll(i => match(i.record));
            LoginEmailRecords.RemoveAll(i => match(i.record));
            DateRecords.RemoveAll(i => match(i.record));
            VulnerableProblems = VulnerableProblems.Where(i => !match(i.Value.record)).ToDictionary(i => i.Key, i => i.Value);
            CompromisedProblems = CompromisedProblems.Where(i => !match(i.Value.login.record)).ToDictionary(i => i.Key, i => i.Value);
            RegenerateWeakProblems();
            RegenerateReusedProblems();
            RegenerateExpiredPasswords();
        }

        private static Dictionary<string, T> Rekey<T>(Dictionary<string, T> problems, string oldUUID, string newUUID)
        {
            if (oldUUID == newUUID || !problems.TryGetValue(oldUUID, out var value))
            {
                return problems;
            }
            var moved = new Dictionary<string, T>(problems);
            moved.Remove(oldUUID);
            moved[newUUID] = value;
            return moved;
        }

        /// <summary>
        /// Works out the excellent records and the progress, then raises the event of every count
        /// that changed and, if any did, AllProblemsCountChanged.
        /// </summary>
        private void Publish()
        {
            var records = PasswordRecords.ToList().Select(i => i.record.RecordUUID).Distinct().ToList();
            ExcellentRecords = records.Where(i => !WeakProblems.ContainsKey(i) && !ReusedProblems.ContainsKey(i) && !ExpiringProblems.ContainsKey(i)
                && !VulnerableProblems.ContainsKey(i) && !CompromisedProblems.ContainsKey(i)).ToList();
            Progress = records.Count == 0 ? 100 : 100.0 * ExcellentRecords.Count / records.Count;
            var counts = new[] { WeakProblemsCount, ReusedProblemsCount, ExpiringProblemsCount, VulnerableProblemsCount, CompromisedProblemsCount, ExcellentRecordsCount };
            var events = new[] { WeakProblemsCountChanged, ReusedProblemsCountChanged, ExpiringProblemsCountChanged, VulnerableProblemsCountChanged, CompromisedProblemsCountChanged, ExcellentCountChanged };
            var changed = false;
            for (var i = 0; i < counts.Length; i++)
            {
                if (counts[i] == published[i])
                {
                    continue;
                }
                changed = true;
                events[i]?.Invoke();
            }
            published = counts;
            if (changed)
            {
                AllProblemsCountChanged?.Invoke();
            }
        }
    }
}
