using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::vector&lt;VaultData&gt;. Add copies the entry; enumerated entries are borrowed.
/// </summary>
public class VaultDataVector_t : IDisposable, System.Collections.IEnumerable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal VaultDataVector_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(VaultDataVector_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~VaultDataVector_t() {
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
          CppCryptoModulePINVOKE.delete_VaultDataVector_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public int Count {
    get {
      return (int)CppCryptoModulePINVOKE.VaultDataVector_t_size(swigCPtr);
    }
  }

  public void Add(VaultData x) {
    CppCryptoModulePINVOKE.VaultDataVector_t_Add(swigCPtr, VaultData.getCPtr(x));
    if (CppCryptoModulePINVOKE.SWIGPendingException.Pending) throw CppCryptoModulePINVOKE.SWIGPendingException.Retrieve();
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
    for (int i = 0; i < this.Count; i++)
      yield return new VaultData(CppCryptoModulePINVOKE.VaultDataVector_t_getitem(swigCPtr, i), false);
  }

  public VaultDataVector_t() : this(CppCryptoModulePINVOKE.new_VaultDataVector_t__SWIG_0(), true) {
  }

}
