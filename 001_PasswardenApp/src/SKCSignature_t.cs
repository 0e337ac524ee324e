using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native signature produced with a service key chain.
/// </summary>
public class SKCSignature_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SKCSignature_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SKCSignature_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~SKCSignature_t() {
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
          CppCryptoModulePINVOKE.delete_SKCSignature_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public string get() {
    return CppCryptoModulePINVOKE.SKCSignature_t_get(swigCPtr);
  }

}
