/*
 * Reads the device revision from an XML item node and stores it in the binary header's device
 * description. It sets the profile flag and only runs its own parsing once the base class has
 * processed the node.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    public class DEVICE_REVISION : ItemObject
    {
        public override Error Initialize(Tokenizer tok)
        {
            m_bProfile = true;
            m_sName = "DeviceRevision";
            this.Tokenizer = tok;
            return Error.Ok;
        }

        public override Error ProcessItem(XmlNode node)
        {
            Error   e = base.ProcessItem(node);

            try
            {
                if (e == Error.Ok)
                {
                    uint nValue;
                    // A node with no children fails with InvalidData. If children exist but none
                    // is named integer, e stays Ok and the revision is left unchanged.
                    if (node.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "integer")
                            {
                                // Each integer child overwrites the revision, so the last one
                                // wins. In the default unchecked context the cast keeps the low 16
                                // bits, so 65537 would store 1.
                                if ((e = Utility.ConvertIntegerTextToValue(n.InnerText, out nValue)) == Error.Ok)
                                    this.Tokenizer.OutputMgr.Binary.Head.DevDesc.Revision = (UInt16)nValue;
                                else
                                    return e;
                            }
                        }
                    }
                    else
                    {
                        Trace(TraceType.Error, "No child node(s) found");
                        e = Error.InvalidData;
                    }
                }
            }
            catch (SystemException ee)
            {
                Trace(TraceType.Error, ee.Message);
                e = Error.Fail;
            }
            return e;
        }
    }
}
