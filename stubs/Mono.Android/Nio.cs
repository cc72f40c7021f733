// Stand-in for Java.Nio: byte and float buffers over plain arrays.
using System;

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        private int _position;
        private int _limit;

        protected Buffer(int capacity) { Capacity = _limit = capacity; }

        public int Capacity { get; }

        public int Position() => _position;

        public Buffer Position(int newPosition)
        {
            if (newPosition < 0 || newPosition > _limit) throw new ArgumentOutOfRangeException(nameof(newPosition));
            _position = newPosition;
            return this;
        }

        public int Limit() => _limit;

        public Buffer Limit(int newLimit)
        {
            if (newLimit < 0 || newLimit > Capacity) throw new ArgumentOutOfRangeException(nameof(newLimit));
            _limit = newLimit;
            if (_position > newLimit) _position = newLimit;
            return this;
        }

        public int Remaining() => _limit - _position;

        public Buffer Rewind()
        {
            _position = 0;
            return this;
        }

        public Buffer Flip()
        {
            _limit = _position;
            _position = 0;
            return this;
        }

        protected int Next(int count)
        {
            if (count > Remaining()) throw new BufferUnderflowException();
            var at = _position;
            _position += count;
            return at;
        }
    }

    public class BufferUnderflowException : Java.Lang.Exception
    {
    }

    public sealed class ByteOrder : Java.Lang.Object
    {
        private static readonly ByteOrder _native = new ByteOrder();
        public static ByteOrder NativeOrder() => _native;
    }

    public class ByteBuffer : Buffer
    {
        private readonly byte[] _bytes;

        private ByteBuffer(byte[] bytes) : base(bytes.Length) { _bytes = bytes; }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public static ByteBuffer AllocateDirect(int capacity) => new ByteBuffer(new byte[capacity]);

        /// <summary>
        /// The order argument is ignored here, while Java's order() sets how multi-byte values are
        /// read.
        /// </summary>
        public ByteBuffer Order(ByteOrder order) => this;

        /// <summary>
        /// Gives a fresh zeroed array, not a view over these bytes as in Java, so puts through it
        /// never reach the bytes.
        /// </summary>
        public FloatBuffer AsFloatBuffer() => new FloatBuffer(Remaining() / 4);

        public sbyte Get() => (sbyte)_bytes[Next(1)];

        public ByteBuffer Get(byte[] dst)
        {
            Array.Copy(_bytes, Next(dst.Length), dst, 0, dst.Length);
            return this;
        }
    }

    public class FloatBuffer : Buffer
    {
        private readonly float[] _floats;

        internal FloatBuffer(int capacity) : base(capacity) { _floats = new float[capacity]; }

        public FloatBuffer Put(float[] src)
        {
            // Too little room throws BufferUnderflowException here, where Java's put throws
            // BufferOverflowException.
            Array.Copy(src, 0, _floats, Next(src.Length), src.Length);
            return this;
        }
    }
}
