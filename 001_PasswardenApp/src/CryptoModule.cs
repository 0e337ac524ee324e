/*
 * Wraps a native crypto module object behind a handle and forwards each public call to a matching
 * native entry point, passing that handle plus the handles of the argument wrappers. Key chains
 * are created or opened from a master password or recovery key. Service key chains and vaults are
 * reached through key chain and service key chain identifiers. Records are encrypted, decrypted or
 * signed by vault or key chain identifier. Native results come back either as pointers, wrapped in
 * new owning result objects, or as integers cast to StatusCode. After each call that checks for
 * one, an exception left pending by native code is thrown as a managed exception before the result
 * is returned.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Instances made through the public constructors own their native object and delete it on Dispose
/// or finalization. Instances built through the internal constructor with cMemoryOwn false never
/// delete it.
/// </summary>
public class CryptoModule : IDisposable {
  /// <summary>
  /// Pairs the native pointer with this wrapper, so the garbage collector keeps the wrapper alive
  /// until each native call that receives the handle returns. It is reset to a zero handle once
  /// disposed.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True while this wrapper is responsible for deleting the native object. It is cleared before
  /// the delete, so ownership is released at most once.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Accepts the raw pointer as given; it is not checked for zero here.
  /// </summary>
  internal CryptoModule(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Maps a null wrapper to a zero handle, so a missing argument reaches native code as a null
  /// pointer instead of throwing a NullReferenceException on this side.
  /// </summary>
  internal static HandleRef getCPtr(CryptoModule obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only when Dispose was not called, because Dispose suppresses finalization. It releases
  /// the native object through the same path.
  /// </summary>
  ~CryptoModule() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // Suppressing finalization after the explicit release keeps the finalizer from repeating the
    // work.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock makes the zero check and the reset below one step, so an explicit Dispose cannot
    // interleave with another Dispose on the same instance.
    lock(this) {
      // A zero handle means the wrapper is already disposed, so repeat Dispose calls do nothing.
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_CryptoModule(swigCPtr);
        }
        // The handle is cleared for non-owning wrappers too, so any method called on this instance
        // afterwards passes a zero pointer to native code.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates a fresh native module and takes ownership of it.
  /// </summary>
  public CryptoModule() : this(CppCryptoModulePINVOKE.new_CryptoModule__SWIG_0(), true) {
  }

  /// <summary>
  /// Hands the native pointer of crypto to the new module. This wrapper keeps no managed reference
  /// to crypto, so the caller decides how long that object lives.
  /// </summary>
  public CryptoModule(ICryptoPrimitives crypto) : this(CppCryptoModulePINVOKE.new_CryptoModule__SWIG_1(ICryptoPrimitives.getCPtr(crypto)), true) {
  }

  /// <summary>
  /// Unlike most calls here, this one has no pending-exception check after it.
  /// </summary>
  public void clearData() {
    CppCryptoModulePINVOKE.CryptoModule_clearData(swigCPtr);
  }

  /// <summary>
  /// The string is marshalled straight to native code, and a native failure surfaces through the
  /// check on the next line.
  /// </summary>
  public void setPreferredParams(string params_) {
    CppCryptoModulePINVOKE.CryptoModule_setPreferredParams(swigCPtr, params_);
    // Checked immediately after the native call, so an error it left pending is thrown as a
    // managed exception before the method returns.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public OutputResult_KeyChain_t createKeyChain(MasterPassword_t master_password, bool setAsCurrent) {
    // The result wrapper is built with ownership true, so its native memory is freed when the
    // caller disposes it or it is finalized. If the check on the next line throws, that wrapper is
    // left to the finalizer.
    OutputResult_KeyChain_t ret = new OutputResult_KeyChain_t(CppCryptoModulePINVOKE.CryptoModule_createKeyChain__SWIG_0(swigCPtr, MasterPassword_t.getCPtr(master_password), setAsCurrent), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Calls a separate native entry point that takes no setAsCurrent flag, so whatever the native
  /// side does without it applies.
  /// </summary>
  public OutputResult_KeyChain_t createKeyChain(MasterPassword_t master_password) {
    OutputResult_KeyChain_t ret = new OutputResult_KeyChain_t(CppCryptoModulePINVOKE.CryptoModule_createKeyChain__SWIG_1(swigCPtr, MasterPassword_t.getCPtr(master_password)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public StatusCode addKeyChains(KeyChainVector_t keychains) {
    // The native status arrives as an int and is cast to StatusCode without validation, so a value
    // with no named member still comes back unchanged.
    int ret = CppCryptoModulePINVOKE.CryptoModule_addKeyChains(swigCPtr, KeyChainVector_t.getCPtr(keychains));
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return (StatusCode)ret;
  }

  /// <summary>
  /// Same int-to-StatusCode pattern as addKeyChains, keyed by one key chain identifier.
  /// </summary>
  public StatusCode removeKeyChain(KeyChainUUID_t keychain_uuid) {
    int ret = CppCryptoModulePINVOKE.CryptoModule_removeKeyChain(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid));
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return (StatusCode)ret;
  }

  /// <summary>
  /// Four overloads pick different native entry points: a password with or without setAsCurrent, a
  /// recovery key alone, or a recovery key together with a key chain identifier.
  /// </summary>
  public OutputResult_KeyChain_t tryOpenKeyChain(MasterPassword_t master_password, bool setAsCurrent) {
    OutputResult_KeyChain_t ret = new OutputResult_KeyChain_t(CppCryptoModulePINVOKE.CryptoModule_tryOpenKeyChain__SWIG_0(swigCPtr, MasterPassword_t.getCPtr(master_password), setAsCurrent), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public OutputResult_KeyChain_t tryOpenKeyChain(MasterPassword_t master_password) {
    OutputResult_KeyChain_t ret = new OutputResult_KeyChain_t(CppCryptoModulePINVOKE.CryptoModule_tryOpenKeyChain__SWIG_1(swigCPtr, MasterPassword_t.getCPtr(master_password)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public OutputResult_KeyChain_t tryOpenKeyChain(RecoveryKey_t recovery_key) {
    OutputResult_KeyChain_t ret = new OutputResult_KeyChain_t(CppCryptoModulePINVOKE.CryptoModule_tryOpenKeyChain__SWIG_2(swigCPtr, RecoveryKey_t.getCPtr(recovery_key)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public OutputResult_KeyChain_t tryOpenKeyChain(KeyChainUUID_t keychain_uuid, RecoveryKey_t recovery_key) {
    OutputResult_KeyChain_t ret = new OutputResult_KeyChain_t(CppCryptoModulePINVOKE.CryptoModule_tryOpenKeyChain__SWIG_3(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid), RecoveryKey_t.getCPtr(recovery_key)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Takes both the key chain identifier and its master password. The returned wrapper owns the
  /// native recovery key result.
  /// </summary>
  public OutputResult_RecoveryKey_t getRecoveryKey(KeyChainUUID_t keychain_uuid, MasterPassword_t master_password) {
    OutputResult_RecoveryKey_t ret = new OutputResult_RecoveryKey_t(CppCryptoModulePINVOKE.CryptoModule_getRecoveryKey(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid), MasterPassword_t.getCPtr(master_password)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The two overloads take either the old password or a recovery key alongside the new password.
  /// Both return an owning wrapper around a vector of change data.
  /// </summary>
  public OutputResult_PasswordChangeDataVector_t changePassword(KeyChainUUID_t keychain_uuid, MasterPassword_t old_password, MasterPassword_t new_password) {
    OutputResult_PasswordChangeDataVector_t ret = new OutputResult_PasswordChangeDataVector_t(CppCryptoModulePINVOKE.CryptoModule_changePassword__SWIG_0(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid), MasterPassword_t.getCPtr(old_password), MasterPassword_t.getCPtr(new_password)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public OutputResult_PasswordChangeDataVector_t changePassword(KeyChainUUID_t keychain_uuid, RecoveryKey_t recovery_key, MasterPassword_t new_password) {
    OutputResult_PasswordChangeDataVector_t ret = new OutputResult_PasswordChangeDataVector_t(CppCryptoModulePINVOKE.CryptoModule_changePassword__SWIG_1(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid), RecoveryKey_t.getCPtr(recovery_key), MasterPassword_t.getCPtr(new_password)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Creates a service key chain under the given key chain identifier. Like createKeyChain, the
  /// overload without setAsCurrent goes to its own native entry point.
  /// </summary>
  public OutputResult_ServiceKeyChain_t createServiceKeyChain(KeyChainUUID_t keychain_uuid, bool setAsCurrent) {
    OutputResult_ServiceKeyChain_t ret = new OutputResult_ServiceKeyChain_t(CppCryptoModulePINVOKE.CryptoModule_createServiceKeyChain__SWIG_0(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid), setAsCurrent), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public OutputResult_ServiceKeyChain_t createServiceKeyChain(KeyChainUUID_t keychain_uuid) {
    OutputResult_ServiceKeyChain_t ret = new OutputResult_ServiceKeyChain_t(CppCryptoModulePINVOKE.CryptoModule_createServiceKeyChain__SWIG_1(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Only the handle of service_keychain is passed. This method keeps no managed reference to it,
  /// so disposing it stays with the caller.
  /// </summary>
  public OutputResult_SKCChangeData_t addServiceKeyChain(ServiceKeyChain service_keychain) {
    OutputResult_SKCChangeData_t ret = new OutputResult_SKCChangeData_t(CppCryptoModulePINVOKE.CryptoModule_addServiceKeyChain(swigCPtr, ServiceKeyChain.getCPtr(service_keychain)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public StatusCode removeServiceKeyChain(ServiceKeyChainUUID_t keychain_uuid) {
    int ret = CppCryptoModulePINVOKE.CryptoModule_removeServiceKeyChain(swigCPtr, ServiceKeyChainUUID_t.getCPtr(keychain_uuid));
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return (StatusCode)ret;
  }

  /// <summary>
  /// Vaults are created from a service key chain identifier, while shareVault, encryptRecord and
  /// decryptRecord address them by vault identifier.
  /// </summary>
  public OutputResult_VaultData_t createVault(ServiceKeyChainUUID_t keychain_uuid) {
    OutputResult_VaultData_t ret = new OutputResult_VaultData_t(CppCryptoModulePINVOKE.CryptoModule_createVault(swigCPtr, ServiceKeyChainUUID_t.getCPtr(keychain_uuid)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public StatusCode addVaults(VaultDataVector_t vaults) {
    int ret = CppCryptoModulePINVOKE.CryptoModule_addVaults(swigCPtr, VaultDataVector_t.getCPtr(vaults));
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return (StatusCode)ret;
  }

  /// <summary>
  /// Takes a vault identifier and a public key, and returns an owning wrapper around the resulting
  /// vault key.
  /// </summary>
  public OutputResult_VaultKey_t shareVault(VaultUUID_t vault_uuid, PubKey_t public_key) {
    OutputResult_VaultKey_t ret = new OutputResult_VaultKey_t(CppCryptoModulePINVOKE.CryptoModule_shareVault(swigCPtr, VaultUUID_t.getCPtr(vault_uuid), PubKey_t.getCPtr(public_key)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Encrypts the plaintext under the named vault. The result wrapper owns the encrypted output and
  /// must be disposed, or it is left to the finalizer.
  /// </summary>
  public OutputResult_EncryptedData_t encryptRecord(VaultUUID_t vault_uuid, PlaintextData_t record_data_plaintext) {
    OutputResult_EncryptedData_t ret = new OutputResult_EncryptedData_t(CppCryptoModulePINVOKE.CryptoModule_encryptRecord(swigCPtr, VaultUUID_t.getCPtr(vault_uuid), PlaintextData_t.getCPtr(record_data_plaintext)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The counterpart of encryptRecord. It takes the same vault identifier and returns an owning
  /// plaintext result.
  /// </summary>
  public OutputResult_PlaintextData_t decryptRecord(VaultUUID_t vault_uuid, EncryptedData_t record_data_encrypted) {
    OutputResult_PlaintextData_t ret = new OutputResult_PlaintextData_t(CppCryptoModulePINVOKE.CryptoModule_decryptRecord(swigCPtr, VaultUUID_t.getCPtr(vault_uuid), EncryptedData_t.getCPtr(record_data_encrypted)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// signData is overloaded on the identifier type. A KeyChainUUID_t selects this entry point and
  /// yields a KCSignature_t result; a ServiceKeyChainUUID_t selects the other and yields an SKC
  /// signature result.
  /// </summary>
  public OutputResult_KCSignature_t signData(KeyChainUUID_t keychain_uuid, PlaintextData_t data_plaintext) {
    OutputResult_KCSignature_t ret = new OutputResult_KCSignature_t(CppCryptoModulePINVOKE.CryptoModule_signData__SWIG_0(swigCPtr, KeyChainUUID_t.getCPtr(keychain_uuid), PlaintextData_t.getCPtr(data_plaintext)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public OutputResult_SKCSignature_t signData(ServiceKeyChainUUID_t service_keychain_uuid, PlaintextData_t data_plaintext) {
    OutputResult_SKCSignature_t ret = new OutputResult_SKCSignature_t(CppCryptoModulePINVOKE.CryptoModule_signData__SWIG_1(swigCPtr, ServiceKeyChainUUID_t.getCPtr(service_keychain_uuid), PlaintextData_t.getCPtr(data_plaintext)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}
