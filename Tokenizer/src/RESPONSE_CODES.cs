/*
 * Prepares a response codes item for the shared item processing. ProcessItem first moves every
 * child of the item node under one new MEMBERS element and then hands the node to the base class.
 * Initialize fills the base class's handler table with ResponseCodeSpecifier for that attribute.
 */
using System;
using System.Xml;
using Binary;
using static Tokenizer.Binary.StaticObjects;

namespace Tokenizer
{
	public class RESPONSE_CODES : ItemObject
	{
		// **************** Enums ***************
		public enum ResponseCodeAttrib
		{
			Members,
		};
		  
		// *************** Methods **************
		public RESPONSE_CODES()
		{
			m_nType = ItemObject.ItemType.Response_Codes;
			m_tAttribEnumType = typeof(RESPONSE_CODES.ResponseCodeAttrib);
		}


		public override Error	ProcessItem(XmlNode node)
		{
			Error	nRetVal = Error.Ok;
			
			// The wrapping runs before base processing, so the base sees one MEMBERS child in
			// place of the loose members, and if wrapping fails the node is not processed at all.
			nRetVal = ModifyNode(node);
			if(nRetVal == Error.Ok)
			{
				nRetVal = base.ProcessItem(node);
			}
			return (nRetVal);
		}


		public override Error	Initialize(Tokenizer tok)
		{
			Error	nRetVal = Error.Ok;

			nRetVal = base.Initialize(tok);
			if (nRetVal != Error.Ok)
			{
				return nRetVal;
			}
			// The handler table is static and indexed by item type, so only the first instance to
			// initialize fills it and later instances reuse it.
			if (ItemObject.m_listSpecHandlers[(int)m_nType] == null)
			{
				int			maxAttribs = Enum.GetValues(typeof(ResponseCodeAttrib)).Length;   //maxAttribs=1
				SpecifierHandler[]	listSpecHandlers = new SpecifierHandler[maxAttribs];

				for (int i = 0; i < maxAttribs; i++)
				{
					switch ((ResponseCodeAttrib)i)
					{
					case ResponseCodeAttrib.Members:
						listSpecHandlers[i] = new SpecifierHandler(this.ResponseCodeSpecifier);
						break;

					default:
						Base.Trace(TraceType.Warning, "Attribute not specified: " + ((ResponseCodeAttrib)i).ToString());
						break;
					}
				}

				ItemObject.m_listSpecHandlers[(int)m_nType] = listSpecHandlers;
			}
			return (nRetVal);
		}
		  
		private Error	ModifyNode(XmlNode node)
		{
			XmlNode nAttribNode;

			try
			{
			  
				nAttribNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, ResponseCodeAttrib.Members.ToString().ToUpper(), "");
				if (nAttribNode != null)
				{
					// AppendChild moves a node out of its old parent, so FirstChild advances on
					// each pass until the item node has no children left.
					while (node.FirstChild != null)
					{
						nAttribNode.AppendChild(node.FirstChild);
					}
					node.AppendChild(nAttribNode);
				}
				return (Error.Ok);
			}
			catch (SystemException ex)
			{
				Base.Trace(TraceType.Error, ex.Message);
			}
			return (Error.Fail);
		}
	}
}
