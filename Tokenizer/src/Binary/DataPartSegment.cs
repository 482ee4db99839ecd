/*
 * Holds the offset and size of one table in the output and serializes them as two UInt32 values.
 * BlockDirExtension writes twelve of these in a row. Both fields start at zero until a caller sets
 * them.
 */
using System.Text;
using Tokenizer;

namespace Binary
{
    public class DataPartSegment : BinaryBase
    {
        protected uint m_uiOffset;
        protected uint m_uiSize;

        public uint Offset
        {
            set { m_uiOffset = value; }
            get { return m_uiOffset; }
        }

        public uint Size
        {
            set { m_uiSize = value; }
            get { return m_uiSize; }
        }

        /// <summary>
        /// 8 bytes: the offset followed by the size, both UInt32.
        /// </summary>
        public override byte[] GetBytes()
        {
            AppendUInt32(Offset);
            AppendUInt32(Size);

            return base.GetBytes();
        }
    }
}
