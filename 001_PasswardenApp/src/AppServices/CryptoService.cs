/*
 * Wraps a native CryptoModule for a password-manager client. It creates, opens and re-keys
 * keychains protected by a master password or a recovery key, registers service keypairs and vault
 * keys with the module, and encrypts and decrypts record payloads per vault. Crypto params,
 * keychains and service keypairs come from the RPC service and are cached through StorageService,
 * so InitFromOffline can rebuild the module without the network. The methods share mutable state:
 * _cryptoModule, the open keychain UUID and revision, lastKeyPairs and
 * rpcService.CurrentKeyPairUUID. The module must get preferred params and keychains before
 * StartProcessingMaster opens a keychain, and StartProcessingMaster throws when there is no
 * module; service keypairs and vaults are registered after that. After an open or a key change,
 * the access token is signed with the keychain and with its service keypair, and both signatures
 * are set as request headers through ClientRpcModule.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Newtonsoft.Json;
using Passwarden.App.Helpers;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Owns the native module for the whole session. Lock and OnLogout release it, and Dispose
    /// disposes only the module. Many operations retry once after UpdateServiceKeyChain when the
    /// module reports service_keychain_not_found, and the recursive flag stops a second retry.
    /// </summary>
    public class CryptoService : IDisposable
    {
        /// <summary>
        /// Asks the default log manager for a logger on every access; the logger is not kept in a
        /// field.
        /// </summary>
        private static ILogger Logger { get => LogManagerFactory.DefaultLogManager.GetLogger<CryptoService>(); }
        private readonly AccountService accountService;
        private readonly IMessenger messenger;
        private readonly IRpcServiceExtended rpcService;
        private readonly StorageService storageService;
        /// <summary>
        /// Master password from the last create, open or change. GetRecoveryKeyString uses it
        /// later, so it must outlive the call that set it; it is disposed when StartCreateMaster or
        /// StartProcessingMaster replaces it, and in Lock.
        /// </summary>
        private MasterPassword_t _masterPass;
        /// <summary>
        /// Buffer handed out by reference from GetRefenceToCharPassword, so the caller fills the
        /// password characters in place rather than copying them into a string.
        /// </summary>
        private UnsignedCharVector_t _charVector;
        /// <summary>
        /// UUID of the service keychain made by the last non-paranoid CreateServiceKeyChain call.
        /// </summary>
        private ServiceKeyChainUUID_t currentOpenService;
        private CryptoModule _cryptoModule;

        private string currentUUIDString;

        /// <summary>
        /// Setting this property can have side effects; Lock writes the backing field directly to
        /// avoid them. Example: null to "A" sends CurrentKeyChainInitialized. "A" to "B" while
        /// processChange is true calls ForceClear and sends CurrentKeyChainChanged. "A" to "A"
        /// sends nothing.
        /// </summary>
        private string CurrentUUIDString
        {
            get { return currentUUIDString; }
            set
            {
                if (string.IsNullOrEmpty(currentUUIDString) && value != null)
                {
                    messenger.SendEx(AppMessages.CurrentKeyChainInitialized, value);
                }
                // Setting null over a non-empty value also counts as a change here. processChange
                // is false after a paranoid StartCreateMaster, so later switches skip the account
                // clear and the message until StartProcessingMaster sets it back to true.
                if (!string.IsNullOrEmpty(currentUUIDString) && currentUUIDString != value && processChange)
                {
                    accountService.ForceClear();
                    messenger.SendEx(AppMessages.CurrentKeyChainChanged, value);
                }
                currentUUIDString = value;
            }
        }

        /// <summary>
        /// Revision of the open keychain. SetLastKeyPairs passes it as the parent revision when it
        /// has to create a missing service keychain.
        /// </summary>
        private string currentRevision;
        private KeyChainUUID_t currentOpen;
        /// <summary>
        /// Encrypt public key of the paranoid service keychain, as a string. ShareVaultsToParanoid
        /// wraps vault keys to it, and serviceKcUuidTmp names the keypair they are attached to.
        /// Only the paranoid branch of CreateServiceKeyChain sets these two fields.
        /// </summary>
        private string serviceKcKeypairEncTmp;
        private string serviceKcUuidTmp;
        /// <summary>
        /// UUID string of the paranoid keychain. GetRecoveryKeyString reads it while _proxyKC is
        /// set.
        /// </summary>
        private string newKcUUIDtmp;
        /// <summary>
        /// Service keypairs as last fetched from the server or loaded from the offline cache. It
        /// starts as an empty response whose Data can stay null until UpdateServiceKeyChain or
        /// InitFromOffline fills it, and the methods that read it guard for that.
        /// </summary>
        private KeyPairsResponse lastKeyPairs = new KeyPairsResponse();
        /// <summary>
        /// Gates the account clear and the change message in the CurrentUUIDString setter.
        /// StartCreateMaster sets it to false for a paranoid keychain and to true otherwise;
        /// StartProcessingMaster sets it to true.
        /// </summary>
        private bool processChange = true;
        private PubKey_t _proxyPub;
        private ServiceKeyChainUUID_t _proxyUUID;
        /// <summary>
        /// A non-null _proxyKC tells GetRecoveryKeyString to serve the paranoid keychain once.
        /// GetRecoveryKeyString and DropParanoidKeyChain clear it.
        /// </summary>
        private KeyChainUUID_t _proxyKC;
        private List<(string, string)> serviceKpTuples = new List<(string, string)>();

        /// <summary>
        /// Subscribes to Logout and runs the runtime check synchronously. If the runtime is
        /// missing, construction blocks while the installer runs, for up to the one-minute timeout.
        /// </summary>
        public CryptoService(AccountService accountService, IMessenger messenger, IRpcServiceExtended rpcService, StorageService storageService)
        {
            this.accountService = accountService;
            this.messenger = messenger;
            this.rpcService = rpcService;
            this.storageService = storageService;
            this.messenger.Subscribe(AppMessages.Logout, this, OnLogout, true);
            CheckInstallWinDependencies();
        }

        /// <summary>
        /// Clears the module data before disposing it. Unlike Lock, it keeps the master password
        /// and the keychain UUID. Exceptions are swallowed, so if clearData throws, the module
        /// stays assigned and is not disposed.
        /// </summary>
        private void OnLogout()
        {
            try
            {
                if (_cryptoModule != null)
                {
                    _cryptoModule.clearData();
                    _cryptoModule.Dispose();
                    _cryptoModule = null;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Checks the password by opening a keychain with it, second argument false, and comparing
        /// the UUID it opens with the current one. Only a match on the current keychain yields a
        /// recovery key. A password that opens a different keychain, or none, throws with
        /// incorrect_password. The MasterPassword_t built here is not stored.
        /// </summary>
        public string GetRecoveryKeyFromMaster(UnsignedCharVector_t password)
        {
            MasterPassword_t masterPassword = new MasterPassword_t(new SensitiveChars_t(password));
            var openRes = _cryptoModule.tryOpenKeyChain(masterPassword, false);
            var ownerKC = openRes.output.uuid;
            // UUIDs are compared as the UTF-8 text of the module's char vector. An empty UUID
            // never matches.
            var uuidString = Encoding.UTF8.GetString(ownerKC.toUCharVector().ToArray());
            if (openRes.status == StatusCode.ok && !string.IsNullOrEmpty(uuidString) && uuidString == CurrentUUIDString)
            {
                // Uses the same password object to derive the key; a non-ok status from the module
                // becomes a CryptoException carrying that status.
                var recovery = _cryptoModule.getRecoveryKey(new KeyChainUUID_t(currentUUIDString), masterPassword);
                if (recovery.status != StatusCode.ok)
                {
                    throw new CryptoException("Cannot generate recovery", recovery.status);
                }
                return Encoding.UTF8.GetString(recovery.output.toUCharVector().ToArray());
            }
            throw new CryptoException("Cannot generate recovery", StatusCode.incorrect_password);
        }
        /// <summary>
        /// Returns a reference to the field, so the caller's writes land in the vector that later
        /// password methods receive. Each call disposes the previous buffer first, so a reference
        /// obtained earlier points at a disposed vector.
        /// </summary>
        public ref UnsignedCharVector_t GetRefenceToCharPassword()
        {
            _charVector?.Dispose();
            _charVector = null;
            _charVector = new UnsignedCharVector_t();
            return ref _charVector;
        }

        /// <summary>
        /// Loads the last cached init params, keychains and service keypairs into the module.
        /// Returns false if any of the three is missing or empty, or if any step throws. All
        /// exceptions are swallowed.
        /// </summary>
        public bool InitFromOffline()
        {
            // These three cache entries are written by UpdateKeyChainTask, GetNewKeychainTask and
            // the SetLastKeyPairs methods. One stale entry can mix with fresher ones, because each
            // is saved separately.
            try
            {
                var initParams = storageService.ReadCryptoParams(CryptoType.InitParams);
                var keychain = storageService.ReadCryptoParams(CryptoType.Keychain);
                var skc = storageService.ReadCryptoParams(CryptoType.ServiceKeyChain);
                if (string.IsNullOrEmpty(initParams) || string.IsNullOrEmpty(keychain) || string.IsNullOrEmpty(skc))
                {
                    throw new Exception("No valid data to start offline");
                }
                if (_cryptoModule == null)
                {
                    _cryptoModule = new CryptoModule();
                }
                // Params go in before keychains, the same order the online path uses.
                _cryptoModule.setPreferredParams(initParams);

                _cryptoModule.addKeyChains(initKeychainVector(JsonConvert.DeserializeObject<RpcKeyChain[]>(keychain)));
                // The service keypairs are only kept in lastKeyPairs here. They reach the module
                // when SetLastKeyPairs runs after a keychain is opened.
                lastKeyPairs = new KeyPairsResponse {
                    Data = JsonConvert.DeserializeObject<RpcPasswardenKeyPair[]>(skc),
                };
                return true;
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Refreshes crypto params and all keychains from the server into the module, made anew
        /// when none is open. On network failure it falls back to the offline cache. A 503
        /// response is treated as an expired session. An unlock first empties the module, so it
        /// holds no keys opened before it.
        /// </summary>
        public async Task UpdateKeyChainTask(bool unlock = false)
        {
            if (unlock)
            {
                // Clearing happens before any network call, so an unlock that later fails still
                // leaves an emptied module.
                _cryptoModule?.clearData();
            }
            try
            {
                // Params are requested first but applied only after the keychain fetch also
                // succeeds.
                var cpr = await rpcService.GetCryptoParams();
                // Keychains are fetched and cached before the module is touched. A failed fetch
                // throws here and leaves the existing module as it was.
                KeyChainVector_t kcv = await GetNewKeychainTask();
                if (cpr.Success && cpr.Data != null)
                {
                    // An open module takes the refreshed keychains and, unless this is an unlock,
                    // keeps the keys opened in it.
                    if (_cryptoModule == null)
                    {
                        _cryptoModule = new CryptoModule();
                    }
                    // The params are stored as compact JSON text, and the same string is cached
                    // for InitFromOffline.
                    var str = cpr.Data.ToString(Formatting.None);
                    _cryptoModule.setPreferredParams(str);
                    storageService.SaveCryptoParams(str, CryptoType.InitParams);
                }
                else
                {
                    throw new Exception("Inner error");
                }

                // Keychains are added only after setPreferredParams on the module.
                _cryptoModule.addKeyChains(kcv);
            }
            catch (Exception ex)
            {
                // Outcomes: a ResponseException with code 503 raises the session-expired event,
                // and one whose inner exception is a Flurl HTTP error falls back to the cache;
                // both can happen for one exception. A bare Flurl error, or an exception wrapping
                // one, also falls back. All other exceptions, including the "Inner error" thrown
                // above, are swallowed with the module unchanged.
                if (ex is ResponseException rx)
                {
                    if (rx.ResponseCode == 503)
                    {
                        await (rpcService as RpcServiceDecorator).InvokeSessionExpiredEvent();
                    }
                    if (ex.InnerException != null && ex.InnerException is Flurl.Http.FlurlHttpException)
                    {
                        InitFromOffline();
                    }
                }
                else if (ex is Flurl.Http.FlurlHttpException || ex.InnerException is Flurl.Http.FlurlHttpException)
                {
                    InitFromOffline();
                }
            }
        }

        /// <summary>
        /// Flattens each keychain into one entry per key pair: the current pair plus each old pair,
        /// all carrying the keychain's UUID. Example: a keychain with two old pairs yields three
        /// entries with the same uuid and different revision UUIDs. Null encrypted keys, revision,
        /// replaced-by and UUID strings become ""; salts and key pair fields are passed as they
        /// are. OldKeyPairs must not be null, or the foreach throws.
        /// </summary>
        private KeyChainVector_t initKeychainVector(RpcKeyChain[] data)
        {
            KeyChainVector_t kcv = new KeyChainVector_t();
            foreach (var item in data)
            {
                kcv.Add(new KeyChain
                {
                    client_salt = new KeyChainSalt_t(item.CurrentKeyPair.ClientSalt),
                    encrypted_key = new EncryptedKey_t(item.CurrentKeyPair.EncryptedKey ?? ""),
                    keypair_encrypt = new KeyPair
                    {
                        privkey = new PrivKey_t(item.CurrentKeyPair.EncKeyPair.PrivateKey),
                        pubkey = new PubKey_t(item.CurrentKeyPair.EncKeyPair.PublicKey)
                    },
                    keypair_sign = new KeyPair
                    {
                        privkey = new PrivKey_t(item.CurrentKeyPair.SignKeyPair.PrivateKey),
                        pubkey = new PubKey_t(item.CurrentKeyPair.SignKeyPair.PublicKey)
                    },
                    replaced_by_uuid = new KeyChainRevisionUUID_t(item.CurrentKeyPair.ReplacedUUID ?? ""),
                    revision_uuid = new KeyChainRevisionUUID_t(item.CurrentKeyPair.RevisionUUID ?? ""),
                    uuid = new KeyChainUUID_t(item.UUID ?? ""),
                });
                // Old revisions are kept so the module can still open data tied to a keychain
                // revision that has been replaced.
                foreach (var oKp in item.OldKeyPairs)
                {
                    kcv.Add(new KeyChain
                    {
                        client_salt = new KeyChainSalt_t(oKp.ClientSalt),
                        encrypted_key = new EncryptedKey_t(oKp.EncryptedKey ?? ""),
                        keypair_encrypt = new KeyPair
                        {
                            privkey = new PrivKey_t(oKp.EncKeyPair.PrivateKey),
                            pubkey = new PubKey_t(oKp.EncKeyPair.PublicKey)
                        },
                        keypair_sign = new KeyPair
                        {
                            privkey = new PrivKey_t(oKp.SignKeyPair.PrivateKey),
                            pubkey = new PubKey_t(oKp.SignKeyPair.PublicKey)
                        },
                        replaced_by_uuid = new KeyChainRevisionUUID_t(oKp.ReplacedUUID ?? ""),
                        revision_uuid = new KeyChainRevisionUUID_t(oKp.RevisionUUID ?? ""),
                        uuid = new KeyChainUUID_t(item.UUID ?? ""),
                    });
                }
            }
            return kcv;
        }

        private async Task<KeyChainVector_t> GetNewKeychainTask()
        {
            // The raw server response is cached before conversion, so an offline start
            // deserializes the same shape through initKeychainVector.
            var keyChains = await rpcService.GetAllKeyChains();
            storageService.SaveCryptoParams(JsonConvert.SerializeObject(keyChains.Data), CryptoType.Keychain);
            return initKeychainVector(keyChains.Data);
        }

        /// <summary>
        /// Does nothing without a module. With a keychain open, it first refreshes the keychain
        /// signature header. Then it reloads all keypairs from account status. A failed request is
        /// swallowed, and the cached lastKeyPairs is registered instead. A null access token is
        /// signed as the literal text "null".
        /// </summary>
        public async Task UpdateServiceKeyChain()
        {
            if (_cryptoModule == null)
            {
                return;
            }
            if (currentUUIDString != null)
            {
                ClientRpcModule.AddHeaderItem(ClientRpcModule.SignKCKey, _cryptoModule.signData(new KeyChainUUID_t(currentUUIDString), new PlaintextData_t(rpcService.CurrentAccessToken ?? "null")).output.@get());
            }
            try
            {
                lastKeyPairs.Data = (await rpcService.GetAccountStatusAsync(true)).AllKeyPairs;
            }
            catch
            {

            }
            
            await SetLastKeyPairsAsync();
        }

        /// <summary>
        /// Async counterpart of SetLastKeyPairs. With no open keychain (currentUUIDString null), it
        /// registers every keypair rather than none. It awaits each key fix. It creates a missing
        /// service keychain only when a revision is known.
        /// </summary>
        private async Task SetLastKeyPairsAsync()
        {
            if (lastKeyPairs == null || lastKeyPairs.Data == null)
            {
                return;
            }
            // The current keypair is the first whose KeychainUUID equals the open keychain. With
            // no keychain open, string.CompareTo(null) returns 1, so nothing matches and the value
            // becomes null.
            rpcService.CurrentKeyPairUUID = lastKeyPairs.Data.FirstOrDefault(i => i.KeychainUUID.CompareTo(currentUUIDString) == 0)?.KeypairUUID;
            // Where is lazy. The loop and the later SerializeObject each re-run the filter over
            // lastKeyPairs.Data, so the cached copy includes any entry SendKeyPairFix wrote back
            // during the loop.
            var skc = lastKeyPairs.Data.Where(i => currentUUIDString == null || i.KeychainUUID == currentUUIDString);
            foreach (var item in skc)
            {
                var stat = _cryptoModule.addServiceKeyChain(new ServiceKeyChain
                {
                    client_salt = new KeyChainSalt_t(item.ClientSalt),
                    parent_uuid = new KeyChainUUID_t(item.KeychainUUID),
                    uuid = new ServiceKeyChainUUID_t(item.KeypairUUID),
                    parent_revision_uuid = new KeyChainRevisionUUID_t(item.KeychainRevisionUUID),
                    encrypted_key = new EncryptedKey_t(item.EncryptedKey),
                    keypair_encrypt = new KeyPair
                    {
                        pubkey = new PubKey_t(item.EncKeyPair.PublicKey),
                        privkey = new PrivKey_t(item.EncKeyPair.PrivateKey)
                    },
                    keypair_sign = new KeyPair
                    {

                        pubkey = new PubKey_t(item.SignKeyPair.PublicKey),
                        privkey = new PrivKey_t(item.SignKeyPair.PrivateKey)
                    },
                });
                // service_key_changed means the module re-encrypted the service key under a newer
                // keychain revision. The new key and revision are sent to the server, with the
                // stored key pairs, salt and metadata kept as they were.
                if (stat.status != StatusCode.ok)
                {
                    if (stat.status == StatusCode.service_key_changed)
                    {
                        var TempKp = item;
                        var request = new RpcPasswardenKeyPairEdit
                        {
                            EncryptedKey = stat.output.service_encrypted_key.@get(),
                            KeychainRevisionUUID = stat.output.keychain_revision_uuid.@get(),
                            EncKeyPair = TempKp.EncKeyPair,
                            SignKeyPair = TempKp.SignKeyPair,
                            ClientSalt = TempKp.ClientSalt,
                            ClientMetadata = TempKp.ClientMetadata,
                        };
                        await SendKeyPairFix(request, stat.output.service_keychain_uuid.@get());
                    }
                }
            }
            // The filtered keypairs become the offline cache that InitFromOffline reads back.
            storageService.SaveCryptoParams(
                JsonConvert.SerializeObject(skc),
                CryptoType.ServiceKeyChain
            );
            // No keypair belongs to the open keychain, so one is created under it and the method
            // returns. That path skips the header signing and vault loading below; on success
            // CreateServiceKeyChain sets its own keypair header.
            if (lastKeyPairs.Data == null || (rpcService.CurrentKeyPairUUID == null && currentRevision != null))
            {
                await CreateServiceKeyChain(false, currentOpen, new KeyChainRevisionUUID_t(currentRevision));
                return;
            }
            // Signs the access token with the open keychain's service keypair. A missing keypair
            // signs under an empty UUID, and only the output is read, not the status.
            var g = _cryptoModule.signData(new ServiceKeyChainUUID_t(lastKeyPairs.Data.FirstOrDefault((i) => i.KeychainUUID == currentUUIDString)?.KeypairUUID ?? ""), new PlaintextData_t(rpcService.CurrentAccessToken ?? "null")).output.@get();
            ClientRpcModule.AddHeaderItem(ClientRpcModule.SignPWKey, g);
            // Every vault the sync service tracks is registered under the current keypair, so
            // records can be decrypted after an open or refresh.
            foreach (var item in SimpleIoc.Default.GetInstance<SyncService>().syncedTypes.Keys)
            {
                AddVaultToModule(item);
            }
        }

        /// <summary>
        /// Synchronous variant used by StartProcessingMaster with withFix false. It registers only
        /// the open keychain's keypairs, and with withFix false a changed service key is left
        /// unsent. With withFix true the fix blocks on .Result.
        /// </summary>
        private void SetLastKeyPairs(bool withFix = true)
        {
            if (lastKeyPairs == null || lastKeyPairs.Data == null)
            {
                return;
            }
            rpcService.CurrentKeyPairUUID = lastKeyPairs.Data.FirstOrDefault(i => i.KeychainUUID.CompareTo(currentUUIDString) == 0)?.KeypairUUID;
            // Unlike the async variant, a null currentUUIDString matches only keypairs whose
            // KeychainUUID is also null.
            var skc = lastKeyPairs.Data.Where(i => i.KeychainUUID == currentUUIDString);
           
            foreach (var item in skc)
            {
                OutputResult_SKCChangeData_t stat = _cryptoModule.addServiceKeyChain(new ServiceKeyChain
                {
                    client_salt = new KeyChainSalt_t(item.ClientSalt),
                    parent_uuid = new KeyChainUUID_t(item.KeychainUUID),
                    uuid = new ServiceKeyChainUUID_t(item.KeypairUUID),
                    encrypted_key = new EncryptedKey_t(item.EncryptedKey),
                    parent_revision_uuid = new KeyChainRevisionUUID_t(item.KeychainRevisionUUID),
                    keypair_encrypt = new KeyPair
                    {
                        pubkey = new PubKey_t(item.EncKeyPair.PublicKey),
                        privkey = new PrivKey_t(item.EncKeyPair.PrivateKey)
                    },
                    keypair_sign = new KeyPair
                    {

                        pubkey = new PubKey_t(item.SignKeyPair.PublicKey),
                        privkey = new PrivKey_t(item.SignKeyPair.PrivateKey)
                    },
                });
                if (stat.status != StatusCode.ok)
                {
                    if (stat.status == StatusCode.service_key_changed)
                    {
                        var TempKp = item;
                        var request = new RpcPasswardenKeyPairEdit
                        {
                            EncryptedKey = stat.output.service_encrypted_key.@get(),
                            KeychainRevisionUUID = stat.output.keychain_revision_uuid.@get(),
                            EncKeyPair = TempKp.EncKeyPair,
                            SignKeyPair = TempKp.SignKeyPair,
                            ClientSalt = TempKp.ClientSalt,
                            ClientMetadata = TempKp.ClientMetadata,
                        };
                        if (withFix)
                        {
                            var ress = SendKeyPairFixWithResult(request, stat.output.service_keychain_uuid.@get()).Result;
                        }
                    }
                }
            }
            storageService.SaveCryptoParams(
                JsonConvert.SerializeObject(skc),
                CryptoType.ServiceKeyChain
            );
            // Here a null CurrentKeyPairUUID alone leads to creation, whether or not a revision is
            // known.
            if (lastKeyPairs.Data == null || rpcService.CurrentKeyPairUUID == null)
            {
                CreateServiceKeyChain(false, currentOpen, new KeyChainRevisionUUID_t(currentRevision));
                return;
            }
            var g = _cryptoModule.signData(new ServiceKeyChainUUID_t(lastKeyPairs.Data.FirstOrDefault((i) => i.KeychainUUID == currentUUIDString)?.KeypairUUID ?? ""), new PlaintextData_t(rpcService.CurrentAccessToken ?? "null")).output.@get();
            ClientRpcModule.AddHeaderItem(ClientRpcModule.SignPWKey, g);
            foreach (var item in SimpleIoc.Default.GetInstance<SyncService>().syncedTypes.Keys)
            {
                AddVaultToModule(item);
            }
        }

        /// <summary>
        /// Creates a keychain locally, registers it on the server, appends it to the cached
        /// keychain list, then creates its service keychain. If no module exists, params are
        /// fetched first; an unsuccessful fetch throws. already_exists throws a CryptoException,
        /// and any other non-ok status returns false. Once the server call starts, any exception
        /// returns false.
        /// </summary>
        public async Task<bool> StartCreateMaster(UnsignedCharVector_t vc, bool paranoid = false)
        {
            string paranoidRevision = null;
            processChange = !paranoid;

            if (_masterPass != null)
            {
                _masterPass.Dispose();
                _masterPass = null;
            }
            if (_cryptoModule == null)
            {
                var cpr = await rpcService.GetCryptoParams();
                if (cpr.Success && cpr.Data != null)
                {
                    _cryptoModule = new CryptoModule();
                    _cryptoModule.setPreferredParams(cpr.Data.ToString(Formatting.None));
                    // This path caches the JSON serialization of cpr.Data, while
                    // UpdateKeyChainTask caches its compact ToString form.
                    storageService.SaveCryptoParams(JsonConvert.SerializeObject(cpr.Data), CryptoType.InitParams);
                }
                else
                {
                    throw new Exception("Inner error");
                }
            }
            _masterPass = new MasterPassword_t(new SensitiveChars_t(vc));
            // The second argument is true only for a normal keychain.
            var newKc = _cryptoModule.createKeyChain(_masterPass, !paranoid);
            if(newKc.status == StatusCode.already_exists)
            {
                throw new CryptoException(null, newKc.status);
            }
            if (newKc.status != StatusCode.ok)
            {
                return false;
            }
            // A normal keychain becomes the open one and goes through the CurrentUUIDString
            // setter. A paranoid keychain is kept in the proxy fields, so the open keychain stays
            // the same.
            if (!paranoid)
            {
                currentOpen = newKc.output.uuid;
                currentRevision = newKc.output.revision_uuid.@get();
                CurrentUUIDString = currentOpen.@get();
            }
            else
            {
                paranoidRevision = newKc.output.revision_uuid.@get();
                _proxyKC = newKc.output.uuid;
                newKcUUIDtmp = Encoding.UTF8.GetString(newKc.output.uuid.toUCharVector().ToArray());
            }

            // UsageType and the service keychain's TypeId are 2 for paranoid and 1 otherwise.
            var rpcKcRequest = new CreteRpcKeyPairRequest
            {
                Metadata = null,
                ClientSalt = newKc.output.client_salt.@get(),
                RevisionUUID = newKc.output.revision_uuid.@get(),
                KeychainUUID = newKc.output.uuid.@get(),
                EncKeyPair = new RpcKeyPair
                {
                    PrivateKey = newKc.output.keypair_encrypt.privkey.@get(),
                    PublicKey = newKc.output.keypair_encrypt.pubkey.@get()
                },
                SignKeyPair = new RpcKeyPair
                {
                    PrivateKey = newKc.output.keypair_sign.privkey.@get(),
                    PublicKey = newKc.output.keypair_sign.pubkey.@get()
                },
                UsageType = paranoid ? 2 : 1,
            };
            try
            {
                var result = await rpcService.CreateKeyChain(rpcKcRequest);
                if (!result.Success)
                {
                    throw new Exception("Cannot create keychain");
                }
                // The server result is appended to the cache. Example: a cache holding [A] becomes
                // [A, new]; an empty cache becomes [new].
                var kcs = storageService.ReadCryptoParams(CryptoType.Keychain);
                if (string.IsNullOrEmpty(kcs))
                {
                    storageService.SaveCryptoParams(
                        JsonConvert.SerializeObject(new RpcKeyChain[] { result }),
                        CryptoType.Keychain
                    );
                }
                else
                {
                    var data = JsonConvert.DeserializeObject<RpcKeyChain[]>(kcs);
                    storageService.SaveCryptoParams(
                        JsonConvert.SerializeObject(data.Append(result).ToArray()),
                        CryptoType.Keychain
                    );
                }

                // Signs with currentUUIDString, which after a paranoid creation is still the
                // keychain that was already open.
                ClientRpcModule.AddHeaderItem(ClientRpcModule.SignKCKey, _cryptoModule.signData(new KeyChainUUID_t(currentUUIDString), new PlaintextData_t(rpcService.CurrentAccessToken)).output.@get());

                // The revision is passed on, so the service keypair on the server records which
                // keychain revision wraps it.
                return await CreateServiceKeyChain(paranoid, newKc.output.uuid, paranoid ? new KeyChainRevisionUUID_t(paranoidRevision) : newKc.output.revision_uuid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a service keychain under the given keychain and stores it on the server. A
        /// module failure throws a CryptoException, and a failed request throws. The result is
        /// appended to lastKeyPairs only when Data is already loaded. A paranoid keychain only
        /// stashes its key strings and returns true. A normal one becomes CurrentKeyPairUUID, signs
        /// the token into the keypair header and refreshes the account status, passing 3.
        /// </summary>
        private async Task<bool> CreateServiceKeyChain(bool paranoid, KeyChainUUID_t newKc, KeyChainRevisionUUID_t newKCRevision)
        {
            OutputResult_ServiceKeyChain_t serviceKc = _cryptoModule.createServiceKeyChain(newKc, !paranoid);
            if (serviceKc.status != StatusCode.ok)
            {
                throw new CryptoException("Failed to decode", serviceKc.status);
            }
            if (!paranoid)
            {
                currentOpenService = serviceKc.output.uuid;
            }

            var rpcSkcRequest = new RpcPasswardenKeyPair
            {
                ClientMetadata = "{}",
                ClientSalt = serviceKc.output.client_salt.@get(),
                KeychainUUID = serviceKc.output.parent_uuid.@get(),
                KeypairUUID = serviceKc.output.uuid.@get(),
                KeychainRevisionUUID = newKCRevision.@get(),
                EncKeyPair = new RpcKeyPair
                {
                    PrivateKey = serviceKc.output.keypair_encrypt.privkey.@get(),
                    PublicKey = serviceKc.output.keypair_encrypt.pubkey.@get()
                },
                SignKeyPair = new RpcKeyPair
                {
                    PrivateKey = serviceKc.output.keypair_sign.privkey.@get(),
                    PublicKey = serviceKc.output.keypair_sign.pubkey.@get()
                },
                TypeId = paranoid ? 2 : 1,
                EncryptedKey = serviceKc.output.encrypted_key.@get(),
            };
            var result = await rpcService.GenerateKeyPair(rpcSkcRequest);
            if (!result.Success)
            {
                throw new Exception("Cannot create service keychain");
            }

            if (result.Success)
            {
                if (lastKeyPairs?.Data != null)
                    lastKeyPairs.Data = lastKeyPairs.Data.Append(result).ToArray();
            }

            // The paranoid branch leaves CurrentKeyPairUUID and the request headers as they were,
            // so requests keep being signed by the normal keypair.
            if (paranoid)
            {
                serviceKcKeypairEncTmp = Encoding.UTF8.GetString(serviceKc.output.keypair_encrypt.pubkey.toUCharVector().ToArray());
                serviceKcUuidTmp = Encoding.UTF8.GetString(serviceKc.output.uuid.toUCharVector().ToArray());
                _proxyPub = serviceKc.output.keypair_encrypt.pubkey;
                _proxyUUID = serviceKc.output.uuid;
                return true;
            }
            else
            {
                rpcService.CurrentKeyPairUUID = result.KeypairUUID;
            }
            
            ClientRpcModule.AddHeaderItem(ClientRpcModule.SignPWKey, _cryptoModule.signData(new ServiceKeyChainUUID_t(result.KeypairUUID), new PlaintextData_t(rpcService.CurrentAccessToken)).output.@get());
            await accountService.UpdateAccountStatusAsync(new CancellationToken(), 3);
            return true;
        }

        /// <summary>
        /// Each tuple is a vault UUID and a permission mask. Each vault key is wrapped to the
        /// paranoid service keychain's public key, and all vaults go to the server in one request.
        /// Example: v1 succeeds and v2 fails with another status, so the request carries v1 only
        /// and the method returns true. It returns false when nothing was wrapped.
        /// </summary>
        public async Task<bool> ShareVaultsToParanoid((string, ulong)[] vaultsInfo, bool recursivaCall = false)
        {
            var connectingVaults = new List<ConnectVaultToOwnKeypairsRequest>();
            foreach (var item in vaultsInfo)
            {
                var share = _cryptoModule.shareVault(new VaultUUID_t(item.Item1), new PubKey_t(serviceKcKeypairEncTmp));
                if (share.status != StatusCode.ok)
                {
                    // A missing service keychain restarts the whole batch once after a refresh.
                    // The wrapped vaults collected so far are discarded and wrapped again.
                    if (share.status == StatusCode.service_keychain_not_found && !recursivaCall)
                    {
                        await UpdateServiceKeyChain();
                        return await ShareVaultsToParanoid(vaultsInfo, true);
                    }
                    Logger.Trace("Crypto status is " + ((int)share.status).ToString());
                    continue;
                }
                connectingVaults.Add(new ConnectVaultToOwnKeypairsRequest
                {
                    AccountVault = new AccountVault
                    {
                        ClientMetadata = null,
                    },
                    NewAccountVault = new AccountVault
                    {
                        KeyPairUUID = serviceKcUuidTmp,
                        EcryptedKey = Encoding.UTF8.GetString(share.output.toUCharVector().ToArray()),
                        PermissonMask = item.Item2,
                    },
                    VaultUUID = item.Item1
                });
            }
            if (connectingVaults.Count > 0)
            {
                await rpcService.ShareVaultToKeypair(connectingVaults.ToArray());
                return true;
            }
            return false;
        }

        /// <summary>
        /// With _proxyKC null, returns the current keychain's recovery key. Otherwise returns the
        /// paranoid keychain's key, then clears _proxyKC, so the next call serves the current
        /// keychain again. Both branches use _masterPass, which after a paranoid StartCreateMaster
        /// holds the paranoid password. The module status is not checked; an empty result is only
        /// logged.
        /// </summary>
        public string GetRecoveryKeyString()
        {
            if (_proxyKC == null)
            {
                var res = Encoding.UTF8.GetString(_cryptoModule.getRecoveryKey(new KeyChainUUID_t(currentUUIDString), _masterPass).output.toUCharVector().ToArray());
                if (string.IsNullOrEmpty(res))
                {
                    Logger.Error("123");
                }
                return res;
            }
            else
            {
                var res = Encoding.UTF8.GetString(_cryptoModule.getRecoveryKey(new KeyChainUUID_t(newKcUUIDtmp), _masterPass).output.toUCharVector().ToArray());
                if (string.IsNullOrEmpty(res))
                {
                    Logger.Error("321");
                }
                _proxyKC = null;
                return res;
            }
        }
        /// <summary>
        /// Forgets the paranoid keychain of a cancelled duress wizard, so the next recovery key
        /// shown is that of the current keychain.
        /// </summary>
        public void DropParanoidKeyChain()
        {
            _proxyKC = null;
        }
        /// <summary>
        /// Ensures a module exists, fetching params and keychains. Then it opens the keychain with
        /// the recovery key, loads its service keypairs, and sets the new master through the
        /// recovery-key overload of ChangeMasterPassword. An open failure throws a CryptoException.
        /// </summary>
        public async Task<bool> StartProcessingRecovery(UnsignedCharVector_t newMaster, string recoveryKey)
        {
            if (_cryptoModule == null)
            {
                var cpr = await rpcService.GetCryptoParams();
                if (cpr.Success && cpr.Data != null)
                {
                    _cryptoModule = new CryptoModule();
                    _cryptoModule.setPreferredParams(cpr.Data.ToString(Formatting.None));
                    // The module was just created, so UpdateKeyChainTask keeps it, sets the params
                    // again and adds the keychains.
                    await UpdateKeyChainTask();
                }
                else
                {
                    throw new Exception("Inner error");
                }
            }
            var openRes = _cryptoModule.tryOpenKeyChain(new RecoveryKey_t(recoveryKey));
            if (openRes.status == StatusCode.ok)
            {
                currentOpen = openRes.output.uuid;
                currentRevision = Encoding.UTF8.GetString(openRes.output.revision_uuid.toUCharVector().ToArray());
                CurrentUUIDString = Encoding.UTF8.GetString(openRes.output.uuid.toUCharVector().ToArray());
                // Set to the keychain UUID at first. UpdateServiceKeyChain then replaces it from
                // the keypair list when that list is loaded.
                rpcService.CurrentKeyPairUUID = Encoding.UTF8.GetString(openRes.output.uuid.toUCharVector().ToArray());
                await UpdateServiceKeyChain();
            }
            else
            {
                throw new CryptoException("Crypto error", openRes.status);
            }
            await ChangeMasterPassword(newMaster, recoveryKey, false);
            return true;
        }

        /// <summary>
        /// Both vectors must be non-empty. The module re-keys the current keychain from the old
        /// password to the new one. A missing service keychain triggers one refresh and retry; any
        /// other failure throws. A server failure in ProcessChangePassword is logged and returns
        /// false, and _masterPass changes only after that step succeeds.
        /// </summary>
        public async Task<bool> ChangeMasterPassword(UnsignedCharVector_t newMaster, UnsignedCharVector_t oldMaster, bool recursiveCall = false)
        {
            if (newMaster.Count == 0 || oldMaster.Count == 0)
            {
                throw new Exception("Master not allocated");
            }
            MasterPassword_t newMasterCheck = new MasterPassword_t(new SensitiveChars_t(newMaster));
            var res = _cryptoModule.changePassword(new KeyChainUUID_t(CurrentUUIDString), new MasterPassword_t(new SensitiveChars_t(oldMaster)), newMasterCheck);
            if (res.status != StatusCode.ok)
            {
                if (res.status == StatusCode.service_keychain_not_found && !recursiveCall)
                {
                    await UpdateServiceKeyChain();
                    return await ChangeMasterPassword(newMaster, oldMaster, true);
                }
                throw new CryptoException("Cannot change master", res.status);
            }
            try
            {
                await ProcessChangePassword(res);
                _masterPass = newMasterCheck;
            }
            catch (Exception ex)
            {
                Logger.Error("changepass", ex);
                return false;
            }
            return true;
        }

        public async Task<bool> ChangeMasterPassword(UnsignedCharVector_t newMaster, string recovery, bool recursiveCall = false)
        {
            MasterPassword_t newPass = new MasterPassword_t(new SensitiveChars_t(newMaster));
            // The nested get reads the character vector inside the password, so an empty new
            // master throws before the module is called.
            if(newPass.@get().@get().Count == 0)
            {
                throw new Exception();
            }
            // Same flow as the password overload, but the old keychain is unlocked with the
            // recovery key. The previous _masterPass is disposed only after the server steps
            // succeed.
            var res = _cryptoModule.changePassword(new KeyChainUUID_t(CurrentUUIDString), new RecoveryKey_t(recovery), newPass);
            if (res.status != StatusCode.ok)
            {
                if (res.status == StatusCode.service_keychain_not_found && !recursiveCall)
                {
                    await UpdateServiceKeyChain();
                    return await ChangeMasterPassword(newMaster, recovery, true);
                }
                throw new CryptoException("Cannot change master", res.status);
            }
            try
            {
                await ProcessChangePassword(res);
                _masterPass?.Dispose();
                _masterPass = newPass;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Re-signs the current access token for both headers, for use after the token or the
        /// keychain changes. It needs lastKeyPairs.Data to be loaded. A failed signature breaks
        /// into the debugger, and its output is still set.
        /// </summary>
        internal void ResignHeaders()
        {
            if (_cryptoModule == null)
            {
                return;
            }
            var KeypairSig = _cryptoModule.signData(new ServiceKeyChainUUID_t(lastKeyPairs.Data.FirstOrDefault((i) => i.KeychainUUID == currentUUIDString)?.KeypairUUID ?? ""), new PlaintextData_t(rpcService.CurrentAccessToken));
            if (KeypairSig.status != StatusCode.ok)
            {
                Debugger.Break();
            }
            ClientRpcModule.AddHeaderItem(ClientRpcModule.SignPWKey, KeypairSig.output.@get());

            var KCSig = _cryptoModule.signData(new KeyChainUUID_t(currentUUIDString), new PlaintextData_t(rpcService.CurrentAccessToken));
            if (KCSig.status != StatusCode.ok)
            {
                Debugger.Break();
            }
            ClientRpcModule.AddHeaderItem(ClientRpcModule.SignKCKey, KCSig.output.@get());
        }

        /// <summary>
        /// Sends the re-keyed keychain to the server, with ParentUUID set to the old revision. It
        /// then switches to the new keychain, which goes through the CurrentUUIDString setter, and
        /// records its usage. Next it re-wraps the old keychain's service keypair to the new
        /// revision and swaps it into lastKeyPairs. Finally it deletes the old revision on the
        /// server, ignoring any failure.
        /// </summary>
        private async Task ProcessChangePassword(OutputResult_PasswordChangeDataVector_t res)
        {
            var rpcKcRequest = new RpcKeyChainEdit
            {
                ClientSalt = res.output.new_keychain.client_salt.@get(),
                ParentUUID = res.output.old_keychain.revision_uuid.@get(),
                RevisionUUID = res.output.new_keychain.revision_uuid.@get(),
                EncryptedKey = res.output.old_keychain.encrypted_key.@get(),
                EncKeyPair = new RpcKeyPair
                {
                    PrivateKey = res.output.new_keychain.keypair_encrypt.privkey.@get(),
                    PublicKey = res.output.new_keychain.keypair_encrypt.pubkey.@get()
                },
                SignKeyPair = new RpcKeyPair
                {
                    PrivateKey = res.output.new_keychain.keypair_sign.privkey.@get(),
                    PublicKey = res.output.new_keychain.keypair_sign.pubkey.@get()
                },
                KeychainUUIDForRequest = CurrentUUIDString,
            };

            // Captured before CurrentUUIDString changes, because the keypair lookup below must use
            // the old keychain's UUID.
            var kcUUIDForKeypair = CurrentUUIDString;
            var result = await rpcService.EditKeyChain(rpcKcRequest, "");
            if (result.Success)
            {
                currentOpen = res.output.new_keychain.uuid;
                CurrentUUIDString = currentOpen.@get();
                await rpcService.SendUsageToKeyChain(CurrentUUIDString, res.output.new_keychain.revision_uuid.@get());
                // At this point lastKeyPairs still lists the keypair under the old keychain UUID.
                // If the UUID changed, the keypair header is signed under an empty UUID until the
                // second re-sign below.
                ResignHeaders();
            }
            else
            {
                throw new Exception("Request failed");
            }
            // No keypair for the old keychain throws after the keychain was already edited on the
            // server; ChangeMasterPassword turns that into false.
            var kpForOldKC = lastKeyPairs.Data.FirstOrDefault(j => j.KeychainUUID == kcUUIDForKeypair);

            if (kpForOldKC == null)
            {
                throw new Exception("KP not found");
            }
            var rpcSkcRequest = new RpcPasswardenKeyPairEdit
            {
                EncryptedKey = res.output.service_encrypted_key.@get(),
                KeychainRevisionUUID = res.output.new_keychain.revision_uuid.@get(),
                EncKeyPair = kpForOldKC.EncKeyPair,
                SignKeyPair = kpForOldKC.SignKeyPair,
                ClientSalt = kpForOldKC.ClientSalt,
                ClientMetadata = kpForOldKC.ClientMetadata,
            };
            
            // The edit is signed with the new keychain, which is now current.
            var rr = await rpcService.EditServiceKeyChain(rpcSkcRequest, res.output.old_keychain.uuid.@get(), _cryptoModule.signData(new KeyChainUUID_t(CurrentUUIDString), new PlaintextData_t(rpcService.CurrentAccessToken)).output.@get());

            // The edited keypair replaces the previous keychain's; the other keychains' keypairs
            // (the duress one) stay.
            lastKeyPairs.Data = lastKeyPairs.Data.Where(j => j.KeychainUUID != kcUUIDForKeypair).ToArray();
            lastKeyPairs.Data = lastKeyPairs.Data.Append(rr).ToArray();
            
            // The edited keypair is now in lastKeyPairs, so the keypair header can be signed with
            // it.
            ResignHeaders();

            try
            {
                await rpcService.SendDeleteToKeyChain(res.output.old_keychain.uuid.@get(), res.output.old_keychain.revision_uuid.@get());
            }
            catch { }
        }

        /// <summary>
        /// Opens a keychain with the password written into the buffer passed by reference. The
        /// password is stored before the module check, so a missing module throws with _masterPass
        /// already replaced. On success the open keychain's keypairs are registered without sending
        /// key fixes. Any non-ok status throws a CryptoException with that status.
        /// </summary>
        public bool StartProcessingMaster(ref UnsignedCharVector_t vc)
        {
            // Set back to true, so opening a keychain other than the previous one clears the
            // account and sends CurrentKeyChainChanged.
            processChange = true;
            if (_masterPass != null)
            {
                _masterPass.Dispose();
                _masterPass = null;
            }
            SensitiveChars_t schars = new SensitiveChars_t(vc);
            _masterPass = new MasterPassword_t(schars);
            if (_cryptoModule == null)
            {
                throw new Exception();
            }
            var openRes = _cryptoModule.tryOpenKeyChain(_masterPass, true);
            if (openRes.status == StatusCode.ok)
            {
                currentOpen = openRes.output.uuid;
                CurrentUUIDString = currentOpen.@get();
                currentRevision = openRes.output.revision_uuid.@get();
                SetLastKeyPairs(false);
            }
            if (openRes.status != StatusCode.ok)
            {
                throw new CryptoException("Crypto Error", openRes.status);
            }
            return true;
        }

        internal string GetCurrentKeychainUUID()
        {
            return CurrentUUIDString;
        }

        public string EncryptString(string data, string vaultuuid)
        {
            // The UTF-16 to UTF-8 conversion gives the same bytes as Encoding.UTF8.GetBytes(data).
            // If encryption fails, EncryptPlainData returns null and the @get call throws
            // NullReferenceException to the caller.
            var arr = new UnsignedCharVector_t(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(data)));
            return EncryptPlainData(PlaintextData_t.makeFromUCharVector(arr), vaultuuid).@get();
        }

        /// <summary>
        /// Always disposes the plaintext it is given, in the finally block, so the caller must not
        /// use it afterwards. A non-ok status or an exception returns null.
        /// </summary>
        public EncryptedData_t EncryptPlainData(PlaintextData_t data, string vaultUUID)
        {
            try
            {
                var enc = _cryptoModule.encryptRecord(new VaultUUID_t(vaultUUID), data);
                if (enc.status == StatusCode.ok)
                {
                    return enc.output;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                data.Dispose();
            }
        }

        /// <summary>
        /// Decodes the UTF-8 plaintext back to a .NET string. Any failure returns null, including a
        /// null result from DecryptEncodedData, which makes the call to toUCharVector throw.
        /// </summary>
        public string DecryptEncodedString(string data, string vaultUUID)
        {
            try
            {
                var udata = DecryptEncodedData(new EncryptedData_t(data), vaultUUID).toUCharVector().ToArray();
                return Encoding.Unicode.GetString(Encoding.Convert(Encoding.UTF8, Encoding.Unicode, udata));
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Three outcomes: the plaintext on success, one blocking retry through the async variant
        /// after a service keychain refresh, and an empty PlaintextData_t for any other status. An
        /// exception returns null. The ciphertext is disposed in every case.
        /// </summary>
        public PlaintextData_t DecryptEncodedData(EncryptedData_t data, string vaultUUID, bool recursice = false)
        {
            try
            {
                var enc = _cryptoModule.decryptRecord(new VaultUUID_t(vaultUUID), data);
                if (enc.status == StatusCode.ok)
                {
                    return enc.output;
                }
                else if(enc.status == StatusCode.service_keychain_not_found && !recursice)
                {
                    // Blocks the calling thread until the refresh and the retry finish.
                    return DecryptEncodedDataAsync(data, vaultUUID, true).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                else
                {
                    return new PlaintextData_t();
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                data.Dispose();
            }
        }

        /// <summary>
        /// Async version of DecryptEncodedData: same outcomes, except that the refresh is awaited.
        /// The ciphertext is disposed in every case.
        /// </summary>
        public async Task<PlaintextData_t> DecryptEncodedDataAsync(EncryptedData_t data, string vaultUUID, bool recursive = false)
        {
            try
            {
                var enc = _cryptoModule.decryptRecord(new VaultUUID_t(vaultUUID), data);
                if (enc.status == StatusCode.ok)
                {
                    return enc.output;
                }
                else if (enc.status == StatusCode.service_keychain_not_found && !recursive)
                {
                    await UpdateServiceKeyChain().ConfigureAwait(false);
                    return await DecryptEncodedDataAsync(data, vaultUUID, true);
                }
                else
                {
                    return new PlaintextData_t();
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                data.Dispose();
            }
        }
        public bool EncryptRecordTypePayload(ref RecordType recordType, string vaultUUID, bool recursive = false)
        {
            try
            {
                // Decrypts the current payload, rebuilds the plaintext from the record through
                // PayloadGenerator, then encrypts it again for the same vault.
                var ss = _cryptoModule.encryptRecord(
                    new VaultUUID_t(vaultUUID),
                    PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(recordType, DecryptEncodedString(recordType.Payload, vaultUUID))));
                if (ss.status == StatusCode.service_keychain_not_found && !recursive)
                {
                    // Blocks until the refresh completes, then retries once through the recursive
                    // flag.
                    UpdateServiceKeyChain().ConfigureAwait(false).GetAwaiter().GetResult();
                    return EncryptRecordTypePayload(ref recordType, vaultUUID, true);
                }
                // The record is changed through its RpcRecord, so callers see the new ciphertext.
                // Any exception returns false, and the payload stays as it was.
                recordType.RpcRecord.PayLoad = ss.output.@get();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> MarkAsIrrelevant(RecordType recordType, string vaultUUID, string compName, bool recursive = false)
        {
            try
            {
                // Same re-encryption as EncryptRecordTypePayloadAsync, except that the plaintext
                // comes from PayloadGenerator.MarkAsIrrelevant with compName.
                var ss = _cryptoModule.encryptRecord(
                    new VaultUUID_t(vaultUUID),
                    PlaintextData_t.makeFromUCharVector(PayloadGenerator.MarkAsIrrelevant(recordType, compName, DecryptEncodedString(recordType.Payload, vaultUUID))));
                if (ss.status == StatusCode.service_keychain_not_found && !recursive)
                {
                    await UpdateServiceKeyChain();
                    return await EncryptRecordTypePayloadAsync(recordType, vaultUUID, true);
                }
                recordType.RpcRecord.PayLoad = ss.output.@get();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <param name="recursive">prevent recursive call [don't set 'true' manually]</param>
        public async Task<bool> EncryptRecordTypePayloadAsync(RecordType recordType, string vaultUUID, bool recursive = false)
        {
            try
            {
                // The old payload is decrypted with DecryptEncodedString, so an undecryptable
                // payload reaches PayloadGenerator as null.
                var ss = _cryptoModule.encryptRecord(
                    new VaultUUID_t(vaultUUID),
                    PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(recordType, DecryptEncodedString(recordType.Payload, vaultUUID))));
                if (ss.status == StatusCode.service_keychain_not_found && !recursive)
                {
                    await UpdateServiceKeyChain();
                    return await EncryptRecordTypePayloadAsync(recordType, vaultUUID, true);
                }
                recordType.RpcRecord.PayLoad = ss.output.@get();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DecryptRecordTypePayload(ref RecordType recordType, string vaultUUID)
        {
            try
            {
                // Decrypts in place: on success the ciphertext in RpcRecord.PayLoad is replaced by
                // the UTF-16 text. A non-ok status or an exception returns false and leaves the
                // payload unchanged.
                var ss = _cryptoModule.decryptRecord(
                    new VaultUUID_t(vaultUUID),
                    new EncryptedData_t(recordType.RpcRecord.PayLoad));
                if (ss.status == StatusCode.ok)
                {
                    recordType.RpcRecord.PayLoad = Encoding.Unicode.GetString(Encoding.Convert(Encoding.UTF8, Encoding.Unicode, ss.output.toUCharVector().ToArray()));
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string DecryptPayload(ref RecordType recordType, string vaultUUID)
        {
            try
            {
                // Also decrypts in place and returns the same text. The status is not checked, and
                // any exception returns "" with the payload unchanged.
                var ss = _cryptoModule.decryptRecord(
                    new VaultUUID_t(vaultUUID),
                    new EncryptedData_t(recordType.RpcRecord.PayLoad));
                recordType.RpcRecord.PayLoad = Encoding.Unicode.GetString(Encoding.Convert(Encoding.UTF8, Encoding.Unicode, ss.output.toUCharVector().ToArray()));
                return Encoding.Unicode.GetString(Encoding.Convert(Encoding.UTF8, Encoding.Unicode, ss.output.toUCharVector().ToArray()));
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Releases the password buffer, the password and the module. It clears the UUID through
        /// the backing field, so no keychain message is sent and the account is not cleared.
        /// lastKeyPairs, currentRevision and currentOpen survive. StartProcessingMaster throws
        /// until UpdateKeyChainTask or InitFromOffline builds a module again.
        /// </summary>
        public void Lock()
        {
            _charVector?.Dispose();
            _charVector = null;
            _masterPass?.Dispose();
            _masterPass = null;
            _cryptoModule?.Dispose();
            _cryptoModule = null;
            currentUUIDString = null;
        }

        public void Dispose()
        {
            // Only the module is disposed; the password and buffer fields are left to Lock.
            _cryptoModule?.Dispose();
        }

        public (string Key, string UUID) CreateVaultToModule()
        {
            // Creates a vault under the current keypair and returns its wrapped key and UUID as
            // strings; the module status is not checked.
            var vault = _cryptoModule.createVault(new ServiceKeyChainUUID_t(rpcService.CurrentKeyPairUUID));
            return (vault.output.key.@get(), vault.output.uuid.@get());
        }

        public void AddVaultToModule(RpcVault va)
        {
            _cryptoModule.addVaults(new VaultDataVector_t {
                new VaultData{
                // The vault's encrypted key is registered under rpcService.CurrentKeyPairUUID,
                // whatever keypair the vault record names.
                key = new VaultKey_t(va.AccountVault.EcryptedKey),
                uuid = new VaultUUID_t(va.VaultUUID),
                kc_uuid = new ServiceKeyChainUUID_t(rpcService.CurrentKeyPairUUID)
            }});
        }

        public async Task<string> GetShareVaultKey(string vaultUUID, string pubkey, bool recursive = false)
        {
            // Wraps the vault key to the given public key. A missing service keychain triggers one
            // refresh and retry; any other non-ok status throws a CryptoException.
            var vaultKey = _cryptoModule.shareVault(new VaultUUID_t(vaultUUID), new PubKey_t(pubkey));
            if (vaultKey.status == StatusCode.service_keychain_not_found && !recursive)
            {
                await UpdateServiceKeyChain();
                return await GetShareVaultKey(vaultUUID, pubkey, true);
            }
            if (vaultKey.status != StatusCode.ok)
            {
                throw new CryptoException("Share exception", vaultKey.status);
            }
            return vaultKey.output.@get();
        }
        /// <summary>
        /// Windows
        /// </summary>

        public bool CheckInstallWinDependencies()
        {
            // The runtime check reads an "Installed" value from the registry. On a 64-bit system
            // it looks for the x64 key under Wow6432Node; on a 32-bit system it looks for the x86
            // key directly. Any non-null value counts as installed, and the method returns true.
            bool isSystem64bit = Environment.Is64BitOperatingSystem;
            var platformArch = isSystem64bit ? "x64" : "x86";
            if (!isSystem64bit)
            {
                if (Microsoft.Win32.Registry.GetValue(
                   "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\" + platformArch,
                   "Installed", null) != null)
                {
                    return true;
                }
            }
            else
            {
                if (Microsoft.Win32.Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\14.0\\VC\\Runtimes\\" + platformArch,
                    "Installed", null) != null)
                {
                    return true;
                }
            }
            try
            {
                // The one-minute timer starts here, so the time spent copying the file counts
                // against it.
                CancellationTokenSource ct = new CancellationTokenSource(TimeSpan.FromMinutes(1));
                
                string file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(App).Assembly.Location), "WinDllImport", "VC_redist." + platformArch + ".exe");
                // GetTempFileName creates an empty file. Appending ".exe" yields a different path,
                // so the installer is copied to a new file that Windows can execute.
                string tmpFile = System.IO.Path.GetTempFileName() + ".exe";
                System.IO.File.Copy(file, tmpFile, true);
                // UseShellExecute with the runas verb asks for elevation. Declining the prompt
                // makes Process.Start throw, and the method returns false.
                ProcessStartInfo psi = new ProcessStartInfo(tmpFile, "  /install /quiet /norestart")
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };

                Process process = null;
                // Registered before Start; the callback reads the captured variable, so the kill
                // takes effect only once process is assigned. Setting it to null after exit makes
                // a late callback do nothing.
                ct.Token.Register(() =>
                {
                    process?.Kill();
                });

                process = Process.Start(psi);
                if (process == null)
                {
                    throw new InvalidOperationException();
                }
                process.WaitForExit();
                // An installer killed by the timeout reaches this line after WaitForExit returns,
                // and the throw turns it into false.
                ct.Token.ThrowIfCancellationRequested();
                process = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the re-wrapped service key signed with the current keychain. The server's response
        /// is written into slot 0 of the lastKeyPairs.Data array, which is the same array the
        /// caller's lazy filter reads.
        /// </summary>
        private async Task SendKeyPairFix(RpcPasswardenKeyPairEdit rpcSkcRequest, string kcUUID)
        {
            var KeyPairsLoc = lastKeyPairs.Data;
            var rr = await rpcService.EditServiceKeyChain(rpcSkcRequest, kcUUID, _cryptoModule.signData(new KeyChainUUID_t(CurrentUUIDString), new PlaintextData_t(rpcService.CurrentAccessToken)).output.@get());
            KeyPairsLoc[0] = rr;
        }
        /// <summary>
        /// Same request and write-back as SendKeyPairFix, but returns true so SetLastKeyPairs can
        /// block on .Result.
        /// </summary>
        private async Task<bool> SendKeyPairFixWithResult(RpcPasswardenKeyPairEdit rpcSkcRequest, string kcUUID)
        {
            var KeyPairsLoc = lastKeyPairs.Data;
            var rr = await rpcService.EditServiceKeyChain(rpcSkcRequest, kcUUID, _cryptoModule.signData(new KeyChainUUID_t(CurrentUUIDString), new PlaintextData_t(rpcService.CurrentAccessToken)).output.@get());
            KeyPairsLoc[0] = rr;
            return true;
        }
    }
}
