using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native std::vector&lt;unsigned char&gt;. Deleting it zeroes its bytes.
/// </summary>
public class UnsignedCharVector_t : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal UnsignedCharVector_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(UnsignedCharVector_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~UnsignedCharVector_t() {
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
          CppCryptoModulePINVOKE.delete_UnsignedCharVector_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public UnsignedCharVector_t(System.Collections.Generic.IEnumerable<byte> c) : this() {
    if (c == null)
      throw new ArgumentNullException("c");
    foreach (byte element in c) {
      this.Add(element);
    }
  }

  public int Count {
    get {
      return (int)CppCryptoModulePINVOKE.UnsignedCharVector_t_size(swigCPtr);
    }
  }

  public byte[] ToArray() {
    byte[] array = new byte[this.Count];
    for (int i = 0; i < array.Length; i++)
      array[i] = CppCryptoModulePINVOKE.UnsignedCharVector_t_getitemcopy(swigCPtr, i);
    return array;
  }

  public void Add(byte x) {
    CppCryptoModulePINVOKE.UnsignedCharVector_t_Add(swigCPtr, x);
  }

  public UnsignedCharVector_t() : this(CppCryptoModulePINVOKE.new_UnsignedCharVector_t__SWIG_0(), true) {
  }

}
