using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::vector&lt;KeyChain&gt;. Add copies the key chain.
/// </summary>
public class KeyChainVector_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KeyChainVector_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KeyChainVector_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KeyChainVector_t() {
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
          CppCryptoModulePINVOKE.delete_KeyChainVector_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public void Add(KeyChain x) {
    CppCryptoModulePINVOKE.KeyChainVector_t_Add(swigCPtr, KeyChain.getCPtr(x));
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public KeyChainVector_t() : this(CppCryptoModulePINVOKE.new_KeyChainVector_t__SWIG_0(), true) {
  }

}
