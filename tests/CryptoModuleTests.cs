using System;
using System.Text;
using Org.BouncyCastle.Security;
using Xunit;

namespace Passwarden.Tests
{
    /// <summary>
    /// Drives CryptoModule the way CryptoService does. What the server would keep is rebuilt from
    /// the strings CryptoService sends, as initKeychainVector and SetLastKeyPairs rebuild it.
    /// </summary>
    public class CryptoModuleTests
    {
        private const string Note = "{\"record_type\":3,\"title\":\"Bank\"}";

        internal static CryptoModule Module()
        {
            var module = new CryptoModule();
            module.setPreferredParams("{\"kdf_memory_kib\":64,\"kdf_iterations\":1}");
            return module;
        }

        internal static MasterPassword_t Password(string text)
        {
            return new MasterPassword_t(new SensitiveChars_t(new UnsignedCharVector_t(Encoding.UTF8.GetBytes(text))));
        }

        private static KeyPair Pair(KeyPair kp)
        {
            return new KeyPair { privkey = new PrivKey_t(kp.privkey.get()), pubkey = new PubKey_t(kp.pubkey.get()) };
        }

        internal static CryptoModule Reload(params KeyChain[] keychains)
        {
            var module = Module();
            var kcv = new KeyChainVector_t();
            foreach (var kc in keychains)
            {
                kcv.Add(new KeyChain
                {
                    client_salt = new KeyChainSalt_t(kc.client_salt.get()),
                    encrypted_key = new EncryptedKey_t(kc.encrypted_key.get()),
                    keypair_encrypt = Pair(kc.keypair_encrypt),
                    keypair_sign = Pair(kc.keypair_sign),
                    replaced_by_uuid = new KeyChainRevisionUUID_t(kc.replaced_by_uuid.get()),
                    revision_uuid = new KeyChainRevisionUUID_t(kc.revision_uuid.get()),
                    uuid = new KeyChainUUID_t(kc.uuid.get()),
                });
            }
            module.addKeyChains(kcv);
            return module;
        }

        internal static ServiceKeyChain Stored(ServiceKeyChain skc, string encryptedKey = null, string revision = null)
        {
            return new ServiceKeyChain
            {
                client_salt = new KeyChainSalt_t(skc.client_salt.get()),
                parent_uuid = new KeyChainUUID_t(skc.parent_uuid.get()),
                uuid = new ServiceKeyChainUUID_t(skc.uuid.get()),
                parent_revision_uuid = new KeyChainRevisionUUID_t(revision ?? skc.parent_revision_uuid.get()),
                encrypted_key = new EncryptedKey_t(encryptedKey ?? skc.encrypted_key.get()),
                keypair_encrypt = Pair(skc.keypair_encrypt),
                keypair_sign = Pair(skc.keypair_sign),
            };
        }

        private static VaultDataVector_t Vaults(string key, string vault, ServiceKeyChain skc)
        {
            return new VaultDataVector_t
            {
                new VaultData { key = new VaultKey_t(key), uuid = new VaultUUID_t(vault), kc_uuid = new ServiceKeyChainUUID_t(skc.uuid.get()) }
            };
        }

        private static string Encrypt(CryptoModule module, string vault, string text)
        {
            return module.encryptRecord(new VaultUUID_t(vault), PlaintextData_t.makeFromUCharVector(new UnsignedCharVector_t(Encoding.UTF8.GetBytes(text)))).output.get();
        }

        private static string Decrypt(CryptoModule module, string vault, string payload)
        {
            var dec = module.decryptRecord(new VaultUUID_t(vault), new EncryptedData_t(payload));
            Assert.Equal(StatusCode.ok, dec.status);
            return Encoding.UTF8.GetString(dec.output.toUCharVector().ToArray());
        }

        /// <summary>An account with a keychain, its service keychain, a vault and one record in it.</summary>
        private static (CryptoModule Module, KeyChain Kc, ServiceKeyChain Skc, VaultData Vault, string Record) Account(string password)
        {
            var module = Module();
            var kc = module.createKeyChain(Password(password), true).output;
            var skc = module.createServiceKeyChain(kc.uuid, true).output;
            var vault = module.createVault(new ServiceKeyChainUUID_t(skc.uuid.get())).output;
            return (module, kc, skc, vault, Encrypt(module, vault.uuid.get(), Note));
        }

        [Fact]
        public void Keychain_made_from_the_master_password_reopens_from_its_stored_fields()
        {
            var created = Module().createKeyChain(Password("correct horse"), true);
            Assert.Equal(StatusCode.ok, created.status);
            var kc = created.output;
            foreach (var sent in new[] { kc.client_salt.get(), kc.keypair_sign.privkey.get(), kc.keypair_encrypt.pubkey.get() })
            {
                Assert.Matches("^[!-~]+$", sent);
            }

            var open = Reload(kc).tryOpenKeyChain(Password("correct horse"), true);

            Assert.Equal(StatusCode.ok, open.status);
            Assert.Equal(kc.uuid.get(), open.output.uuid.get());
            Assert.Equal(kc.revision_uuid.get(), open.output.revision_uuid.get());
        }

        [Fact]
        public void Duress_keychain_opens_with_its_own_password_and_may_not_reuse_the_master_one()
        {
            var module = Module();
            var master = module.createKeyChain(Password("master pass"), true).output;
            Assert.Equal(StatusCode.already_exists, module.createKeyChain(Password("master pass"), false).status);
            var duress = module.createKeyChain(Password("duress pass"), false).output;

            var reloaded = Reload(master, duress);

            Assert.Equal(duress.uuid.get(), reloaded.tryOpenKeyChain(Password("duress pass"), true).output.uuid.get());
            Assert.Equal(master.uuid.get(), reloaded.tryOpenKeyChain(Password("master pass"), true).output.uuid.get());
        }

        [Fact]
        public void Vault_shared_to_the_duress_service_keychain_opens_its_records_there()
        {
            var a = Account("master pass");
            var duress = a.Module.createKeyChain(Password("duress pass"), false).output;
            var duressSkc = a.Module.createServiceKeyChain(duress.uuid, false).output;
            var shared = a.Module.shareVault(new VaultUUID_t(a.Vault.uuid.get()), new PubKey_t(duressSkc.keypair_encrypt.pubkey.get()));
            Assert.Equal(StatusCode.ok, shared.status);

            var other = Reload(a.Kc, duress);
            other.tryOpenKeyChain(Password("duress pass"), true);
            Assert.Equal(StatusCode.ok, other.addServiceKeyChain(Stored(duressSkc)).status);
            other.addVaults(Vaults(shared.output.get(), a.Vault.uuid.get(), duressSkc));

            Assert.Equal(Note, Decrypt(other, a.Vault.uuid.get(), a.Record));
        }

        [Fact]
        public void Records_wait_for_the_service_keychain_that_opens_their_vault()
        {
            var a = Account("master pass");
            var other = Reload(a.Kc);
            other.tryOpenKeyChain(Password("master pass"), true);
            other.addVaults(Vaults(a.Vault.key.get(), a.Vault.uuid.get(), a.Skc));

            Assert.Equal(StatusCode.service_keychain_not_found, other.decryptRecord(new VaultUUID_t(a.Vault.uuid.get()), new EncryptedData_t(a.Record)).status);
            other.addServiceKeyChain(Stored(a.Skc));
            Assert.Equal(Note, Decrypt(other, a.Vault.uuid.get(), a.Record));
        }

        [Fact]
        public void Access_token_signature_verifies_with_the_keychain_sign_key()
        {
            var a = Account("master pass");

            var sig = a.Module.signData(new KeyChainUUID_t(a.Kc.uuid.get()), new PlaintextData_t("token-1"));

            var verifier = SignerUtilities.GetSigner("SHA-512withECDSA");
            verifier.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(a.Kc.keypair_sign.pubkey.get())));
            verifier.BlockUpdate(Encoding.UTF8.GetBytes("token-1"), 0, 7);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String(sig.output.get())));
            Assert.Equal(StatusCode.service_keychain_not_found, a.Module.signData(new ServiceKeyChainUUID_t(""), new PlaintextData_t("token-1")).status);
        }

        [Fact]
        public void Recovery_key_alone_reopens_the_keychain_and_sets_a_new_password()
        {
            var a = Account("master pass");
            var rk = a.Module.getRecoveryKey(a.Kc.uuid, Password("master pass"));
            Assert.Equal(StatusCode.ok, rk.status);
            Assert.Equal(StatusCode.incorrect_password, a.Module.getRecoveryKey(a.Kc.uuid, Password("guess")).status);

            var other = Reload(a.Kc);
            Assert.Equal(StatusCode.incorrect_password, other.tryOpenKeyChain(new RecoveryKey_t(new string('0', 64))).status);
            var open = other.tryOpenKeyChain(new RecoveryKey_t(rk.output.get() + "\r"));
            Assert.Equal(StatusCode.ok, open.status);
            Assert.Equal(StatusCode.service_keychain_not_found, other.changePassword(open.output.uuid, new RecoveryKey_t(rk.output.get()), Password("new pass")).status);
            other.addServiceKeyChain(Stored(a.Skc));
            var change = other.changePassword(open.output.uuid, new RecoveryKey_t(rk.output.get()), Password("new pass"));

            Assert.Equal(StatusCode.ok, change.status);
            Assert.Equal(StatusCode.ok, Reload(change.output.new_keychain).tryOpenKeyChain(Password("new pass"), true).status);
        }

        [Fact]
        public void Password_change_makes_a_revision_under_which_earlier_records_still_open()
        {
            var a = Account("old pass");
            Assert.Equal(StatusCode.incorrect_password, a.Module.changePassword(new KeyChainUUID_t(a.Kc.uuid.get()), Password("guess"), Password("new pass")).status);

            var change = a.Module.changePassword(new KeyChainUUID_t(a.Kc.uuid.get()), Password("old pass"), Password("new pass"));

            Assert.Equal(StatusCode.ok, change.status);
            var res = change.output;
            Assert.Equal(res.new_keychain.revision_uuid.get(), res.old_keychain.replaced_by_uuid.get());
            var other = Reload(res.new_keychain, res.old_keychain);
            Assert.Equal(StatusCode.incorrect_password, other.tryOpenKeyChain(Password("old pass"), true).status);
            Assert.Equal(StatusCode.ok, other.tryOpenKeyChain(Password("new pass"), true).status);
            Assert.Equal(StatusCode.ok, other.addServiceKeyChain(Stored(a.Skc, res.service_encrypted_key.get(), res.new_keychain.revision_uuid.get())).status);
            other.addVaults(Vaults(a.Vault.key.get(), a.Vault.uuid.get(), a.Skc));
            Assert.Equal(Note, Decrypt(other, a.Vault.uuid.get(), a.Record));
        }

        [Fact]
        public void Service_keychain_still_sealed_for_the_replaced_revision_is_resealed_for_the_new_one()
        {
            var a = Account("old pass");
            var res = a.Module.changePassword(new KeyChainUUID_t(a.Kc.uuid.get()), Password("old pass"), Password("new pass")).output;
            var other = Reload(res.new_keychain, res.old_keychain);
            other.tryOpenKeyChain(Password("new pass"), true);

            var stat = other.addServiceKeyChain(Stored(a.Skc));

            Assert.Equal(StatusCode.service_key_changed, stat.status);
            Assert.Equal(res.new_keychain.revision_uuid.get(), stat.output.keychain_revision_uuid.get());
            var again = Reload(res.new_keychain);
            again.tryOpenKeyChain(Password("new pass"), true);
            Assert.Equal(StatusCode.ok, again.addServiceKeyChain(Stored(a.Skc, stat.output.service_encrypted_key.get(), stat.output.keychain_revision_uuid.get())).status);
            again.addVaults(Vaults(a.Vault.key.get(), a.Vault.uuid.get(), a.Skc));
            Assert.Equal(Note, Decrypt(again, a.Vault.uuid.get(), a.Record));
        }
    }
}
