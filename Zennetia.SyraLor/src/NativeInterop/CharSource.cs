using System;
using System.IO;

namespace NativeInterop
{
    /// <summary>
    /// The input of the well-known-text scanner (<see cref="WktScanner"/>): the bytes of a stream,
    /// read one at a time, with a settable position. The end of the input reads as
    /// <see cref="EOF"/>.
    /// </summary>
    internal class CharSource
    {
        internal const int EOF = char.MaxValue + 1;

        protected readonly byte[] data;
        private int position;

        /// <summary>
        /// Reads the whole stream; it is closed afterwards unless the caller owns it
        /// (<paramref name="isUserStream"/>).
        /// </summary>
        internal CharSource(Stream stream, bool isUserStream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            if (!isUserStream)
                stream.Close();
        }

        protected CharSource(CharSource other)
        {
            data = other.data;
            position = other.position;
        }

        internal int Pos
        {
            get { return position; }
            set
            {
                if (value < 0 || value > data.Length)
                    throw new WktParseException("buffer out of bounds access, position: " + value);
                position = value;
            }
        }

        internal virtual int Read()
        {
            return position < data.Length ? data[position++] : EOF;
        }

        internal int Peek()
        {
            int current = Pos;
            int ch = Read();
            Pos = current;
            return ch;
        }
    }

    /// <summary>
    /// A source whose bytes are UTF-8: Read gives whole characters.
    /// </summary>
    internal class Utf8BomSource : CharSource
    {
        internal Utf8BomSource(CharSource source)
            : base(source)
        {
        }

        internal override int Read()
        {
            int ch = base.Read();
            if (ch == EOF || ch < 0x80)
                return ch;
            int extra, value;
            if ((ch & 0xE0) == 0xC0) { extra = 1; value = ch & 0x1F; }
            else if ((ch & 0xF0) == 0xE0) { extra = 2; value = ch & 0x0F; }
            else if ((ch & 0xF8) == 0xF0) { extra = 3; value = ch & 0x07; }
            else return ch;
            for (int i = 0; i < extra; i++)
            {
                int next = base.Read();
                if (next == EOF)
                    return EOF;
                value = (value << 6) | (next & 0x3F);
            }
            return value;
        }
    }
}
