namespace Okay
{
    /// <summary>
    /// A view of Count elements of native memory; Array already points at the first one.
    /// </summary>
    public unsafe struct ODEArraySegment<T> where T : unmanaged
    {
        public readonly T* Array;
        public readonly int Count;

        public ODEArraySegment(T* array, int offset, int count)
        {
            Array = array + offset;
            Count = count;
        }
    }
}
