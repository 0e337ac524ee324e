/*
 * Keeps a native encrypted-key value behind a handle, with the same shape as the encrypted-data
 * wrapper: string and vector constructors, a string getter, init and make conversions from
 * vectors, and conversions back to vectors. Objects made by constructors, make methods and the to
 * methods own their native memory. Objects returned by the init methods do not.
 */
using System;
using System.Runtime.InteropServices;

public class EncryptedKey_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal EncryptedKey_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EncryptedKey_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~EncryptedKey_t() {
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
          CppCryptoModulePINVOKE.delete_EncryptedKey_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public EncryptedKey_t() : this(CppCryptoModulePINVOKE.new_EncryptedKey_t__SWIG_0(), true) {
  }

  public EncryptedKey_t(string v) : this(CppCryptoModulePINVOKE.new_EncryptedKey_t__SWIG_1(v), true) {
    // The pending-exception check follows the chained constructor, so if it throws, the native
    // pointer is already owned and is released by the finalizer.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public EncryptedKey_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_EncryptedKey_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Copies the stored value out as a managed string; no pending-exception check follows.
  /// </summary>
  public string get() {
    return CppCryptoModulePINVOKE.EncryptedKey_t_get(swigCPtr);
  }

  public EncryptedKey_t initFromCharVector(CharVector_t v) {
    // Returns a wrapper with ownership false. Disposing it frees nothing; it only zeroes that
    // wrapper's handle.
    EncryptedKey_t ret = new EncryptedKey_t(CppCryptoModulePINVOKE.EncryptedKey_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public EncryptedKey_t initFromUCharVector(UnsignedCharVector_t v) {
    EncryptedKey_t ret = new EncryptedKey_t(CppCryptoModulePINVOKE.EncryptedKey_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Builds a new native value from the vector with no instance needed. The returned wrapper owns
  /// and eventually deletes it.
  /// </summary>
  public static EncryptedKey_t makeFromCharVector(CharVector_t v) {
    EncryptedKey_t ret = new EncryptedKey_t(CppCryptoModulePINVOKE.EncryptedKey_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static EncryptedKey_t makeFromUCharVector(UnsignedCharVector_t v) {
    EncryptedKey_t ret = new EncryptedKey_t(CppCryptoModulePINVOKE.EncryptedKey_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Produces a new vector owned by the returned wrapper, independent of whether this wrapper owns
  /// its own value.
  /// </summary>
  public CharVector_t toCharVector() {
    return new CharVector_t(CppCryptoModulePINVOKE.EncryptedKey_t_toCharVector(swigCPtr), true);
  }

  public UnsignedCharVector_t toUCharVector() {
    return new UnsignedCharVector_t(CppCryptoModulePINVOKE.EncryptedKey_t_toUCharVector(swigCPtr), true);
  }

}
