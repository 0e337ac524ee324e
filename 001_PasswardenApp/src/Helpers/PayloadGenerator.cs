/*
 * Builds the JSON text a record is saved with. It takes the record's stored payload, overwrites
 * its "components" with the current field values, and wraps them with the record's category and
 * type ids. GeneratePayload also merges the tag list from the shared tag control and writes
 * password-expiry settings from two shared combo boxes. It notes in two static fields whether a
 * password value changed and what the URL is. AddMarkAsIrrelevant does the same component and tag
 * merge and adds a breach name to "irrelevant_breaches". The two internal methods send each result
 * on as UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Stateless apart from the two static fields that GeneratePayload writes. The only inputs are
    /// the record, its stored payload string and the controls held by RecordGridComponents.
    /// </summary>
    public class PayloadGenerator
    {

        /// <summary>
        /// Set by each GeneratePayload call and read after it returns. It becomes true only when a
        /// "password" or "wireless_network_password" value already in the stored payload differs
        /// from the record's new value. It holds the result of the latest call only.
        /// </summary>
        public static bool passwordChanged;
        /// <summary>
        /// Value of the "url" component after the latest GeneratePayload merge, or null if the
        /// merged components have no "url" key.
        /// </summary>
        public static string url;

        /// <summary>
        /// Output shape: {"category":…,"record_type":…,"components":{…}} with no indentation.
        /// Components from the stored payload stay unless a record component with the same field
        /// name replaces them. Tags and "settings_expired" are added while no import is running.
        /// </summary>
        public static string GeneratePayload(in RecordType datamodel, string payload)
        {
            // Category and type come from the record model every time, never from the stored
            // payload, so they always match the current model.
            JObject encodedRecordByServer = new JObject();
            encodedRecordByServer.Add("category", datamodel.CategoryID);
            encodedRecordByServer.Add("record_type", datamodel.ID);
            // Both side outputs are reset before any work, so a call that throws early leaves
            // false and null rather than values from an earlier record.
            passwordChanged = false;
            url = null;
            JObject payload2;
            try
            {
                if (string.IsNullOrEmpty(payload))
                {
                    payload2 = new JObject();
                }
                else
                {
                    // Only the "components" object of the stored payload is used. Its category and
                    // type are rebuilt from the model.
                    payload2 = JObject.Parse(payload).Value<JObject>("components");
                }
            }
            catch (Exception excep)
            {
                // Stored JSON that cannot be parsed is dropped, so the components are rebuilt from
                // the record model alone.
                payload2 = new JObject();
            }


            // The comparison for password fields has to run before the same iteration overwrites
            // the stored value, since afterwards both sides would be equal.
            foreach (RecordComponent component in datamodel.RecordComponents)
            {
                // Example: stored "password" is "abc" and the component now holds "abd", so
                // passwordChanged becomes true. If the stored payload has no such key, as with a
                // new record, the flag stays false.
                if ((component.Field == "password" || component.Field == "wireless_network_password") && payload2[component.Field] != null && !payload2[component.Field].ToString().Equals(component.Value))
                {
                    passwordChanged = true;
                }
                if (component.Field != null)
                {
                    if (!payload2.ContainsKey(component.Field))
                    {
                        // A null component value is written as an empty string, so every named
                        // field appears in the output. A component whose Field is null is skipped.
                        payload2.Add(component.Field, JToken.FromObject(component.Value ?? ""));
                    }
                    else
                    {
                        payload2[component.Field] = JToken.FromObject(component.Value ?? "");
                    }
                }
            }
            // Read after the merge, so a "url" component on the record wins over the stored one.
            url = payload2["url"]?.ToString();

            // While the sync service reports an import, the tag and expiry steps are skipped. The
            // payload then holds only the merged components plus whatever "tags" and
            // "settings_expired" the stored payload already had.
            if (!GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<AppServices.SyncService>().isImporting)
            {
                try
                {
                    var tagInput = RecordGridComponents.TagInput;
                    // The tag box holds the tags of the record whose grid built it; any other
                    // record keeps the tags stored in its own payload.
                    if (tagInput != null && tagInput.recordType?.RecordUUID != datamodel.RecordUUID)
                    {
                        tagInput = null;
                    }
                    // Tags are kept as a JSON array serialized into a string, so reading them
                    // needs a second parse of that string's text.
                    var tags = new List<TagsModelRpc>();

                    JObject container;
                    if (!payload2.ContainsKey("tags"))
                    {
                        container = new JObject();
                    }
                    else
                    {
                        container = new JObject();
                        // ToString on the stored string token gives its raw text, which is then
                        // parsed as an array of tag models.
                        var jsonTags = JArray.Parse(payload2.Property("tags").Value.ToString());
                        tags = jsonTags.ToObject<List<TagsModelRpc>>();
                    }



                    try
                    {
                        if (tagInput != null)
                            if (tagInput.TagsItemSourse != null)
                                if (tagInput.TagsItemSourse == null)
                                    tagInput.TagsItemSourse = new System.Collections.ObjectModel.ObservableCollection<TagsModelRpc>(tags);
                    }
                    catch (Exception)
                    {
                        // If reading or filling the tag control fails, a new control is built on
                        // the UI thread with only the localized default tag. The filter below then
                        // keeps only that tag.
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            System.Diagnostics.Debugger.Break();
                        }
                        // The control is a WPF element, so it is created through the application
                        // dispatcher rather than on the calling thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            tagInput = new Controls.TagsDropOutControl();
                        });
                        tagInput.TagsItemSourse = new System.Collections.ObjectModel.ObservableCollection<TagsModelRpc>();
                        tagInput.TagsItemSourse.Add(new TagsModelRpc { Tag = "DEFAULT_TAG".GetLocalizedString(), TagIconColor = TagsToBrush.GetTagIconFromName("DEFAULT_TAG".GetLocalizedString()), RecordUUId = datamodel?.RecordUUID, VaultUUId = datamodel?.RpcRecord.VaultUUID });
                    }
                    // Adds each non-empty tag from the control that is not already in the list. A
                    // failure in this loop is ignored, and the list keeps what it has.
                    try
                    {
                        if (tagInput != null)
                            foreach (var itemFromControl in tagInput.TagsItemSourse)
                            {
                                if (!container.ContainsKey(itemFromControl.Tag))
                                    if (tags.All(i => i.Tag != itemFromControl.Tag))
                                        if (!itemFromControl.Tag.IsNullOrEmpty())//dont add empty tags
                                            tags.Add(new TagsModelRpc { Tag = itemFromControl.Tag, TagIconColor = TagsToBrush.GetTagIconFromName(itemFromControl.Tag), RecordUUId = datamodel?.RecordUUID, VaultUUId = datamodel?.RpcRecord.VaultUUID });
                            }
                    }
                    catch (Exception)
                    { }

                    // With stored tags, the list is widened with the stored names and then cut to
                    // the tags the control holds. The control's set is therefore final whenever a
                    // control exists.
                    if (payload2.ContainsKey("tags"))
                    {
                        // Reads each stored element's "name" field and adds names that are new and
                        // non-empty.
                        foreach (var item in payload2.Property("tags").Value)
                        {
                            if (tags.All(i => i.Tag != item.Value<string>("name")))
                                if (!item.Value<string>("name").IsNullOrEmpty())
                                    tags.Add(new TagsModelRpc { Tag = item.Value<string>("name"), TagIconColor = TagsToBrush.GetTagIconFromName(item.Value<string>("name")), RecordUUId = datamodel?.RecordUUID, VaultUUId = datamodel?.RpcRecord.VaultUUID });
                        }
                        // Walks backwards so that RemoveAt does not shift entries still to be
                        // visited. Example: list [a,b,c] with control tags {b,c} leaves [b,c].
                        // With no control nothing is removed.
                        for (int i = tags.Count() - 1; i >= 0; i--)
                        {
                            if (tagInput != null && tagInput.TagsItemSourse.Any(ie => ie.Tag == tags[i].Tag) == false)
                                tags.RemoveAt(i);
                        }
                        // The old key is removed before the add below, because JObject.Add throws
                        // on a key that already exists.
                        payload2.Remove("tags");
                        // Sorted by tag text with string.CompareTo, so the saved order does not
                        // depend on the order tags were added.
                        tags.Sort(delegate (TagsModelRpc x1, TagsModelRpc x2)
                        {
                            return x1.Tag.CompareTo(x2.Tag);
                        });
                        // Saved as a string holding the JSON array, the same form the parse above
                        // expects on the next save.
                        payload2.Add("tags", JToken.FromObject(tags).ToString());
                    }
                    else
                    {
                        // No stored tags: the list holds only the control's tags, so no filtering
                        // is needed before sorting.
                        tags.Sort(delegate (TagsModelRpc x1, TagsModelRpc x2)
                        {
                            return x1.Tag.CompareTo(x2.Tag);
                        });
                        payload2.Add("tags", JToken.FromObject(tags).ToString());
                    }
                }
                catch (Exception excep)
                { }




                // Runs after the tag step, whether or not that step failed. Any exception here
                // falls to the catch below, which still writes a "settings_expired" entry.
                try
                {
                    // The two combo boxes come from the current record grid and supply the expiry
                    // rule.
                    var frequencyComboBox = RecordGridComponents.frequencyComboBox;
                    var everyComboBox = RecordGridComponents.everyComboBox;

                    // The "password" key takes priority, so the wireless branch runs only for
                    // records without a "password" component.
                    if (payload2["password"] != null)
                    {
                        // With no frequency combo box, nothing is written here and any stored
                        // "settings_expired" stays unchanged.
                        if (frequencyComboBox != null)
                        {
                            var frequency = frequencyComboBox.SelectedItem as Views.SettingsSecurityGrid.Frequency;
                            // A frequency index other than 5 with a non-empty password stores the
                            // rule. Otherwise the next branch clears it.
                            if (frequency.index != 5 && !string.IsNullOrEmpty(payload2["password"].ToString()))
                            {
                                var expiredPasswordJSETT = new SettingsExpires();
                                expiredPasswordJSETT.Frequency = (int)frequency.index;
                                // "Every" is parsed from the selected item's text. Text that is
                                // not an integer throws, and the catch below writes settings with
                                // no rule.
                                expiredPasswordJSETT.Every = Int32.Parse(everyComboBox.SelectedItem.ToString());
                                // The change date is set to now only when the password differs
                                // from the stored one. Otherwise the previous date is carried
                                // over, so re-saving an unchanged record keeps its age.
                                if (passwordChanged)
                                {
                                    expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                                }
                                else if (payload2.ContainsKey("settings_expired"))
                                {//that means it was saved before and just got re-updated + just sent back to the server to be saved again< keep the old date
                                    // "settings_expired" is itself a JSON string inside the
                                    // components, so it is parsed from its raw text.
                                    var js = JObject.Parse(payload2["settings_expired"].ToString()).ToObject<SettingsExpires>();
                                    if (js.Password_change_date_unix != null)
                                        expiredPasswordJSETT.Password_change_date_unix = js.Password_change_date_unix;
                                }


                                // Remove then Add replaces the entry, because Add alone throws on
                                // an existing key.
                                if (!payload2.ContainsKey("settings_expired"))
                                {
                                    payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                                }
                                else
                                {
                                    payload2.Remove("settings_expired");
                                    payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                                }
                            }
                            else if (frequency.index == 5 || string.IsNullOrEmpty(payload2["password"].ToString()))
                            {
                                // Index 5 or an empty password: Frequency and Every are written as
                                // null, but the change date follows the same rule as above.
                                var expiredPasswordJSETT = new SettingsExpires();
                                expiredPasswordJSETT.Frequency = null;
                                expiredPasswordJSETT.Every = null;
                                if (passwordChanged)
                                {
                                    expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                                }
                                else if (payload2.ContainsKey("settings_expired"))
                                {//that means it was saved before and just got re-updated + just sent back to the server to be saved again< keep the old date
                                    var js = JObject.Parse(payload2["settings_expired"].ToString()).ToObject<SettingsExpires>();
                                    if (js.Password_change_date_unix != null)
                                        expiredPasswordJSETT.Password_change_date_unix = js.Password_change_date_unix;
                                }

                                if (!payload2.ContainsKey("settings_expired"))
                                {
                                    payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                                }
                                else
                                {
                                    payload2.Remove("settings_expired");
                                    payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                                }
                            }
                            else if (passwordChanged)
                            {//only in this case I must update "password changed date"
                                var expiredPasswordJSETT = new SettingsExpires();
                                expiredPasswordJSETT.Frequency = null;
                                expiredPasswordJSETT.Every = null;
                                expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                                if (!payload2.ContainsKey("settings_expired"))
                                {
                                    payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                                }
                                else
                                {
                                    payload2.Remove("settings_expired");
                                    payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                                }
                            }
                        }
                    }
                    else if (payload2["wireless_network_password"] != null && frequencyComboBox != null)
                    {
                        // Same rule as the password branch, applied to the wireless password
                        // value. This branch needs the frequency combo box to be present.
                        var frequency = frequencyComboBox.SelectedItem as Views.SettingsSecurityGrid.Frequency;
                        if (frequency.index != 5 && !string.IsNullOrEmpty(payload2["wireless_network_password"].ToString()))
                        {
                            var expiredPasswordJSETT = new SettingsExpires();
                            expiredPasswordJSETT.Frequency = (int)frequency.index;
                            // Same parse as for the password branch. Non-integer text goes to the
                            // catch below.
                            expiredPasswordJSETT.Every = Int32.Parse(everyComboBox.SelectedItem.ToString());
                            if (passwordChanged)
                            {
                                expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                            }
                            else if (payload2.ContainsKey("settings_expired"))
                            {//that means it was saved before and just got re-updated + just sent back to the server to be saved again< keep the old date
                                var js = JObject.Parse(payload2["settings_expired"].ToString()).ToObject<SettingsExpires>();
                                if (js.Password_change_date_unix != null)
                                    expiredPasswordJSETT.Password_change_date_unix = js.Password_change_date_unix;
                            }


                            if (!payload2.ContainsKey("settings_expired"))
                            {
                                payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                            }
                            else
                            {
                                payload2.Remove("settings_expired");
                                payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                            }
                        }
                        else if (frequency.index == 5 || string.IsNullOrEmpty(payload2["wireless_network_password"].ToString()))
                        {
                            // Clears the rule for index 5 or an empty wireless password and keeps
                            // or renews the date as above.
                            var expiredPasswordJSETT = new SettingsExpires();
                            expiredPasswordJSETT.Frequency = null;
                            expiredPasswordJSETT.Every = null;
                            if (passwordChanged)
                            {
                                expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                            }
                            else if (payload2.ContainsKey("settings_expired"))
                            {//that means it was saved before and just got re-updated + just sent back to the server to be saved again< keep the old date
                                var js = JObject.Parse(payload2["settings_expired"].ToString()).ToObject<SettingsExpires>();
                                if (js.Password_change_date_unix != null)
                                    expiredPasswordJSETT.Password_change_date_unix = js.Password_change_date_unix;
                            }

                            if (!payload2.ContainsKey("settings_expired"))
                            {
                                payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                            }
                            else
                            {
                                payload2.Remove("settings_expired");
                                payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                            }
                        }
                        else if (passwordChanged)
                        {//only in this case I must update "password changed date"
                            var expiredPasswordJSETT = new SettingsExpires();
                            expiredPasswordJSETT.Frequency = null;
                            expiredPasswordJSETT.Every = null;
                            expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                            if (!payload2.ContainsKey("settings_expired"))
                            {
                                payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                            }
                            else
                            {
                                payload2.Remove("settings_expired");
                                payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                            }
                        }
                    }

                }
                catch (Exception excep)
                {
                    // Fallback after any failure in the expiry step: the rule is always cleared,
                    // and the date is set to now if the password changed.
                    if (passwordChanged)
                    {
                        var expiredPasswordJSETT = new SettingsExpires();
                        expiredPasswordJSETT.Frequency = null;
                        expiredPasswordJSETT.Every = null;
                        expiredPasswordJSETT.Password_change_date_unix = (ulong)UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
                        if (!payload2.ContainsKey("settings_expired"))
                        {
                            payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                        }
                        else
                        {
                            payload2.Remove("settings_expired");
                            payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                        }
                    }
                    else
                    {
                        // Unchanged password: the stored date is kept if there is one, otherwise
                        // the entry has no date. A stored "settings_expired" that cannot be parsed
                        // throws from here, outside any handler, and the exception leaves
                        // GeneratePayload.
                        var expiredPasswordJSETT = new SettingsExpires();
                        expiredPasswordJSETT.Frequency = null;
                        expiredPasswordJSETT.Every = null;
                        if (payload2.ContainsKey("settings_expired"))
                        {
                            var js = JObject.Parse(payload2["settings_expired"].ToString()).ToObject<SettingsExpires>();
                            if (js.Password_change_date_unix != null)
                                expiredPasswordJSETT.Password_change_date_unix = js.Password_change_date_unix;
                        }

                        if (!payload2.ContainsKey("settings_expired"))
                        {
                            payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                        }
                        else
                        {
                            payload2.Remove("settings_expired");
                            payload2.Add("settings_expired", JToken.FromObject(expiredPasswordJSETT).ToString());
                        }
                    }
                }
            }

            // The merged components go in last, after category and record_type.
            encodedRecordByServer.Add("components", payload2);
            return encodedRecordByServer.ToString(Formatting.None);
        }

        /// <summary>
        /// Same component and tag merge as GeneratePayload, plus compName added to
        /// "irrelevant_breaches". It neither checks the import flag nor writes expiry settings, and
        /// it leaves the static fields unchanged.
        /// </summary>
        public static string AddMarkAsIrrelevant(in RecordType datamodel, string payload, string compName)
        {
            JObject encodedRecordByServer = new JObject();
            encodedRecordByServer.Add("category", datamodel.CategoryID);
            encodedRecordByServer.Add("record_type", datamodel.ID);

            JObject payload2;
            try
            {
                if (string.IsNullOrEmpty(payload))
                {
                    payload2 = new JObject();
                }
                else
                {
                    // If parsing fails, the catch below starts from an empty object, as in
                    // GeneratePayload.
                    payload2 = JObject.Parse(payload).Value<JObject>("components");
                }
            }
            catch (Exception excep)
            {
                payload2 = new JObject();
            }

            // Record values replace stored ones field by field, and null values become empty
            // strings.
            foreach (RecordComponent component in datamodel.RecordComponents)
            {
                if (component.Field != null)
                {
                    if (!payload2.ContainsKey(component.Field))
                    {
                        payload2.Add(component.Field, JToken.FromObject(component.Value ?? ""));
                    }
                    else
                    {
                        payload2[component.Field] = JToken.FromObject(component.Value ?? "");
                    }
                }
            }

            // Breaches, like tags, are saved as a string holding a JSON array of
            // CompromisedStruct.
            var breaches = new List<CompromisedStruct>();
            if (payload2.ContainsKey("irrelevant_breaches"))
            {
                var JSONArray = JArray.Parse(payload2.Property("irrelevant_breaches").Value.ToString());
                breaches = JSONArray.ToObject<List<CompromisedStruct>>();
            }

            // A name already in the list is not added again, so marking the same breach twice
            // leaves one entry. Example: stored [{"Name":"x"}] with compName "x" stays one item,
            // and "y" makes two.
            if (!breaches.Any(i => i.Name == compName))
            {
                breaches.Add(new CompromisedStruct { Name = compName });
            }

            // Remove before Add, because JObject.Add throws if the key is still present.
            payload2.Remove("irrelevant_breaches");
            payload2.Add("irrelevant_breaches", JToken.FromObject(breaches).ToString());



            try
            {
                // Unlike GeneratePayload, the control is used whichever record it belongs to.
                var tagInput = RecordGridComponents.TagInput;
                var tags = new List<TagsModelRpc>();

                JObject container;
                if (!payload2.ContainsKey("tags"))
                {
                    container = new JObject();
                }
                else
                {
                    container = new JObject();
                    var jsonTags = JArray.Parse(payload2.Property("tags").Value.ToString());
                    tags = jsonTags.ToObject<List<TagsModelRpc>>();
                }

                try
                {
                    // If the control is missing, the loop below fails and the outer catch keeps
                    // the stored tags. If this block fails, the catch builds a new control that
                    // holds only the localized default tag, and the filter below keeps that tag alone.
                    if (tagInput != null && tagInput.TagsItemSourse == null)
                        tagInput.TagsItemSourse = new System.Collections.ObjectModel.ObservableCollection<TagsModelRpc>(tags);
                }
                catch (Exception)
                {
                    tagInput = new Controls.TagsDropOutControl();
                    tagInput.TagsItemSourse = new System.Collections.ObjectModel.ObservableCollection<TagsModelRpc>();
                    tagInput.TagsItemSourse.Add(new TagsModelRpc { Tag = "DEFAULT_TAG".GetLocalizedString(), TagIconColor = TagsToBrush.GetTagIconFromName("DEFAULT_TAG".GetLocalizedString()), RecordUUId = datamodel?.RecordUUID, VaultUUId = datamodel?.RpcRecord.VaultUUID });

                }
                // Runs outside the inner try, so a control with no item list throws to the outer
                // catch here.
                foreach (var itemFromControl in tagInput.TagsItemSourse)
                {
                    if (!container.ContainsKey(itemFromControl.Tag))
                        if (tags.All(i => i.Tag != itemFromControl.Tag))
                            if (!itemFromControl.Tag.IsNullOrEmpty())//dont add empty tags
                                tags.Add(new TagsModelRpc { Tag = itemFromControl.Tag, TagIconColor = TagsToBrush.GetTagIconFromName(itemFromControl.Tag), RecordUUId = datamodel?.RecordUUID, VaultUUId = datamodel?.RpcRecord.VaultUUID });
                }

                // Same widening, backwards filtering and sorting as in GeneratePayload. Here the
                // filter uses the control with no null check.
                if (payload2.ContainsKey("tags"))
                {
                    foreach (var item in payload2.Property("tags").Value)
                    {
                        if (tags.All(i => i.Tag != item.Value<string>("name")))
                            if (!item.Value<string>("name").IsNullOrEmpty())
                                tags.Add(new TagsModelRpc { Tag = item.Value<string>("name"), TagIconColor = TagsToBrush.GetTagIconFromName(item.Value<string>("name")), RecordUUId = datamodel?.RecordUUID, VaultUUId = datamodel?.RpcRecord.VaultUUID });
                    }
                    // Removing from the end keeps the indexes of entries not yet visited valid.
                    for (int i = tags.Count() - 1; i >= 0; i--)
                    {
                        if (tagInput.TagsItemSourse.Any(ie => ie.Tag == tags[i].Tag) == false)
                            tags.RemoveAt(i);
                    }
                    payload2.Remove("tags");
                    tags.Sort(delegate (TagsModelRpc x1, TagsModelRpc x2)
                    {
                        return x1.Tag.CompareTo(x2.Tag);
                    });
                    payload2.Add("tags", JToken.FromObject(tags).ToString());
                }
                else
                {
                    tags.Sort(delegate (TagsModelRpc x1, TagsModelRpc x2)
                    {
                        return x1.Tag.CompareTo(x2.Tag);
                    });
                    payload2.Add("tags", JToken.FromObject(tags).ToString());
                }
            }
            catch (Exception excep)
            { }
            // If the tag step threw, the components keep the breach entry and the tags written so
            // far.
            encodedRecordByServer.Add("components", payload2);


            return encodedRecordByServer.ToString(Formatting.None);
        }



        /// <summary>
        /// With payload left null, the components are built from the record alone. The call also
        /// updates passwordChanged and url.
        /// </summary>
        internal static UnsignedCharVector_t GeneratePayloadByte(RecordType recordType, string payload = null)
        {
            var encodedRecordByServer = GeneratePayload(in recordType, payload);
            // The string is encoded to UTF-16 bytes first, which is what Encoding.Convert expects
            // when told the source is Unicode.
            var myByte = Encoding.Unicode.GetBytes(encodedRecordByServer);
            // Convert turns those UTF-16 bytes into UTF-8 bytes of the same JSON text, and these
            // are wrapped in the vector.
            return new UnsignedCharVector_t(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, myByte));
        }

        /// <summary>
        /// Same UTF-8 conversion as GeneratePayloadByte, applied to the output of
        /// AddMarkAsIrrelevant for the given breach name.
        /// </summary>
        internal static UnsignedCharVector_t MarkAsIrrelevant(RecordType recordType, string compName, string payload = null)
        {
            var encodedRecordByServer = AddMarkAsIrrelevant(in recordType, payload, compName);
            var myByte = Encoding.Unicode.GetBytes(encodedRecordByServer);
            return new UnsignedCharVector_t(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, myByte));
        }
    }
}
