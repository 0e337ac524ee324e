/*
 * Represents a key chain signature held in native memory, reached through a handle. It can be
 * constructed from strings or native string pointers, filled through init from char or unsigned
 * char vectors, made statically from them, and read back as a string or vector. Whether Dispose
 * deletes the native object depends on the ownership flag each creation path sets. The returning
 * init methods are the only paths here that hand out non-owning wrappers.
 */
using System;
using System.Runtime.InteropServices;

public class KCSignature_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal KCSignature_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(KCSignature_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~KCSignature_t() {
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
          CppCryptoModulePINVOKE.delete_KCSignature_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public KCSignature_t() : this(CppCryptoModulePINVOKE.new_KCSignature_t__SWIG_0(), true) {
  }

  /// <summary>
  /// A native failure is rethrown only after the chained constructor has already taken ownership of
  /// the new native object.
  /// </summary>
  public KCSignature_t(string v) : this(CppCryptoModulePINVOKE.new_KCSignature_t__SWIG_1(v), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public KCSignature_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_KCSignature_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Returns the value as a managed string without a pending-exception check.
  /// </summary>
  public string get() {
    return CppCryptoModulePINVOKE.KCSignature_t_get(swigCPtr);
  }

  public KCSignature_t initFromCharVector(CharVector_t v) {
    // The result is non-owning. Disposing it leaves the native object intact and only zeroes that
    // wrapper's handle.
    KCSignature_t ret = new KCSignature_t(CppCryptoModulePINVOKE.KCSignature_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public KCSignature_t initFromUCharVector(UnsignedCharVector_t v) {
    KCSignature_t ret = new KCSignature_t(CppCryptoModulePINVOKE.KCSignature_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static KCSignature_t makeFromCharVector(CharVector_t v) {
    // Static creation from a vector. The returned wrapper owns the new native signature.
    KCSignature_t ret = new KCSignature_t(CppCryptoModulePINVOKE.KCSignature_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static KCSignature_t makeFromUCharVector(UnsignedCharVector_t v) {
    KCSignature_t ret = new KCSignature_t(CppCryptoModulePINVOKE.KCSignature_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public CharVector_t toCharVector() {
    // Each call yields a fresh owning vector wrapper that the caller is responsible for disposing.
    return new CharVector_t(CppCryptoModulePINVOKE.KCSignature_t_toCharVector(swigCPtr), true);
  }

  public UnsignedCharVector_t toUCharVector() {
    return new UnsignedCharVector_t(CppCryptoModulePINVOKE.KCSignature_t_toUCharVector(swigCPtr), true);
  }

}
