/*
 * Defines the edit-display item type. The constructor records its item type and attribute enum,
 * and Initialize builds a table that maps each EditDisplayAttrib ordinal to the specifier handler
 * that parses that attribute. The table is built once per item type and kept in the shared
 * ItemObject.m_listSpecHandlers slot for this type, so later instances reuse it.
 */
using System;

namespace Tokenizer
{
    public class EDIT_DISPLAY : ItemObject
    {
        public enum EditDisplayAttrib
        {
            Label,
            Edit_Items,
            Display_Items,
            Pre_Edit_Actions,
            Post_Edit_Actions,
            Reserved1,
            Reserved2,
            ReservedDebug
        };

        public EDIT_DISPLAY()
        {
            m_nType = ItemObject.ItemType.Edit_Display;
            m_tAttribEnumType = typeof(EditDisplayAttrib);
        }
        public override Error Initialize(Tokenizer tok)
        {
            Error e = base.Initialize(tok);
            if (e != Error.Ok)
                return e;

            // If the attribute specific handlers have not yet been mapped, map them
            if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
            {
                // The array has one slot per enum value (eight here) and is indexed by the cast
                // ordinal. This works because the values run 0 to 7 with no gaps.
                int nMaxAttrib = System.Enum.GetValues(typeof(EditDisplayAttrib)).Length;
                SpecifierHandler[] arySpecHandlers = new SpecifierHandler[nMaxAttrib];
                for (int i = 0; i < nMaxAttrib; i++)
                {
                    switch ((EditDisplayAttrib)i)
                    {
                    case EditDisplayAttrib.Label:
                        arySpecHandlers[i] = new SpecifierHandler(StringSpecifier);
                        break;
                    case EditDisplayAttrib.Reserved1:
                    case EditDisplayAttrib.Reserved2:
                        arySpecHandlers[i] = new SpecifierHandler(ReservedSpecifier);
                        break;
                    case EditDisplayAttrib.Edit_Items:
                    case EditDisplayAttrib.Display_Items:
                        arySpecHandlers[i] = new SpecifierHandler(ReferenceListSpecifier);
                        break;
                    case EditDisplayAttrib.Pre_Edit_Actions:
                    case EditDisplayAttrib.Post_Edit_Actions:
                        arySpecHandlers[i] = new SpecifierHandler(ActionListSpecifier);
                        break;
                    case EditDisplayAttrib.ReservedDebug:
                        arySpecHandlers[i] = new SpecifierHandler(ReservedDebugSpecifier);
                        break;
                    // Every current value has a case, so this branch only logs for a value added
                    // without one, and that slot stays null.
                    default:
                        Trace(TraceType.Warning, "Attribute not specified: " + ((EditDisplayAttrib)i).ToString());
                        break;
                    }
                }
                // Together with the null check above, this assignment makes the table build happen
                // once per item type, and only after base initialization has succeeded.
                ItemObject.m_listSpecHandlers[(int)m_nType] = arySpecHandlers;
            }
            return Error.Ok;
        }
    }
}
