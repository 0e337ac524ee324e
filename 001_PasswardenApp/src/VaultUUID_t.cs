using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native vault id.
/// </summary>
public class VaultUUID_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VaultUUID_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VaultUUID_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VaultUUID_t() {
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
          CppCryptoModulePINVOKE.delete_VaultUUID_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public VaultUUID_t(string v) : this(CppCryptoModulePINVOKE.new_VaultUUID_t__SWIG_1(v), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    return CppCryptoModulePINVOKE.VaultUUID_t_get(swigCPtr);
  }

}
