/*
 * Keeps HaveIBeenPwned results by key in memory, but stores them only through the json string,
 * since the dictionary is excluded from BSON and JSON serialization. MemberClone takes json and
 * the same dictionary reference from another DashBoardCache, then raises DataUpdated.
 */
using LiteDB;
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Passwarden.App.Helpers.DashBoard
{
    public class DashBoardCache : StorageCapable, CustomDeepClonable
    {
        [JsonIgnore]
        public bool StoredWithError { get; set; }
        [BsonIgnore]
        [JsonIgnore]
        public Dictionary<string, HaveIBeenPwnedInfoCollection> cache { get; set; }

        public string json { get; set; }
        public Action DataUpdated { get; set; }

        public void Clear()
        {
            // ToList snapshots the keys so entries can be removed inside the loop; an entry dated
            // 25 hours ago goes, one dated 23 hours ago stays.
            foreach (var i in cache.Keys.ToList())
            {
                if (((TimeSpan)(DateTime.Now - cache[i].Date)).TotalHours > 24)
                {
                    cache.Remove(i);
                }
            }
        }

        public void MemberClone(CustomDeepClonable clonable)
        {
            if (!(clonable is DashBoardCache s))
            {
                return;
            }

            json = s.json;
            cache = s.cache;
            DataUpdated?.Invoke();
        }

        public void MemberClone(CustomDeepClonable clonable, Func<string, string, string> cryptoDelegate)
        {
            MemberClone(clonable);
        }
    }

}
