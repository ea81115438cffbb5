namespace Alrinor.Scanning.Measurement
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;

  /// <summary>A buffer that is allocated to a fixed memory address. A garbage collector will ignore it to avoid memory yo-yo.</summary>
  /// <typeparam name="T">Type of values to be stored in pinned memory.</typeparam>
  public class PinnedBuffer<T> : IDisposable
    where T : struct
  {
    /// <summary>C# array holds data stored in pinned memory.</summary>
    public byte[] Buffer
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <returns>Pointer to selected element of this buffer.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IntPtr GetElementPointer(int index)
    {
      // Pointer arithmetic has no range check; an index outside 0..Capacity-1 yields an address
      // outside the buffer, and after Dispose the base is zero.
      return PointerToMemory + ElementSize * index;
    }

    /// <summary>Pointer to pinned memory.</summary>
    public IntPtr PointerToMemory
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <summary>Object returned by pinning the C# array.</summary>
    public GCHandle GcHandle
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <summary>Number of elements this buffer can hold (counted in elements of type T).</summary>
    public int Capacity
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <summary>Buffer size in bytes.</summary>
    public int LengthInBytes
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <summary>Size of element in bytes.</summary>
    public int ElementSize
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PinnedBuffer(int capacity)
    {
      Capacity = capacity;
      // Element size is the marshalled size of T, which can differ from its managed size.
      ElementSize = Marshal.SizeOf(typeof(T));
      // A negative capacity makes the array allocation throw; capacity zero gives an empty pinned
      // array.
      LengthInBytes = Capacity * ElementSize;

      Buffer = new byte[LengthInBytes];

      // allocate buffer to fixed address; garbage collector will ignore it
      GcHandle = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
      PointerToMemory = GcHandle.AddrOfPinnedObject();
    }

    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
      // Finalization is suppressed first, so an explicitly disposed buffer is not freed again by
      // the finalizer.
      GC.SuppressFinalize(this);

      lock (this)
      {
        // make sure pinned buffer is released when this object is disposed
        if (Buffer != null)
        {
          GcHandle.Free();
          Buffer = null;
          PointerToMemory = IntPtr.Zero;
        }
      }
    }

    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static implicit operator byte[](PinnedBuffer<T> obj)
    {
      if (obj == null)
      {
        // A null buffer converts to a null array; after Dispose the result is also null.
        return null;
      }
      return (obj.Buffer);
    }


    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    ~PinnedBuffer()
    {
      // If Dispose was never called, the finalizer frees the handle so the array is unpinned.
      Dispose();
    }
  }
}
