using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native status and PasswordChangeData output of one CryptoModule call. The output is borrowed from this result.
/// </summary>
public class OutputResult_PasswordChangeDataVector_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal OutputResult_PasswordChangeDataVector_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(OutputResult_PasswordChangeDataVector_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~OutputResult_PasswordChangeDataVector_t() {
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
          CppCryptoModulePINVOKE.delete_OutputResult_PasswordChangeDataVector_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public StatusCode status {
    get {
      return (StatusCode)CppCryptoModulePINVOKE.OutputResult_PasswordChangeDataVector_t_status_get(swigCPtr);
    }
  }

  public PasswordChangeData output {
    get {
      IntPtr cPtr = CppCryptoModulePINVOKE.OutputResult_PasswordChangeDataVector_t_output_get(swigCPtr);
      return (cPtr == IntPtr.Zero) ? null : new PasswordChangeData(cPtr, false);
    }
  }

}
