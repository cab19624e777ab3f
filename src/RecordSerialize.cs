/*
 * Converts a fixed 12-byte record header to and from bytes, and pairs a header with a raw data
 * payload in SerializeRecord. SetBytes reads type, id, ext and len in the same order and at the
 * same widths that GetBytes writes them, so the two round-trip in BitConverter's machine byte
 * order.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace JalvoRia.Xlsx
{
    internal class SerializeHeader
    {
        #region Members

        internal short type;
        internal short id;
        internal int ext;
        internal int len;

        #endregion

        #region Methods
        /// <summary>
        /// 2 + 2 + 4 + 4 bytes for type, id, ext and len.
        /// </summary>
        internal const byte RECORD_SIZE = 12;

        internal bool SetBytes(byte[] bytes)
        {
            return SetBytes(bytes, 0);
        }

        internal bool SetBytes(byte[] bytes, int index)
        {
            if (bytes == null) return false;

            // A buffer shorter than index + 12 makes BitConverter throw, which becomes false, but
            // fields read before the throw keep their new values.
            try
            {
                this.type = BitConverter.ToInt16(bytes, index); index += 2;
                this.id = BitConverter.ToInt16(bytes, index); index += 2;
                this.ext = BitConverter.ToInt32(bytes, index); index += 4;
                this.len = BitConverter.ToInt32(bytes, index);
            }
            catch
            {
                return false;
            }

            return true;
        }

        internal byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream(SerializeHeader.RECORD_SIZE);

            try
            {
                ms.Write(BitConverter.GetBytes(this.type), 0, 2);
                ms.Write(BitConverter.GetBytes(this.id), 0, 2);
                ms.Write(BitConverter.GetBytes(this.ext), 0, 4);
                ms.Write(BitConverter.GetBytes(this.len), 0, 4);
            }
            catch
            {
                return null;
            }

            // The capacity of 12 equals the bytes written, so the returned internal array is
            // exactly 12 long.
            return ms.GetBuffer();
        }
        #endregion
    }

    internal class SerializeRecord
    {
        #region Members

        internal SerializeHeader hdr = new SerializeHeader();
        internal byte[] data;

        #endregion
    }
}
