/*
 * Represents one member of a record, built by RECORD.CreateMemberList rather than through the
 * ItemMgr path. Initialize reads the member's name and its referenced item from the member XML and
 * records its position. It attaches symbol data when the SymbolMgr already knows the name.
 */
using System;

using static Tokenizer.Binary.StaticObjects;

using System.Xml;

namespace Tokenizer
{
    public class MEMBER : ItemObject
    {
        string m_sRef;
        int m_iMemberIndex;
        public string Reference
        {
            get { return m_sRef; }
        }

        public MEMBER()
        {
            m_nType = ItemType.Member;
        }

        public int MemberIndex
        {
            get { return m_iMemberIndex; }
        }

        /// <summary>
        /// Process an XmlNode for a member.
        /// </summary>
        /// <param name="tok"></param>
        /// <param name="node"></param>
        /// <param name="subType"></param>
        /// <param name="iMemberIndex">The relative position in the characteristic record.</param>
        /// <returns></returns>
        public Error Initialize(Tokenizer tok, XmlNode node, short subType, int iMemberIndex)
        {
            Error eRetVal = Error.Fail;
            uint ulID;

            try
            {
                this.Tokenizer = tok;

                m_Item = new DDItemObject();
                
                // Both paths must exist; a missing one makes SelectSingleNode return null, and the
                // resulting exception is caught so Error.Fail is returned.
                m_sName = node.SelectSingleNode("member_identifier/reference/@ref").InnerXml;
                m_sRef = node.SelectSingleNode("member_reference/reference/@ref").InnerXml;
                m_iMemberIndex = iMemberIndex;

                // Add to the SymbolMgr.
                if (Error.Ok == this.Tokenizer.SymbolMgr.GetID(m_sName, m_nType, out ulID))
                {
                    SymbolMgr.SymbolData sd;
                    if (Error.Ok == this.Tokenizer.SymbolMgr.GetDataByID(ulID, out sd))
                    {
                        m_Item.Ext.SymbolData = sd;
                    }
                    else
                    {
                        Trace(TraceType.Error, m_sName + ": SymbolMgr failed to get symbol");
                    }
                        
                }
                eRetVal = Error.Ok;
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Error, ex.Message);
            }

            return eRetVal;
        }
    }
}
