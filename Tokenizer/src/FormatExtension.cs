/*
 * Serializes a variable-length record: fields are appended in a fixed order, then prefixed with a
 * 2-byte big-endian count of the bytes that follow.
 */
namespace Tokenizer
{
	public class FormatExtension : BinaryBase
	{
		private byte	m_byteTokMajorRev;
		private byte	m_byteTokMinorRev;
		private byte	m_byteDDRev;
		private byte[]	m_byteProfileNumber = new byte[2];
		private ushort	m_usEDDProfile;
		private ushort	m_usEDDVersion;
		private byte	m_byteManufactExtSize;
		private byte[]	m_byteManufacturerExt;

		#region properties
		public byte TokMajorRev{set{m_byteTokMajorRev = value;}}
		public byte TokMinorRev{set{m_byteTokMinorRev = value;}}
		public byte DDRev{set{m_byteDDRev = value;}}
		public byte[] ProfileNumber{set{m_byteProfileNumber = value;}}
		public ushort EDDProfile{set{m_usEDDProfile = value;}}
		public ushort EDDVersion{set{m_usEDDVersion = value;}}
		public byte ManufactExtSize{set{m_byteManufactExtSize = value;}}
		public byte[] ManufacturerExt{get {return m_byteManufacturerExt;} set{m_byteManufacturerExt = value;}}
		#endregion

		public FormatExtension()
		{}
		
		public override byte[] GetBytes()
		{
			m_Buffer.Reset();
			Append(m_byteTokMajorRev);
			Append(m_byteTokMinorRev);
			Append(m_byteDDRev);
			Append(m_byteProfileNumber);
			AppendUInt16(m_usEDDProfile);
			AppendUInt16(m_usEDDVersion);
			// The size byte is written as it was set and is not derived from the length of
			// ManufacturerExt.
			Append(m_byteManufactExtSize);
			Append(m_byteManufacturerExt);

			// The count is taken before the prefix is inserted, so it excludes itself. With a
			// 2-byte ProfileNumber and a 3-byte ManufacturerExt the body is 13 bytes, the prefix
			// is 0x000D and the result is 15 bytes.
			InsertAtBegin((ushort)m_Buffer.ByteCount);
			return base.GetBytes();
		}
	}
}
