using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models.Import;
using Passwarden.App.Models.Import.Browser;
using Passwarden.App.Models.Import.LastPass;
using Passwarden.App.Models.Import.OnePassword;
using Passwarden.App.Models.Import.OnePasswordPUX;
using Passwarden.App.Models.Import.Safari;
using Passwarden.Stubs.Server;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.DataObjects;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// Each import format read as ImportMasterDialogViewModel's AddCommand reads the file, then converted
    /// as its ImportBase(...) does, one level below the view model (it names WPF types). The templates
    /// come from the server stand-in as SyncService loads them; SyncService is built from the parts
    /// CreateNewLocalRecord uses (CryptoService's constructor loads WPF under Mono, so it is left null).
    /// </summary>
    public class ImportTests : IDisposable
    {
        private readonly BackendServer server = new BackendServer();
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly RpcVault vault = new RpcVault { VaultUUID = "vault-1" };

        public ImportTests()
        {
            server.Start(LoopbackHttp.FreePort());
            ClientRpcModule.ClearHeadersCache();
            Directory.CreateDirectory(dir);
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);
            SimpleIoc.Default.Register<IRequestUIService, RequestUIService>();
            SimpleIoc.Default.Register<ISettings, Settings>();
            SimpleIoc.Default.GetInstance<ISettings>().LoadCommon();
            SimpleIoc.Default.Register<AesEncoder>();
            SimpleIoc.Default.Register<StorageService>();
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dir, true);
            SimpleIoc.Default.Reset();
        }

        /// <summary>Signs in and loads the record templates as SyncService does on login.</summary>
        private async Task LoadTemplates()
        {
            var rpc = new RpcServiceExtended(new RequestBuilder(new RpcLibraryTests.InfoProvider()), AccountRpcTests.ServerClient(server),
                new RpcLibraryTests.Localizer());
            await AccountRpcTests.Register(rpc, server, "ann@example.org");
            await rpc.LoginPlainAsync("ann@example.org", AccountRpcTests.Password);
            RecordTypeHelper.UITypesSerializer = await rpc.GetUITypes("0");
            RecordTypeHelper.InitializeInternalVaultRecordOptionsArray();
            RecordTypeHelper.AddInternalVaultRecordOption("Mine", vault.VaultUUID);
            SimpleIoc.Default.Register(() => new SyncService(Messenger.Default, rpc, null, SimpleIoc.Default.GetInstance<StorageService>(), null, null));
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>As ImportBase(...) in the view model: nulls dropped, each converted into the vault.</summary>
        private RecordType[] Convert(ImportBase[] raw)
        {
            return raw.Where(cur => cur != null).Select(cur => cur.Convert(vault)).Where(cur => cur != null).ToArray();
        }

        private static string Value(RecordType record, string field)
        {
            return record.RecordComponents.FirstOrDefault(c => c.Field == field)?.Value?.ToString();
        }

        private static void AssertLogin(RecordType record, string title, string login, string password, string url, string loginField = "username")
        {
            Assert.Equal(RecordType.Login, record.ID);
            Assert.Equal(new[] { title, login, password, url }, new[] { "title", loginField, "password", "url" }.Select(f => Value(record, f)).ToArray());
            Assert.Equal("vault-1", record.RecordComponents[1].Value);
        }

        /// <summary>As AddCommand reads a .csv for the selected option.</summary>
        private ImportBase[] ReadCsv(string option, string text)
        {
            using (var reader = new StreamReader(Write(option + ".csv", text)))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                csv.Configuration.HeaderValidated = null;
                csv.Configuration.MissingFieldFound = null;
                if (option != "Dashlane")
                {
                    return option == "Browser" ? csv.GetRecords<DefaultBrowserRecord>().ToArray() : option == "Firefox" ? csv.GetRecords<FirefoxRecord>().ToArray()
                        : option == "Safari" ? csv.GetRecords<ImportFromSafariCSV>().ToArray() : option == "LastPass" ? csv.GetRecords<LastPassRecord>().ToArray()
                        : (ImportBase[])csv.GetRecords<OnePasswordCSV>().ToArray();
                }
                csv.Read();
                csv.ReadHeader();
                var type = DashlaneRecordHelper.GetImportType(csv.Context.HeaderRecord).GetType();
                var list = new List<ImportBase>();
                while (csv.Read())
                {
                    list.Add(csv.GetRecord(type) as ImportBase);
                }
                return list.ToArray();
            }
        }

        public static IEnumerable<object[]> CsvFiles
        {
            get
            {
                return new[]
                {
                    new object[] { "Browser", "name,url,username,password\nMail,https://mail.example.org/,ann,s3cret!\nShop,https://shop.example.org/,ann2,pw2\n",
                        "Mail", "ann", "s3cret!", "https://mail.example.org/", "username" },
                    new object[] { "Firefox", "url,username,password,httpRealm,formActionOrigin,guid,timeCreated,timeLastUsed,timePasswordChanged\n"
                        + "https://mail.example.org,ann,s3cret!,,https://mail.example.org,{a1},1600000000000,1600000000000,1600000000000\n"
                        + "https://shop.example.org,ann2,pw2,,,{a2},1600000000000,1600000000000,1600000000000\n",
                        "https://mail.example.org", "ann", "s3cret!", "https://mail.example.org", "username" },
                    new object[] { "Safari", "Title,URL,Username,Password,Notes,OTPAuth\nMail,https://mail.example.org/,ann,s3cret!,,\nShop,https://shop.example.org/,ann2,pw2,,\n",
                        "Mail", "ann", "s3cret!", "https://mail.example.org/", "username" },
                    new object[] { "LastPass", "url,username,password,totp,extra,name,grouping,fav\nhttps://mail.example.org/,ann,s3cret!,,,Mail,Work,0\n"
                        + "http://sn,,,,a note,Note,,0\n", "Mail", "ann", "s3cret!", "https://mail.example.org/", "username" },
                    new object[] { "OnePassword", "Title,Url,Username,Password,OTPAuth,Favorite,Archived,Tags,Notes\nLogin,https://mail.example.org/,ann,s3cret!,,false,false,,\n"
                        + "Shop,https://shop.example.org/,ann2,pw2,,false,false,,\n", "Login", "ann", "s3cret!", "https://mail.example.org/", "username" },
                    new object[] { "Dashlane", "username,username2,username3,title,password,note,url,category,otpSecret\n"
                        + "ann@example.org,ann,,Mail,s3cret!,,https://mail.example.org/,,\nbob@example.org,bob,,Shop,pw2,,https://shop.example.org/,,\n",
                        "Mail", "ann@example.org", "s3cret!", "https://mail.example.org/", "email" },
                };
            }
        }

        /// <summary>The 1Password CSV's Title column picks the kind ("Login", "Password", else a secure note) and is the title.</summary>
        [Theory]
        [MemberData(nameof(CsvFiles))]
        public async Task A_csv_export_gives_its_rows_as_records_in_the_chosen_vault(string option, string text, string title, string login, string password,
            string url, string loginField)
        {
            await LoadTemplates();
            var records = Convert(ReadCsv(option, text));

            Assert.Equal(2, records.Length);
            AssertLogin(records[0], title, login, password, url, loginField);
        }

        [Fact]
        public async Task A_lastpass_typed_note_becomes_a_record_of_its_kind()
        {
            await LoadTemplates();
            var records = Convert(ReadCsv("LastPass", "url,username,password,totp,extra,name,grouping,fav\nhttp://sn,,,,\"NoteType:Email Account\nLanguage:en-US\n"
                + "Username:ann\nPassword:s3cret!\nServer:imap.example.org\nPort:993\nType:IMAP\nSMTP Server:smtp.example.org\nSMTP Port:465\nNotes:\",Work mail,,0\n"));

            var mail = Assert.Single(records);
            Assert.Equal(RecordType.emailAccount, mail.ID);
            Assert.Equal(new[] { "Work mail", "ann", "s3cret!", "imap.example.org", "smtp.example.org" },
                new[] { "title", "username", "password", "incoming_mail_server", "outgoing_mail_server" }.Select(f => Value(mail, f)).ToArray());
        }

        [Fact]
        public async Task A_1pux_archive_gives_the_items_of_its_export_data()
        {
            await LoadTemplates();
            var item = new
            {
                categoryUuid = "001",
                overview = new { title = "Mail", url = "https://mail.example.org/" },
                details = new { notesPlain = "", loginFields = new[] { new { name = "username", value = "ann", designation = "username" },
                    new { name = "password", value = "s3cret!", designation = "password" } } },
            };
            var export = JsonConvert.SerializeObject(new { accounts = new[] { new { attrs = new { name = "Ann" }, vaults = new[] {
                new { attrs = new { name = "Personal" }, items = new[] { item, item } } } } } });
            var path = Path.Combine(dir, "export.1pux");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("export.data").Open()))
                {
                    writer.Write(export);
                }
            }

            // As AddCommand reads a .1pux.
            string jsonText = null;
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries.Where(e => e.Name == "export.data"))
                {
                    using (var sr = new StreamReader(entry.Open(), Encoding.UTF8))
                    {
                        jsonText = sr.ReadToEnd();
                    }
                }
            }
            var file = JsonConvert.DeserializeObject<OnePasswordFilePUX>(jsonText);
            var records = Convert(file.Accounts.SelectMany(cur => cur.Vaults.SelectMany(a => a.Items)).ToArray());

            Assert.Equal(2, records.Length);
            AssertLogin(records[0], "Mail", "ann", "s3cret!", "https://mail.example.org/");
        }

        [Fact]
        public async Task A_1pux_item_without_sections_or_card_type_is_imported_with_its_title()
        {
            await LoadTemplates();
            var card = new { categoryUuid = "002", overview = new { title = "Visa" }, details = new { notesPlain = "",
                sections = new[] { new { title = "", fields = new[] { new { id = "ccnum", value = new { creditCardNumber = "4111111111111111" } } } } } } };
            var database = new { categoryUuid = "102", overview = new { title = "Orders" }, details = new { notesPlain = "n" } };
            var server = new { categoryUuid = "110", overview = new { title = "Build box" }, details = new { notesPlain = "n" } };
            var file = JsonConvert.DeserializeObject<OnePasswordFilePUX>(JsonConvert.SerializeObject(new { accounts = new[] { new { attrs = new { name = "Ann" },
                vaults = new[] { new { attrs = new { name = "Personal" }, items = new object[] { card, database, server } } } } } }));

            var records = Convert(file.Accounts.SelectMany(cur => cur.Vaults.SelectMany(a => a.Items)).ToArray());

            Assert.Equal(new[] { "Visa", "Orders", "Build box" }, records.Select(r => Value(r, "title")).ToArray());
            Assert.Equal("4111111111111111", Value(records[0], "card_number"));
        }

        [Fact]
        public async Task A_dashlane_secure_note_keeps_its_text_as_the_note()
        {
            await LoadTemplates();
            var note = Assert.Single(Convert(ReadCsv("Dashlane", "title,note\nShopping,milk and eggs\n")));

            Assert.Equal("milk and eggs", Value(note, "notes"));
        }

        [Fact]
        public async Task A_1pif_file_gives_the_items_between_its_separator_lines()
        {
            await LoadTemplates();
            const string separator = "***5642bee8-a5ff-11dc-8314-0800200c9a66***";
            var path = Write("export.1pif", string.Join("\n",
                "{\"uuid\":\"A1\",\"typeName\":\"webforms.WebForm\",\"title\":\"Mail \",\"location\":\"https://mail.example.org/\",\"secureContents\":"
                    + "{\"URLs\":[{\"label\":\"\",\"url\":\"https://mail.example.org/\"}],\"fields\":[{\"name\":\"username\",\"value\":\"ann\",\"designation\":\"username\"},"
                    + "{\"name\":\"password\",\"value\":\"s3cret!\",\"designation\":\"password\"}]}}",
                separator,
                "{\"uuid\":\"A2\",\"typeName\":\"securenotes.SecureNote\",\"title\":\"Note\",\"secureContents\":{\"notesPlain\":\"a note\"}}",
                separator, ""));

            // As AddCommand reads a .1pif.
            var filtered = new string(File.ReadAllLines(path).SelectMany(i => i.StartsWith("***") ? "," : i).ToArray());
            var model = JsonConvert.DeserializeObject<OnePasswordModel>("{\"Records\": [" + filtered + "]}");
            var records = Convert(model.AllRecords.ToArray());

            Assert.Equal(2, records.Length);
            AssertLogin(records[0], "Mail", "ann", "s3cret!", "https://mail.example.org/");
        }
    }
}
