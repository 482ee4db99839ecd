/*
 * Builds the block directory's binary image: the fixed part's bytes, then the extension's bytes,
 * are appended, and BinaryBase.GetBytes returns the accumulated result.
 */
using System;
using System.Text;
using Tokenizer;

namespace Binary
{
    public class BlockDirectory : BinaryBase
    {
        DomainFixed m_Fixed = new DomainFixed();
        public DomainFixed Fixed
        {
            get { return m_Fixed; }
        }

        BlockDirExtension m_Ext = new BlockDirExtension();
        public BlockDirExtension Ext
        {
            get { return m_Ext; }
        }

        public BlockDirectory()
        {
            m_Fixed.Index = GlobalDefines.BLOCK_DIR_OBJ_INDEX;
        }

        public override byte[] GetBytes()
        {
            
            // This order sets the layout: fixed bytes come before extension bytes.
            Append(m_Fixed.GetBytes());
            Append(m_Ext.GetBytes());
            
            return base.GetBytes();
        }
    }
}
