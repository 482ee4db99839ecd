/*
 * Defines a block item with two attributes, number and type, each parsed by a handler chosen by
 * the attribute's enum position. Initialize runs the base setup, then fills the handler table slot
 * for ItemType.Block once and reuses it afterwards. BlockBTypeSpecifier creates attribute storage
 * on the item for the tag and has the tokenizer's utility encode the XML node into that
 * attribute's buffer and length.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    public class BLOCK : ItemObject
    {
        /// <summary>
        /// Each member's numeric value is its index in the handler array built in Initialize, so
        /// reordering members changes which handler each attribute gets.
        /// </summary>
        public enum BlockBAttrib
        {
            number = 0,
            type
        }

        public enum BlockBTypes
        {
            Physical = 0,
            Transducer,
            Function
        }

        public BLOCK()
        {
            m_nType = ItemType.Block;
            m_tAttribEnumType = typeof(BlockBAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error err = base.Initialize(tok);
            if (err != Error.Ok)
                return (err);

            // The slot is filled only when empty, so the handler array is built on the first
            // Initialize for this item type and kept for later ones.
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int iCount = Enum.GetValues(typeof(BlockBAttrib)).Length;
                SpecifierHandler[] spec = new SpecifierHandler[iCount];

                for (int i = 0; i < iCount; i++)
                {
                    switch ((BlockBAttrib)i)
                    {
                        case BlockBAttrib.number:
                            spec[i] = ExpressionSpecifier;
                            break;

                        case BlockBAttrib.type:
                            spec[i] = BlockBTypeSpecifier;
                            break;

                        default:
                            Base.Trace(TraceType.Warning,
                                "Attribute not specified: " + ((BlockBAttrib)i).ToString());
                            break;
                    }
                }
                m_listSpecHandlers[(int)m_nType] = spec;
            }

            return Error.Ok;
        }

        /// <summary>
        /// If AttributeFactory fails, its error is returned and nothing is encoded; otherwise the
        /// encoder's result is returned.
        /// </summary>
        public Error BlockBTypeSpecifier(ItemObject io, Int16 iTag, XmlNode node)
        {
            Binary.StaticObjects.DDItemObject.ItemAttribute attr;
            Error err = io.Item.Ext.AttributeFactory(iTag, out attr);

            if (err == Error.Ok)
            {
                err = this.Tokenizer.Utility.EncodeBlockBTypeSpecifier(node,
                    ref attr.m_Buffer, ref attr.m_iLength);
            }

            return (err);
        }
    }
}
