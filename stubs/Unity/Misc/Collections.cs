// Stand-in for Unity.Collections (+ LowLevel.Unsafe) (Unity is not on this machine): real containers on unmanaged memory.
using System;
using System.Runtime.InteropServices;
using U = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections
{
    public enum Allocator { None, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }

    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        internal void* m_Buffer;
        int m_Length;
        Allocator m_Allocator;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            if (allocator <= Allocator.None) throw new ArgumentException("invalid allocator", nameof(allocator));
            nuint bytes = (nuint)length * (nuint)U.SizeOf<T>();
            m_Buffer = options == NativeArrayOptions.ClearMemory ? NativeMemory.AllocZeroed(bytes) : NativeMemory.Alloc(bytes);
            m_Length = length;
            m_Allocator = allocator;
        }

        /// <summary>
        /// A null array fails here with a NullReferenceException from array.Length, where Unity's
        /// constructor throws ArgumentNullException.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator, NativeArrayOptions.UninitializedMemory)
        {
            array.AsSpan().CopyTo(new Span<T>(m_Buffer, m_Length));
        }

        // A view on memory owned by someone else (NativeList.AsArray): it cannot be disposed.
        internal NativeArray(void* buffer, int length) { m_Buffer = buffer; m_Length = length; m_Allocator = Allocator.None; }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        public T this[int index]
        {
            get { Check(index); return U.Add(ref U.AsRef<T>(m_Buffer), index); }
            set { Check(index); U.Add(ref U.AsRef<T>(m_Buffer), index) = value; }
        }

        void Check(int index)
        {
            // Only this copy's own pointer is tested, so a copy of the struct made before another
            // copy was disposed still reads and writes through the freed buffer, where Unity with
            // collection safety checks on throws ObjectDisposedException.
            if (m_Buffer == null) throw new ObjectDisposedException("NativeArray");
            if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
        }

        public void Dispose()
        {
            if (m_Buffer == null) throw new ObjectDisposedException("NativeArray");
            if (m_Allocator <= Allocator.None) throw new InvalidOperationException("The NativeArray can not be Disposed because it was not allocated with a valid allocator.");
            NativeMemory.Free(m_Buffer);
            m_Buffer = null;
            m_Length = 0;
        }
    }

    // The header lives in unmanaged memory so that copies of the struct share length and capacity, as in Unity.
    public unsafe struct NativeList<T> : IDisposable where T : unmanaged
    {
        internal struct Header { public T* ptr; public int length, capacity; }
        internal Header* m_Header;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            if (allocator <= Allocator.None) throw new ArgumentException("invalid allocator", nameof(allocator));
            m_Header = (Header*)NativeMemory.AllocZeroed((nuint)sizeof(Header));
            Capacity = Math.Max(initialCapacity, 1);
        }

        public bool IsCreated => m_Header != null;
        Header* H => m_Header != null ? m_Header : throw new ObjectDisposedException("NativeList");
        public int Length => H->length;

        public int Capacity
        {
            get => H->capacity;
            set
            {
                if (value < H->length) throw new ArgumentOutOfRangeException(nameof(value), "Capacity must be at least Length.");
                m_Header->ptr = (T*)NativeMemory.Realloc(m_Header->ptr, (nuint)value * (nuint)sizeof(T));
                m_Header->capacity = value;
            }
        }

        public T this[int index]
        {
            get { Check(index); return m_Header->ptr[index]; }
            set { Check(index); m_Header->ptr[index] = value; }
        }

        void Check(int index)
        {
            if ((uint)index >= (uint)H->length) throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{m_Header->length}' Length.");
        }

        void Reserve(int length)
        {
            if (length > H->capacity) Capacity = Math.Max(length, m_Header->capacity * 2);
        }

        public void Add(T value) { Reserve(H->length + 1); m_Header->ptr[m_Header->length++] = value; }
        public void Add(ref T value) => Add(value);

        public void Clear() => H->length = 0;

        public void Resize(int length, NativeArrayOptions options)
        {
            int old = H->length;
            Reserve(length);
            if (options == NativeArrayOptions.ClearMemory && length > old)
                NativeMemory.Clear(m_Header->ptr + old, (nuint)(length - old) * (nuint)sizeof(T));
            m_Header->length = length;
        }

        public NativeArray<T> AsArray() => new NativeArray<T>(H->ptr, m_Header->length);

        public void Dispose()
        {
            NativeMemory.Free(H->ptr);
            NativeMemory.Free(m_Header);
            m_Header = null;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> array) where T : struct => array.m_Buffer;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> array) where T : struct => array.m_Buffer;
    }

    public static unsafe class NativeListUnsafeUtility
    {
        /// <summary>
        /// A disposed list has a null header, so this dereferences null instead of throwing
        /// ObjectDisposedException as Unity does with collection safety checks on.
        /// </summary>
        public static void* GetUnsafePtr<T>(this NativeList<T> list) where T : unmanaged => list.m_Header->ptr;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeList<T> list) where T : unmanaged => list.m_Header->ptr;
    }
}
