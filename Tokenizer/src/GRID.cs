/*
 * Describes a grid item. The constructor tags the object as ItemType.Grid and names GridAttrib as
 * its attribute enum. Initialize first runs the base ItemObject initialization and stops on any
 * error it returns. It then fills m_listSpecHandlers at the grid type's index with one specifier
 * handler per GridAttrib value (string, boolean, display size, orientation, handling, vectors or
 * reserved debug), so each attribute is parsed by its matching handler.
 */
namespace Tokenizer
{
    public class GRID : ItemObject
    {
        /// <summary>
        /// The handler table is indexed by each member's integer value, so members must keep their
        /// default 0-based, consecutive numbering; a new member needs its own case in Initialize,
        /// or its slot stays null and a warning is traced.
        /// </summary>
        public enum GridAttrib
        {
            Label,
            Help,
            Validity,
            Height,
            Width,
            Orientation,
            Handling,
            Vectors,
            ReservedDebug
        }

        public GRID()
        {
            m_nType = ItemType.Grid;
            m_tAttribEnumType = typeof(GridAttrib);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error eError = base.Initialize(tok);
            if (eError != Error.Ok)
            {
                return eError;
            }

            // The table for this item type is built only when its slot is empty; later calls that
            // find the slot filled reuse it unchanged.
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                int numAttrib = System.Enum.GetValues(typeof(GridAttrib)).Length;
                SpecifierHandler[] listSpecHandlers = new SpecifierHandler[numAttrib];
                for (int nAttrib = 0; nAttrib < numAttrib; ++nAttrib)
                {
                    switch ((GridAttrib)nAttrib)
                    {
                        case GridAttrib.Label:
                        case GridAttrib.Help:
                            listSpecHandlers[nAttrib] = StringSpecifier;
                            break;

                        case GridAttrib.Validity:
                            listSpecHandlers[nAttrib] = BooleanSpecifier;
                            break;

                        case GridAttrib.Height:
                        case GridAttrib.Width:
                            listSpecHandlers[nAttrib] = DisplaySizeSpecifier;
                            break;

                        case GridAttrib.Orientation:
                            listSpecHandlers[nAttrib] = OrientationSpecifier;
                            break;

                        case GridAttrib.Handling:
                            listSpecHandlers[nAttrib] = HandlingSpecifier;
                            break;

                        case GridAttrib.Vectors:
                            listSpecHandlers[nAttrib] = VectorsSpecifier;
                            break;

                        case GridAttrib.ReservedDebug:
                            listSpecHandlers[nAttrib] = ReservedDebugSpecifier;
                            break;

                        default:
                            Base.Trace(TraceType.Warning, "Attribute not specified: " + (GridAttrib)nAttrib);
                            break;
                    }
                }
                m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
            }
            return Error.Ok;
        }
    }
}
