/*
 * Serializes an 11-byte record: a 2-byte index, one object-code byte, then the 4-byte MaxBytes and
 * LocalAddress values, all big-endian; fields never set keep their all-ones defaults.
 */
using System;

namespace Tokenizer
{
	public class DomainFixed : BinaryBase
	{
		private byte	m_byteObjectCode = 0x2;
		private ushort	m_usIndex = 0xFFFF;
		private uint	m_ulMaxBytes = 0xFFFFFFFF;
		private uint	m_ulLocalAddress = 0xFFFFFFFF;

		#region Properties
		public ushort Index {get{return m_usIndex;} set{m_usIndex = value;}}
		public uint MaxBytes { get { return m_ulMaxBytes; }	set { m_ulMaxBytes = value; }		}
		public uint LocalAddress { get { return m_ulLocalAddress; }	set { m_ulLocalAddress = value; }		}
		#endregion

		public DomainFixed()
		{}

		public override byte[] GetBytes()
		{
			// Reset so each call rebuilds the record instead of adding to the last one; null
			// signals that an append failed.
			m_Buffer.Reset();
			
			if(Error.Ok != AppendUInt16(m_usIndex) || 
				Error.Ok != Append(m_byteObjectCode) || 
				Error.Ok != AppendUInt32(m_ulMaxBytes) || 
				Error.Ok != AppendUInt32(m_ulLocalAddress)
				)
			{
				return null;
			}

			return base.GetBytes();
		}
	}
}
