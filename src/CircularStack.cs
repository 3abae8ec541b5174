/*
 * Fixed-size stack that keeps the most recent values. Push writes at nextFree and wraps,
 * overwriting the oldest slot once the buffer is full. TryPop steps back one slot, clears it and
 * reports whether it held a value. A default value marks an empty slot, so a default value cannot
 * be pushed.
 */
using System;
using System.Collections.Generic;

namespace Music
{
    public class CircularStack<T>
    {
        private readonly T[] buffer;
        private int nextFree = 0;

        public CircularStack(int length)
        {
            this.buffer = new T[length];
        }

        public void Push(T value)
        {
            if (EqualityComparer<T>.Default.Equals(value, default!))
            {
                throw new ArgumentNullException(nameof(value));
            }

            this.buffer[this.nextFree] = value;
            // With length 3, pushing A, B, C and D puts D over A at index 0 and leaves nextFree at
            // 1, so the next TryPop returns D.
            this.nextFree = (this.nextFree + 1) % this.buffer.Length;
        }

        public bool TryPop(out T value)
        {
            this.nextFree = (this.nextFree + this.buffer.Length - 1) % this.buffer.Length;
            value = this.buffer[this.nextFree];
            this.buffer[this.nextFree] = default!;

            return EqualityComparer<T>.Default.Equals(value, default!) == false;
        }

        /// <summary>
        /// Results are appended newest first, and the loop stops at the first slot that holds a
        /// default value.
        /// </summary>
        public void TryPop(int count, List<T> results)
        {
            for (var i = 0; i < count; i++)
            {
                if (!this.TryPop(out var item))
                {
                    break;
                }

                results.Add(item);
            }
        }
    }
}
