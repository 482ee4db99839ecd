/*
 * Copies the manufacturer extension text from the string child of an XML item node into the format
 * extension as UTF-8 bytes. Initialize sets the Tokenizer property that ProcessItem later writes
 * through, so Initialize has to be called first.
 */
using System;
using System.Xml;
using Binary;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
	internal class MANUFACTURER_EXT : ItemObject
	{
		// *************** Methods **************
		public override Error		Initialize(Tokenizer tok)
		{
			m_bProfile = true;

			m_sName = "ManufacturerExt";
			  
			this.Tokenizer = tok;
			return (Error.Ok);
		}
		  
		/// <summary>
		/// Stores the text of the string child nodes as UTF-8 bytes in the format object.
		/// </summary>
		/// <param name="node">node with ManufacturerExt</param>
		public override Error		ProcessItem(XmlNode node)
		{
			Error		nRetVal = base.ProcessItem(node);

			try
			{
				if (nRetVal == Error.Ok)
				{
					if(node.ChildNodes.Count > 0)
					{
						foreach (XmlNode nAttribNode in node.ChildNodes)
						{
							if (nAttribNode.Name == "string")
							{
								System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
								// Each string child replaces the whole byte array, so only the
								// last one survives, and children with other names are ignored.
								this.Tokenizer.OutputMgr.Binary.Static.Format.Ext.ManufacturerExt = encoding.GetBytes(nAttribNode.InnerText);
							}
						}
					}
					else
					{
						Base.Trace(TraceType.Error, "No child node(s) found");
						return Error.InvalidData;
					}
				}
			}
			catch (SystemException ex)
			{
				Base.Trace(TraceType.Error, ex.Message);
				return (Error.Fail);
			}

			return (nRetVal);
		}
	}
}
