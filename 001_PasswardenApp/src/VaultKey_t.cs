using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native vault key, sealed to a public key.
/// </summary>
public class VaultKey_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VaultKey_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VaultKey_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VaultKey_t() {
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
          CppCryptoModulePINVOKE.delete_VaultKey_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public VaultKey_t(string v) : this(CppCryptoModulePINVOKE.new_VaultKey_t__SWIG_1(v), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public string get() {
    return CppCryptoModulePINVOKE.VaultKey_t_get(swigCPtr);
  }

  public UnsignedCharVector_t toUCharVector() {
    return new UnsignedCharVector_t(CppCryptoModulePINVOKE.VaultKey_t_toUCharVector(swigCPtr), true);
  }

}
