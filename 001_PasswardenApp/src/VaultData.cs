using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native vault entry: its id, its sealed key and the service key chain that opens it.
/// </summary>
public class VaultData : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VaultData(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VaultData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VaultData() {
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
          CppCryptoModulePINVOKE.delete_VaultData(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public VaultKey_t key {
    set {
      CppCryptoModulePINVOKE.VaultData_key_set(swigCPtr, VaultKey_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.VaultData_key_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new VaultKey_t(cPtr, false);
    }
  }

  public VaultUUID_t uuid {
    set {
      CppCryptoModulePINVOKE.VaultData_uuid_set(swigCPtr, VaultUUID_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.VaultData_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new VaultUUID_t(cPtr, false);
    }
  }

  public ServiceKeyChainUUID_t kc_uuid {
    set {
      CppCryptoModulePINVOKE.VaultData_kc_uuid_set(swigCPtr, ServiceKeyChainUUID_t.getCPtr(value));
    }
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.VaultData_kc_uuid_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new ServiceKeyChainUUID_t(cPtr, false);
    }
  }

  public VaultData() : this(CppCryptoModulePINVOKE.new_VaultData(), true) {
  }

}
