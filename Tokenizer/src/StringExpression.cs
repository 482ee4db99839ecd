/*
 * Turns the text of a string expression node into encoded bytes. ParseExpressionString splits the
 * text into dictionary, literal and reference symbols. EncodeStringExpression then wraps each
 * symbol in a small XML node, passes it to the tokenizer's Utility string encoders and appends the
 * results in the order the symbols appeared. Everything is held per call; the class keeps no
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Tokenizer
{
    public class StringExpression
    {
        // ***** Utility function for computing string type expression in DD file  ****
        /// <summary>
        /// String Grammar
        /// <StringExpresssion>
        /// 
        ///         <Literal/Dictionary>
        ///         |<StringExpresssion>,<Literal/Dictionary>
        ///         
        /// <Literal/Dictionary>
        ///         "<Char>*" |[<CHAR>*]
        /// </summary>
        public Error EncodeStringExpression(XmlNode node, out ByteBuilder byteBuilder)
        {
            // When a symbol fails to encode, its error is returned at once and byteBuilder keeps
            // the bytes of the symbols before it. Empty or blank text yields no symbols, so the
            // result is Ok with an empty builder.
            Error nRetVal = Error.Ok;
            byteBuilder = new ByteBuilder();
            ByteBuilder byteString;

            List<StringSymbol> listElements;
            if ((nRetVal = ParseExpressionString(node.InnerText, out listElements)) == Error.Ok)
            {
                foreach (StringSymbol element in listElements)
                {
                    switch (element.m_StringType)
                    {
                        case StringType.Literal:
                            // A literal becomes a bare string element whose text is the symbol, so
                            // it is encoded as ordinary string text.
                            XmlDocument docLiteral = new XmlDocument();
                            XmlNode nodeLiteral = docLiteral.CreateNode(XmlNodeType.Element, "string", "");
                            nodeLiteral.InnerText = element.m_strSymbol;

                            if ((nRetVal = Base.m_Tokenizer.Utility.EncodeStrings(nodeLiteral, out byteString)) == Error.Ok)
                            {
                                byteBuilder.Append(byteString);
                            }
                            break;
                        case StringType.Dictionary:
                            XmlDocument docDictionary = new XmlDocument();
                            // The symbol is escaped, so a quote, ampersand or less-than sign in it
                            // reaches the attribute as it was written.
                            string dictString = "<string dictref=\"" + System.Security.SecurityElement.Escape(element.m_strSymbol) + "\" />";
                            docDictionary.LoadXml(dictString);
                            // The built text has no declaration or other top-level nodes, so the
                            // first child of the document is the string element itself.
                            XmlNode nodeDictionary = docDictionary.ChildNodes[0];
                            
                            if ((nRetVal = Base.m_Tokenizer.Utility.EncodeStrings(nodeDictionary, out byteString)) == Error.Ok)
                            {
                                byteBuilder.Append(byteString);
                            }
                            break;
                        case StringType.Reference:
                            XmlDocument docReference = new XmlDocument();
                            // A reference symbol reaches the reference encoder through a ref
                            // attribute, escaped the same way as a dictionary name.
                            string refString = "<reference ref=\"" + System.Security.SecurityElement.Escape(element.m_strSymbol) + "\" />";
                            docReference.LoadXml(refString);
                            XmlNode nodeReference = docReference.ChildNodes[0];
                            
                            if ((nRetVal = Base.m_Tokenizer.Utility.EncodeReferenceTypeStrings(nodeReference, out byteString)) == Error.Ok)
                            {
                                byteBuilder.Append(byteString);
                            }
                            break;
                        default:
                            Base.Trace(TraceType.Error, "Incorrect symbol.m_StringType: " + element.m_StringType.ToString());
                            nRetVal = Error.InvalidState;
                            break;
                    }

                    if (nRetVal != Error.Ok)
                    {
                        return nRetVal;
                    }
                }
            }

            return nRetVal;
        }
       
       
        /// <summary>
        /// These are the kinds of symbol that ParseExpressionString yields; their order gives them
        /// the numbers 0, 1 and 2.
        /// </summary>
        public enum StringType
        {
            Dictionary,
            Literal,
            Reference
        }
        /// <summary>
        /// Holds one parsed symbol: its text without the surrounding brackets or quotes, and its
        /// kind.
        /// </summary>
        public class StringSymbol
        {
            public string m_strSymbol;
            public StringType m_StringType;
            public StringSymbol(string strSymbol, StringType type)
            {
                m_strSymbol = strSymbol;
                m_StringType = type;
            }
        }

        /// <summary>
        /// Segment an expression into elements
        /// </summary>
        /// <param name="strExpression"></param>
        /// <param name="listElements"></param>
        private Error ParseExpressionString(string strExpression, out List<StringSymbol> listElements)
        {
            // Walks the trimmed text from the front. A leading [ starts a dictionary name that
            // runs up to ], and a leading quote starts a literal that runs up to the next
            // unescaped quote. A + is dropped, and anything else is a reference read up to the
            // next + and then trimmed. For example, "ab" + [unit] + var gives Literal ab,
            // Dictionary unit and Reference var. Plus signs between bracketed or quoted symbols
            // are optional, because the next symbol is recognised by its first character. No path
            // sets an error.
            Error nRetVal = Error.Ok;

            StringBuilder strBuilder = new StringBuilder();
            listElements = new List<StringSymbol>();
            strExpression = strExpression.Trim();
            while (strExpression.Length > 0)
            {
                strExpression = strExpression.Trim();
                strBuilder.Length = 0;
                
                if (IsDictionaryString(strExpression[0]))
                {
                    int index = 1;
                    while (index < strExpression.Length && strExpression[index] != ']')
                    {
                        strBuilder.Append(strExpression[index]);
                        index++;
                    }
                    StringSymbol symbol = new StringSymbol(strBuilder.ToString(), StringType.Dictionary);
                    listElements.Add(symbol);

                    // A name with no closing ] runs to the end of the text and ends the parse;
                    // otherwise parsing resumes after the ].
                    if (strExpression.Length <= index)
                        break;
                    strExpression = strExpression.Substring(index + 1);
                }
                else if (IsStringLiteral(strExpression[0]))
                {
                    int index = 1;
                    // A quote right after a backslash does not end the literal, and both
                    // characters stay in the symbol, so the quoted text a\"b yields the symbol
                    // a\"b with the backslash kept.
                    while ((index < strExpression.Length && strExpression[index] != '"') || (index < strExpression.Length && (strExpression[index] == '"' && strExpression[index - 1] == '\\')))
                    {
                        strBuilder.Append(strExpression[index]);
                        index++;
                    }
                    StringSymbol symbol = new StringSymbol(strBuilder.ToString(), StringType.Literal);
                    listElements.Add(symbol);

                    if (strExpression.Length <= index)
                        break;
                    strExpression = strExpression.Substring(index + 1);
                }
                else if (strExpression[0] == '+')
                {
                    strExpression = strExpression.Substring(1);
                }
                else
                {
                    // Reference text runs to the next + or to the end, and Substring(index + 1)
                    // also consumes that +; spaces around the name are trimmed.
                    int index = 0;
                    while (index < strExpression.Length && strExpression[index] != '+')
                    {
                        strBuilder.Append(strExpression[index]);
                        index++;
                    }
                    StringSymbol symbol = new StringSymbol(strBuilder.ToString().Trim(), StringType.Reference);
                    listElements.Add(symbol);

                    if (strExpression.Length <= index)
                        break;
                    strExpression = strExpression.Substring(index + 1);
                }
            }

            return nRetVal;
        }

        /// <summary>
        /// True only for [, which opens a dictionary name.
        /// </summary>
        private bool IsDictionaryString(char startChar)
        {
            bool bRetVal = false;
            if (startChar == '[')
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        private bool IsStringLiteral(char startChar)
        {
            bool bRetVal = false;
            if (startChar == '"')
            {
                bRetVal = true;
            }
            return bRetVal;
        }
    }
}
