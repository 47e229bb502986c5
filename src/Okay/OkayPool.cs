using System.Collections.Generic;

namespace Okay
{
    /// <summary>
    /// Reuses instances: GetNext hands out the next one (making one when all are in use),
    /// SoftClear makes them all free again without removing any.
    /// </summary>
    public abstract class OkayPool<T>
    {
        public readonly List<T> Pool = new List<T>();

        /// <summary>Number of instances in use since the last SoftClear.</summary>
        public int Count { get; private set; }

        protected abstract T AddInstance();

        protected abstract void RemoveInstance(T instance);

        public T GetNext()
        {
            if (Count == Pool.Count)
                Pool.Add(AddInstance());
            return Pool[Count++];
        }

        public void SoftClear() => Count = 0;

        /// <summary>Removes the free instances beyond factor times the count in use; Trim(0) removes all.</summary>
        public void Trim(float factor)
        {
            int keep = factor <= 0 ? 0 : System.Math.Max(Count, (int)(Count * factor));
            for (int i = Pool.Count - 1; i >= keep; i--)
            {
                RemoveInstance(Pool[i]);
                Pool.RemoveAt(i);
            }
            if (Count > Pool.Count)
                Count = Pool.Count;
        }
    }
}
