/*
 * Creates the characteristics record from a built-in XML string rather than from the tokenizer's
 * item nodes. Initialize registers a Member symbol for every member_identifier in that XML. It
 * then takes the next item index and runs the inherited RECORD processing, whose member setup
 * looks those symbols up, so registration has to come first.
 */
using System;
using System.Xml;
using System.Diagnostics;

using Binary;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
    public class CharacteristicsRecord : RECORD
    {
        ulong m_ulCharRecBlkItemOffset;

        public CharacteristicsRecord()
        {
            SetInitValues(true);
        }

        public override Error Initialize(Tokenizer tok)
        {
            Error eRetVal = Error.Ok;
            XmlDocument doc;
            uint ulID;

            try
            {
                eRetVal = base.Initialize(tok);
                m_sName = GlobalDefines.CHARACTERISTICS_RECORD_NAME;


                // Create and initialize our record symbol.
                if (Error.Ok == eRetVal)
                {
                    ulID = uint.MaxValue;
                    doc = new XmlDocument();
                    doc.LoadXml(GlobalDefines.CHARACTERISTICS_RECORD_XML);
                    foreach (XmlNode node in doc.SelectNodes("//member_identifier"))
                    {
                        // ulID is passed by ref, so it is reset before each call; AlreadyExists
                        // counts as success, and any other result ends Initialize with that error.
                        ulID = uint.MaxValue;
                        eRetVal = Tokenizer.SymbolMgr.AddSymbolForGenerated(node.FirstChild.Attributes["ref"].InnerText, ItemObject.ItemType.Member, (short)ItemObject.ItemType.Member, ref ulID);
                        if (Error.Ok == eRetVal || Error.AlreadyExists == eRetVal)
                        {
                            continue;
                        }
                        Trace(TraceType.Error, "Failed to create symbol for: " + node.FirstChild.Attributes["ref"].InnerText);
                        return eRetVal;
                    }
                    // The index is consumed even if processing then fails.
                    Index = Tokenizer.ItemMgr.GetNextIndex();
                    eRetVal = base.ProcessItem(doc.FirstChild);
                    return eRetVal;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Error, ex.Message);
            }

            // Reached when base.Initialize fails or an exception is caught; the caller gets
            // Error.Fail either way.
            return Error.Fail;
        }

        public ulong CharRecBlkItemOffset
        {
            get { return m_ulCharRecBlkItemOffset; }
        }
    }
}
