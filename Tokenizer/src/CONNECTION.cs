using System;

namespace Tokenizer
{
    /// <summary>
    /// Connection item. Its only attribute, Appinstance, is encoded as an expression.
    /// </summary>
    public class CONNECTION : ItemObject
    {
        public CONNECTION()
        {
            m_nType = ItemType.Connection;
            m_tAttribEnumType = typeof(ConnectionAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error eRetVal = base.Initialize(tok);
            if (Error.Ok != eRetVal)
            {
                return eRetVal;
            }

            // Set up delegates.
            if (null == m_listSpecHandlers[(int)m_nType])
            {
                // With a single enum value the table has one slot. Adding a value without a case
                // leaves a null slot and logs a warning.
                int iAttribTypes = Enum.GetValues(typeof(ConnectionAttrib)).Length;
                // Allocate a spec handler for each element in the attribute enumeration type.
                SpecifierHandler[] listHandlers = new SpecifierHandler[iAttribTypes];

                for (int i = 0; i < iAttribTypes; i++)
                {
                    // Note:  This enum label should be the only place we need to use the text
                    // representation of the attributes as defined in the .ddl file. 
                    switch ((ConnectionAttrib)i)
                    {
                        case ConnectionAttrib.Appinstance:
                            listHandlers[i] = new SpecifierHandler(ExpressionSpecifier);
                            break;
                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((ConnectionAttrib)i).ToString());
                            break;
                    }
                }

                // Save the specifier array for this item type.
                m_listSpecHandlers[(int)m_nType] = listHandlers;
            }

            return eRetVal;
        }

        public enum ConnectionAttrib
        {
            Appinstance
        }
    }
}
