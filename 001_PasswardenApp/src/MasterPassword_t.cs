using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native master password, holding its own copy of the sensitive characters.
/// </summary>
public class MasterPassword_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal MasterPassword_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MasterPassword_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MasterPassword_t() {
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
          CppCryptoModulePINVOKE.delete_MasterPassword_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public MasterPassword_t(SensitiveChars_t v) : this(CppCryptoModulePINVOKE.new_MasterPassword_t(SensitiveChars_t.getCPtr(v)), true) {
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public SensitiveChars_t get() {
    // The returned characters are borrowed. Disposing them does not free the password.
    return new SensitiveChars_t(CppCryptoModulePINVOKE.MasterPassword_t_get(swigCPtr), false);
  }

}
