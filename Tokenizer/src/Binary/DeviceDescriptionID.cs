/*
 * Identifies a device description by manufacturer, type, revision and DD revision. It turns these
 * four values into either a .pbo file name or a 10-byte binary record. IsValid only reports
 * whether every field has been moved off its MaxValue default. GetFileDesc and GetBytes never call
 * it, so an unset field still appears in their output.
 */
using System;
using System.Linq;
using System.Text;
using Tokenizer;

namespace Binary
{
    public class DeviceDescriptionID : BinaryBase
    {
        /// <summary>
        /// MaxValue marks a field that has not been set. IsValid requires all four fields to be
        /// set.
        /// </summary>
        uint m_ulManufacturer = uint.MaxValue;
        public uint Manufacturer
        {   
            get { return m_ulManufacturer; }
            set { m_ulManufacturer = value; }
        }

        ushort m_usType = ushort.MaxValue;
        public ushort Type
        {
            get { return m_usType; }
            set { m_usType = value; }
        }

        ushort m_usRevision = ushort.MaxValue;
        public ushort Revision
        {
            get { return m_usRevision; }
            set { m_usRevision = value; }
        }

        ushort m_usDDRevision = ushort.MaxValue;
        public ushort DDRevision
        {
            get { return m_usDDRevision; }
            set { m_usDDRevision = value; }
        }

        /// <summary>
        /// Fields are written as uppercase hex without padding, for example 1A_2_3_1.pbo.
        /// </summary>
        public string GetFileDesc()
        {
            StringBuilder sb = new StringBuilder();
            // Field widths vary, so only the underscores separate the fields. An unset
            // Manufacturer prints as FFFFFFFF and an unset ushort as FFFF.
            sb.Append(m_ulManufacturer.ToString("X"));
            sb.Append("_");
            sb.Append(m_usType.ToString("X"));
            sb.Append("_");
            sb.Append(m_usRevision.ToString("X"));
            sb.Append("_");
            sb.Append(m_usDDRevision.ToString("X"));
            sb.Append(".pbo");
            return sb.ToString();
        }

        public override bool IsValid()
        {
            return m_ulManufacturer != uint.MaxValue
                && m_usDDRevision != ushort.MaxValue
                && m_usRevision != ushort.MaxValue
                && m_usType != ushort.MaxValue;
        }

        public override byte[] GetBytes()
        {
            // The buffer is reset first, so repeated calls produce the same 10 bytes: 4 + 2 + 2 +
            // 2.
            m_Buffer.Reset();
            // The || chain stops at the first append that does not return Ok. Null is then
            // returned instead of a partial record, so callers must check for null.
            if (Error.Ok != AppendUInt32(m_ulManufacturer)
                || Error.Ok != AppendUInt16(m_usType)
                || Error.Ok != AppendUInt16(m_usRevision)
                || Error.Ok != AppendUInt16(m_usDDRevision))
            {
                return null;
            }
            return base.GetBytes();
        }

    }
}
