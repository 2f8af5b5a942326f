using System;

// ReSharper disable once CheckNamespace
namespace JalleRel.IO.Spf
{
    /// <summary>
    /// Message to and from the SPF
    /// </summary>
    public class SpfMsg
    {
        /// <summary>
        /// Capacity is fixed at construction. Length only limits which indices the indexer accepts.
        /// </summary>
        private readonly byte[] _data;
        private byte _length;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpfMsg"/> class
        /// </summary>
        /// <param name="length">Length</param>
        public SpfMsg(byte length)
        {
            // Defaults to command 0x00. Callers set Command through the initializer after
            // construction.
            Command = 0x00;
            _length = length;
            _data = new byte[length];
        }

        /// <summary>
        /// Length of the message
        /// </summary>
        public byte Length
        {
            get { return _length; }
            // The setter is not checked against the buffer size. A Length larger than the buffer
            // lets the indexer reach past the end.
            set { _length = value; }
        }

        /// <summary>
        /// Command of the message (only for external device communication)
        /// </summary>
        public byte Command { get; set; }

        /// <summary>
        /// Read/Write a byte
        /// </summary>
        /// <param name="index">Byte index</param>
        /// <returns>Byte</returns>
        /// <exception cref="ArgumentOutOfRangeException">Index range overflow</exception>
        public byte this[byte index]
        {
            get
            {
                // A byte index can never be below zero, so only the upper bound against Length
                // takes effect.
                if (index < 0 || index >= _length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return _data[index];
            }
            set
            {
                if (index < 0 || index >= _length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                _data[index] = value;
            }
        }

        /// <summary>
        /// Copies the full message
        /// </summary>
        /// <param name="array">Message</param>
        /// <param name="index">Start index</param>
        public void CopyTo(Array array, int index)
        {
            // The whole buffer is copied regardless of Length, so the destination must hold the
            // full capacity.
            _data.CopyTo(array, index);
        }
    }
}
