/*
 * Serializes a directory of twelve offset and size pairs, one for each of the block's item, name,
 * parameter, member, element, char member, relation, update, command and critical parameter
 * tables. Each pair is a DataPartSegment created with this object and exposed through a read-only
 * property, so callers set Offset and Size on the returned instance rather than replacing it.
 * GetBytes writes a UInt16 length followed by each segment's 8 bytes, and BlockDirectory writes
 * this part after its fixed part.
 */
using System.Text;
using Tokenizer;

namespace Binary
{
    public class BlockDirExtension : BinaryBase
    {
        /// <summary>
        /// 96 = 12 segments × 8 bytes, one UInt32 offset plus one UInt32 size each. The 2-byte
        /// length field itself is not counted.
        /// </summary>
        ushort m_usLength = 96;
        /// <summary>
        /// Offset and Size of a new DataPartSegment are both zero, so a table that is never filled
        /// in is written as eight zero bytes.
        /// </summary>
        DataPartSegment m_dpsBlockItemTable = new DataPartSegment();
        DataPartSegment m_dpsBlockItemNameTable = new DataPartSegment();
        DataPartSegment m_dpsParameterTable = new DataPartSegment();
        DataPartSegment m_dpsParameterMemberTable = new DataPartSegment();
        DataPartSegment m_dpsParameterMemberNameTable = new DataPartSegment();
        DataPartSegment m_dpsParameterElementTable = new DataPartSegment();
        DataPartSegment m_dpsCharMemTable = new DataPartSegment();
        DataPartSegment m_dpsCharMemNameTable = new DataPartSegment();
        DataPartSegment m_dpsRelationTable = new DataPartSegment();
        DataPartSegment m_dpsUpdateTable = new DataPartSegment();
        DataPartSegment m_dpsParameterCommandTable = new DataPartSegment();
        DataPartSegment m_dpsCriticalParameterTable = new DataPartSegment();

        /// <summary>
        /// No property has a setter, so the instances that callers update are the same ones
        /// GetBytes writes.
        /// </summary>
        public DataPartSegment BlockItemTable
        {
            get { return m_dpsBlockItemTable; }
        }
        public DataPartSegment BlockItemNameTable
        {
            get { return m_dpsBlockItemNameTable;}
        }

        public DataPartSegment CharMemberTable
        {
            get { return m_dpsCharMemTable; }
        }
        public DataPartSegment CharMemberNameTable
        {
            get { return m_dpsCharMemNameTable; }
        }

        public DataPartSegment ParameterTable
        {
            get { return m_dpsParameterTable; } 
        }
        public DataPartSegment ParameterMemberTable
        {
            get { return m_dpsParameterMemberTable; }
        }
        public DataPartSegment ParameterMemberNameTable
        {
            get { return m_dpsParameterMemberNameTable; }
        }
        public DataPartSegment ParameterElementTable
        {
            get { return m_dpsParameterElementTable; }
        }
        public DataPartSegment RelationTable
        {
            get { return m_dpsRelationTable;}
        }
        public DataPartSegment UpdateTable
        {
            get { return m_dpsUpdateTable; }
        }
        public DataPartSegment ParameterCommandTable
        {
            get { return m_dpsParameterCommandTable; }
        }
        public DataPartSegment CriticalParameterTable
        {
          get { return m_dpsCriticalParameterTable; }
        }

        /// <summary>
        /// The write order sets the on-disk layout and does not follow the order of the property
        /// declarations, so keep it as is.
        /// </summary>
        public override byte[] GetBytes()
        {
            // The full output is 2 + 12 × 8 = 98 bytes. If a segment is added or removed,
            // m_usLength must change by 8 so the length still matches the bytes that follow it.
            AppendUInt16(m_usLength);
            Append(BlockItemTable.GetBytes());
            Append(BlockItemNameTable.GetBytes());
            Append(ParameterTable.GetBytes());
            Append(ParameterMemberTable.GetBytes());
            Append(ParameterMemberNameTable.GetBytes());
            Append(ParameterElementTable.GetBytes());
            // The two char member tables are written after ParameterElementTable, even though
            // their properties are declared before ParameterTable.
            Append(CharMemberTable.GetBytes());
            Append(CharMemberNameTable.GetBytes());
            Append(RelationTable.GetBytes());
            Append(UpdateTable.GetBytes());
            Append(ParameterCommandTable.GetBytes());
            Append(CriticalParameterTable.GetBytes());

            return base.GetBytes();
        }
    }
}
