using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native result of a password change: the replaced and the new key chain revision, and the service key chain key sealed for the new one.
/// </summary>
public class PasswordChangeData : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal PasswordChangeData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PasswordChangeData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~PasswordChangeData() {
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
          CppCryptoModulePINVOKE.delete_PasswordChangeData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public KeyChain old_keychain {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.PasswordChangeData_old_keychain_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChain(cPtr, false);
    }
  }

  public KeyChain new_keychain {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.PasswordChangeData_new_keychain_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new KeyChain(cPtr, false);
    }
  }

  public EncryptedKey_t service_encrypted_key {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.PasswordChangeData_service_encrypted_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new EncryptedKey_t(cPtr, false);
    }
  }

}
