/*
 * Represents a list item and builds, once per item type, the shared table that maps each
 * ListAttrib to its encoding handler. Label and Help are encoded as strings, Type as a reference,
 * and Count and Capacity as expressions.
 */
namespace Tokenizer
{
    using System;
    using System.Collections.Generic;

    public class LIST : ItemObject
    {
        /// <summary>
        /// The values must stay consecutive from 0, because Initialize uses them as indexes into
        /// the handler array.
        /// </summary>
        public enum ListAttrib
        {
            // required fields
            Label = 0,
            Help,
            Reserved,
            Type,
            Count,
            Capacity,
            ReservedDebug // for debug only
        };

        public LIST()
        {
            this.m_nType = ItemType.List;
            this.m_tAttribEnumType = typeof(ListAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error err = base.Initialize(tok);
            if (err != Error.Ok)
            {
                return err;
            }

            // The table is static per item type, so later LIST instances skip this block and reuse
            // the table built first.
            if (ItemObject.m_listSpecHandlers[(int)this.m_nType] == null)
            {
                int iCount = Enum.GetValues(typeof(ListAttrib)).Length;
                SpecifierHandler[] sh = new SpecifierHandler[iCount];
                for (int i = 0; i < iCount; i++)
                {
                    switch ((ListAttrib)i)
                    {
                        case ListAttrib.Label:
                        case ListAttrib.Help:
                            sh[i] = new SpecifierHandler(StringSpecifier);
                            break;

                        case ListAttrib.Reserved:
                            sh[i] = new SpecifierHandler(ReservedSpecifier);
                            break;

                        case ListAttrib.Type:
                            sh[i] = new SpecifierHandler(ReferenceSpecifier);
                            break;

                        case ListAttrib.Count:
                        case ListAttrib.Capacity:
                            sh[i] = new SpecifierHandler(ExpressionSpecifier);
                            break;

                        case ListAttrib.ReservedDebug:
                            sh[i] = new SpecifierHandler(ReservedDebugSpecifier);
                            break;

                        // Reached only for an enum value that has no case; its entry stays null.
                        default:
                            Base.Trace(TraceType.Warning,
                                "Attribute not specified: " +
                                ((ListAttrib)i).ToString());
                            break;
                    }
                }

                ItemObject.m_listSpecHandlers[(int)this.m_nType] = sh;
            }

            // Returns Ok whether or not the table already existed, since base initialization has
            // succeeded by this point.
            return Error.Ok;
        }

    }
}
