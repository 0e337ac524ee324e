using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native key chain id, shared by every revision of one key chain.
/// </summary>
public class KeyChainUUID_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KeyChainUUID_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KeyChainUUID_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KeyChainUUID_t() {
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
          CppCryptoModulePINVOKE.delete_KeyChainUUID_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public KeyChainUUID_t(string v) : this(CppCryptoModulePINVOKE.new_KeyChainUUID_t__SWIG_1(v), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    return CppCryptoModulePINVOKE.KeyChainUUID_t_get(swigCPtr);
  }

  public UnsignedCharVector_t toUCharVector() {
    return new UnsignedCharVector_t(CppCryptoModulePINVOKE.KeyChainUUID_t_toUCharVector(swigCPtr), true);
  }

}
