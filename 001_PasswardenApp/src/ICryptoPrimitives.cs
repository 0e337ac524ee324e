/*
 * Exposes a native crypto-primitives object through a handle. It has a destroy call and encrypt
 * and decrypt calls that take an Algorithm, a VaultKey_t and the data. CryptoModule can receive
 * such an object at construction.
 */
using System;
using System.Runtime.InteropServices;

public class ICryptoPrimitives : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ICryptoPrimitives(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ICryptoPrimitives obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ICryptoPrimitives() {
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
          CppCryptoModulePINVOKE.delete_ICryptoPrimitives(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Leaves the handle and ownership flag as they are, so releasing the native object still goes
  /// through Dispose.
  /// </summary>
  public virtual void destroy() {
    CppCryptoModulePINVOKE.ICryptoPrimitives_destroy(swigCPtr);
  }

  public virtual OutputResult_EncryptedData_t encryptData(Algorithm type, VaultKey_t key, PlaintextData_t plaintext) {
    // The Algorithm enum crosses the boundary as its int value, and the returned wrapper owns the
    // native result.
    OutputResult_EncryptedData_t ret = new OutputResult_EncryptedData_t(CppCryptoModulePINVOKE.ICryptoPrimitives_encryptData(swigCPtr, (int)type, VaultKey_t.getCPtr(key), PlaintextData_t.getCPtr(plaintext)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual OutputResult_EncryptedData_t decryptData(Algorithm type, VaultKey_t key, EncryptedData_t encrypted) {
    OutputResult_EncryptedData_t ret = new OutputResult_EncryptedData_t(CppCryptoModulePINVOKE.ICryptoPrimitives_decryptData(swigCPtr, (int)type, VaultKey_t.getCPtr(key), EncryptedData_t.getCPtr(encrypted)), true);
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}
