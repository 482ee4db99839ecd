/*
 * Collects bytes in a growable array whose first ByteCount bytes are the content. Append writes at
 * the end, InsertAtBegin moves the existing content right behind the new bytes, and ToByteArray
 * returns a copy cut to the content length. When the array must grow, its new size is the old size
 * plus the requested length plus a growth step, and that step then doubles, up to 1024.
 */
using System;

namespace Tokenizer
{
    public class ByteBuilder
    {
        private byte[] m_aByteData = null;
        private int m_iGrowBy = 0;
        private int m_iByteCount = 0;
        
        /// <summary>
        /// No array is allocated unless both sizes are positive.
        /// </summary>
        public ByteBuilder(int iInitSize, int iGrowBy)
        {
            if (iInitSize > 0 && iGrowBy > 0)
            {
                m_aByteData = new byte[iInitSize];
                m_iGrowBy = iGrowBy;
            }
        }
        
        public ByteBuilder()
        {
            m_aByteData = new byte[8];
            m_iGrowBy = 8;
        }
       
        /// <summary>
        /// Always allocates a new array, even when there is room, so the old content can be copied
        /// in after the new bytes. For example, content [A,B] with data [X] becomes [X,A,B].
        /// </summary>
        public void InsertAtBegin(byte[] data, int length)
        {
            try
            {
                if (data != null && length > 0)
                {
                    byte[] tmp;
                    if ((m_iByteCount + length) > m_aByteData.Length)
                    {
                        // need new beuffer & a little elbow room
                        tmp = new byte[m_aByteData.Length + length + m_iGrowBy];
                        m_iGrowBy *= 2;
                        if (m_iGrowBy > 1024)
                        {
                            m_iGrowBy = 1024;
                        }
                    }
                    else
                    {
                        // size constant, same size buffer
                        tmp = new byte[m_aByteData.Length];
                    }

                    //add the new bytes at the start
                    Array.Copy(data, 0, tmp, 0, length);

                    //copy original data
                    Array.Copy(m_aByteData, 0, tmp, length, m_iByteCount);
                    m_iByteCount += length;
                    m_aByteData = tmp;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Append(byte[] data)
        {
            if (data != null)
            {
                Append(data, data.Length);
            }
        }

        public void Append(byte[] data, int length)
        {
            try
            {
                if (data != null && length > 0)
                {
                    // Example with the default constructor: appending 10 bytes to an empty 8-byte
                    // array gives 0+10 > 8, so the new array is 8+10+8 = 26 bytes long and the
                    // step becomes 16.
                    if ((m_iByteCount + length) > m_aByteData.Length)
                    {
                        // need new beuffer & a little elbow room
                        byte[] tmp = new byte[m_aByteData.Length + length + m_iGrowBy];
                        m_iGrowBy *= 2;
                        if (m_iGrowBy > 1024)
                        {
                            m_iGrowBy = 1024;
                        }

                        Array.Copy(m_aByteData, tmp, m_iByteCount);
                        m_aByteData = tmp;
                    }

                    // length must not exceed data.Length, or Array.Copy throws.
                    Array.Copy(data, 0, m_aByteData, m_iByteCount, length);
                    m_iByteCount += length;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Append(byte data)
        {
            byte[] d = { data };
            Append(d);
        }

        /// <summary>
        /// Goes through ToByteArray, which copies the content, so a builder can append itself.
        /// </summary>
        public void Append(ByteBuilder byteBuild)
        {
            try
            {
                if (byteBuild != null)
                {
                    Append(byteBuild.ToByteArray());
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public byte[] ToByteArray()
        {
            byte[] copy = new byte[m_iByteCount];
            
            Array.Copy(m_aByteData, copy, m_iByteCount);
                    
            return copy;
        }

        public int ByteCount
        {
            get {return m_iByteCount;}
        }

        /// <summary>
        /// Only the count is cleared; the array and its capacity are kept for reuse.
        /// </summary>
        public void Reset()
        {
            m_iByteCount = 0;
        }
    }
}
