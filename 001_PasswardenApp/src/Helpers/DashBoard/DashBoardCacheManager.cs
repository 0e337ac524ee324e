/*
 * Loads the current login's dashboard cache from storage when constructed and writes it back on
 * Save. The constructor takes the first stored entry or a new one, and rebuilds the dictionary
 * from its json text. Save holds a private lock while it turns the dictionary into json and stores
 * it, so in-memory changes persist only through Save.
 */
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Passwarden.App.AppServices;
using RpcClientExtended.DataObjects;
using System.Collections.Generic;

namespace Passwarden.App.Helpers.DashBoard
{
    public class DashBoardCacheManager
    {
        private StorageService storageService;
        private readonly AccountService accountService;
        public DashBoardCache localStorage;
        private object sync = new object();

        public DashBoardCacheManager()
        {
            storageService = SimpleIoc.Default.GetInstance<StorageService>();
            accountService = SimpleIoc.Default.GetInstance<AccountService>();
            var data = storageService.LoadDashBoardCache(accountService.Login);

            localStorage = data.Length > 0 ? data[0] : null;
            if (localStorage == null)
            {
                localStorage = new DashBoardCache();
            }
            else if (localStorage.json != "")
            {
                localStorage.cache = JsonConvert.DeserializeObject<Dictionary<string, HaveIBeenPwnedInfoCollection>>(localStorage.json);
            }
            // Reached for a new cache, for an empty json string, and for json that deserializes to
            // null.
            if (localStorage.cache == null)
            {
                localStorage.cache = new Dictionary<string, HaveIBeenPwnedInfoCollection>();
            }
        }


        public void Save()
        {
            lock (this.sync)
            {
                localStorage.json = JsonConvert.SerializeObject(localStorage.cache);
                storageService.SaveDashBoardCache(accountService.Login, localStorage);
            }
        }
    }
}
