/*
 * Collects the symbol IDs of the variables that a dotted reference text depends on. CreateTokens
 * splits the text at each '.' and turns every usable segment into a Token holding its name, any
 * text inside a trailing [..] or (..), and its symbol data. It looks up the first segment by item
 * name and later ones by member name, and a failed lookup returns that error at once.
 * GetCriticalParameters then walks the tokens, adds IDs according to each item type and recurses
 * into index texts, reading items and symbols through the Base.m_Tokenizer managers. IDs are
 * appended as found, without removing duplicates.
 */
using System;
using System.Collections.Generic;

namespace Tokenizer
{
    class ResolveReference
    {
        /// <summary>
        /// A selector token has null symbol data and no index text; for other tokens
        /// m_strIdxExpression is null unless the segment ended in brackets or parentheses.
        /// </summary>
        private class Token
        {
            public string m_strName;
            public SymbolMgr.SymbolData m_symData;
            public bool m_IsSelector;
            public string m_strIdxExpression;

            public Token(string name, SymbolMgr.SymbolData symData, string strIndexExpr, bool isSelector)
            {
                this.m_strName = name;
                this.m_symData = symData;
                this.m_IsSelector = isSelector;
                this.m_strIdxExpression = strIndexExpr;
            }
        }

        /// <summary>
        /// Gets the critical parameters that were used as references in the given expression.
        /// </summary>
        public Error GetCriticalParameters(string exprStr, out List<uint> listCriticalParamID)
        {
            Error eError = Error.Ok;
            listCriticalParamID = new List<uint>();

            List<Token> listRefTokens;
            // If tokenizing fails, that error is returned with an empty list.
            if ((eError = CreateTokens(exprStr, out listRefTokens)) == Error.Ok)
            {
                // The eError test stops the walk at the first failed recursive call; IDs gathered
                // before it stay in the list.
                for (int i = 0; i < listRefTokens.Count && eError == Error.Ok; i++)
                {
                     Token aToken = listRefTokens[i];
                     // Selectors carry no symbol data and add nothing.
                     if (aToken.m_IsSelector)
                         continue;
                     // A variable adds its own ID; a collection adds nothing here, since its
                     // members are handled when their own tokens come up.
                     if (aToken.m_symData.Type == ItemObject.ItemType.Variable)
                    {
                        listCriticalParamID.Add(aToken.m_symData.ID);
                    }
                     else if (aToken.m_symData.Type != ItemObject.ItemType.Collection)
                    {
                        if (aToken.m_symData.Type == ItemObject.ItemType.Array)
                        {
                            // For an array, the item's TypeReference is looked up and its ID is
                            // added only when that symbol is a variable. For "tbl[n]" the token
                            // name is "tbl", and the recursive call on "n" adds n's ID if n is a
                            // variable.
                            ItemObject aItem = Base.m_Tokenizer.ItemMgr.GetItemBySymbolID(aToken.m_symData.ID);
                            ARRAY anArray = aItem as ARRAY;

                            SymbolMgr.SymbolData symData;
                            Base.m_Tokenizer.SymbolMgr.GetDataByItemName(anArray.TypeReference, out symData);
                            if (symData.Type == ItemObject.ItemType.Variable)
                            {
                                listCriticalParamID.Add(symData.ID);
                            }

                            List<uint> critParamsIdIndex;
                            // A failure in the recursive call is stored in eError, and the loop
                            // stops there. An array named without an index has no index to resolve.
                            if (aToken.m_strIdxExpression != null && (eError = GetCriticalParameters(aToken.m_strIdxExpression, out critParamsIdIndex)) == Error.Ok)
                            {
                                foreach (uint symID in critParamsIdIndex)
                                {
                                    listCriticalParamID.Add(symID);
                                }
                            }
                        }
                        else if (aToken.m_symData.Type == ItemObject.ItemType.Item_Array)
                        {
                            // When SubType is 1, the ID of every element reference found in the
                            // symbol table is added, whatever its item type; elements not found
                            // are skipped.
                            if (aToken.m_symData.SubType == 1)
                            {
                                ItemObject aItem = Base.m_Tokenizer.ItemMgr.GetItemBySymbolID(aToken.m_symData.ID);
                                ITEM_ARRAY iarray = aItem as ITEM_ARRAY;

                                List<ITEM_ARRAY.ELEMENT> allElements = iarray.Elements;
                                foreach (ITEM_ARRAY.ELEMENT element in allElements)
                                {
                                    SymbolMgr.SymbolData symData;
                                    if (Base.m_Tokenizer.SymbolMgr.GetDataByItemName(element.Reference, out symData) == Error.Ok)
                                    {
                                        listCriticalParamID.Add(symData.ID);
                                    }
                                }
                            }

                            List<uint> critParamsIdIndex;
                            // The index text of an item array is resolved the same way as an array
                            // index.
                            if (aToken.m_strIdxExpression != null && (eError = GetCriticalParameters(aToken.m_strIdxExpression, out critParamsIdIndex)) == Error.Ok)
                            {
                                foreach (uint symID in critParamsIdIndex)
                                {
                                    listCriticalParamID.Add(symID);
                                }
                            }
                        }
                        else if (aToken.m_symData.Type == ItemObject.ItemType.Member)
                        {
                            // The previous kept token is used, not the previous text segment,
                            // since CreateTokens skips segments it cannot classify; only a member
                            // directly after a collection token can add an ID.
                            Token prevToken = listRefTokens[i - 1];
                            // if the top level is collection - find the member reference and add it if it is parameter
                            if (!prevToken.m_IsSelector && prevToken.m_symData.Type != ItemObject.ItemType.Member)
                            {
                                ItemObject aItem = Base.m_Tokenizer.ItemMgr.GetItemBySymbolID(prevToken.m_symData.ID);
                                if (prevToken.m_symData.Type == ItemObject.ItemType.Collection)
                                {
                                    COLLECTION coll = aItem as COLLECTION;
                                    // The member is found in the collection by the token name, its
                                    // Reference names the item, and that item's SymbolID is added
                                    // only if it is a variable.
                                    MEMBER member = coll.Members.Get(aToken.m_strName);
                                    string strItem = member.Reference;
                                    ItemObject memItem = Base.m_Tokenizer.ItemMgr.GetItemByName(strItem);
                                    if (memItem.Type == ItemObject.ItemType.Variable)
                                    {
                                        listCriticalParamID.Add((uint)memItem.SymbolID);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return eError;
        }

        /// <summary>
        /// Builds tokens in text order. The list can be shorter than the number of segments, and on
        /// a lookup error it holds only the tokens built so far.
        /// </summary>
        private Error CreateTokens(string strRefText, out List<Token> listRefTokens)
        {
            listRefTokens = new List<Token>();
            Error eError = Error.Ok;

            /// Split the text seperated by .
            string[] strtokens = strRefText.Split(new char[] { '.' });
            for (int i = 0; i < strtokens.Length; i++)
            {
                string strTxt = strtokens[i];
                // Selector segments are kept as tokens without any symbol lookup.
                if (Utility.IsSelector(strTxt))
                {
                    Token aToken = new Token(strTxt, null, null, true);
                    listRefTokens.Add(aToken);
                }
                else
                {
                    Token aToken = new Token(strTxt, null, null, false);

                    // The checks are tried in order: [index], then (index), then a plain name.
                    // Empty segments and segments that start with a digit match none of them and
                    // are skipped without error.
                    bool bRet = strTxt.Length > 0 && (CheckForArray(strTxt, ref aToken) || CheckForEnum(strTxt, ref aToken) || CheckForItemReference(strTxt, ref aToken));
                    if (bRet)
                    {
                        // The position in the split text, not in the token list, decides the
                        // lookup: segment 0 is an item name and every later segment is a member
                        // name.
                        if (i == 0)
                        {
                            if ((eError = Base.m_Tokenizer.SymbolMgr.GetDataByItemName(aToken.m_strName, out aToken.m_symData)) != Error.Ok)
                                return eError;
                        }
                        else
                        {
                            if ((eError = Base.m_Tokenizer.SymbolMgr.GetDataByMemberName(aToken.m_strName, out aToken.m_symData)) != Error.Ok)
                                return eError;
                        }
                        listRefTokens.Add(aToken);
                    }
                }
            }
            return eError;
	    }

        private bool CheckForArray(string itemStr, ref Token token)
        {
            bool bRet = false;
            // The name runs up to the first '[', so with nested brackets the inner ones belong to
            // the index.
            if (itemStr[itemStr.Length - 1] == ']' && itemStr.Contains("["))
            {
                int bracStart = itemStr.IndexOf('[');
                int bracEnd = itemStr.LastIndexOf(']');

                // Example "tbl[3]": '[' is at 3 and ']' at 5, so the name is "tbl" and the index
                // text is "3"; the name runs up to the first '[' and the index to the last ']'.
                token.m_strName = itemStr.Substring(0, bracStart);
                token.m_strIdxExpression = itemStr.Substring(bracStart + 1, (bracEnd - bracStart - 1));
                token.m_IsSelector = false;
                bRet = true;
            }
            return bRet;
        }

        private bool CheckForEnum(string itemStr, ref Token token)
        {
            bool bRet = false;
            // The same split as CheckForArray but with parentheses; the text inside goes into the
            // same index field, so GetCriticalParameters resolves it like an array index. For
            // example, "e(k)" gives the name "e" and the index text "k".
            if (itemStr[itemStr.Length - 1] == ')' && itemStr.Contains("("))
            {
                int bracStart = itemStr.IndexOf('(');
                int bracEnd = itemStr.LastIndexOf(')');

                token.m_strName = itemStr.Substring(0, bracStart);
                token.m_strIdxExpression = itemStr.Substring(bracStart + 1, (bracEnd - bracStart - 1));     
                token.m_IsSelector = false;
                bRet = true;

            }
            return bRet;
        }

        private bool CheckForItemReference(string itemStr, ref Token token)
        {
            bool bRet = false;
            // Any segment not starting with a numeric character is accepted as a plain name;
            // Char.IsNumber also covers non-ASCII numeric characters, so segments starting with
            // those are rejected too.
            if (!Char.IsNumber(itemStr[0]))
            {
                token.m_strName = itemStr;
                token.m_IsSelector = false;
                bRet = true;
            }
            return bRet;
        }   
    }
}
