// Stand-in for Unity.Collections (Unity engine not available here): NativeArray over managed bytes, its attributes and allocators.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    /// <summary>
    /// Only Temp and TempJob exist in this stub; Unity's Allocator also has Persistent and other
    /// values.
    /// </summary>
    public enum Allocator { Temp = 2, TempJob = 3 }

    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    [AttributeUsage(AttributeTargets.Field)] public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }

    /// <summary>Bytes shared by every copy and reinterpretation of one native array; disposing frees them for all.</summary>
    internal sealed class NativeBuffer
    {
        internal byte[] bytes;
        internal NativeBuffer(int size) { bytes = new byte[size]; }
    }

    public struct NativeArray<T> where T : struct
    {
        private readonly NativeBuffer buffer;

        internal NativeArray(NativeBuffer buffer) { this.buffer = buffer; }
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            // The allocator and options are ignored, so the bytes always start zeroed, while Unity
            // leaves UninitializedMemory contents undefined.
            buffer = new NativeBuffer(length * Unsafe.SizeOf<T>());
        }
        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            array.AsSpan().CopyTo(Span);
        }

        private Span<T> Span => MemoryMarshal.Cast<byte, T>((buffer?.bytes ?? throw new ObjectDisposedException("NativeArray")).AsSpan());

        public bool IsCreated => buffer?.bytes != null;
        public int Length => Span.Length;
        public T this[int index] { get => Span[index]; set => Span[index] = value; }

        /// <summary>The same memory seen as another element type of the same size.</summary>
        public NativeArray<U> Reinterpret<U>() where U : struct
        {
            if (Unsafe.SizeOf<U>() != Unsafe.SizeOf<T>()) throw new InvalidOperationException("Reinterpret needs types of the same size.");
            return new NativeArray<U>(buffer);
        }

        public void Dispose()
        {
            if (!IsCreated) throw new ObjectDisposedException("NativeArray");
            buffer.bytes = null;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
}
