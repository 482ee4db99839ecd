/*
 * Sets up Image items by binding each ImageAttrib value to the routine that encodes it: string
 * encoding for Label, Help and Path, boolean for Validity, reference for Link, plus the two
 * reserved handlers. Initialize runs the base setup first, then fills the handler table for the
 * Image type only if that slot is still null, so an existing table is left as is.
 */
using System;

using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    public class IMAGE : ItemObject
    {
        public IMAGE()
        {
            m_nType = ItemType.Image;
            m_tAttribEnumType = typeof(ImageAttrib);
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
                int iAttribTypes = Enum.GetValues(typeof(ImageAttrib)).Length;
                // Allocate a spec handler for each element in the attribute enumeration type.
                SpecifierHandler[] listHandlers = new SpecifierHandler[iAttribTypes];

                // Each handler sits at its enum ordinal, e.g. Path (4) gets StringSpecifier at
                // index 4; all seven values have a case now, so a new value without one only logs
                // a warning and leaves its slot null.
                for (int i = 0; i < iAttribTypes; i++)
                {
                    // Note:  This enum label should be the only place we need to use the text
                    // representation of the attributes as defined in the .ddl file. 
                    switch ((ImageAttrib)i)
                    {
                        case ImageAttrib.Label:
                        case ImageAttrib.Help:
                        case ImageAttrib.Path:
                            listHandlers[i] = new SpecifierHandler(StringSpecifier);
                            break;
                        case ImageAttrib.Validity:
                            listHandlers[i] = new SpecifierHandler(BooleanSpecifier);
                            break;
                        case ImageAttrib.Link:
                            listHandlers[i] = new SpecifierHandler(ReferenceSpecifier);
                            break;

                        case ImageAttrib.Reserved:
                            listHandlers[i] = new SpecifierHandler(ReservedSpecifier);
                            break;
                        case ImageAttrib.ReservedDebug:
                            listHandlers[i] = new SpecifierHandler(ReservedDebugSpecifier);
                            break;
                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((ImageAttrib)i).ToString());
                            break;
                    }
                }

                // Save the specifier array for this item type.
                m_listSpecHandlers[(int)m_nType] = listHandlers;
            }

            // eRetVal can only be Ok here, since a base failure returned early.
            return Error.Ok;
        }

        /// <summary>
        /// Reordering these values moves each handler's position in the table built by Initialize.
        /// </summary>
        public enum ImageAttrib
        {
            Label,
            Help,
            Validity,
            Link,
            Path,
            ReservedDebug,
            Reserved
        }
    }
}
