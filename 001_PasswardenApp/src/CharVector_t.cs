using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::vector&lt;char&gt;. The wrappers only pass it on.
/// </summary>
public class CharVector_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CharVector_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CharVector_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CharVector_t() {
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
          CppCryptoModulePINVOKE.delete_CharVector_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

}
