/*
 * Sets up Menu items: Initialize runs the base setup, then binds each MenuAttrib value to the
 * routine that encodes that attribute into the item's binary data. Most attributes share general
 * handlers such as StringSpecifier or ActionListSpecifier. The item list and the entry attribute
 * use the two private handlers below, which create the attribute and pass its buffer and length to
 * Utility encoders.
 */
using System;
using System.Xml;

using Binary;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    public class MENU : ItemObject
    {
        public MENU()
        {
            m_nType = ItemType.Menu;
            m_tAttribEnumType = typeof(MenuAttrib);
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
                // The table is filled only while the Menu slot is empty, so a table already there
                // is kept.
                int iAttribTypes = Enum.GetValues(typeof(MenuAttrib)).Length;
                // Allocate a spec handler for each element in the attribute enumeration type.
                SpecifierHandler[] listHandlers = new SpecifierHandler[iAttribTypes];

                // Handlers sit at their enum ordinal, e.g. Items (1) gets MenuItemsSpecifier at
                // index 1; all sixteen values have a case, so the warning only fires for a value
                // added without one.
                for (int i = 0; i < iAttribTypes; i++)
                {
                    // Note:  This enum label should be the only place we need to use the text
                    // representation of the attributes as defined in the .ddl file. 
                    switch ((MenuAttrib)i)
                    {
                        case MenuAttrib.Items:
                            listHandlers[i] = new SpecifierHandler(MenuItemsSpecifier);
                            break;
                        case MenuAttrib.Label:
                        case MenuAttrib.Help:
                            listHandlers[i] = new SpecifierHandler(StringSpecifier);
                            break;
                        case MenuAttrib.Style:
                            listHandlers[i] = new SpecifierHandler(StyleSpecifier);
                            break;
                        // All six pre and post action attributes are encoded the same way, as
                        // action lists.
                        case MenuAttrib.Post_Edit_Actions:
                        case MenuAttrib.Post_Read_Actions:
                        case MenuAttrib.Post_Write_Actions:
                        case MenuAttrib.Pre_Edit_Actions:
                        case MenuAttrib.Pre_Read_Actions:
                        case MenuAttrib.Pre_Write_Actions:
                            listHandlers[i] = new SpecifierHandler(ActionListSpecifier);
                            break;
                        case MenuAttrib.Access:
                            listHandlers[i] = new SpecifierHandler(AccessSpecifier);
                            break;
                        case MenuAttrib.Entry:
                            listHandlers[i] = new SpecifierHandler(EntrySpecifier);
                            break;
                        case MenuAttrib.Validity:
                            listHandlers[i] = new SpecifierHandler(BooleanSpecifier);
                            break;
                        case MenuAttrib.Role:
                            listHandlers[i] = new SpecifierHandler(RoleSpecifier);
                            break;
                        case MenuAttrib.Purpose:
                            listHandlers[i] = new SpecifierHandler(PurposeSpecifier);
                            break;
                        case MenuAttrib.ReservedDebug:
                            listHandlers[i] = new SpecifierHandler(ReservedDebugSpecifier);
                            break;
                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((MenuAttrib)i).ToString());
                            break;
                    }
                }

                // Save the specifier array for this item type.
                m_listSpecHandlers[(int)m_nType] = listHandlers;
            }

            // eRetVal is Ok here; base failures returned earlier.
            return eRetVal;
        }

        /// <summary>
        /// Declaration order, not the switch, decides each handler's index in the table.
        /// </summary>
        public enum MenuAttrib
        {
            Label,
            Items,
            Help,
            Validity,
            Style,
            ReservedDebug,
            Access,
            Entry,
            Post_Edit_Actions,
            Post_Read_Actions,
            Post_Write_Actions,
            Pre_Edit_Actions,
            Pre_Read_Actions,
            Pre_Write_Actions,
            Purpose,
            Role,
        }

        /// <summary>
        /// Creates the attribute for iTag on the item, then lets Utility encode the menu's item
        /// list from node into its buffer, updating the length; a failed factory call skips
        /// encoding and returns its error.
        /// </summary>
        private Error MenuItemsSpecifier(ItemObject io, short iTag, XmlNode node)
        {
            DDItemObject.ItemAttribute attr;
            Error eRetVal = io.Item.Ext.AttributeFactory(iTag, out attr);

            if (Error.Ok == eRetVal)
            {
                eRetVal = Tokenizer.Utility.EncodeMenuItemsSpecifier(node, ref attr.m_Buffer, ref attr.m_iLength);
            }

            return eRetVal;
        }

        /// <summary>
        /// Same pattern as MenuItemsSpecifier, with the entry attribute encoded by
        /// EncodeEntrySpecifier.
        /// </summary>
        private Error EntrySpecifier(ItemObject io, short iTag, XmlNode node)
        {
            DDItemObject.ItemAttribute attr;
            Error eRetVal = io.Item.Ext.AttributeFactory(iTag, out attr);

            if (Error.Ok == eRetVal)
            {
                eRetVal = Tokenizer.Utility.EncodeEntrySpecifier(node, ref attr.m_Buffer, ref attr.m_iLength);
            }

            return eRetVal;
        }
    }
}
