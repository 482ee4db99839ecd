/*
 * Builds binary records in a growable ByteBuilder. Subclasses override GetBytes to reset the
 * buffer, append their fields in order through the helpers here, and return the buffer's contents.
 * Multi-byte values are written most significant byte first. Each Append helper turns an exception
 * from the builder into Error.Fail instead of letting it propagate.
 */
using System;

namespace Tokenizer
{
	public class BinaryBase
	{
		protected ByteBuilder	m_Buffer;
		protected string		m_sLastError;

		public BinaryBase(int iSize, int iGrowBy)
		{
			m_Buffer = new ByteBuilder(iSize, iGrowBy);
		}

		public BinaryBase()
		{
			m_Buffer = new ByteBuilder();
		}

		public string		LastError	{	get	{return m_sLastError;		}	}
		public byte[]		Buffer		{	get	{return m_Buffer.ToByteArray();	}	}
		
		public virtual Error	Process()	
		{
			//construct binary object in this method
			return Error.Fail;
		}
		/// <summary>
		/// Default validation always fails and leaves a message in LastError for callers to read.
		/// </summary>
		public virtual bool		IsValid()	
		{
			//validate binary
			m_sLastError = "Not implemented";
			return false;
		}
		
		public virtual byte[] GetBytes()
		{
			return m_Buffer.ToByteArray();
		}
		
		public virtual int GetSize()
		{
			return m_Buffer.ByteCount;
		}
		
		protected void InsertAtBegin(ushort usVal)
		{
			// Big-endian split: 0x1234 becomes {0x12, 0x34}, and these two bytes are then placed
			// ahead of the bytes already in the buffer.
			byte[] data = {((byte)((usVal&0xFF00)>>8)), ((byte)(usVal&0x00FF))};
			
			m_Buffer.InsertAtBegin(data, 2);
		}
		
		protected Error Append(byte val)
		{
			try
			{
				m_Buffer.Append(val);
				return Error.Ok;
			}
			catch
			{}

			return Error.Fail;
		}
		
		protected Error Append(byte[] bytes)
		{
			try
			{
				m_Buffer.Append(bytes);
				return Error.Ok;
			}
			catch
			{}

			return Error.Fail;
		}

		protected Error Append(byte[] bytes, int iSize)
		{
			try
			{
				m_Buffer.Append(bytes, iSize);
				return Error.Ok;
			}
			catch
			{}

			return Error.Fail;
		}

        protected Error AppendINTEGER(int iVal)
			{
				byte[] bytes = new byte[5];
				int iSize = 0;
				
            // Casting to uint keeps the bit pattern, so -1 is encoded as 0xFFFFFFFF. The encoder
            // reports in iSize how many of the five bytes it used, and only those are appended.
            Error err = UtilityBase.EncodeInteger((uint)iVal, ref bytes, ref iSize);
				
            for (int i = 0; i < iSize; i++)
				{
                    Append(bytes[i]);
				}

            return err;
        }


        
        protected Error AppendUInt32(uint ulVal)
		{
			// Writes 0x01020304 as 01 02 03 04. || stops at the first failed Append, and any bytes
			// already written stay in the buffer.
			if (Error.Ok != Append((byte)((ulVal&0xFF000000)>>24)) ||
				Error.Ok != Append((byte)((ulVal&0x00FF0000)>>16)) ||
				Error.Ok != Append((byte)((ulVal&0x0000FF00)>>8)) ||
				Error.Ok != Append((byte)(ulVal&0x000000FF)))
			{
				return Error.Fail;
			}

			return Error.Ok;
		}

		protected Error AppendUInt16(ushort usVal)
		{
			if(Error.Ok != Append((byte)((usVal&0xFF00)>>8)) ||
				Error.Ok != Append((byte)(usVal&0x00FF)))
			{
				return Error.Fail;
			}

			return Error.Ok;
		}
	}
}
