using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native key chain salt text.
/// </summary>
public class KeyChainSalt_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KeyChainSalt_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KeyChainSalt_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KeyChainSalt_t() {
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
          CppCryptoModulePINVOKE.delete_KeyChainSalt_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public KeyChainSalt_t(string v) : this(CppCryptoModulePINVOKE.new_KeyChainSalt_t__SWIG_1(v), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    return CppCryptoModulePINVOKE.KeyChainSalt_t_get(swigCPtr);
  }

}
