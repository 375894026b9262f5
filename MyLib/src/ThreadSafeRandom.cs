/*
 * Subclasses Random and forwards each overridden call to a Random owned by the calling thread, so
 * concurrent callers never share one generator's state. Each per-thread generator is seeded from
 * four bytes of a static cryptographic RNG on that thread's first use of an instance.
 */
using System;
using System.Security.Cryptography;
using System.Threading;

namespace MyLib
{
    /// <summary>
    /// Wrapper of .NET random class with thread-safe adaptation
    /// </summary>
    public class ThreadSafeRandom
        : Random
    {
        private static readonly RNGCryptoServiceProvider _global = new RNGCryptoServiceProvider();

        /// <summary>
        /// Per instance, so each thread gets its own Random for each ThreadSafeRandom.
        /// </summary>
        private ThreadLocal<Random> _local = new ThreadLocal<Random>(
            () =>
            {
                // Random seeds differ even for generators created at the same moment on different
                // threads.
                byte[] buffer = new byte[4];
                _global.GetBytes(buffer);
                return new Random(BitConverter.ToInt32(buffer, 0));
            }
            );

        public override int Next()
        {
            return _local.Value.Next();
        }

        public override int Next(int maxValue)
        {
            return _local.Value.Next(maxValue);
        }

        public override int Next(int minValue, int maxValue)
        {
            return _local.Value.Next(minValue, maxValue);
        }

        public override double NextDouble()
        {
            return _local.Value.NextDouble();
        }

        public override void NextBytes(byte[] buffer)
        {
            _local.Value.NextBytes(buffer);
        }
    }
}
