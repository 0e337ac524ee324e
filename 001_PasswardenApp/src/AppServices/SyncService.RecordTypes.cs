/*
 * Turns the encrypted vault data held by the sync service into typed record objects and dashboard
 * entries. GenerateRecordTypes walks every vault under the objForSync lock. It decrypts each vault
 * name and record payload through cryptoService, parses the JSON and stores a RecordType per
 * record in syncedTypes. It also feeds tags, password expiry data, date entries and login/email
 * entries into dashBoard and the tag collections, then notifies the UI and starts favicon loading.
 * RegenerateRecord reworks the login/email entry of a single record, and RegenerateRecordTypes
 * merges newer server records into the existing syncedTypes without clearing them. Perform and
 * PerformRecordsList await an RPC task, copy the reply into the caller's objects and hand those
 * objects to storageService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Passwarden.App.AppServices;
using Passwarden.App.Favicon;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.ViewModels;
using RpcClientExtended;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices;

public partial class SyncService : IDisposable
{
    /// <summary>
    /// Rebuilds only the login/email dashboard entry for one record. It looks up an existing
    /// LoginEmailRecord by RecordUUID and updates it, or creates and adds a new one, then passes it
    /// to dashBoard.UpdateRecord. Password, date and tag entries are not touched here.
    /// </summary>
    public void RegenerateRecord(RecordType recordType)
    {
        VaultRecord record = recordType.RpcRecord;
        try
        {
            // A Removed value of 2 or a blank payload skips all work. GenerateRecordTypes uses the
            // same filter, so both paths agree on which records can have dashboard entries.
            if (record.Removed != 2 && !string.IsNullOrWhiteSpace(record.PayLoad))
            {
                var decryptedPayload = "";

                try
                {
                    // A decryption failure is rethrown here and lands in the outer catch, so the
                    // method ends without changing the dashboard; the finally block still sends
                    // the counter refresh.
                    decryptedPayload = cryptoService.DecryptEncodedString(record.PayLoad, record.VaultUUID);
                }
                catch (System.Exception)
                {
                    throw;
                }

                JObject o = JObject.Parse(decryptedPayload);
                 int?  record_type = o.Value<int>("record_type");
                try
                {
                    // Only the "components" property of the payload is acted on; every other
                    // top-level key is passed over by this loop.
                    foreach (var jo in o)
                    {
                        if (jo.Key == "components")
                        {
                            var tokenProp = jo.Value;
                            // Only records with Removed equal to 0 and a record_type whose text is
                            // not "3" get a login/email entry. For example, a payload with
                            // "record_type": 3 is skipped even if it carries an email, and a
                            // record with Removed 1 is skipped too.
                            if ((record.Removed == 0) && !o["record_type"].ToString().Equals("3"))
                            {
                                // Email takes precedence: the username branch below runs only when
                                // email is absent or empty, and the chosen value becomes the
                                // entry's data.
                                if (tokenProp["email"] != null && !string.IsNullOrEmpty(tokenProp["email"].ToString()))
                                {
                                    LoginEmailRecord loginEmailRecord =
                                        dashBoard.LoginEmailRecords.FirstOrDefault(i =>
                                            i.record.RecordUUID == record.RecordUUID);

                                    if (loginEmailRecord != null)
                                    {
                                        // irrelevant_breaches is parsed as a JSON array of
                                        // CompromisedStruct and reduced to each item's Name. If
                                        // parsing fails, the existing entry keeps its previous
                                        // irrelevant list, whereas the creation branch below falls
                                        // back to null.
                                        if (tokenProp["irrelevant_breaches"] != null)
                                        {
                                            try
                                            {
                                                var ir = ((JToken)JArray.Parse(tokenProp["irrelevant_breaches"]
                                                                .ToString()))
                                                         .ToObject<List<CompromisedStruct>>()
                                                         .Select(i => i.Name)
                                                         .ToList();

                                                loginEmailRecord.irrelevant = ir;
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        // The null-conditional access means a payload without url
                                        // sets the entry's url to null rather than throwing.
                                        loginEmailRecord.data = tokenProp["email"]?.ToString();
                                        loginEmailRecord.url = tokenProp["url"]?.ToString();
                                    }
                                    else
                                    {
                                        List<string> irrelevant = null;
                                        if (tokenProp["irrelevant_breaches"] != null)
                                        {
                                            try
                                            {
                                                irrelevant = ((JToken)JArray.Parse(tokenProp["irrelevant_breaches"]
                                                           .ToString()))
                                                     .ToObject<List<CompromisedStruct>>()
                                                     .Select(i => i.Name)
                                                     .ToList();
                                            }
                                            catch
                                            {
                                                irrelevant = null;
                                            }
                                        }

                                        // The url is passed as the raw token, not as a string.
                                        // tokenProp["email"] is known to be non-null here because
                                        // of the check above.
                                        loginEmailRecord = new LoginEmailRecord(record, tokenProp["email"].ToString(),
                                                                                tokenProp["url"], irrelevant);

                                        dashBoard.LoginEmailRecords.Add(loginEmailRecord);
                                    }

                                    // Runs for both an updated and a newly added entry, so the
                                    // dashboard sees the change either way.
                                    dashBoard.UpdateRecord(loginEmailRecord);
                                }
                                else if (tokenProp["username"] != null && !string.IsNullOrEmpty(tokenProp["username"].ToString()))
                                {
                                    LoginEmailRecord loginEmailRecord =
                                        dashBoard.LoginEmailRecords.FirstOrDefault(i =>
                                            i.record.RecordUUID == record.RecordUUID);
                                    if (loginEmailRecord != null)
                                    {
                                        if (tokenProp["irrelevant_breaches"] != null)
                                        {
                                            try
                                            {
                                                var ir = ((JToken)JArray.Parse(tokenProp["irrelevant_breaches"]
                                                                .ToString()))
                                                         .ToObject<List<CompromisedStruct>>()
                                                         .Select(i => i.Name)
                                                         .ToList();

                                                loginEmailRecord.irrelevant = ir;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        // Overwrites the data with the current username, so an
                                        // entry that earlier held an email now shows the username
                                        // when the email was removed from the payload.
                                        loginEmailRecord.data = tokenProp["username"]?.ToString();
                                        loginEmailRecord.url = tokenProp["url"]?.ToString();
                                    }
                                    else
                                    {
                                        List<string> irrelevant = null;
                                        if (tokenProp["irrelevant_breaches"] != null)
                                        {
                                            try
                                            {
                                                irrelevant = ((JToken)JArray.Parse(tokenProp["irrelevant_breaches"]
                                                           .ToString()))
                                                     .ToObject<List<CompromisedStruct>>()
                                                     .Select(i => i.Name)
                                                     .ToList();
                                            }
                                            catch
                                            {
                                                irrelevant = null;
                                            }
                                        }

                                        loginEmailRecord = new LoginEmailRecord(record,
                                                                                tokenProp["username"].ToString(),
                                                                                tokenProp["url"], irrelevant);

                                        dashBoard.LoginEmailRecords.Add(loginEmailRecord);
                                    }

                                    dashBoard.UpdateRecord(loginEmailRecord);
                                }
                            }
                        }
                    }
                }


                catch (System.Exception)
                {
                    // Any exception while walking the components ends up here. Apart from
                    // Debugger.Break, it is swallowed, and the finally block still runs.
                    Debugger.Break();
                }
            }
        }
        catch (System.Exception)
        {
            Debugger.Break();
        }
        finally
        {
           // The counter refresh is sent from the finally block, so listeners are told on success,
           // on failure and when the record was skipped.
           messanger.SendEx(AppMessages.RefreshVaultsCounters);
        }
    }

    /// <summary>
    /// Rebuilds all derived record data for the given vaults. With clearNeeded true, syncedTypes,
    /// the dashboard and the internal vault record options are reset before the walk. With false,
    /// each vault's list in syncedTypes is emptied on its own turn instead. Every exception is
    /// swallowed, and the lock is always released.
    /// </summary>
    public  void GenerateRecordTypes(in RpcVault[] vaults, bool clearNeeded = true, bool updateAllProblems = false)
    {
     
        // generateRecordTypesDebounce is shared by concurrent calls. A call returns at once when,
        // after its own decrement, the counter is still non-zero, which happens when another call
        // has incremented it and not yet decremented it.
        System.Threading.Interlocked.Increment(ref generateRecordTypesDebounce);
        Task.Delay(200);
        if (System.Threading.Interlocked.Decrement(ref generateRecordTypesDebounce) != 0)
        {
            return;
        }

        // Only one thread rebuilds at a time. Exit is in the finally block at the end, and the
        // catch there absorbs everything, so the lock is released on every path.
        System.Threading.Monitor.Enter(objForSync);
        try
        {
            // Collects the IconKey of every record built in this pass; the list is passed to the
            // favicon loader at the end.
            List<string> iconKeys = new List<string>();
            if (clearNeeded)
            {
                // Full reset. Every vault then gets a fresh list from the ContainsKey check below,
                // and the dashboard starts empty before entries are added.
                this.syncedTypes.Clear();

                this.dashBoard.Refresh();

                RecordTypeHelper.InitializeInternalVaultRecordOptionsArray();
            }

          

            // VaultTagsList is emptied on every call, whatever clearNeeded is, because it is
            // rebuilt entirely from the payloads below.
            if (VaultTagsList != null)
            {
                this.VaultTagsList.Clear();
            }

            foreach (var vault in vaults)
            {
                // Each vault's tag list is created or emptied, so after the pass it holds only
                // distinct tags found in this walk.
                if (vault.CurrentVaultTagsList == null)
                {
                    vault.CurrentVaultTagsList = new ObservableCollection<TagsModelRpc>();
                }
                else
                {
                    vault.CurrentVaultTagsList.Clear();
                }

                // A vault seen for the first time gets an empty list in syncedTypes and is
                // registered with cryptoService before its name and records are decrypted below.
                if (!this.syncedTypes.ContainsKey(vault))
                {
                    this.syncedTypes.Add(vault, new List<RecordType>());
                    cryptoService.AddVaultToModule(vault);
                }

                vault.Name = cryptoService.DecryptEncodedString(vault.RpcName, vault.VaultUUID);
                // A vault whose name decrypts to null or empty has its events cleared and is
                // dropped from syncedTypes; none of its records are processed.
                if (string.IsNullOrEmpty(vault.Name))
                {
                    vault.ClearEvents();
                    this.syncedTypes.Remove(vault);
                    continue;
                }

                if (vault.IsPersonal)
                {
                    vault.Name = vault.Name.GetLocalizedString();
                }

                // Only vaults that are not removed and have a non-zero permission mask are offered
                // as internal record options.
                if (vault.Removed == 0
                    &&  vault.AccountVault.PermissonMask != 0)
                {
                    RecordTypeHelper.AddInternalVaultRecordOption(vault.Name, vault.VaultUUID);
                }

                // A null record array becomes an empty one, so the loop below runs zero times.
                // RegenerateRecordTypes also iterates VaultRecords without a null check.
                if (vault.VaultRecords == null)
                {
                    vault.VaultRecords = new VaultRecord[] { };
                }


                // With clearNeeded false, the vault's existing list is emptied here, so it ends up
                // holding only the records built in this pass.
                if (!clearNeeded)
                {
                    this.syncedTypes[vault].Clear();
                }

                foreach (var record in vault.VaultRecords)
                {
                    try
                    {
                        // Records with Removed 2 or a blank payload get no RecordType at all.
                        // Other removed states still get one below, but contribute nothing to the
                        // dashboard.
                        if (record.Removed == 2 || string.IsNullOrWhiteSpace(record.PayLoad)) continue;

                        var decryptedPayload = "";


                        try
                        {
                            // A decryption failure is ignored and leaves the payload as "".
                            // JObject.Parse then throws on the empty text, and the per-record
                            // catch skips this record.
                            decryptedPayload = cryptoService.DecryptEncodedString(record.PayLoad, vault.VaultUUID);
                        }
                        catch (System.Exception)
                        {
                        }

                        JObject o;
                        int record_type;
                        try
                        {
                            o = JObject.Parse(decryptedPayload);
                            record_type = o.Value<int>("record_type");
                        }
                        catch (System.Exception)
                        {
                            throw;
                        }

                        // The result of CreateTagsFromRpc is used only for its RpcRecord, which
                        // GetRecordCopyById receives. The copy is appended to syncedTypes and read
                        // back with Last() so it can be filled from the parsed JObject.
                        RecordType newRecordType =
                            RecordTypeHelper.CreateTagsFromRpc(vault, decryptedPayload, record, record_type);
                        syncedTypes[vault].Add(RecordTypeHelper.GetRecordCopyById(vault.VaultUUID, record_type, newRecordType.RpcRecord));
                        RecordType recordType = this.syncedTypes[vault].Last();
                        RecordTypeHelper.FillValuesFromJObject(recordType, o);

                        iconKeys.Add(recordType.IconKey);
                        try
                        {
                            foreach (var jo in o)
                            {
                                // Components are only turned into dashboard and tag data when both
                                // the record and its vault have Removed equal to 0.
                                if (jo.Key == "components" && (record.Removed == 0) && (vault.Removed == 0))
                                {
                                    var tokenProp = jo.Value;

                                    if (tokenProp["tags"] != null)
                                    {
                                        // The tags are parsed again from the full decrypted
                                        // payload rather than from tokenProp, which gives a list
                                        // of TagsModelRpc.
                                        List<TagsModelRpc> payloadTags = (
                                                                             (JToken)JArray.Parse((((JToken)JObject.Parse(decryptedPayload))
                                                                                                     .Value<JObject>("components")
                                                                                                     .Property("tags").Value
                                                                                                     ).ToString())
                                                                         ).ToObject<List<TagsModelRpc>>();

                                        if (record.RecordTagsList == null)
                                        {
                                            record.RecordTagsList = new List<TagsModelRpc>();
                                        }

                                        // Each non-empty tag goes to three places. The vault's
                                        // list gets it only if no tag with the same text is there
                                        // yet. VaultTagsList gets one item per record occurrence,
                                        // so the same tag on two records appears twice. The
                                        // record's own RecordTagsList is appended to.
                                        foreach (TagsModelRpc tagItem in payloadTags)
                                        {
                                            if (tagItem.Tag.IsNullOrEmpty()) continue;
                                            if (!vault.CurrentVaultTagsList.Any(t => t.Tag == tagItem.Tag))
                                            {
                                                vault.CurrentVaultTagsList.Add(new TagsModelRpc
                                                {
                                                    Tag = tagItem.Tag,
                                                    TagIconColor = TagsToBrush.GetTagIconFromName(tagItem.Tag),
                                                    VaultUUId = vault?.VaultUUID,
                                                    RecordUUId = record?.RecordUUID
                                                });
                                            }

                                            VaultTagsList.Add(new TagsModelRpc
                                            {
                                                Tag = tagItem.Tag,
                                                TagIconColor = TagsToBrush.GetTagIconFromName(tagItem.Tag),
                                                VaultUUId = vault?.VaultUUID,
                                                RecordUUId = record?.RecordUUID
                                            });

                                            record.RecordTagsList.Add(
                                                new TagsModelRpc
                                                {
                                                    Tag = tagItem.Tag,
                                                    TagIconColor = TagsToBrush.GetTagIconFromName(tagItem.Tag),
                                                    VaultUUId = vault?.VaultUUID,
                                                    RecordUUId = record?.RecordUUID
                                                });
                                        }
                                    }

                                    // Builds a password entry. When settings_expired is present it
                                    // is normalised: Frequency and Every are both cleared if
                                    // either is missing, and a missing change date falls back to
                                    // the record's UpdatedAtUnix. A positive Every is reduced by
                                    // one, so 3 becomes 2 and 0 stays 0. Password_expiration_date
                                    // is then converted from the change date alone.
                                    if (tokenProp["password"] != null && !string.IsNullOrEmpty(tokenProp["password"].ToString()))
                                    {
                                        SettingsExpires expiredSettings = new SettingsExpires();
                                        if (tokenProp["settings_expired"] != null && !string.IsNullOrEmpty(tokenProp["settings_expired"].ToString()))
                                        {
                                            expiredSettings = ((JToken)JObject.Parse(tokenProp["settings_expired"]
                                                                    .ToString())).ToObject<SettingsExpires>();

                                            if (expiredSettings.Frequency is null || expiredSettings.Every is null)
                                            {
                                                expiredSettings.Frequency = expiredSettings.Every = null;
                                            }

                                            if (expiredSettings.Password_change_date_unix is null)
                                            {
                                                expiredSettings.Password_change_date_unix = record.UpdatedAtUnix;
                                            }

                                            //fix hints
                                            if (expiredSettings.Every is not null && expiredSettings.Every > 0)
                                            {
                                                expiredSettings.Every -= 1;
                                            }

                                            expiredSettings.Password_expiration_date =
                                                UITypesSerializer.UnixTimeStampToUniversalDateTime(
                                                    (double)expiredSettings.Password_change_date_unix.Value);
                                        }
                                        else
                                        {
                                            // Without settings there is no renewal interval, and
                                            // the record's UpdatedAtUnix serves as both the change
                                            // date and the basis of the expiration date.
                                            expiredSettings.Frequency = expiredSettings.Every = null;
                                            expiredSettings.Password_change_date_unix = record.UpdatedAtUnix;
                                            expiredSettings.Password_expiration_date =
                                                UITypesSerializer.UnixTimeStampToUniversalDateTime(
                                                    (double)expiredSettings.Password_change_date_unix.Value);
                                        }

                                        // A missing title makes ToString throw. The inner catch
                                        // then swallows the error, so the rest of this record's
                                        // components are not processed.
                                        dashBoard.PasswordRecords.Add(new PasswordRecord(record, tokenProp["password"].ToString(),
                                                                                              tokenProp["title"].ToString(), expiredSettings));
                                    }

                                    // Wireless passwords follow the same settings rules as
                                    // passwords. A record carrying both fields adds two
                                    // PasswordRecords.
                                    if (tokenProp["wireless_network_password"] != null && !string.IsNullOrEmpty(tokenProp["wireless_network_password"].ToString()))
                                    {
                                        var expiredSettings = new SettingsExpires();

                                        if (tokenProp["settings_expired"] != null && !string.IsNullOrEmpty(tokenProp["settings_expired"].ToString()))
                                        {
                                            expiredSettings = ((JToken)JObject.Parse(tokenProp["settings_expired"]
                                                                     .ToString())).ToObject<SettingsExpires>();
                                            if (expiredSettings.Frequency is null || expiredSettings.Every is null)
                                            {
                                                expiredSettings.Frequency = expiredSettings.Every = null;
                                            }

                                            if (expiredSettings.Password_change_date_unix is null)
                                            {
                                                expiredSettings.Password_change_date_unix = record.UpdatedAtUnix;
                                            }

                                            //fix hints
                                            if (expiredSettings.Every is not null && expiredSettings.Every > 0)
                                            {
                                                expiredSettings.Every -= 1;
                                            }

                                            expiredSettings.Password_expiration_date =
                                                UITypesSerializer.UnixTimeStampToUniversalDateTime(
                                                    (double)expiredSettings.Password_change_date_unix.Value);
                                        }
                                        else
                                        {
                                            expiredSettings.Frequency = expiredSettings.Every = null;
                                            expiredSettings.Password_change_date_unix = record.UpdatedAtUnix;
                                            expiredSettings.Password_expiration_date =
                                                UITypesSerializer.UnixTimeStampToUniversalDateTime(
                                                    (double)expiredSettings.Password_change_date_unix.Value);
                                        }

                                        dashBoard.PasswordRecords.Add(new PasswordRecord(record,
                                                                                         tokenProp[
                                                                                                 "wireless_network_password"]
                                                                                             .ToString(),
                                                                                         tokenProp["title"].ToString(), expiredSettings));
                                    }
                                    else if (tokenProp["expiration_date"] != null && !string.IsNullOrEmpty(tokenProp["expiration_date"].ToString()))
                                    {
                                        // expiration_date is checked only when no wireless
                                        // password was found, and it is read as Unix seconds.
                                        // Non-numeric text adds no DateRecord, while a value such
                                        // as "1700000000" is converted to a UTC DateTime.
                                        if (double.TryParse(
                                                tokenProp["expiration_date"].ToString(),
                                                out double unixDate))
                                        {
                                            dashBoard.DateRecords.Add(new DateRecord(record,
                                                                                      UITypesSerializer
                                                                                          .UnixTimeStampToUniversalDateTime(
                                                                                              unixDate)));
                                        }
                                    }

                                    // The same "3" exclusion as in RegenerateRecord keeps both
                                    // paths consistent about which records get login/email
                                    // entries.
                                    if (!o["record_type"].ToString().Equals("3"))
                                    {
                                        if (tokenProp["email"] != null && !string.IsNullOrEmpty(tokenProp["email"].ToString()))
                                        {
                                            List<string> irrelevant = null;
                                            if (tokenProp["irrelevant_breaches"] != null)
                                            {
                                                try
                                                {
                                                    irrelevant = ((JToken)JArray.Parse(tokenProp["irrelevant_breaches"]
                                                                   .ToString()))
                                                            .ToObject<List<CompromisedStruct>>()
                                                            .Select(i => i.Name)
                                                            .ToList();
                                                }
                                                catch
                                                {
                                                    irrelevant = null;
                                                }
                                            }

                                            // Unlike RegenerateRecord, this adds a new entry
                                            // without searching LoginEmailRecords for one with the
                                            // same RecordUUID.
                                            dashBoard.LoginEmailRecords.Add(
                                                new LoginEmailRecord(record,
                                                                     tokenProp["email"]
                                                                         .ToString(),
                                                                     tokenProp["url"],
                                                                     irrelevant));
                                        }
                                        else if (tokenProp["username"] != null && !string.IsNullOrEmpty(tokenProp["username"].ToString()))
                                        {
                                            List<string> irrelevant = null;
                                            if (tokenProp["irrelevant_breaches"] != null)
                                            {
                                                try
                                                {
                                                    irrelevant = ((JToken)JArray.Parse(tokenProp["irrelevant_breaches"]
                                                                   .ToString()))
                                                            .ToObject<List<CompromisedStruct>>()
                                                            .Select(i => i.Name)
                                                            .ToList();
                                                }
                                                catch
                                                {
                                                    irrelevant = null;
                                                }
                                            }

                                            dashBoard.LoginEmailRecords.Add(
                                                new LoginEmailRecord(record,
                                                                     tokenProp["username"]
                                                                         .ToString(),
                                                                     tokenProp["url"],
                                                                     irrelevant));
                                        }
                                    }
                                }
                            }
                        }


                        catch (System.Exception)
                        {
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            try
            {
                // AllVaultTagsList is rebuilt from a copy of VaultTagsList ordered by Tag text;
                // duplicates from several records are kept.
                AllVaultTagsList.Clear();
                ObservableCollection<TagsModelRpc> copyTags = new ObservableCollection<TagsModelRpc>(this.VaultTagsList);
                copyTags = new ObservableCollection<TagsModelRpc>(copyTags.OrderBy(i => i.Tag));

                AllVaultTagsList.AddRange(copyTags);
            }
            catch (System.Exception e)
            {
                Debugger.Break();
            }
            finally
            {
                // UpdateTagsAction is a one-shot callback. It runs once after the tag rebuild,
                // even if the copy failed, and is then cleared, so later calls do not repeat it
                // unless it is set again.
                if (UpdateTagsAction != null)
                {
                    UpdateTagsAction();
                    UpdateTagsAction = null;
                }
            }

            try
            {
                // Runs after every entry has been added; any failure inside it is ignored, and the
                // notifications below still go out.
                dashBoard.UpdateAll();
            }
            catch
            {
            }


            // The tag refresh notice goes through the IMessenger registered in SimpleIoc, after
            // the tag lists above have been filled.
            var messengerInstance = SimpleIoc.Default.GetInstance<IMessenger>();
            messengerInstance.SendEx(AppMessages.OnRefreshTagsFromPayload);

            // The navigation view model regenerates its visible vaults, which reflects the vault
            // names and removals handled in this pass.
            ExternalNavigationViewModel.viewModel.ReGenerateVisibleVaults(true);

            // Starts favicon loading for every collected icon key, using the RPC service's current
            // access token.
            FaviconService.LoadAndCacheMultiFavicons(iconKeys, this.rpcService.CurrentAccessToken);
        }
        catch
        {

        }
        finally
        {
         
            // Releases the lock taken at the start, including after an early failure.
            System.Threading.Monitor.Exit(objForSync);

        }
    }

    /// <summary>
    /// Merges the given vaults into syncedTypes without clearing them, and returns the UUIDs of
    /// records that had no RecordType yet. Each vault must already be a key in syncedTypes, or the
    /// indexer throws, and VaultRecords must be non-null. Decryption and parse errors are not
    /// caught here and reach the caller.
    /// </summary>
    private List<string> RegenerateRecordTypes(in RpcVault[] vaults)
    {
        var updatedRecords = new List<string>();

        foreach (var vault in vaults)
        {
            foreach (var record in vault.VaultRecords)
            {
                var typeToUpdate = this.syncedTypes[vault].FirstOrDefault(i => i.RecordUUID == record.RecordUUID);
                if (typeToUpdate is null)
                {
                    // A UUID is recorded even when its payload is blank, in which case nothing is
                    // added to syncedTypes.
                    updatedRecords.Add(record.RecordUUID);
                    if (!string.IsNullOrWhiteSpace(record.PayLoad))
                    {
                        var decryptedPayload = cryptoService.DecryptEncodedString(record.PayLoad, vault.VaultUUID);
                        JObject o = JObject.Parse(decryptedPayload);
                        int record_type = o.Value<int>("record_type");

                        this.syncedTypes[vault].Add(RecordTypeHelper.GetRecordCopyById(vault.VaultUUID, record_type, record));

                        RecordTypeHelper.FillValuesFromJObject(this.syncedTypes[vault].Last(), o);
                    }
                }
                else
                {
                    // An existing record is replaced only when the incoming UpdatedAtUnix is
                    // strictly greater. For example, a stored 1000 against an incoming 1000 leaves
                    // it unchanged, while 1001 replaces it.
                    if (typeToUpdate.RpcRecord.UpdatedAtUnix < record.UpdatedAtUnix)
                    {
                        typeToUpdate.RpcRecord = record;
                        // The payload is decrypted from the new record and used to refill the
                        // existing RecordType in place, so any references to it held elsewhere
                        // keep working.
                        RecordTypeHelper.FillValuesFromJObject(typeToUpdate, cryptoService.DecryptEncodedString(typeToUpdate.RpcRecord.PayLoad, typeToUpdate.RpcRecord.VaultUUID));

                        // The record is marked synced and DataUpdated is raised, so listeners
                        // refresh from the new values.
                        typeToUpdate.RpcRecord.IsSynced = true;
                        typeToUpdate.DataUpdated?.Invoke();
                    }
                }
            }
        }

        // Sent after the whole merge, once per call rather than once per record.
        messanger.SendEx(AppMessages.RefreshVaultsCounters);
        return updatedRecords;
    }

    /// <summary>
    /// Awaits the task, takes its result into dest (a reply that is another object, such as a
    /// read of the vault) and returns dest, or null when there was no reply. The finally block
    /// makes dest get saved locally whether the task succeeded or threw, and the exception is
    /// rethrown after the save.
    /// </summary>
    public async   Task<T> Perform<T>(T dest, Task<T> task) where T : StorageCapable
    {
        try
        {
            var response = await task;

            // MemberClone copies the reply's members into dest, so anything already holding dest
            // sees the reply's values.
            dest.MemberClone(response);
            return response == null ? response : dest;
        }
        catch (Exception e)
        {
            throw;
        }
        finally
        {
            storageService.PerformDataUpdate(dest);
        }
    }

    /// <summary>
    /// Applies a batch reply to existing records by copying each reply item into the matching dest
    /// item. On failure, every dest item is marked StoredWithError before the exception is
    /// rethrown. Either way, the finally block passes each item to storageService.
    /// </summary>
    public async Task<RecordType[]> PerformRecordsList(RecordType[] dest, Task<RecordType[]> task)
    {
        try
        {
            var response = await task;

            for (int i = 0; i < dest.Length; i++)
            {
                // Items are paired by index, so the reply must hold at least dest.Length items in
                // the same order as dest.
                dest[i].MemberClone(response[i]);
                // The reply may change the removed state, which the record's lists follow.
                dest[i].DataUpdated?.Invoke();
            }

            return dest;
        }
        catch (Exception e)
        {
            for (int i = 0; i < dest.Length; i++)
            {
                // Every item is flagged, since a failed task gives no per-record result to tell
                // which one failed.
                dest[i].StoredWithError = true;
            }

            throw;
        }
        finally
        {
            // Each record is handed to storageService in parallel, on success and on failure
            // alike.
            dest.AsParallel().ForAll(async x => { storageService.PerformDataUpdate(x); });
        }
    }
}
