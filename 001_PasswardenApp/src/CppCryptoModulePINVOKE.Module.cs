using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;

/// <summary>
/// The crypto behind CryptoModule, over BouncyCastle. Every value crosses as one line of ASCII:
/// - client_salt of a key chain: "$argon2id$v=19$m=KiB,t=passes,p=lanes$" and a base64 salt.
///   Argon2id of the master password with it gives the revision's 32-byte key (KEK);
/// - pubkey: base64 DER SubjectPublicKeyInfo of an EC P-521 key (ECDSA with SHA-512 to sign,
///   ECDH to encrypt); privkey: base64 of the sealed PKCS#8 key, sealed under the KEK in a key
///   chain and under HKDF-SHA512(service key, client_salt) in a service key chain;
/// - sealed: 0x01, a 12-byte nonce, then AES-256-GCM ciphertext and tag; sealed to a public key:
///   the 67-byte compressed point of a new P-521 key, then sealed under HKDF-SHA512 of the ECDH
///   secret (info: that point);
/// - a service key chain's 32-byte key is sealed to its parent revision's ECDH key, a replaced
///   revision's encrypted_key is its KEK sealed to the revision that replaced it, a vault key
///   (32 bytes) is sealed to a service key chain's ECDH key, all in base64;
/// - record: base64 of the data sealed under the vault key; signature: base64 of the DER ECDSA
///   signature; recovery key: the revision's KEK in hex, in groups of 8.
/// Key-encryption-key costs come from setPreferredParams: {"kdf_memory_kib": 65536,
/// "kdf_iterations": 3, "kdf_parallelism": 1} are the defaults; each salt keeps its own.
/// </summary>
partial class CppCryptoModulePINVOKE {

  sealed class Rev { public Rec Kc; public byte[] Kek; public AsymmetricKeyParameter Sign, Enc; }
  sealed class Skc { public Rec Sk; public byte[] Key; public AsymmetricKeyParameter Sign, Enc; }
  sealed class Vault { public string Skc, Wrapped; public byte[] Key; }

  static readonly SecureRandom random = new SecureRandom();
  static readonly Regex saltFormat = new Regex(@"^\$argon2id\$v=19\$m=(\d{1,7}),t=(\d{1,3}),p=(\d{1,2})\$([A-Za-z0-9+/]{22}==)$");

  static string Str(Rec r, string name) {
    return r.TryGetValue(name, out object o) && o is List<byte> b ? Encoding.UTF8.GetString(b.ToArray()) : "";
  }

  static Rec Part(Rec r, string name) {
    return r.TryGetValue(name, out object o) && o is Rec p ? p : new Rec();
  }

  static byte[] Random(int n) {
    byte[] b = new byte[n];
    random.NextBytes(b);
    return b;
  }

  static string B64(byte[] b) {
    return Convert.ToBase64String(b);
  }

  static void Wipe(byte[] b) {
    if (b != null) Array.Clear(b, 0, b.Length);
  }

  static bool ValidCost(int memory, int passes, int lanes) {
    return lanes >= 1 && lanes <= 16 && passes >= 1 && passes <= 100 && memory >= 8 * lanes && memory <= 1 << 20;
  }

  // Null when the salt is not in the form above or asks for a cost out of range.
  static byte[] PasswordKey(List<byte> password, string salt) {
    Match m = saltFormat.Match(salt);
    int memory, passes, lanes;
    if (!m.Success || !ValidCost(memory = int.Parse(m.Groups[1].Value), passes = int.Parse(m.Groups[2].Value), lanes = int.Parse(m.Groups[3].Value))) return null;
    Argon2BytesGenerator g = new Argon2BytesGenerator();
    g.Init(new Argon2Parameters.Builder(Argon2Parameters.Argon2id).WithVersion(Argon2Parameters.Version13).WithMemoryAsKB(memory)
      .WithIterations(passes).WithParallelism(lanes).WithSalt(Convert.FromBase64String(m.Groups[4].Value)).Build());
    byte[] pw = password.ToArray(), key = new byte[32];
    try {
      g.GenerateBytes(pw, key);
    } finally {
      Wipe(pw);
    }
    return key;
  }

  static byte[] Hkdf(byte[] secret, byte[] info) {
    HkdfBytesGenerator h = new HkdfBytesGenerator(new Sha512Digest());
    h.Init(new HkdfParameters(secret, null, info));
    byte[] key = new byte[32];
    h.GenerateBytes(key, 0, key.Length);
    return key;
  }

  static byte[] Seal(byte[] key, byte[] data) {
    byte[] nonce = Random(12);
    IBufferedCipher c = CipherUtilities.GetCipher("AES/GCM/NoPadding");
    c.Init(true, new AeadParameters(new KeyParameter(key), 128, nonce));
    return Arrays.ConcatenateAll(new byte[] { 1 }, nonce, c.DoFinal(data));
  }

  static byte[] Unseal(byte[] key, byte[] box) {
    if (box.Length < 29 || box[0] != 1) throw new InvalidCipherTextException("not a sealed value");
    IBufferedCipher c = CipherUtilities.GetCipher("AES/GCM/NoPadding");
    c.Init(false, new AeadParameters(new KeyParameter(key), 128, Arrays.CopyOfRange(box, 1, 13)));
    return c.DoFinal(box, 13, box.Length - 13);
  }

  static AsymmetricCipherKeyPair NewPair() {
    ECKeyPairGenerator g = new ECKeyPairGenerator();
    g.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP521r1, random));
    return g.GenerateKeyPair();
  }

  static byte[] SharedKey(AsymmetricKeyParameter priv, ECPublicKeyParameters pub, byte[] point) {
    ECDHBasicAgreement a = new ECDHBasicAgreement();
    a.Init(priv);
    return Hkdf(BigIntegers.AsUnsignedByteArray(a.GetFieldSize(), a.CalculateAgreement(pub)), point);
  }

  static byte[] SealTo(string pub, byte[] data) {
    ECPublicKeyParameters to = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(pub));
    AsymmetricCipherKeyPair e = NewPair();
    byte[] point = ((ECPublicKeyParameters)e.Public).Q.GetEncoded(true);
    return Arrays.Concatenate(point, Seal(SharedKey(e.Private, to, point), data));
  }

  static byte[] UnsealWith(AsymmetricKeyParameter priv, string box) {
    byte[] b = Convert.FromBase64String(box), point = Arrays.CopyOfRange(b, 0, 67);
    ECPublicKeyParameters from = new ECPublicKeyParameters("EC", ((ECPrivateKeyParameters)priv).Parameters.Curve.DecodePoint(point), SecObjectIdentifiers.SecP521r1);
    return Unseal(SharedKey(priv, from, point), Arrays.CopyOfRange(b, 67, b.Length));
  }

  static Rec Pair(byte[] key, AsymmetricCipherKeyPair p) {
    return new Rec {
      ["privkey"] = Val(B64(Seal(key, PrivateKeyInfoFactory.CreatePrivateKeyInfo(p.Private).GetDerEncoded()))),
      ["pubkey"] = Val(B64(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(p.Public).GetDerEncoded())),
    };
  }

  static AsymmetricKeyParameter OpenPriv(byte[] key, Rec pair) {
    return PrivateKeyFactory.CreateKey(Unseal(key, Convert.FromBase64String(Str(pair, "privkey"))));
  }

  static string Sign(AsymmetricKeyParameter key, byte[] data) {
    ISigner s = SignerUtilities.GetSigner("SHA-512withECDSA");
    s.Init(true, key);
    s.BlockUpdate(data, 0, data.Length);
    return B64(s.GenerateSignature());
  }

  static string ToRecoveryKey(byte[] kek) {
    return Regex.Replace(Hex.ToHexString(kek).ToUpperInvariant(), ".{8}(?!$)", "$0-");
  }

  // Spaces, line breaks and dashes around or inside the key are ignored.
  static byte[] FromRecoveryKey(string text) {
    string hex = Regex.Replace(text, "[^0-9A-Fa-f]", "");
    return hex.Length == 64 ? Hex.Decode(hex) : null;
  }

  /// <summary>
  /// One module's key chains (every revision loaded), service key chains and vaults. Their keys
  /// stay sealed until a call opens them, and clearData wipes what was opened.
  /// </summary>
  sealed class Module {
    int memory = 65536, passes = 3, lanes = 1;
    readonly Dictionary<string, Rev> revisions = new Dictionary<string, Rev>();
    readonly Dictionary<string, Skc> services = new Dictionary<string, Skc>();
    readonly Dictionary<string, Vault> vaults = new Dictionary<string, Vault>();

    // The revision of each key chain that no other revision replaced.
    IEnumerable<Rev> Current() {
      return revisions.Values.Where(r => Str(r.Kc, "replaced_by_uuid") == "");
    }

    Rev CurrentOf(string uuid) {
      return Current().FirstOrDefault(r => Str(r.Kc, "uuid") == uuid);
    }

    // A KEK opens a revision when both private keys unseal under it; keep holds them for later calls.
    static bool Unlock(Rev r, byte[] kek, bool keep) {
      if (kek == null) return false;
      try {
        AsymmetricKeyParameter sign = OpenPriv(kek, Part(r.Kc, "keypair_sign")), enc = OpenPriv(kek, Part(r.Kc, "keypair_encrypt"));
        if (keep) {
          r.Kek = kek;
          r.Sign = sign;
          r.Enc = enc;
        }
        return true;
      } catch (Exception) {
        return false;
      }
    }

    Rev Opens(List<byte> password, bool keep, Rev except = null) {
      return Current().FirstOrDefault(r => r != except && Unlock(r, PasswordKey(password, Str(r.Kc, "client_salt")), keep));
    }

    // A replaced revision opens through the revision that replaced it.
    AsymmetricKeyParameter EncKey(Rev r, int depth = 0) {
      if (r.Enc == null && depth < revisions.Count && revisions.TryGetValue(Str(r.Kc, "replaced_by_uuid"), out Rev next) && EncKey(next, depth + 1) != null) {
        try {
          Unlock(r, UnsealWith(next.Enc, Str(r.Kc, "encrypted_key")), true);
        } catch (Exception) {
        }
      }
      return r.Enc;
    }

    // A service key chain opens through the revision it is sealed for.
    bool Open(Skc s) {
      if (s.Key != null) return true;
      if (!revisions.TryGetValue(Str(s.Sk, "parent_revision_uuid"), out Rev parent) || EncKey(parent) == null) return false;
      try {
        byte[] key = UnsealWith(parent.Enc, Str(s.Sk, "encrypted_key")), k = Hkdf(key, Encoding.ASCII.GetBytes(Str(s.Sk, "client_salt")));
        s.Sign = OpenPriv(k, Part(s.Sk, "keypair_sign"));
        s.Enc = OpenPriv(k, Part(s.Sk, "keypair_encrypt"));
        s.Key = key;
        return true;
      } catch (Exception) {
        return false;
      }
    }

    string Reseal(Skc s, Rev parent) {
      s.Sk["encrypted_key"] = Val(B64(SealTo(Str(Part(parent.Kc, "keypair_encrypt"), "pubkey"), s.Key)));
      s.Sk["parent_revision_uuid"] = Val(Str(parent.Kc, "revision_uuid"));
      return Str(s.Sk, "encrypted_key");
    }

    Rev NewRevision(string uuid, List<byte> password, bool keep) {
      string salt = "$argon2id$v=19$m=" + memory + ",t=" + passes + ",p=" + lanes + "$" + B64(Random(16));
      byte[] kek = PasswordKey(password, salt);
      AsymmetricCipherKeyPair sign = NewPair(), enc = NewPair();
      Rev r = new Rev { Kc = new Rec {
        ["uuid"] = Val(uuid), ["revision_uuid"] = Val(Guid.NewGuid().ToString()), ["replaced_by_uuid"] = Val(""),
        ["client_salt"] = Val(salt), ["encrypted_key"] = Val(""), ["keypair_sign"] = Pair(kek, sign), ["keypair_encrypt"] = Pair(kek, enc),
      } };
      if (keep) {
        r.Kek = kek;
        r.Sign = sign.Private;
        r.Enc = enc.Private;
      }
      revisions[Str(r.Kc, "revision_uuid")] = r;
      return r;
    }

    StatusCode VaultKey(string uuid, out byte[] key) {
      key = null;
      if (!vaults.TryGetValue(uuid, out Vault v)) return StatusCode.vault_not_found;
      // The service key chain named for the vault goes first, then any other one open here.
      foreach (Skc s in services.Values.OrderBy(s => Str(s.Sk, "uuid") != v.Skc)) {
        if (v.Key != null) break;
        if (!Open(s)) continue;
        try {
          v.Key = UnsealWith(s.Enc, v.Wrapped);
        } catch (Exception) {
        }
      }
      key = v.Key;
      return key == null ? StatusCode.service_keychain_not_found : StatusCode.ok;
    }

    public void clearData() {
      lock (this) {
        foreach (Rev r in revisions.Values) Wipe(r.Kek);
        foreach (Skc s in services.Values) Wipe(s.Key);
        foreach (Vault v in vaults.Values) Wipe(v.Key);
        revisions.Clear();
        services.Clear();
        vaults.Clear();
      }
    }

    // Params that don't parse, or costs out of range, leave the costs as they were.
    public void setPreferredParams(string json) {
      try {
        JObject o = JObject.Parse(json);
        int m = (int?)o["kdf_memory_kib"] ?? memory, t = (int?)o["kdf_iterations"] ?? passes, p = (int?)o["kdf_parallelism"] ?? lanes;
        if (ValidCost(m, t, p)) lock (this) {
          memory = m;
          passes = t;
          lanes = p;
        }
      } catch (Exception) {
      }
    }

    public IntPtr createKeyChain(List<byte> password, bool setAsCurrent) {
      lock (this) {
        if (Opens(password, false) != null) return Out(StatusCode.already_exists, null);
        return Out(StatusCode.ok, Clone(NewRevision(Guid.NewGuid().ToString(), password, setAsCurrent).Kc));
      }
    }

    public StatusCode addKeyChains(List<Rec> keychains) {
      lock (this) {
        foreach (Rec kc in keychains) {
          string id = Str(kc, "revision_uuid");
          if (revisions.TryGetValue(id, out Rev r)) r.Kc = (Rec)Clone(kc);
          else revisions[id] = new Rev { Kc = (Rec)Clone(kc) };
        }
      }
      return StatusCode.ok;
    }

    public StatusCode removeKeyChain(string uuid) {
      lock (this) {
        List<Rev> gone = revisions.Values.Where(r => Str(r.Kc, "uuid") == uuid).ToList();
        gone.ForEach(r => { Wipe(r.Kek); revisions.Remove(Str(r.Kc, "revision_uuid")); });
        return gone.Count > 0 ? StatusCode.ok : StatusCode.keychain_not_found;
      }
    }

    public IntPtr tryOpenKeyChain(List<byte> password, bool setAsCurrent) {
      lock (this) {
        if (!Current().Any()) return Out(StatusCode.keychain_not_found, null);
        Rev r = Opens(password, setAsCurrent);
        return r == null ? Out(StatusCode.incorrect_password, null) : Out(StatusCode.ok, Clone(r.Kc));
      }
    }

    public IntPtr tryOpenKeyChain(string uuid, string recoveryKey) {
      byte[] kek = FromRecoveryKey(recoveryKey);
      lock (this) {
        Rev r = Current().FirstOrDefault(c => (uuid == null || Str(c.Kc, "uuid") == uuid) && Unlock(c, kek, true));
        return r == null ? Out(StatusCode.incorrect_password, null) : Out(StatusCode.ok, Clone(r.Kc));
      }
    }

    public IntPtr getRecoveryKey(string uuid, List<byte> password) {
      lock (this) {
        Rev r = CurrentOf(uuid);
        if (r == null) return Out(StatusCode.keychain_not_found, null);
        byte[] kek = PasswordKey(password, Str(r.Kc, "client_salt"));
        return Unlock(r, kek, false) ? Out(StatusCode.ok, Val(ToRecoveryKey(kek))) : Out(StatusCode.incorrect_password, null);
      }
    }

    // The new revision has a new salt and new key pairs. The old one still opens through it (its
    // encrypted_key), and the key chain's service key is sealed again for it.
    public IntPtr changePassword(string uuid, Func<Rev, byte[]> oldKey, List<byte> password) {
      lock (this) {
        Rev r = CurrentOf(uuid);
        if (r == null) return Out(StatusCode.keychain_not_found, null);
        if (!Unlock(r, oldKey(r), true)) return Out(StatusCode.incorrect_password, null);
        if (Opens(password, false, r) != null) return Out(StatusCode.already_exists, null);
        Skc s = services.Values.FirstOrDefault(k => Str(k.Sk, "parent_uuid") == uuid && Open(k));
        if (s == null) return Out(StatusCode.service_keychain_not_found, null);
        Rev n = NewRevision(uuid, password, true);
        r.Kc["encrypted_key"] = Val(B64(SealTo(Str(Part(n.Kc, "keypair_encrypt"), "pubkey"), r.Kek)));
        r.Kc["replaced_by_uuid"] = Val(Str(n.Kc, "revision_uuid"));
        return Out(StatusCode.ok, new Rec { ["old_keychain"] = Clone(r.Kc), ["new_keychain"] = Clone(n.Kc), ["service_encrypted_key"] = Val(Reseal(s, n)) });
      }
    }

    public IntPtr createServiceKeyChain(string uuid, bool setAsCurrent) {
      lock (this) {
        Rev r = CurrentOf(uuid);
        if (r == null) return Out(StatusCode.keychain_not_found, null);
        Skc s = new Skc { Key = Random(32), Sk = new Rec { ["uuid"] = Val(Guid.NewGuid().ToString()), ["parent_uuid"] = Val(uuid), ["client_salt"] = Val(B64(Random(16))) } };
        byte[] k = Hkdf(s.Key, Encoding.ASCII.GetBytes(Str(s.Sk, "client_salt")));
        AsymmetricCipherKeyPair sign = NewPair(), enc = NewPair();
        s.Sk["keypair_sign"] = Pair(k, sign);
        s.Sk["keypair_encrypt"] = Pair(k, enc);
        s.Sign = sign.Private;
        s.Enc = enc.Private;
        Reseal(s, r);
        if (setAsCurrent) services[Str(s.Sk, "uuid")] = s;
        return Out(StatusCode.ok, Clone(s.Sk));
      }
    }

    // One sealed for an older revision of its key chain is sealed again for the current one, and
    // the new seal comes back for the server with service_key_changed.
    public IntPtr addServiceKeyChain(Rec sk) {
      lock (this) {
        Skc s = new Skc { Sk = sk };
        string revision = Str(sk, "parent_revision_uuid");
        services[Str(sk, "uuid")] = s;
        Rev r = CurrentOf(Str(sk, "parent_uuid"));
        if (r == null || !Open(s)) return Out(StatusCode.keychain_not_found, null);
        if (revision == Str(r.Kc, "revision_uuid")) return Out(StatusCode.ok, null);
        return Out(StatusCode.service_key_changed, new Rec {
          ["service_keychain_uuid"] = Val(Str(sk, "uuid")), ["service_encrypted_key"] = Val(Reseal(s, r)), ["keychain_revision_uuid"] = Val(Str(r.Kc, "revision_uuid")),
        });
      }
    }

    public StatusCode removeServiceKeyChain(string uuid) {
      lock (this) {
        if (!services.TryGetValue(uuid, out Skc s)) return StatusCode.service_keychain_not_found;
        Wipe(s.Key);
        services.Remove(uuid);
        return StatusCode.ok;
      }
    }

    public IntPtr createVault(string skc) {
      lock (this) {
        if (!services.TryGetValue(skc, out Skc s) || !Open(s)) return Out(StatusCode.service_keychain_not_found, null);
        Vault v = new Vault { Skc = skc, Key = Random(32) };
        v.Wrapped = B64(SealTo(Str(Part(s.Sk, "keypair_encrypt"), "pubkey"), v.Key));
        string uuid = Guid.NewGuid().ToString();
        vaults[uuid] = v;
        return Out(StatusCode.ok, new Rec { ["key"] = Val(v.Wrapped), ["uuid"] = Val(uuid), ["kc_uuid"] = Val(skc) });
      }
    }

    public StatusCode addVaults(List<Rec> list) {
      lock (this) {
        foreach (Rec d in list) {
          string uuid = Str(d, "uuid"), key = Str(d, "key");
          if (!vaults.TryGetValue(uuid, out Vault v) || v.Wrapped != key) vaults[uuid] = new Vault { Skc = Str(d, "kc_uuid"), Wrapped = key };
        }
      }
      return StatusCode.ok;
    }

    public IntPtr shareVault(string uuid, string pub) {
      lock (this) {
        StatusCode status = VaultKey(uuid, out byte[] key);
        if (status != StatusCode.ok) return Out(status, null);
        try {
          return Out(StatusCode.ok, Val(B64(SealTo(pub, key))));
        } catch (Exception) {
          return Out(StatusCode.bad_arguments, null);
        }
      }
    }

    public IntPtr encryptRecord(string uuid, byte[] data) {
      lock (this) {
        StatusCode status = VaultKey(uuid, out byte[] key);
        return Out(status, status == StatusCode.ok ? Val(B64(Seal(key, data))) : null);
      }
    }

    public IntPtr decryptRecord(string uuid, string data) {
      lock (this) {
        StatusCode status = VaultKey(uuid, out byte[] key);
        if (status != StatusCode.ok) return Out(status, null);
        try {
          return Out(StatusCode.ok, new List<byte>(Unseal(key, Convert.FromBase64String(data))));
        } catch (Exception) {
          return Out(StatusCode.crypto_error, null);
        }
      }
    }

    public IntPtr signData(string uuid, bool service, byte[] data) {
      lock (this) {
        AsymmetricKeyParameter key = !service ? CurrentOf(uuid)?.Sign : services.TryGetValue(uuid, out Skc s) && Open(s) ? s.Sign : null;
        if (key == null) return Out(service ? StatusCode.service_keychain_not_found : StatusCode.keychain_not_found, null);
        return Out(StatusCode.ok, Val(Sign(key, data)));
      }
    }
  }
}
