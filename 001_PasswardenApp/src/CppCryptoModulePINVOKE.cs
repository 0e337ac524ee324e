using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The native module's entry points, written as managed code: every object the wrappers hold is
/// kept in a handle table under the IntPtr they pass back, and Module (CppCryptoModulePINVOKE.Module.cs)
/// does the crypto. Values are byte vectors, structs are records of named members, and members
/// and vector items are copied in, as C++ copies them.
/// </summary>
partial class CppCryptoModulePINVOKE {

  public class SWIGPendingException {
    [ThreadStatic]
    private static Exception pendingException;

    public static bool Pending {
      get { return pendingException != null; }
    }

    public static void Set(Exception e) {
      pendingException = e;
    }

    public static Exception Retrieve() {
      Exception e = pendingException;
      pendingException = null;
      return e;
    }
  }

  sealed class Rec : Dictionary<string, object> { }

  static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
  static readonly Dictionary<object, IntPtr> handles = new Dictionary<object, IntPtr>();
  static long lastHandle;

  // An object keeps its handle until it is deleted. A member's handle is never freed with its
  // owner, because the app keeps borrowed members past the owner's life (CryptoService.currentOpen).
  static IntPtr H(object o) {
    lock (objects) {
      IntPtr h;
      if (!handles.TryGetValue(o, out h)) {
        h = new IntPtr(lastHandle += 16);
        objects[h] = o;
        handles[o] = h;
      }
      return h;
    }
  }

  static T O<T>(HandleRef r) where T : class {
    object o;
    lock (objects) {
      if (!objects.TryGetValue(r.Handle, out o)) throw new ArgumentNullException(null, typeof(T).Name + " is null or deleted");
    }
    return (T)o;
  }

  static void Free(HandleRef r) {
    object o;
    lock (objects) {
      if (!objects.TryGetValue(r.Handle, out o)) return;
      objects.Remove(r.Handle);
      handles.Remove(o);
    }
    List<byte> bytes = o as List<byte>;
    if (bytes != null) {
      for (int i = 0; i < bytes.Count; i++) bytes[i] = 0;
      bytes.Clear();
    }
    (o as Module)?.clearData();
  }

  static object Clone(object o) {
    List<byte> bytes = o as List<byte>;
    Rec rec = o as Rec;
    if (bytes != null) return new List<byte>(bytes);
    if (rec == null) return o;
    Rec copy = new Rec();
    lock (objects) {
      foreach (KeyValuePair<string, object> m in rec) copy[m.Key] = Clone(m.Value);
    }
    return copy;
  }

  static List<byte> Val(string s) {
    return new List<byte>(Encoding.UTF8.GetBytes(s));
  }

  static string Text(HandleRef self) {
    return Encoding.UTF8.GetString(O<List<byte>>(self).ToArray());
  }

  static IntPtr NewText(string v) {
    if (v == null) {
      SWIGPendingException.Set(new ArgumentNullException(null, "null string"));
      return IntPtr.Zero;
    }
    return H(Val(v));
  }

  static IntPtr Copy(HandleRef v) {
    return H(new List<byte>(O<List<byte>>(v)));
  }

  static IntPtr Init(HandleRef self, HandleRef v) {
    byte[] bytes = O<List<byte>>(v).ToArray();
    List<byte> s = O<List<byte>>(self);
    s.Clear();
    s.AddRange(bytes);
    return self.Handle;
  }

  // A member the record was never given is a default-constructed value or struct, as in C++.
  static IntPtr Get(HandleRef self, string name, bool isStruct = false) {
    Rec rec = O<Rec>(self);
    lock (objects) {
      object o;
      if (!rec.TryGetValue(name, out o)) rec[name] = o = isStruct ? (object)new Rec() : new List<byte>();
      return H(o);
    }
  }

  static void Set(HandleRef self, string name, HandleRef v) {
    Rec rec = O<Rec>(self);
    object o = Clone(O<object>(v));
    lock (objects) {
      rec[name] = o;
    }
  }

  static IntPtr Out(StatusCode status, object output) {
    Rec rec = new Rec { ["status"] = (int)status };
    if (output != null) rec["output"] = output;
    return H(rec);
  }

  static Module M(HandleRef self) {
    return O<Module>(self);
  }

  static List<Rec> Items(HandleRef v) {
    return O<List<Rec>>(v);
  }

  public static IntPtr new_CryptoModule__SWIG_0() { return H(new Module()); }
  public static IntPtr new_CryptoModule__SWIG_1(HandleRef crypto) { return H(new Module()); }
  public static void delete_CryptoModule(HandleRef self) { Free(self); }
  public static void CryptoModule_clearData(HandleRef self) { M(self).clearData(); }

  public static void CryptoModule_setPreferredParams(HandleRef self, string p) {
    if (p == null) SWIGPendingException.Set(new ArgumentNullException(null, "null string"));
    else M(self).setPreferredParams(p);
  }

  public static IntPtr CryptoModule_createKeyChain__SWIG_0(HandleRef self, HandleRef mp, bool setAsCurrent) { return M(self).createKeyChain(O<List<byte>>(mp), setAsCurrent); }
  public static IntPtr CryptoModule_createKeyChain__SWIG_1(HandleRef self, HandleRef mp) { return M(self).createKeyChain(O<List<byte>>(mp), true); }
  public static int CryptoModule_addKeyChains(HandleRef self, HandleRef v) { return (int)M(self).addKeyChains(Items(v)); }
  public static int CryptoModule_removeKeyChain(HandleRef self, HandleRef uuid) { return (int)M(self).removeKeyChain(Text(uuid)); }
  public static IntPtr CryptoModule_tryOpenKeyChain__SWIG_0(HandleRef self, HandleRef mp, bool setAsCurrent) { return M(self).tryOpenKeyChain(O<List<byte>>(mp), setAsCurrent); }
  public static IntPtr CryptoModule_tryOpenKeyChain__SWIG_1(HandleRef self, HandleRef mp) { return M(self).tryOpenKeyChain(O<List<byte>>(mp), true); }
  public static IntPtr CryptoModule_tryOpenKeyChain__SWIG_2(HandleRef self, HandleRef rk) { return M(self).tryOpenKeyChain(null, Text(rk)); }
  public static IntPtr CryptoModule_tryOpenKeyChain__SWIG_3(HandleRef self, HandleRef uuid, HandleRef rk) { return M(self).tryOpenKeyChain(Text(uuid), Text(rk)); }
  public static IntPtr CryptoModule_getRecoveryKey(HandleRef self, HandleRef uuid, HandleRef mp) { return M(self).getRecoveryKey(Text(uuid), O<List<byte>>(mp)); }

  public static IntPtr CryptoModule_changePassword__SWIG_0(HandleRef self, HandleRef uuid, HandleRef oldMp, HandleRef newMp) {
    List<byte> old = O<List<byte>>(oldMp);
    return M(self).changePassword(Text(uuid), r => PasswordKey(old, Str(r.Kc, "client_salt")), O<List<byte>>(newMp));
  }

  public static IntPtr CryptoModule_changePassword__SWIG_1(HandleRef self, HandleRef uuid, HandleRef rk, HandleRef newMp) {
    string recovery = Text(rk);
    return M(self).changePassword(Text(uuid), r => FromRecoveryKey(recovery), O<List<byte>>(newMp));
  }

  public static IntPtr CryptoModule_createServiceKeyChain__SWIG_0(HandleRef self, HandleRef uuid, bool setAsCurrent) { return M(self).createServiceKeyChain(Text(uuid), setAsCurrent); }
  public static IntPtr CryptoModule_createServiceKeyChain__SWIG_1(HandleRef self, HandleRef uuid) { return M(self).createServiceKeyChain(Text(uuid), true); }
  public static IntPtr CryptoModule_addServiceKeyChain(HandleRef self, HandleRef skc) { return M(self).addServiceKeyChain((Rec)Clone(O<Rec>(skc))); }
  public static int CryptoModule_removeServiceKeyChain(HandleRef self, HandleRef uuid) { return (int)M(self).removeServiceKeyChain(Text(uuid)); }
  public static IntPtr CryptoModule_createVault(HandleRef self, HandleRef uuid) { return M(self).createVault(Text(uuid)); }
  public static int CryptoModule_addVaults(HandleRef self, HandleRef v) { return (int)M(self).addVaults(Items(v)); }
  public static IntPtr CryptoModule_shareVault(HandleRef self, HandleRef uuid, HandleRef pub) { return M(self).shareVault(Text(uuid), Text(pub)); }
  public static IntPtr CryptoModule_encryptRecord(HandleRef self, HandleRef uuid, HandleRef data) { return M(self).encryptRecord(Text(uuid), O<List<byte>>(data).ToArray()); }
  public static IntPtr CryptoModule_decryptRecord(HandleRef self, HandleRef uuid, HandleRef data) { return M(self).decryptRecord(Text(uuid), Text(data)); }
  public static IntPtr CryptoModule_signData__SWIG_0(HandleRef self, HandleRef uuid, HandleRef data) { return M(self).signData(Text(uuid), false, O<List<byte>>(data).ToArray()); }
  public static IntPtr CryptoModule_signData__SWIG_1(HandleRef self, HandleRef uuid, HandleRef data) { return M(self).signData(Text(uuid), true, O<List<byte>>(data).ToArray()); }

  // Nothing can make an ICryptoPrimitives here: it has no public constructor and no director.
  public static void delete_ICryptoPrimitives(HandleRef self) { Free(self); }
  public static void ICryptoPrimitives_destroy(HandleRef self) { }
  public static IntPtr ICryptoPrimitives_encryptData(HandleRef self, int type, HandleRef key, HandleRef data) { return Out(StatusCode.not_implemented, null); }
  public static IntPtr ICryptoPrimitives_decryptData(HandleRef self, int type, HandleRef key, HandleRef data) { return Out(StatusCode.not_implemented, null); }

  // SensitiveChars_t and MasterPassword_t are byte vectors, so get() lends the object itself.
  public static IntPtr new_SensitiveChars_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_SensitiveChars_t__SWIG_1(HandleRef v) { return Copy(v); }
  public static IntPtr new_SensitiveChars_t__SWIG_2(string v) { return NewText(v); }
  public static void delete_SensitiveChars_t(HandleRef self) { Free(self); }
  public static void SensitiveChars_t_cleanup(HandleRef self) { List<byte> b = O<List<byte>>(self); for (int i = 0; i < b.Count; i++) b[i] = 0; }
  public static IntPtr SensitiveChars_t_get__SWIG_0(HandleRef self) { O<List<byte>>(self); return self.Handle; }
  public static string SensitiveChars_t_toString(HandleRef self) { return Text(self); }
  public static IntPtr new_MasterPassword_t(HandleRef v) { return Copy(v); }
  public static void delete_MasterPassword_t(HandleRef self) { Free(self); }
  public static IntPtr MasterPassword_t_get(HandleRef self) { O<List<byte>>(self); return self.Handle; }

  public static IntPtr new_UnsignedCharVector_t__SWIG_0() { return H(new List<byte>()); }
  public static void delete_UnsignedCharVector_t(HandleRef self) { Free(self); }
  public static uint UnsignedCharVector_t_size(HandleRef self) { return (uint)O<List<byte>>(self).Count; }
  public static byte UnsignedCharVector_t_getitemcopy(HandleRef self, int i) { return O<List<byte>>(self)[i]; }
  public static void UnsignedCharVector_t_Add(HandleRef self, byte x) { O<List<byte>>(self).Add(x); }
  public static void delete_CharVector_t(HandleRef self) { Free(self); }
  public static IntPtr new_KeyChainVector_t__SWIG_0() { return H(new List<Rec>()); }
  public static void delete_KeyChainVector_t(HandleRef self) { Free(self); }
  public static void KeyChainVector_t_Add(HandleRef self, HandleRef x) { Items(self).Add((Rec)Clone(O<Rec>(x))); }
  public static IntPtr new_VaultDataVector_t__SWIG_0() { return H(new List<Rec>()); }
  public static void delete_VaultDataVector_t(HandleRef self) { Free(self); }
  public static uint VaultDataVector_t_size(HandleRef self) { return (uint)Items(self).Count; }
  public static void VaultDataVector_t_Add(HandleRef self, HandleRef x) { Items(self).Add((Rec)Clone(O<Rec>(x))); }
  public static IntPtr VaultDataVector_t_getitem(HandleRef self, int i) { return H(Items(self)[i]); }

  public static IntPtr new_EncryptedData_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_EncryptedData_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_EncryptedData_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_EncryptedData_t(HandleRef self) { Free(self); }
  public static string EncryptedData_t_get(HandleRef self) { return Text(self); }
  public static IntPtr EncryptedData_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr EncryptedData_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr EncryptedData_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr EncryptedData_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr EncryptedData_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr EncryptedData_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_EncryptedKey_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_EncryptedKey_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_EncryptedKey_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_EncryptedKey_t(HandleRef self) { Free(self); }
  public static string EncryptedKey_t_get(HandleRef self) { return Text(self); }
  public static IntPtr EncryptedKey_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr EncryptedKey_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr EncryptedKey_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr EncryptedKey_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr EncryptedKey_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr EncryptedKey_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_KCSignature_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_KCSignature_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_KCSignature_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_KCSignature_t(HandleRef self) { Free(self); }
  public static string KCSignature_t_get(HandleRef self) { return Text(self); }
  public static IntPtr KCSignature_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr KCSignature_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr KCSignature_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr KCSignature_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr KCSignature_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr KCSignature_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_PlaintextData_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_PlaintextData_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_PlaintextData_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_PlaintextData_t(HandleRef self) { Free(self); }
  public static string PlaintextData_t_get(HandleRef self) { return Text(self); }
  public static IntPtr PlaintextData_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr PlaintextData_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr PlaintextData_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr PlaintextData_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr PlaintextData_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr PlaintextData_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_PrivKey_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_PrivKey_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_PrivKey_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_PrivKey_t(HandleRef self) { Free(self); }
  public static string PrivKey_t_get(HandleRef self) { return Text(self); }
  public static IntPtr PrivKey_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr PrivKey_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr PrivKey_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr PrivKey_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr PrivKey_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr PrivKey_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_PubKey_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_PubKey_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_PubKey_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_PubKey_t(HandleRef self) { Free(self); }
  public static string PubKey_t_get(HandleRef self) { return Text(self); }
  public static IntPtr PubKey_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr PubKey_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr PubKey_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr PubKey_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr PubKey_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr PubKey_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_RecoveryKey_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_RecoveryKey_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_RecoveryKey_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_RecoveryKey_t(HandleRef self) { Free(self); }
  public static string RecoveryKey_t_get(HandleRef self) { return Text(self); }
  public static IntPtr RecoveryKey_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr RecoveryKey_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr RecoveryKey_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr RecoveryKey_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr RecoveryKey_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr RecoveryKey_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_ServiceKeyChainUUID_t__SWIG_0() { return H(new List<byte>()); }
  public static IntPtr new_ServiceKeyChainUUID_t__SWIG_1(string v) { return NewText(v); }
  public static IntPtr new_ServiceKeyChainUUID_t__SWIG_2(HandleRef v) { return Copy(v); }
  public static void delete_ServiceKeyChainUUID_t(HandleRef self) { Free(self); }
  public static string ServiceKeyChainUUID_t_get(HandleRef self) { return Text(self); }
  public static IntPtr ServiceKeyChainUUID_t_initFromCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr ServiceKeyChainUUID_t_initFromUCharVector(HandleRef self, HandleRef v) { return Init(self, v); }
  public static IntPtr ServiceKeyChainUUID_t_makeFromCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr ServiceKeyChainUUID_t_makeFromUCharVector(HandleRef v) { return Copy(v); }
  public static IntPtr ServiceKeyChainUUID_t_toCharVector(HandleRef self) { return Copy(self); }
  public static IntPtr ServiceKeyChainUUID_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_KeyChainUUID_t__SWIG_1(string v) { return NewText(v); }
  public static void delete_KeyChainUUID_t(HandleRef self) { Free(self); }
  public static string KeyChainUUID_t_get(HandleRef self) { return Text(self); }
  public static IntPtr KeyChainUUID_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_KeyChainRevisionUUID_t__SWIG_1(string v) { return NewText(v); }
  public static void delete_KeyChainRevisionUUID_t(HandleRef self) { Free(self); }
  public static string KeyChainRevisionUUID_t_get(HandleRef self) { return Text(self); }
  public static IntPtr KeyChainRevisionUUID_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static IntPtr new_KeyChainSalt_t__SWIG_1(string v) { return NewText(v); }
  public static void delete_KeyChainSalt_t(HandleRef self) { Free(self); }
  public static string KeyChainSalt_t_get(HandleRef self) { return Text(self); }

  public static IntPtr new_VaultUUID_t__SWIG_1(string v) { return NewText(v); }
  public static void delete_VaultUUID_t(HandleRef self) { Free(self); }
  public static string VaultUUID_t_get(HandleRef self) { return Text(self); }

  public static IntPtr new_VaultKey_t__SWIG_1(string v) { return NewText(v); }
  public static void delete_VaultKey_t(HandleRef self) { Free(self); }
  public static string VaultKey_t_get(HandleRef self) { return Text(self); }
  public static IntPtr VaultKey_t_toUCharVector(HandleRef self) { return Copy(self); }

  public static void delete_SKCSignature_t(HandleRef self) { Free(self); }
  public static string SKCSignature_t_get(HandleRef self) { return Text(self); }

  public static IntPtr new_ServiceKeyChain() { return H(new Rec()); }
  public static void delete_ServiceKeyChain(HandleRef self) { Free(self); }
  public static void ServiceKeyChain_uuid_set(HandleRef self, HandleRef v) { Set(self, "uuid", v); }
  public static IntPtr ServiceKeyChain_uuid_get(HandleRef self) { return Get(self, "uuid"); }
  public static void ServiceKeyChain_parent_uuid_set(HandleRef self, HandleRef v) { Set(self, "parent_uuid", v); }
  public static IntPtr ServiceKeyChain_parent_uuid_get(HandleRef self) { return Get(self, "parent_uuid"); }
  public static void ServiceKeyChain_parent_revision_uuid_set(HandleRef self, HandleRef v) { Set(self, "parent_revision_uuid", v); }
  public static IntPtr ServiceKeyChain_parent_revision_uuid_get(HandleRef self) { return Get(self, "parent_revision_uuid"); }
  public static void ServiceKeyChain_client_salt_set(HandleRef self, HandleRef v) { Set(self, "client_salt", v); }
  public static IntPtr ServiceKeyChain_client_salt_get(HandleRef self) { return Get(self, "client_salt"); }
  public static void ServiceKeyChain_keypair_sign_set(HandleRef self, HandleRef v) { Set(self, "keypair_sign", v); }
  public static IntPtr ServiceKeyChain_keypair_sign_get(HandleRef self) { return Get(self, "keypair_sign", true); }
  public static void ServiceKeyChain_keypair_encrypt_set(HandleRef self, HandleRef v) { Set(self, "keypair_encrypt", v); }
  public static IntPtr ServiceKeyChain_keypair_encrypt_get(HandleRef self) { return Get(self, "keypair_encrypt", true); }
  public static void ServiceKeyChain_encrypted_key_set(HandleRef self, HandleRef v) { Set(self, "encrypted_key", v); }
  public static IntPtr ServiceKeyChain_encrypted_key_get(HandleRef self) { return Get(self, "encrypted_key"); }

  public static IntPtr new_KeyPair() { return H(new Rec()); }
  public static void delete_KeyPair(HandleRef self) { Free(self); }
  public static void KeyPair_privkey_set(HandleRef self, HandleRef v) { Set(self, "privkey", v); }
  public static IntPtr KeyPair_privkey_get(HandleRef self) { return Get(self, "privkey"); }
  public static void KeyPair_pubkey_set(HandleRef self, HandleRef v) { Set(self, "pubkey", v); }
  public static IntPtr KeyPair_pubkey_get(HandleRef self) { return Get(self, "pubkey"); }

  public static IntPtr new_KeyChain() { return H(new Rec()); }
  public static void delete_KeyChain(HandleRef self) { Free(self); }
  public static void KeyChain_uuid_set(HandleRef self, HandleRef v) { Set(self, "uuid", v); }
  public static IntPtr KeyChain_uuid_get(HandleRef self) { return Get(self, "uuid"); }
  public static void KeyChain_revision_uuid_set(HandleRef self, HandleRef v) { Set(self, "revision_uuid", v); }
  public static IntPtr KeyChain_revision_uuid_get(HandleRef self) { return Get(self, "revision_uuid"); }
  public static void KeyChain_replaced_by_uuid_set(HandleRef self, HandleRef v) { Set(self, "replaced_by_uuid", v); }
  public static IntPtr KeyChain_replaced_by_uuid_get(HandleRef self) { return Get(self, "replaced_by_uuid"); }
  public static void KeyChain_client_salt_set(HandleRef self, HandleRef v) { Set(self, "client_salt", v); }
  public static IntPtr KeyChain_client_salt_get(HandleRef self) { return Get(self, "client_salt"); }
  public static void KeyChain_encrypted_key_set(HandleRef self, HandleRef v) { Set(self, "encrypted_key", v); }
  public static IntPtr KeyChain_encrypted_key_get(HandleRef self) { return Get(self, "encrypted_key"); }
  public static void KeyChain_keypair_sign_set(HandleRef self, HandleRef v) { Set(self, "keypair_sign", v); }
  public static IntPtr KeyChain_keypair_sign_get(HandleRef self) { return Get(self, "keypair_sign", true); }
  public static void KeyChain_keypair_encrypt_set(HandleRef self, HandleRef v) { Set(self, "keypair_encrypt", v); }
  public static IntPtr KeyChain_keypair_encrypt_get(HandleRef self) { return Get(self, "keypair_encrypt", true); }

  public static IntPtr new_VaultData() { return H(new Rec()); }
  public static void delete_VaultData(HandleRef self) { Free(self); }
  public static void VaultData_key_set(HandleRef self, HandleRef v) { Set(self, "key", v); }
  public static IntPtr VaultData_key_get(HandleRef self) { return Get(self, "key"); }
  public static void VaultData_uuid_set(HandleRef self, HandleRef v) { Set(self, "uuid", v); }
  public static IntPtr VaultData_uuid_get(HandleRef self) { return Get(self, "uuid"); }
  public static void VaultData_kc_uuid_set(HandleRef self, HandleRef v) { Set(self, "kc_uuid", v); }
  public static IntPtr VaultData_kc_uuid_get(HandleRef self) { return Get(self, "kc_uuid"); }

  public static void delete_SKCChangeData(HandleRef self) { Free(self); }
  public static IntPtr SKCChangeData_service_keychain_uuid_get(HandleRef self) { return Get(self, "service_keychain_uuid"); }
  public static IntPtr SKCChangeData_keychain_revision_uuid_get(HandleRef self) { return Get(self, "keychain_revision_uuid"); }
  public static IntPtr SKCChangeData_service_encrypted_key_get(HandleRef self) { return Get(self, "service_encrypted_key"); }

  public static void delete_PasswordChangeData(HandleRef self) { Free(self); }
  public static IntPtr PasswordChangeData_old_keychain_get(HandleRef self) { return Get(self, "old_keychain", true); }
  public static IntPtr PasswordChangeData_new_keychain_get(HandleRef self) { return Get(self, "new_keychain", true); }
  public static IntPtr PasswordChangeData_service_encrypted_key_get(HandleRef self) { return Get(self, "service_encrypted_key"); }

  public static void delete_OutputResult_KeyChain_t(HandleRef self) { Free(self); }
  public static int OutputResult_KeyChain_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_KeyChain_t_output_get(HandleRef self) { return Get(self, "output", true); }
  public static void delete_OutputResult_RecoveryKey_t(HandleRef self) { Free(self); }
  public static int OutputResult_RecoveryKey_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_RecoveryKey_t_output_get(HandleRef self) { return Get(self, "output"); }
  public static void delete_OutputResult_PasswordChangeDataVector_t(HandleRef self) { Free(self); }
  public static int OutputResult_PasswordChangeDataVector_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_PasswordChangeDataVector_t_output_get(HandleRef self) { return Get(self, "output", true); }
  public static void delete_OutputResult_ServiceKeyChain_t(HandleRef self) { Free(self); }
  public static int OutputResult_ServiceKeyChain_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_ServiceKeyChain_t_output_get(HandleRef self) { return Get(self, "output", true); }
  public static void delete_OutputResult_SKCChangeData_t(HandleRef self) { Free(self); }
  public static int OutputResult_SKCChangeData_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_SKCChangeData_t_output_get(HandleRef self) { return Get(self, "output", true); }
  public static void delete_OutputResult_VaultData_t(HandleRef self) { Free(self); }
  public static int OutputResult_VaultData_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_VaultData_t_output_get(HandleRef self) { return Get(self, "output", true); }
  public static void delete_OutputResult_VaultKey_t(HandleRef self) { Free(self); }
  public static int OutputResult_VaultKey_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_VaultKey_t_output_get(HandleRef self) { return Get(self, "output"); }
  public static void delete_OutputResult_EncryptedData_t(HandleRef self) { Free(self); }
  public static int OutputResult_EncryptedData_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_EncryptedData_t_output_get(HandleRef self) { return Get(self, "output"); }
  public static void delete_OutputResult_PlaintextData_t(HandleRef self) { Free(self); }
  public static int OutputResult_PlaintextData_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_PlaintextData_t_output_get(HandleRef self) { return Get(self, "output"); }
  public static void delete_OutputResult_KCSignature_t(HandleRef self) { Free(self); }
  public static int OutputResult_KCSignature_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_KCSignature_t_output_get(HandleRef self) { return Get(self, "output"); }
  public static void delete_OutputResult_SKCSignature_t(HandleRef self) { Free(self); }
  public static int OutputResult_SKCSignature_t_status_get(HandleRef self) { return (int)O<Rec>(self)["status"]; }
  public static IntPtr OutputResult_SKCSignature_t_output_get(HandleRef self) { return Get(self, "output"); }
}
