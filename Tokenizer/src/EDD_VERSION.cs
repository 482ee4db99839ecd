/*
 * Reads an EDD version number from the integer child of an XML item node and stores it as a 16-bit
 * value in the format extension, which is reached through the tokenizer's output manager.
 * Initialize must run before ProcessItem, because it sets the Tokenizer property that ProcessItem
 * writes through.
 */
using System;
using System.Xml;
using Binary;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
	public class EDD_VERSION : ItemObject
	{
		// *************** Methods **************
		public EDD_VERSION()
		{
		}


		public override Error		Initialize(Tokenizer tok)
		{
			m_bProfile = true;

			m_sName = "EDDVersion";

			this.Tokenizer = tok;
			return (Error.Ok);
		}
		
		/// <summary>
		/// Stores the version given by the integer child node in the format object.
		/// </summary>
		/// <param name="node">node with EDDVersion</param>
		public override Error		ProcessItem(XmlNode node)
		{
			uint			iVersion;
			Error			nRetVal = base.ProcessItem(node);

			try
			{
				if (nRetVal == Error.Ok)
				{
					if(node.ChildNodes.Count > 0)
					{
						foreach (XmlNode nAttribNode in node.ChildNodes)
						{
							// Children with other names are skipped, and if there are several
							// integer children, each one overwrites the value stored before it.
							if (nAttribNode.Name == "integer")
							{
								if ((nRetVal = Utility.ConvertIntegerTextToValue(nAttribNode.InnerText, out iVersion)) == Error.Ok)
								{
									this.Tokenizer.OutputMgr.Binary.Static.Format.Ext.EDDVersion = (ushort)iVersion;
								}
								else
								{
									return (nRetVal);
								}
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
