/*
 * Checks that the EDD profile number in an XML item node equals GlobalDefines.PROFIBUS_EDD_PROFILE
 * and reports InvalidData on a mismatch; the value is only validated, never stored. It runs after
 * the base class has processed the node, and a non-Ok base result is returned unchanged.
 */
using System;
using System.Xml;

namespace Tokenizer
{
    public class EDD_PROFILE : ItemObject
    {
        public override Error Initialize(Tokenizer tok)
        {
            m_bProfile = true;
            m_sName = "EDDProfile";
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
                    // With no child node the item fails with InvalidData. If children exist but
                    // none is named integer, the result stays Ok.
                    if (node.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode n in node.ChildNodes)
                        {
                            if (n.Name == "integer")
                            {
                                // Each conversion reassigns e, so with several integer children
                                // the returned result reflects the last one. A conversion failure
                                // returns at once.
                                if ((e = Utility.ConvertIntegerTextToValue(n.InnerText, out nValue)) == Error.Ok)
                                {
                                    if (nValue != GlobalDefines.PROFIBUS_EDD_PROFILE)
                                    {
                                        Trace(TraceType.Error, "EDD_PROFILE number is " + nValue.ToString() + ", but should be " + GlobalDefines.PROFIBUS_EDD_PROFILE.ToString());
                                        e = Error.InvalidData;
                                    }
                                }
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
