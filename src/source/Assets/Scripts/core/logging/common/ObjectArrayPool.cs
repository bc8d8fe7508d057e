/*
 * Recycles object arrays of one fixed length. Get pops a pooled array, or allocates a new one when
 * the pool is empty. Return checks the length, nulls every slot and pushes the array back, with
 * the stack guarded by a lock. initialPoolSize only sets the stack's capacity; no arrays are
 * created up front.
 */
using System;
using System.Collections.Generic;

namespace leash.core.logging
{
    internal class ObjectArrayPool
    {
        private readonly int m_ArrayLength;
        private readonly Stack<object[]> m_Pool;

        public ObjectArrayPool(int arrayLength, int initialPoolSize = 1)
        {
            m_Pool = new Stack<object[]>(initialPoolSize);
            m_ArrayLength = arrayLength;
        }

        public object[] Get()
        {
            lock (m_Pool)
            {
                if (m_Pool.Count > 0)
                {
                    return m_Pool.Pop();
                }
            }

            // Allocation happens outside the lock.
            return new object[m_ArrayLength];
        }

        public void Return(object[] array)
        {
            int arrayLength = array.Length;

            if (arrayLength != m_ArrayLength)
            {
                throw new ArgumentException(string.Format("Returning object array of incorrect size. Array size: {0}, Expected: {1}", arrayLength, m_ArrayLength));
            }

            for (int index = 0; index < arrayLength; index++)
            {
                array[index] = null;
            }

            lock (m_Pool)
            {
                m_Pool.Push(array);
            }
        }
    }
}
