/*
 * Holds a native encrypted-data value behind a handle. It is built empty, from a string, from a
 * native string pointer, or from char or unsigned char vectors, and read back as a string or as
 * either vector type. Ownership decides whether disposal deletes the native object: constructors,
 * the static make methods and the to methods produce owning wrappers, while the init methods
 * return non-owning ones.
 */
using System;
using System.Runtime.InteropServices;

public class EncryptedData_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal EncryptedData_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(EncryptedData_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~EncryptedData_t() {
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
          CppCryptoModulePINVOKE.delete_EncryptedData_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public EncryptedData_t() : this(CppCryptoModulePINVOKE.new_EncryptedData_t__SWIG_0(), true) {
  }

  public EncryptedData_t(string v) : this(CppCryptoModulePINVOKE.new_EncryptedData_t__SWIG_1(v), true) {
    // Runs after the chained constructor has already taken ownership, so a native failure here
    // leaves an owning wrapper for the finalizer to release.
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public EncryptedData_t(SWIGTYPE_p_std__string v) : this(CppCryptoModulePINVOKE.new_EncryptedData_t__SWIG_2(SWIGTYPE_p_std__string.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Reads the value across the boundary, with no pending-exception check.
  /// </summary>
  public string get() {
    return CppCryptoModulePINVOKE.EncryptedData_t_get(swigCPtr);
  }

  public EncryptedData_t initFromCharVector(CharVector_t v) {
    // The returned wrapper is created with ownership false. Disposing it only clears its own
    // handle and never deletes the native object it points to.
    EncryptedData_t ret = new EncryptedData_t(CppCryptoModulePINVOKE.EncryptedData_t_initFromCharVector(swigCPtr, CharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public EncryptedData_t initFromUCharVector(UnsignedCharVector_t v) {
    EncryptedData_t ret = new EncryptedData_t(CppCryptoModulePINVOKE.EncryptedData_t_initFromUCharVector(swigCPtr, UnsignedCharVector_t.getCPtr(v)), false);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Static, so no existing instance is involved. The new native value belongs to the returned
  /// wrapper.
  /// </summary>
  public static EncryptedData_t makeFromCharVector(CharVector_t v) {
    EncryptedData_t ret = new EncryptedData_t(CppCryptoModulePINVOKE.EncryptedData_t_makeFromCharVector(CharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static EncryptedData_t makeFromUCharVector(UnsignedCharVector_t v) {
    EncryptedData_t ret = new EncryptedData_t(CppCryptoModulePINVOKE.EncryptedData_t_makeFromUCharVector(UnsignedCharVector_t.getCPtr(v)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Each call returns a new owning vector wrapper, freed when the caller disposes it or by its
  /// finalizer.
  /// </summary>
  public CharVector_t toCharVector() {
    return new CharVector_t(CppCryptoModulePINVOKE.EncryptedData_t_toCharVector(swigCPtr), true);
  }

  public UnsignedCharVector_t toUCharVector() {
    return new UnsignedCharVector_t(CppCryptoModulePINVOKE.EncryptedData_t_toUCharVector(swigCPtr), true);
  }

}
