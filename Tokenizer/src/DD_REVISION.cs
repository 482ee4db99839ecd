/*
 * Reads the device description revision from an EDD_REVISION element and stores it directly in the
 * binary output header. Initialize skips the base setup and sets m_bProfile; ItemMgr.ProcessNode
 * does not file or index items whose Profile is true.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    public class DD_REVISION : ItemObject
    {
        public DD_REVISION()
        {
        }

        public override Error Initialize(Tokenizer tok)
        {
            m_bProfile = true;
            // There is no reference to this item in the xml, so just hard code the name here.
            m_sName = "DDRevision";

            Tokenizer = tok;

            return Error.Ok;
        }

        public override Error ProcessItem(XmlNode node)
        {
            Error eRetVal = base.ProcessItem(node);
            uint ulRevision;

            try
            {

                if (Error.Ok == eRetVal)
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            if (child.Name == "integer")
                            {
                                // Only children named integer are read; the value is cast to
                                // ushort, so 65537 becomes 1, and with several integer children
                                // the last one wins.
                                if (Error.Ok == (eRetVal = Utility.ConvertIntegerTextToValue(child.InnerText, out ulRevision)))
                                {
                                    Tokenizer.OutputMgr.Binary.Head.DevDesc.DDRevision = (ushort)ulRevision;
                                }
                                else
                                    return eRetVal;
                            }
                            
                        }
                    }
                    else
                    {
                        // An element with no children at all is InvalidData; children without an
                        // integer keep the base result.
                        Trace(TraceType.Error, "No child node(s) found");
                        eRetVal = Error.InvalidData;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Error, ex.Message);
                eRetVal = Error.Fail;
            }

            return eRetVal;
        }
    }
}
