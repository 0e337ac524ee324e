using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native id of one revision of a key chain.
/// </summary>
public class KeyChainRevisionUUID_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KeyChainRevisionUUID_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KeyChainRevisionUUID_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KeyChainRevisionUUID_t() {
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
          CppCryptoModulePINVOKE.delete_KeyChainRevisionUUID_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public KeyChainRevisionUUID_t(string v) : this(CppCryptoModulePINVOKE.new_KeyChainRevisionUUID_t__SWIG_1(v), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    return CppCryptoModulePINVOKE.KeyChainRevisionUUID_t_get(swigCPtr);
  }

  public UnsignedCharVector_t toUCharVector() {
    return new UnsignedCharVector_t(CppCryptoModulePINVOKE.KeyChainRevisionUUID_t_toUCharVector(swigCPtr), true);
  }

}
