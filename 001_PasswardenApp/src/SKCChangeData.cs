using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native service key chain key re-sealed for the current revision of its key chain.
/// </summary>
public class SKCChangeData : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SKCChangeData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SKCChangeData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SKCChangeData() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CppCryptoModulePINVOKE.delete_SKCChangeData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public ServiceKeyChainUUID_t service_keychain_uuid {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.SKCChangeData_service_keychain_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ServiceKeyChainUUID_t(cPtr, false);
    }
  }

  public KeyChainRevisionUUID_t keychain_revision_uuid {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.SKCChangeData_keychain_revision_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChainRevisionUUID_t(cPtr, false);
    }
  }

  public EncryptedKey_t service_encrypted_key {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.SKCChangeData_service_encrypted_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new EncryptedKey_t(cPtr, false);
    }
  }

}
