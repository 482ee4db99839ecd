/*
 * Turns XML item descriptions into tagged byte streams. Each Encode method reads one XmlNode,
 * builds a body in a ByteBuilder, applies tags with AttachTag and returns the bytes. Specifier
 * methods look up a child's name in TagEnums.Specifier. IF and SELECT go to EncodeIFAttribute or
 * EncodeSELECTAttribute with the method itself as the AttributeEncoder, and NotFound is treated as
 * the direct form. Reference text is split on '.', resolved in Tokenizer.SymbolMgr and re-encoded
 * part by part through temporary <reference> elements, so the reference methods recurse until a
 * bare or indexed name remains. Exceptions are traced and become Error.Fail.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Tokenizer
{
    /// <summary>
    /// The public specifier methods share the (XmlNode, ref byte[], ref int) shape, which lets each
    /// one pass itself as the AttributeEncoder for its own IF and SELECT forms. Many private
    /// helpers return a ByteBuilder through out instead, and the public caller attaches the outer
    /// tag and converts the builder into the byte array and length it hands back.
    /// </summary>
    public class Utility : UtilityBase
    {

        #region Member Functions is Reference specific
        /// <summary>
        /// ReferenceToken class use for identifying the reference (like WAVEFORM[8].SCALING.MIN_VALUE) name and symbol data
        /// of it.
        /// </summary>
        private class ReferenceToken
        {
            /// <summary>
            /// The bare item or member name, with any "[...]" removed, or the selector keyword
            /// itself.
            /// </summary>
            public string m_strItemName;
            /// <summary>
            /// Null for selector tokens. Otherwise the result of the symbol table lookup.
            /// </summary>
            public SymbolMgr.SymbolData m_symData;
            /// <summary>
            /// Set by CreateTokens when IsSelector accepts the segment. The encoders test this flag
            /// only on the last token of a reference, so a selector keyword in the middle of a path
            /// has no effect here.
            /// </summary>
            public bool m_IsSelector;
            /// <summary>
            /// CreateTokens fills every field directly after construction, including an explicit
            /// null m_symData for selector tokens, so nothing relies on default field values.
            /// </summary>
            public ReferenceToken() { }
        }

        /// <summary>
        /// This method encodes a reference as two tokens in expression language.  
        /// Informally, we are encoding a reference as an expression. The first token is
        /// a) a literal that identifies the reference item id. The second token is an opcode.
        /// 
        /// If the reference is an integer, the opcode is {VarValueInt}. If the reference is a
        /// floating point value, the opcode is {VarValueFloat}. If the reference is an arbitrary value
        /// like an enumerated variable value, the opcode is {VarValueRef}. If the reference is an ascii 
        /// string value, the opcode is {VarValueString}.
        /// 
        /// For refernces to a member that is a fixed oject like VARIABLE.EDIT_FORMAT or GRID.HEIGHT, the
        /// opcode is {VarValueRef}.
        /// 
        /// However, in some cases, the reference is an element of a structure. For example, the
        /// field display format ":7:2" we have to go into a DATE_TIME structure (dt0) and pick a particular 
        /// member, such as the YEAR within that structure. In that case, we have to encode the member ID
        /// in the bytestream. Three tokens are then emitted: a literal, (the member id), a a literal (the dt
        /// item id) and a token for indirect reference {memberVarvalueInt} or {memberVarvalueRef}.
        /// 
        /// </summary>
        /// <param name="node"></param>
        /// <param name="byteBuilder"></param>
        /// <returns></returns>
        private Error EncodeReferenceNodeAsExpression(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            // Only the value of the first attribute is used, whatever that attribute is called.
            // Reading it happens outside any try block here, so a missing attribute raises an
            // exception in the caller, EncodeExpression, whose catch turns it into Error.Fail.
            rc = EncodeReferenceAsExpression(node.Attributes[0].Value, out byteBuilder);
            return rc;
        }

        /// <summary>
        /// Turns dotted reference text into expression bytes. When the last segment is a selector,
        /// the output is, in order: the optional bound index, the selector tag, CLOSE_SELECTOR_t,
        /// and then the encoded reference without its last segment. Otherwise the plain reference
        /// is encoded and tagged VarValueRef.
        /// </summary>
        private Error EncodeReferenceAsExpression(string refText, out ByteBuilder byteBuilder)
        {

            Error rc = Error.Ok;
            // The builder is created before any work, so the caller receives a non-null builder
            // even when the method fails part way. On failure it can still hold partial bytes, so
            // callers must check rc before using it.
            byteBuilder = new ByteBuilder();

            // encode refText string as: literal [, literal] literal-data-item-id & type of reference
            //  as returned from symbol table. If we return VariableValueRef, then we are referencing

            // some resolved structure. In this case we add an additional token opcode that identifies
            // that it is an additional member that we are resolving within a larger resolved expression.

            byte[] rgEncodedBytes = null;
            // CAPACITY is only a starting value. GetSelectorTagForLastToken overwrites it for
            // every selector it recognizes.
            TagEnums.Selector iTagValue = TagEnums.Selector.CAPACITY;
            // EncodeInteger sets this to the number of valid bytes in rgEncodedBytes, and only
            // that many bytes are appended to the output.
            int encodedLength = 0;
            // Stays 0 unless GetSelectorTagForLastToken sees a MIN_VALUE or MAX_VALUE segment.
            // Only those two selectors write this index into the stream, ahead of the selector
            // tag.
            uint uiWhichIndex = 0;

            try
            {
                // CreateTokens resolves every non-selector segment before any byte is written. An
                // unknown item or member name therefore stops the method with the lookup error and
                // an empty builder.
                List<ReferenceToken> listRefTokens = null;

                // Create Token List.
                if (Error.Ok == (rc = CreateTokens(refText, out listRefTokens)))
                {

                    // Only the final segment can act as a selector. A selector in the middle, as
                    // in "A.LABEL.B", goes down the plain reference path.
                    if ((listRefTokens.Count > 0) && (listRefTokens[listRefTokens.Count - 1].m_IsSelector))
                    {
                        // For "WAVEFORM[8].SCALING.MIN_VALUE" this token is "MIN_VALUE". It has no
                        // index suffix, so GetSelectorTagForLastToken yields MIN_VALUE_n with
                        // index 1, and the 1 is encoded first.
                        ReferenceToken tok = listRefTokens[listRefTokens.Count - 1];
                        // Read the bound index from the token, for example "MIN_VALUE2", before it
                        // is stripped from refText below.
                        GetSelectorTagForLastToken(tok.m_strItemName, ref iTagValue, ref uiWhichIndex); // Selector Code After Which min/max is WhichIndex
                        // if Encode Tag Selector is MIN_VALUE or Max_Value Add the Index Value After That.
                        if ((TagEnums.Selector.MAX_VALUE_n == iTagValue) || (TagEnums.Selector.MIN_VALUE_n == iTagValue))
                            if (Error.Ok == (rc = EncodeInteger(uiWhichIndex, ref rgEncodedBytes, ref encodedLength)))
                                byteBuilder.Append(rgEncodedBytes, encodedLength);
                        // Append Selector.
                        if (Error.Ok == (rc = AttachTag((int)iTagValue, TagEnums.TagType.Implicit, ref byteBuilder)))
                            // If Selector Append Close_Selector_t After That.
                            rc = AttachTag((int)TagEnums.Expression.SelectorExpr, TagEnums.TagType.Implicit, ref byteBuilder);

                        // Remove The Selector Token From RefText, Create ReferenceNode and Encode it and then 
                        // append here. 
                        // Here The Index is finished, and selector will be processed, So we have to Encode 
                        // rest of tokens. There is recursion.

                        refText = refText.Remove(refText.LastIndexOf('.'));
                        // Cutting at the last '.' removes the selector. For example
                        // "WAVEFORM[8].SCALING.MIN_VALUE" becomes "WAVEFORM[8].SCALING", which is
                        // encoded again through a temporary reference node.
                        ByteBuilder refNodeBuilder = new ByteBuilder();
                        // Continuing the trace: "WAVEFORM[8].SCALING" contains '.', so
                        // EncodeReference sends it to EncodeIndirectReference. There SCALING is
                        // again a trailing selector, and "WAVEFORM[8]" is encoded next. Because it
                        // ends in ']', it goes to EncodeReferencesWithIndex. Each selector level
                        // adds its own selector and SelectorExpr tags, and no VarValueRef tag is
                        // added on this selector path.
                        if (Error.Ok == (rc = CreateReferenceNodeAndEncode(refText, out refNodeBuilder, false)))
                            byteBuilder.Append(refNodeBuilder);

                    }
                    else if (Error.Ok == (rc = CreateReferenceNodeAndEncode(refText, out byteBuilder, false)))
                        rc = AttachTag((int)TagEnums.Expression.VarValueRef, TagEnums.TagType.Implicit, ref byteBuilder);
                }
            }
            catch (SystemException ex)
            {
                // Exceptions raised here, for example by the Substring or Convert calls inside
                // GetSelectorTagForLastToken, become Error.Fail. Bytes already appended stay in
                // byteBuilder.
                Trace(TraceType.Debug, "Failed to encode reference type expressions. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Splits reference text on '.' into tokens. The first segment is looked up as an item name
        /// and every later segment as a member name. Selector segments get no symbol data. A failed
        /// lookup returns at once, leaving the list with only the tokens built before it.
        /// </summary>
        private Error CreateTokens(string strRefText, out List<ReferenceToken> listRefTokens)
        {
            // The list is created first so the out parameter is set even when a lookup fails part
            // way through the segments.
            listRefTokens = new List<ReferenceToken>();
            Error rc = Error.Ok;
            // Split does not look at brackets, so index text that contains '.' is split as well.
            // Each resulting piece is then treated as a segment of its own.
            string[] tokens = strRefText.Split('.');
            // Split always returns at least one element, even for empty text, so this loop body
            // runs at least once.
            for (int i = 0; i < tokens.Length; i++)
            {
                // An empty segment, as produced by a trailing or doubled '.', is not a selector,
                // and reading its last character below throws IndexOutOfRangeException. The
                // calling encoders catch it and return Error.Fail.
                string strItemName = tokens[i];
                if (IsSelector(strItemName))
                {
                    // A selector token keeps only its text. GetSelectorTagForLastToken turns that
                    // text into a tag later, and only when the token is last.
                    ReferenceToken tkn = new ReferenceToken();
                    tkn.m_strItemName = strItemName;
                    tkn.m_symData = null;
                    tkn.m_IsSelector = true;
                    listRefTokens.Add(tkn);
                }
                else
                {
                    ReferenceToken tkn = new ReferenceToken();
                    string strItem = strItemName;
                    tkn.m_IsSelector = false;
                    // Removes a trailing "[index]" so the lookup uses the bare name, for example
                    // "WAVEFORM[8]" becomes "WAVEFORM". The index text itself is not kept in the
                    // token.
                    if ((strItemName[strItemName.Length - 1] == ']') && (strItemName.Contains("[")))
                    {
                        // LastIndexOf takes the final '[', so "A[1][2]" is looked up as "A[1]" and
                        // only the last bracket pair is removed.
                        int iCharAtIndex = strItemName.LastIndexOf('[');
                        strItem = strItemName.Substring(0, iCharAtIndex);
                    }
                    tkn.m_strItemName = strItem;
                    if (0 == i)
                    {
                        // Position decides the namespace: segment 0 is an item, and all other
                        // segments are members of the preceding part.
                        if (Error.Ok != (rc = Tokenizer.SymbolMgr.GetDataByItemName(strItem, out tkn.m_symData)))
                            return rc;
                    }
                    else if (Error.Ok != (rc = Tokenizer.SymbolMgr.GetDataByMemberName(strItem, out tkn.m_symData)))
                        return rc;
                    // Only resolved tokens are added, in segment order. When every lookup
                    // succeeds, list position i matches segment i of the text.
                    listRefTokens.Add(tkn);
                }
            }
            return rc;
        }

        /// <summary>
        /// Matches a dotted segment against the selector keywords. Segments longer than nine
        /// characters are tested again on their first nine characters, so an indexed bound such as
        /// "MAX_VALUE2" or "MIN_VALUE10" also counts as a selector. Only the nine-character
        /// keywords MIN_VALUE and MAX_VALUE can match that way.
        /// </summary>
        public static Boolean IsSelector(string str)
        {
            // Matching is exact and case-sensitive, so "label" or "Label" is not a selector. Such
            // a segment is looked up as a member name instead.
            if ((str == "CAPACITY") ||
                (str == "CONSTANT_UNIT") ||
                (str == "COUNT") ||
                (str == "DEFAULT_VALUE") ||
                (str == "FIRST") ||
                (str == "HELP") ||
                (str == "INITIAL_VALUE") ||
                (str == "LABEL") ||
                (str == "LAST") ||
                (str == "MAX_VALUE") ||
                (str == "MIN_VALUE") ||
                (str == "SCALING") ||
                (str == "SCALING_FACTOR") ||
                (str == "VARIABLE_STATUS") ||
                (str == "VIEW_MAX") ||
                (str == "VIEW_MIN") ||
                (str == "X_AXIS") ||
                (str == "Y_AXIS"))
                return true;
            // Recursion ends after at most one step, because the nine-character prefix fails this
            // length test.
            if (str.Length > 9)
            {
                // Any suffix passes this test, for example "MIN_VALUEX". Whether the suffix is a
                // number is only decided later, when GetSelectorTagForLastToken converts it. Exact
                // keywords longer than nine characters, such as "SCALING_FACTOR", have already
                // matched above.
                return IsSelector(str.Substring(0, 9));
            }
            return false;
        }

        /// <summary>
        /// Maps the trailing selector segment to its tag. For MIN_VALUE and MAX_VALUE it also
        /// yields the bound index, for example "MAX_VALUE3" gives MAX_VALUE_n with index 3, and a
        /// bare "MAX_VALUE" gives index 1. Other selectors leave uiWhichIndex untouched.
        /// </summary>
        private void GetSelectorTagForLastToken(string token, ref TagEnums.Selector iTagValue, ref uint uiWhichIndex)
        {
            // This is the length of the enum name "Min_Value", which is 9, the same length as
            // "MIN_VALUE" and "MAX_VALUE". The suffix after it is read as the bound index.
            int minMaxLength = VARIABLE.VariableAttrib.Min_Value.ToString().Length;

            // Exact names are tried first. MIN_VALUE and MAX_VALUE have no exact case here, so the
            // bare keyword and every indexed form of them reach the default branch.
            switch (token)
            {
                // Each of these cases maps the keyword to the Selector member of the same name and
                // leaves uiWhichIndex untouched, so the caller's starting value of 0 stays.
                case "CAPACITY":
                    iTagValue = TagEnums.Selector.CAPACITY;
                    return;
                case "CONSTANT_UNIT":
                    iTagValue = TagEnums.Selector.CONSTANT_UNIT;
                    return;
                case "COUNT":
                    iTagValue = TagEnums.Selector.COUNT;
                    return;
                case "DEFAULT_VALUE":
                    iTagValue = TagEnums.Selector.DEFAULT_VALUE;
                    return;
                case "FIRST":
                    iTagValue = TagEnums.Selector.FIRST;
                    return;
                case "HELP":
                    iTagValue = TagEnums.Selector.HELP;
                    return;
                case "INITIAL_VALUE":
                    iTagValue = TagEnums.Selector.INITIAL_VALUE;
                    return;
                case "LABEL":
                    iTagValue = TagEnums.Selector.LABEL;
                    return;
                case "LAST":
                    iTagValue = TagEnums.Selector.LAST;
                    return;
                case "SCALING":
                    iTagValue = TagEnums.Selector.SCALING;
                    return;
                case "SCALING_FACTOR":
                    iTagValue = TagEnums.Selector.SCALING_FACTOR;
                    return;
                case "VARIABLE_STATUS":
                    iTagValue = TagEnums.Selector.VARIABLE_STATUS;
                    return;
                case "VIEW_MIN":
                    iTagValue = TagEnums.Selector.VIEW_MIN;
                    return;
                case "VIEW_MAX":
                    iTagValue = TagEnums.Selector.VIEW_MAX;
                    return;
                case "X_AXIS":
                    iTagValue = TagEnums.Selector.X_AXIS;
                    return;
                case "Y_AXIS":
                    iTagValue = TagEnums.Selector.Y_AXIS;
                    return;
                default:
                    // A token that reaches here must be at least nine characters long, or
                    // Substring throws. The calling methods catch that exception and return
                    // Error.Fail. An unrecognized nine-character prefix leaves iTagValue at the
                    // value the caller passed in.
                    switch (token.Substring(0, minMaxLength))
                    {
                        case "MIN_VALUE":
                            iTagValue = TagEnums.Selector.MIN_VALUE_n;
                            break;
                        case "MAX_VALUE":
                            iTagValue = TagEnums.Selector.MAX_VALUE_n;
                            break;
                    }
                    // The suffix is parsed as plain decimal, so "MIN_VALUE07" gives 7 and
                    // "MAX_VALUE0x2" throws FormatException. A suffix above UInt32.MaxValue throws
                    // OverflowException. Neither exception is caught in this method. The index is
                    // set even when the prefix was not MIN_VALUE or MAX_VALUE, but callers write
                    // it only for those two tags.
                    if (token.Length > minMaxLength)
                        uiWhichIndex = Convert.ToUInt32(token.Substring(minMaxLength));
                    else
                        uiWhichIndex = 1;
                    break;
            }
        }


        /// <summary>
        /// Encodes a reference whose XML node has children. Each child is encoded as a reference
        /// and the results are concatenated. The Block tag is applied to that run, then the encoded
        /// "ref" attribute is appended and VarValueRef is attached last.
        /// </summary>
        private Error EncodeReferenceWithChildren(XmlNode node, ref ByteBuilder byteBuilder)
        {

            Error rc = Error.Ok;
            // The builder passed by the caller is replaced, not appended to, so anything it held
            // before the call is dropped.
            byteBuilder = new ByteBuilder();

            try
            {
                // Only a <reference> element is accepted. Its first attribute supplies the
                // reference text.
                if (node.Name != "reference")
                    return Error.InvalidXML;

                // Read before the children are encoded, but used only at the end, after the Block
                // tag, to encode the reference itself.
                string refText = node.Attributes[0].Value;

                ByteBuilder refNodeBuilder;
                // Each child must have a name EncodeReference accepts: reference, SEPARATOR,
                // COLUMNBREAK, ROWBREAK, integer, float or string. Any other name returns
                // InvalidXML and ends the loop.
                foreach (XmlNode child in node.ChildNodes)
                {
                    // EncodeReference creates a new builder on every call, so each child's bytes
                    // are appended exactly once and never mixed with a previous child's.
                    rc = EncodeReference(child, out refNodeBuilder);
                    if (Error.Ok != rc)
                        break;
                    byteBuilder.Append(refNodeBuilder);
                }

                // At this point the builder holds only the children's bytes, so the Block tag is
                // applied to them alone. The reference and its VarValueRef tag are added after it.
                if (Error.Ok == rc)
                    rc = AttachTag((int)TagEnums.Expression.Block, TagEnums.TagType.Explicit, ref byteBuilder);

                // CreateReferenceNodeAndEncode builds a temporary node without children, so
                // encoding the text does not come back into this method.
                if (Error.Ok == rc && Error.Ok == (rc = CreateReferenceNodeAndEncode(refText, out refNodeBuilder, false)))
                    byteBuilder.Append(refNodeBuilder);

                if (Error.Ok == rc)
                    rc = AttachTag((int)TagEnums.Expression.VarValueRef, TagEnums.TagType.Implicit, ref byteBuilder);
            }
            catch (Exception ex)
            {
                // Any exception becomes Error.Fail after a debug trace. The partly filled builder
                // is still visible to the caller through the ref parameter.
                Trace(TraceType.Debug, "Failed to encode reference with children. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Encodes reference text that ends in "[...]". Arrays and lists treat the bracket content
        /// as a full expression. Record-like and variable-style items require an integer literal
        /// there. After the index come the item itself, then its parent path when there is one,
        /// then the indirect-reference opcode for the item's type.
        /// </summary>
        private Error EncodeReferencesWithIndex(string refText, ref ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            // The caller's builder is replaced, so the output never mixes with bytes the caller
            // held before.
            byteBuilder = new ByteBuilder();

            try
            {
                // The last token is the indexed segment, and any earlier tokens form the parent
                // path.
                string[] tokens = refText.Split('.');
                ByteBuilder partBuilder;

                SymbolMgr.SymbolData symData;

                /* Initialize to disable compiler warning. */
                int opCode = -1;
                // Records whether itemName was looked up in the member table, so the later
                // re-encoding of the name uses the same namespace.
                bool bIsMember = false;

                // The last '[' is used so that brackets nested inside the index belong to the
                // index. For "A.B[X[1]]", itemName is "B" and indexVal is "X[1]".
                int bracketIndex = tokens[tokens.Length - 1].LastIndexOf('[');
                // If the last segment has no '[', bracketIndex is -1 and Substring throws, which
                // the catch turns into Error.Fail. This happens for "A[B.C]", whose last segment
                // after Split is "C]".
                string itemName = tokens[tokens.Length - 1].Substring(0, bracketIndex);
                // The length subtracts the '[' and the closing ']'. For "B[12]", the bracket sits
                // at position 1, the length is 5 - 1 - 2 = 2, and indexVal is "12".
                string indexVal = tokens[tokens.Length - 1].Substring(bracketIndex + 1, tokens[tokens.Length - 1].Length - bracketIndex - 2);

                // Unknown is only a placeholder. A failed lookup leaves rc non-Ok, and the switch
                // below is then skipped.
                ItemObject.ItemType itemType = ItemObject.ItemType.Unknown;

                // With a dotted prefix the indexed part is a member, so its kind comes from
                // SubType. A top-level item uses Type instead.
                if (tokens.Length > 1)
                {
                    // SubType is stored as a number and cast to ItemType to learn what kind of
                    // object the member holds. That kind decides how the index is read.
                    rc = Tokenizer.SymbolMgr.GetDataByMemberName(itemName, out symData);
                    if (rc == Error.Ok)
                        itemType = (ItemObject.ItemType)symData.SubType;
                    bIsMember = true;
                }
                else
                {
                    // A single-segment reference such as "ARR[3]" resolves ARR as a top-level item
                    // and uses its Type directly.
                    rc = Tokenizer.SymbolMgr.GetDataByItemName(itemName, out symData);
                    if (rc == Error.Ok)
                        itemType = symData.Type;
                }

                if (Error.Ok == rc)
                {
                    // The item kind decides how the text between the brackets is read: as a full
                    // expression for arrays and lists, or as a literal integer for the other
                    // listed kinds.
                    switch (itemType)
                    {
                        case ItemObject.ItemType.Item_Array:
                        case ItemObject.ItemType.Array:
                        case ItemObject.ItemType.List:
                            // The index text is wrapped as an <expression> element so the general
                            // expression encoder can parse it. Text that is not well-formed XML
                            // makes LoadXml throw.
                            string xmlString = "<expression>" + indexVal + "</expression>";
                            XmlDocument indexDoc = new XmlDocument();
                            indexDoc.LoadXml(xmlString);
                            // Without an XML declaration, the document's first child is the
                            // <expression> element. EncodeExpression sends it to the RPN path,
                            // because its name matches no literal case.
                            XmlNode indexNode = indexDoc.ChildNodes[0];
                            // For "ARR[I+1]", indexVal is "I+1". The encoded expression, with its
                            // own Expression tag, comes first in the output, ahead of the item.
                            if (Error.Ok == (rc = EncodeExpression(indexNode, out partBuilder)))
                                byteBuilder.Append(partBuilder);
                            break;
                        case ItemObject.ItemType.Variable:
                        case ItemObject.ItemType.Collection:
                        case ItemObject.ItemType.Record:
                        case ItemObject.ItemType.File:
                        case ItemObject.ItemType.Chart:
                        case ItemObject.ItemType.Graph:
                        case ItemObject.ItemType.Source:
                            ByteBuilder refNodeBuilder;
                            // These item kinds accept only a literal index in decimal, hex (0x),
                            // binary (0b) or octal (leading 0) form.
                            if (Error.Ok == (rc = Utility.EncodeIntegerText(indexVal, out refNodeBuilder)))
                                byteBuilder.Append(refNodeBuilder);
                            else
                            {
                                // On this path the item name and parent are not encoded. The
                                // method returns at once with InvalidData.
                                Trace(TraceType.Error, "Could not encode \"" + indexVal + "\" as an integer index");
                                return Error.InvalidData;
                            }
                            break;
                        // Any other item kind cannot be indexed here. rc becomes Fail, every later
                        // step is skipped, and no trace message is written.
                        default:
                            rc = Error.Fail;
                            break;
                    }

                    // bIsMember makes the name resolve in the member namespace, matching the
                    // lookup done above.
                    if (Error.Ok == rc && Error.Ok == (rc = CreateReferenceNodeAndEncode(itemName, out partBuilder, bIsMember)))
                        byteBuilder.Append(partBuilder);

                    // A single-segment reference has no parent path, so only the index, the item
                    // itself and the opcode are written.
                    if (tokens.Length > 1)
                    {
                        // The parent path is everything before the last '.', for example
                        // "REC.ARR[2]" gives "REC".
                        string refItem = refText.Substring(0, refText.LastIndexOf('.'));
                        // The parent is encoded as a top-level reference, so a dotted parent such
                        // as "A.REC" takes the EncodeIndirectReference route. The full order for
                        // "REC.ARR[2]" is: index 2, ARR as a member, REC as an item, then the
                        // indirect-reference opcode.
                        if (Error.Ok == rc && Error.Ok == (rc = CreateReferenceNodeAndEncode(refItem, out partBuilder, false)))
                            byteBuilder.Append(partBuilder);
                    }
                    
                    // The opcode comes from symData.Type, not from the SubType used when choosing
                    // the index form.
                    if (Error.Ok == rc && Error.Ok == (rc = this.GetIndirectReferenceTag(symData.Type, out opCode)))
                        rc = AttachTag(opCode, TagEnums.TagType.Implicit, ref byteBuilder); // "indirect reference"
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Substring and LoadXml end here as Error.Fail, with any partial
                // bytes left in the builder.
                Trace(TraceType.Debug, "Failed to encode reference with index." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Encodes a dotted reference without an index. A trailing selector is handled as in
        /// EncodeReferenceAsExpression. Otherwise the last segment is encoded as a member, followed
        /// by the encoded parent path.
        /// </summary>
        private Error EncodeIndirectReference(string strRefText, ref ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            // A temporary builder that each CreateReferenceNodeAndEncode call below replaces
            // through its out parameter.
            ByteBuilder byteRefNode = new ByteBuilder();
            // GetSelectorTagForLastToken overwrites this for every selector it recognizes, as in
            // EncodeReferenceAsExpression.
            TagEnums.Selector iTagValue = TagEnums.Selector.CAPACITY;
            int encodedLength = 0;
            uint uiWhichIndex = 0;
            byte[] rgEncodedBytes = null;

            try
            {
                // Every non-selector segment is resolved before any bytes are written, so a lookup
                // failure returns with nothing appended. On the non-selector path the tokens
                // supply only the selector flag and the bracket-free last name.
                List<ReferenceToken> listRefTokens = null;

                // Create Token List.
                if (Error.Ok == (rc = CreateTokens(strRefText, out listRefTokens)))
                {
                    // Bytes are appended to the caller's builder, which is not reset here.
                    // EncodeReference passes in a new builder, so the output starts empty on that
                    // path.
                    if((listRefTokens.Count > 0) && (listRefTokens[listRefTokens.Count-1].m_IsSelector))
                    {
                        ReferenceToken tok = listRefTokens[listRefTokens.Count - 1];
                        GetSelectorTagForLastToken(tok.m_strItemName, ref iTagValue, ref uiWhichIndex); // Selector Code After Which min/max is WhichIndex
                        // if Encode Tag Selector is MIN_VALUE or Max_Value Add the Index Value After That.
                        if ((TagEnums.Selector.MAX_VALUE_n == iTagValue) || (TagEnums.Selector.MIN_VALUE_n == iTagValue))
                            if (Error.Ok == (rc = EncodeInteger(uiWhichIndex, ref rgEncodedBytes, ref encodedLength)))
                                byteBuilder.Append(rgEncodedBytes, encodedLength);
                        // Append Selector.
                        if (Error.Ok == (rc = AttachTag((int)iTagValue, TagEnums.TagType.Implicit, ref byteBuilder)))
                        // If Selector Append Close_Selector_t After That.
                            rc = AttachTag((int)TagEnums.Expression.SelectorExpr, TagEnums.TagType.Implicit, ref byteBuilder);

                        // Remove The Selector Token From RefText, Create ReferenceNode and Encode it and then 
                        // append here. 
                        // Here The Index is finished, and selector will be processed, So we have to Encode 
                        // rest of tokens. There is recursion.

                        string refText = strRefText.Remove(strRefText.LastIndexOf('.'));
                        ByteBuilder refNodeBuilder = new ByteBuilder();
                        // Unlike the expression form, no VarValueRef tag follows. The output ends
                        // with the encoded object that the selector applies to.
                        if (Error.Ok == (rc = CreateReferenceNodeAndEncode(refText, out refNodeBuilder, false)))
                            byteBuilder.Append(refNodeBuilder);

                    }
                    else
                    {
                        // The member name comes from the token, so any "[...]" on the last segment
                        // has already been removed.
                        string memberName = listRefTokens[listRefTokens.Count - 1].m_strItemName;
                        // Passing true makes EncodeReference look this bare name up in the member
                        // table. When the entry's Type is Member, it receives the
                        // indirect-reference opcode of its SubType.
                        if (Error.Ok == (rc = CreateReferenceNodeAndEncode(memberName, out byteRefNode, true)))
                            byteBuilder.Append(byteRefNode);

                        if (Error.Ok == rc)
                        {
                            // For example "FILTER_TIME_CONST.VALUE" encodes member "VALUE" and
                            // then item "FILTER_TIME_CONST".
                            string refText = strRefText.Remove(strRefText.LastIndexOf('.'));
                            // The parent path is encoded again as a whole reference, so deeper
                            // paths recurse. "A.B.C" writes member C, and then "A.B" is split into
                            // member B and item A, so the members come first in the order C, B, A.
                            if (Error.Ok == (rc = CreateReferenceNodeAndEncode(refText, out byteRefNode, false)))
                                byteBuilder.Append(byteRefNode);
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode indirect reference. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Wraps reference text in a one-off &lt;reference ref="..."/&gt; element so that
        /// EncodeReference can be reused on plain strings. A quote or '&lt;' in the text makes
        /// LoadXml throw, and the error comes back as Error.Fail.
        /// </summary>
        private Error CreateReferenceNodeAndEncode(string refString, out ByteBuilder byteBuilder, bool bMember)
        {
            Error rc = Error.Ok;
            // Assigned here so the out parameter is set even when LoadXml throws before
            // EncodeReference runs.
            byteBuilder = new ByteBuilder();

            try
            {
                // An '&' in the text also stops LoadXml, because it starts an entity reference.
                string refXMLString = "<reference ref=\"" + refString + "\" />";
                XmlDocument tempDoc = new XmlDocument();
                tempDoc.LoadXml(refXMLString);
                // The string has no XML declaration, so the document's first child is the
                // <reference> element itself.
                XmlNode tempRefNode = tempDoc.ChildNodes[0];
                // bMember changes only the bare-name branch of EncodeReference. Indexed, dotted
                // and child-bearing references ignore it.
                rc = EncodeReference(tempRefNode, out byteBuilder, bMember);
            }
            catch (Exception ex)
            {
                Trace(TraceType.Debug, "CreateReferenceNodeAndEncode() failed. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }


        #endregion

        #region Enumeration Encoding methods

        /// <summary>
        /// Class Specifier is a BitString Like this:
        /// CLASS 
        ///    [&lt;CONTAINED/&gt;]
        ///    [&lt;DYNAMIC/&gt;]
        ///    [&lt;INPUT/&gt;]
        ///    [&lt;LOCAL/&gt;]
        ///    [&lt;SERVICE/&gt;]
        ///    [&lt;INIT/&gt;]
        ///    [&lt;SELF_CONTAINED/&gt;] 
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public Error EncodeClassSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength, 
            ref Boolean bIsLocal, ref uint nEncodedVal)
        {
            Error rc = Error.Ok;
            // Only nEncodedVal is cleared here. bIsLocal is never reset, only set to true, so the
            // caller's starting value is kept when no LOCAL child appears.
            nEncodedVal = 0;
            try
            {
                uint nEncodedValProxy = 0;
                // A node with no children writes nothing. encodedBytes and nOutLength keep the
                // values the caller passed, and the result is Ok.
                if (node.HasChildNodes)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        // Each child's element name is looked up in TagEnums.Classes and the
                        // values are OR-ed, so <DYNAMIC/><LOCAL/> gives both flags combined in one
                        // bit string and sets bIsLocal.
                        if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Classes), child.Name, out nEncodedValProxy)))
                        {
                            if(nEncodedValProxy == (uint)TagEnums.Classes.LOCAL)
                                bIsLocal = true;
                            // Duplicate keywords are harmless, because OR-ing the same bit again
                            // changes nothing.
                            nEncodedVal |= nEncodedValProxy;        
                        }
                        else
                            Trace(TraceType.Warning, "\"" + child.Name + "\" is not a CLASS keyword. It will be ignored.");
                    }
                    byte[] rgEncodedBytes = null;
                    int encodedByteLength = 0;
                    // An unknown last child leaves rc set to the lookup error. That error is
                    // overwritten here, so ignored keywords never fail the encoding.
                    if (Error.Ok == (rc = this.EncodeBitString(nEncodedVal, ref rgEncodedBytes, ref encodedByteLength)))
                    {
                        // The bit string is wrapped in an explicit DIRECT tag. The IF and SELECT
                        // forms are not handled here.
                        ByteBuilder byteBuilder = new ByteBuilder();
                        byteBuilder.Append(rgEncodedBytes, encodedByteLength);
                        if (Error.Ok == (rc = AttachTag((int)TagEnums.Specifier.DIRECT, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode class specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }


        /// <summary>
        /// Encodes the first recognized type child. Sized types write their size, taken from the
        /// "size" attribute or from the type's default. OBJECT_REFERENCE writes the value of a
        /// DEFAULT_REFERENCE element that directly follows it. The type's enum value becomes the
        /// outer tag.
        /// </summary>
        public Error EncodeVariableTypeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        { 
            Error rc = Error.Ok;
            // Stays 0 when no child names a variable type, for example when every child is IF,
            // SELECT, reference or DEFAULT_REFERENCE. The loop then ends with rc Ok, and tag 0 is
            // attached to an empty body.
            uint nTagValue = 0;
            byte[] enumBytes = null;
            int enumLength = 0;
            // Collects the size or default-reference value. The type tag is attached around it at
            // the end.
            ByteBuilder bldr = new ByteBuilder();

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // If the defintion of varaible has string within like ex; <VARIABLE> <REFERENCE REF= "WAVEFORM_LABEL" /> </VARIABLE>.
                    // Then Loop will skip THE child string And retrive Value tags from other nodes.
                    // If Loop is not Skiping the nodes like list then our function returns Invalid XML.
                    if ((child.Name == "IF")||(child.Name == "SELECT")||(child.Name == "reference")
                        || (child.Name == "DEFAULT_REFERENCE"))
                        continue;
                    
                    // A child that is not a VariableType name leaves the lookup error in rc. The
                    // check below then returns that error at once, before any later child is
                    // examined.
                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(VARIABLE.VariableType), child.Name, out nTagValue)))
                    {
                        switch ((VARIABLE.VariableType)nTagValue)
                        {
                            case VARIABLE.VariableType.FLOAT:
                            case VARIABLE.VariableType.DOUBLE:
                            case VARIABLE.VariableType.DATE:
                            case VARIABLE.VariableType.TIME:
                            case VARIABLE.VariableType.DATE_AND_TIME:
                            case VARIABLE.VariableType.DURATION:
                            case VARIABLE.VariableType.TIME_VALUE:
                            case VARIABLE.VariableType.BOOLEAN:
                                // No Additional Parameters.
                                break;

                            case VARIABLE.VariableType.INTEGER:
                            case VARIABLE.VariableType.UNSIGNED_INTEGER:
                            case VARIABLE.VariableType.ENUMERATED:
                            case VARIABLE.VariableType.BIT_ENUMERATED:
                            case VARIABLE.VariableType.INDEX:
                            case VARIABLE.VariableType.ASCII:
                            case VARIABLE.VariableType.PACKED_ASCII:
                            case VARIABLE.VariableType.PASSWORD:
                            case VARIABLE.VariableType.BITSTRING:
                            case VARIABLE.VariableType.EUC:
                            case VARIABLE.VariableType.OCTET:
                            case VARIABLE.VariableType.VISIBLE:
                                uint ulSize = 0;
                                // Only a "size" attribute in the first position is honored.
                                // Anything else falls back to the default size for the type.
                                if (child.Attributes.Count > 0 && child.Attributes[0].Name == "size")
                                {
                                    // The size attribute is parsed as decimal only, so "0x10"
                                    // throws and the catch returns Error.Fail. Another attribute
                                    // in first position makes the default size apply.
                                    ulSize = Convert.ToUInt32(child.Attributes[0].Value);
                                }
                                else
                                {
                                    // Get Default Size and Encode it.
                                    ulSize = VARIABLE.GetDefaultSize((VARIABLE.VariableType)nTagValue);
                                }

                                // This break leaves only the inner switch. The break after the
                                // switch then ends the loop, and the non-Ok rc skips the final
                                // tag.
                                if ( Error.Ok != (rc = UtilityBase.EncodeInteger(ulSize, ref enumBytes, ref enumLength)))
                                    break;

                                bldr.Append(enumBytes, enumLength);

                                break;

                            // If the next sibling is not a DEFAULT_REFERENCE element with
                            // children, nothing is appended and rc stays Ok, so the type is
                            // written with an empty body. A child name missing from
                            // ObjectReferenceValue instead leaves the lookup error in rc.
                            case VARIABLE.VariableType.OBJECT_REFERENCE:
                                // locate the DEFAULT_REFERENCE childnode. If not, display error.
                                uint ulObjRef = 0;
                                // DEFAULT_REFERENCE node can be following all the children of the <VARIABLE> node
                                if (child.NextSibling != null && child.NextSibling.Name == "DEFAULT_REFERENCE" 
                                    && child.NextSibling.HasChildNodes && Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.ObjectReferenceValue),
                                    child.NextSibling.ChildNodes[0].Name, out ulObjRef)) &&
                                    Error.Ok == (rc = UtilityBase.EncodeInteger(ulObjRef, ref enumBytes, ref enumLength)))
                                {
                                    bldr.Append(enumBytes, enumLength);
                                }
                                break;
                            default:
                                // A type that is not listed above fails the encoding, and no tag
                                // is written.
                                rc = Error.Fail;
                                break;
                        }
                        // Only the first type child is encoded. Later children are ignored.
                        break;
                    }
                    if (Error.Ok != rc)
                    {
                        Trace(TraceType.Debug, "Failed to encode variable type.");
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // The type's enum value becomes the explicit tag, and the size or reference
                    // value is its body. FLOAT and the other plain types get an empty body.
                    if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref bldr)))
                    {
                        encodedBytes = bldr.ToByteArray();
                        nOutLength = bldr.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode variable type specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        //<!--             string_specifier             -->
        public Error EncodeStringSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder bldr = new ByteBuilder();
            uint tagOpcode = UInt32.MaxValue;    // This shouild always contain the encoded opcode.
            uint nTagValue = UInt32.MaxValue;

            try
            {
                // With no children rc stays Ok, but nothing is written, so encodedBytes and
                // nOutLength keep the values the caller passed.
                if (node.HasChildNodes)
                {
                    // Only Fail stops here. A child such as <string> or <reference> is not a
                    // Specifier name, so the lookup gives NotFound and the switch's default branch
                    // takes it as a direct string.
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                // This method is passed as the encoder for the branch content, so
                                // the same string rules apply inside each branch.
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeStringSpecifier), out bldr);
                                tagOpcode = (uint)TagEnums.Specifier.IF;
                                break;

                            case TagEnums.Specifier.SELECT:
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeStringSpecifier), out bldr);
                                tagOpcode = (uint)TagEnums.Specifier.SELECT;
                                break;

                            default:
                                // Reaching this point with a result other than NotFound means the
                                // child named a Specifier that is neither IF nor SELECT, and
                                // nothing is emitted.
                                if (Error.NotFound == rc)
                                {
                                    tagOpcode = (uint)TagEnums.Specifier.DIRECT;
                                    // EncodeDIRECTStringSpecifier attaches its own explicit DIRECT
                                    // tag, and another DIRECT tag is attached below. A direct
                                    // string is therefore written under two DIRECT tags.
                                    rc = EncodeDIRECTStringSpecifier(node.ChildNodes[0], out bldr);
                                }
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)tagOpcode, TagEnums.TagType.Explicit, ref bldr)))
                            {
                                encodedBytes = bldr.ToByteArray();
                                nOutLength = bldr.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException)
            {
                // This trace does not include the exception text.
                Trace(TraceType.Debug, "Failed to encode string specifier.");
                rc = Error.Fail;
            }

            return rc;
        }


        /// <summary>
        /// This Private Method will be used for Encoding DIRECT string specifieries. 
        /// Here Direct means 
        /// 1> the string can be literal or string reference.(no integer-index, attribute)
        /// </summary>
        /// <param name="node">XmlNode for Literal or Reference</param>
        /// <param name="byteBuilder">Builder have Encoded Bytes</param>
        /// <returns>Error Message.</returns>
        private Error EncodeDIRECTStringSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            // The node must be a string, reference or expression element. EncodeStrings rejects
            // any other name with InvalidXML.
            if (Error.Ok == (rc = EncodeStrings(node, out byteBuilder)))
                rc = AttachTag((int)TagEnums.Specifier.DIRECT, TagEnums.TagType.Explicit, ref byteBuilder);
            return rc;
        }

        /// <summary>
        /// Writes a string as a literal, a dictionary entry, a reference or a string expression. A
        /// literal is preceded by the device header from EncodeHeader. A dictionary string has no
        /// header.
        /// </summary>
        public Error EncodeStrings(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            byte[] encodedBytes = null;
            int encodedLength = 0;
            // Starts with all bits set and is replaced by the id that StringMgr.GetStringId
            // returns.
            uint strId = unchecked((uint)-1);
            string str = null;
            int tagOpcode = 0;
            ByteBuilder byteHeader = new ByteBuilder();
            StringMgr.StringDef.StringType stringType = StringMgr.StringDef.StringType.Unknown;

            try
            {
                switch (node.Name)
                {
                    case "string":
                        // If Someone Has Given Explicit dictref attribute then Encode The String as Dictionary, 
                        // otherwise as Literal.
                        if((node.Attributes.Count > 0) && (node.Attributes[0] != null) 
                            && (node.Attributes[0].Name == "dictref"))
                        {
                            // The dictionary key is the attribute value, and the element's text is
                            // ignored in this case.
                            str = node.Attributes[0].Value;
                            stringType = StringMgr.StringDef.StringType.Dictionary;
                        }
                        else
                        {
                            // InnerText joins the text of all descendants, so markup inside a
                            // literal adds only its text.
                            str = node.InnerText;
                            stringType = StringMgr.StringDef.StringType.Literal;
                        }

                        // The string manager assigns the id. It must be known before any bytes are
                        // written, because the id follows the header.
                        if (Error.Ok != (rc = this.Tokenizer.StringMgr.GetStringId(str, stringType, out strId)))
                            break;

                        // Encode extended string format header.
                        if (stringType == StringMgr.StringDef.StringType.Literal)
                        {
                            // The header values are read from Tokenizer.OutputMgr at this moment,
                            // so whatever the device description holds then is written in front of
                            // every literal.
                            if (Error.Ok == (rc = EncodeHeader(out byteHeader)))
                            {
                                byteBuilder.Append(byteHeader);
                                tagOpcode = (int)TagEnums.StringTag.StringLiteral;
                            }
                        }
                        else if (stringType == StringMgr.StringDef.StringType.Dictionary)
                        {
                            tagOpcode = (int)TagEnums.StringTag.DictionaryString;
                        }

                        // A header failure in the literal branch is caught here too, because rc is
                        // checked before the id is encoded.
                        if (Error.Ok != rc || Error.Ok != (rc = UtilityBase.EncodeInteger(strId, ref encodedBytes, ref encodedLength)))
                            break;

                        // A literal is written as header, then string id, then StringLiteral. A
                        // dictionary string is written as id, then DictionaryString.
                        byteBuilder.Append(encodedBytes, encodedLength);
                        rc = AttachTag(tagOpcode, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    case "reference":
                        // Reference strings take their own path and get no device header.
                        rc = this.EncodeReferenceTypeStrings(node, out byteBuilder);
                        break;

                    case "expression":
                        StringExpression strExpr = new StringExpression();
                        // byteHeader is reused here only as a temporary. The string expression's
                        // bytes are appended with no further tag at this level.
                        if (strExpr == null || Error.Ok != (rc = strExpr.EncodeStringExpression(node, out byteHeader)))
                            break;
                        byteBuilder.Append(byteHeader);
                        break;

                    default:
                        Trace(TraceType.Error, "Incorrect node.Name: " + node.Name);
                        rc = Error.InvalidXML;
                        break;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode DIRECT string specifier." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Encodes a string reached through a reference. "X.HELP", "X.LABEL" and "X.CONSTANT_UNIT"
        /// encode X and then the matching REF_* tag followed by REF_SELECT. "X.CODES(5)" encodes
        /// "X.CODES" and then the integer 5 as RESPONSE_CODE. A child node can supply the response
        /// code number instead. Anything else becomes STRING_REF.
        /// </summary>
        public Error EncodeReferenceTypeStrings(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();

            // Stays -1 only for HELP, LABEL and CONSTANT_UNIT, where Selector_string replaces it
            // after the selector tag is attached.
            int opcode = -1;
            int sel = -1;
            uint index = 0;
            bool refSelector = false;
            
            try
            {
                // The whole reference text comes from the first attribute, whatever that attribute
                // is called.
                string refString = node.Attributes[0].Value;
                string literalRef = "";

                string[] tokens = refString.Split('.');
                if (tokens.Length > 1)
                {
                    // Without a dot, literalRef stays empty unless the default branch fills it in.
                    // A bare "LABEL" would therefore encode an empty reference.
                    literalRef = refString.Remove(refString.LastIndexOf('.'));
                }

                // The last dotted segment decides the form: a selector keyword, a name followed by
                // "(n)", or a plain name.
                string selString = tokens[tokens.Length - 1];

                switch (selString)
                {
                    case "HELP":
                        sel = (int)TagEnums.Selector.HELP;
                        refSelector = true;
                        break;

                    case "LABEL":
                        sel = (int)TagEnums.Selector.LABEL;
                        refSelector = true;
                        break;

                    case "CONSTANT_UNIT":
                        sel = (int)TagEnums.Selector.CONSTANT_UNIT;
                        refSelector = true;
                        break;

                    default:
                        // For "X.CODES(5)" the segment is "CODES(5)", with lBraceIndex 5 and
                        // rBraceIndex 7. resCode is then "5", and literalRef becomes "X.CODES".
                        if ((selString[selString.Length-1] == ')') && (selString.Contains("(")))
                        {
                            opcode = (int)TagEnums.StringTag.EnumRefString;
                            int lBraceIndex = selString.IndexOf('(');
                            int rBraceIndex = selString.IndexOf(')');
                            // The digits between the first '(' and the first ')' must be decimal,
                            // or Convert throws. For example "RESP(12)" gives "12".
                            string resCode = selString.Substring(lBraceIndex + 1, rBraceIndex - lBraceIndex - 1);

                            // Parsed as decimal only, unlike integer elements, which also accept
                            // hex, binary and octal through ConvertIntegerTextToValue.
                            index = Convert.ToUInt32(resCode);

                            if (tokens.Length > 1)
                            {
                                literalRef = literalRef + "." + selString.Substring(0, lBraceIndex);
                            }
                            else
                            {
                                literalRef = selString.Substring(0, lBraceIndex);
                            }
                        }
                        else if (node.HasChildNodes)
                        {
                            // Here a child node holds the code instead. The text of its first
                            // child is the number, and the whole reference text is kept as the
                            // reference.
                            opcode = (int)TagEnums.StringTag.EnumRefString;
                            index = Convert.ToUInt32(node.ChildNodes[0].InnerText);
                            literalRef = refString;
                        }
                        else
                        {
                            // A plain string variable reference, tagged VarRefString and carrying
                            // no extra value.
                            opcode = (int)TagEnums.StringTag.VarRefString;
                            literalRef = refString;
                        }
                        break;
                }

                // An empty literalRef, as for a bare "HELP", makes EncodeReference read the last
                // character of empty text. That throws, its catch returns Error.Fail, and nothing
                // is tagged.
                if (Error.Ok == (rc = CreateReferenceNodeAndEncode(literalRef, out byteBuilder, false)))
                {
                    if (refSelector)
                    {
                        // For "X.LABEL", X is encoded first, the LABEL selector tag is attached to
                        // it, and Selector_string is attached last.
                        rc = AttachTag(sel, TagEnums.TagType.Implicit, ref byteBuilder);
                        opcode = (int)TagEnums.StringTag.Selector_string;
                    }
                    else if (opcode == (int)TagEnums.StringTag.EnumRefString)
                    {
                        byte[] encodedBytes = null;
                        int encodedLength = 0;
                        // The response code number follows the reference bytes and comes before
                        // the EnumRefString tag.
                        if (Error.Ok == (rc = EncodeInteger(index, ref encodedBytes, ref encodedLength)))
                        {
                            byteBuilder.Append(encodedBytes, encodedLength);
                        }
                    }

                    if (Error.Ok == rc)
                    {
                        rc = AttachTag(opcode, TagEnums.TagType.Implicit, ref byteBuilder);
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode string type." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }


        /// <summary>
        /// EncodeHeader: Adding the Header for Extended String,
        /// </summary>
        /// <param name="byteBuilder"></param>
        /// <returns></returns>
        private Error EncodeHeader(out ByteBuilder byteBuilder)
        {
            byteBuilder = new ByteBuilder();
            // Every path assigns rc before it is read, either through the first EncodeInteger call
            // or through the catch.
            Error rc;
            byte[] encodedBytes = null;
            int encodedLength = 0;
            try
            {
                // Writes four values in a fixed order: manufacturer, device type, device revision
                // and DD revision. The first failure stops the chain, and the earlier values stay
                // in the builder.
                if (Error.Ok == (rc = UtilityBase.EncodeInteger(Tokenizer.OutputMgr.Binary.Head.DevDesc.Manufacturer, ref encodedBytes, ref encodedLength)))
                {
                    byteBuilder.Append(encodedBytes, encodedLength);
                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(Tokenizer.OutputMgr.Binary.Head.DevDesc.Type, ref encodedBytes, ref encodedLength)))
                    {
                        byteBuilder.Append(encodedBytes, encodedLength);
                        if (Error.Ok == (rc = UtilityBase.EncodeInteger(Tokenizer.OutputMgr.Binary.Head.DevDesc.Revision, ref encodedBytes, ref encodedLength)))
                        {
                            byteBuilder.Append(encodedBytes, encodedLength);
                            if (Error.Ok == (rc = UtilityBase.EncodeInteger(Tokenizer.OutputMgr.Binary.Head.DevDesc.DDRevision, ref encodedBytes, ref encodedLength)))
                            {
                                byteBuilder.Append(encodedBytes, encodedLength);
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode header information. " + ex.Message);
                rc = Error.Fail;
            }
            return rc;
        }

        /// <summary>
        /// Like the other specifiers, the outer tag is IF (0), SELECT (1) or DIRECT (2). The
        /// direct form ORs every child's Handling flag, for example READ | WRITE, into one bit
        /// string.
        /// </summary>
        public Error EncodeHandlingSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {

            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();

            byte[] encodedVal = null;
            uint nTagValue = UInt32.MaxValue;
            // Each branch sets this to the outer tag: IF, SELECT or DIRECT.
            int opCode = -1;
            int encodedLength = 0;

            try
            {
                if (node.HasChildNodes)
                {
                    // NotFound passes this check, as in the other specifiers, and the default
                    // branch below then treats the node as the direct form.
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                opCode = (int)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeHandlingSpecifier), out byteBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                opCode = (int)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeHandlingSpecifier), out byteBuilder);
                                break;

                            default:
                                // This direct branch does not test for NotFound. It reads every
                                // child of the node, not just the first.
                                opCode = (int)TagEnums.Specifier.DIRECT;
                                rc = Error.Fail;

                                uint nHandlingValue = 0;
                                uint ulTagValue = 0;
                                
                                // For <READ/><WRITE/>, the first child is not a Specifier name, so
                                // this loop ORs the two Handling values into one mask.
                                foreach (XmlNode child in node.ChildNodes)
                                {
                                    if (Error.Ok == TagEnums.EnumNameToValue(typeof(TagEnums.Handling), child.Name, out ulTagValue))
                                    {
                                        nHandlingValue |= ulTagValue;
                                    }
                                    else
                                    {
                                        // Any child that is not a Handling keyword aborts with
                                        // Error.Fail, because rc was preset to Fail for this
                                        // branch.
                                        return rc;
                                    }
                                }

                                // rc is replaced by the bit-string result, so the preset Fail
                                // applies only when a child is rejected inside the loop.
                                if (Error.Ok == (rc = EncodeBitString(nHandlingValue, ref encodedVal, ref encodedLength)))
                                {
                                    byteBuilder.Append(encodedVal, encodedLength);	// "READ | WRITE"
                                }
                                else
                                {
                                    Trace(TraceType.Debug, "Invalid XML found for handling specifier.");
                                    return rc;
                                }
                                break;
                        }

                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag(opCode, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode handling specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }


        // <!--             expression_specifier             -->
        public Error EncodeExpressionSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();

            uint nTagValue = UInt32.MaxValue;
            int opCode = -1;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                opCode = (int)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0], new AttributeEncoder(EncodeExpressionSpecifier),
                                    out byteBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                opCode = (int)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0], new AttributeEncoder(EncodeExpressionSpecifier),
                                    out byteBuilder);
                                break;

                            default:
                                // Only NotFound leads to the direct form. The first child is
                                // encoded as an expression, which carries its own Expression tag
                                // inside the DIRECT tag.
                                if (Error.NotFound == rc)
                                {
                                    rc = this.EncodeExpression(node.ChildNodes[0], out byteBuilder);
                                    opCode = (int)TagEnums.Specifier.DIRECT;
                                }
                                break;
                        }

                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag(opCode, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode expression specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             boolean_specifier             -->
        public Error EncodeBooleanSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] encodedVal = null;

            uint nTagValue = UInt32.MaxValue;
            int opCode = -1;
            int encodedLength = 0;

            // Holds the value of the Boolean keyword named by the first child, written below as an
            // integer.
            uint boolValue = 0;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeBooleanSpecifier), out byteBuilder);
                                opCode = (int)TagEnums.Specifier.IF;
                                break;

                            case TagEnums.Specifier.SELECT:
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeBooleanSpecifier), out byteBuilder);
                                opCode = (int)TagEnums.Specifier.SELECT;
                                break;

                            default:
                                // The direct form writes the Boolean keyword's value as an integer
                                // under tag 2. A name that is not a Boolean keyword returns that
                                // lookup error.
                                if (Error.NotFound == rc && node.HasChildNodes)
                                {
                                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Boolean), node.ChildNodes[0].Name, out boolValue)))
                                    {
                                        if (Error.Ok == (rc = EncodeInteger(boolValue, ref encodedVal, ref encodedLength)))
                                        {
                                            byteBuilder.Append(encodedVal, encodedLength);
                                            opCode = (int)TagEnums.Specifier.DIRECT;
                                        }
                                    }
                                }
                                break;
                        }

                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag(opCode, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode boolean specifier." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             expression             -->
        public Error EncodeExpression(XmlNode node, out ByteBuilder byteBuilder)
        {
            // The two-argument form passes false, so it never records critical parameters.
            return EncodeExpression(node, out byteBuilder, false);
        }

        // This is an overload method of EncodeExpression(XmlNode node, out ByteBuilder byteBuilder).
        // This method takes extra parameters as bool bAddCriticalParam.
        // If this is set to true then on parsing a VARIABLE or variable reference, the reference of the
        // variable is added in ArrayList of tokenizers. If the variable is already present then its count is
        // incremented by 1. This count is used so that if we encounter a REF_ARRAY_ELEM_VALUE or 
        // REF_ARRAY_ELEM_ATTR bytecode we can make an assumption that it is a critical paramter
        public override Error EncodeExpression(XmlNode node, out ByteBuilder byteBuilder, bool bAddCriticalParam)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();

            try
            {
                switch (node.Name)
                {
                    case "float":
                        // Unlike the integer case, the FloatingConstant tag is attached while the
                        // builder is still empty, and the float bytes are appended after it.
                        if (Error.Ok != (rc = AttachTag((int)TagEnums.Expression.FloatingConstant, TagEnums.TagType.Implicit, ref byteBuilder)))
                            break;

                        // Parsing uses the current culture, so a decimal comma or point in the XML
                        // must match it, or Parse throws and Error.Fail is returned.
                        float fValue = float.Parse(node.InnerText);
                        ByteBuilder floatBuilder;
                        if (Error.Ok != (rc = EncodeFloat(fValue, out floatBuilder)))
                            break;
                        byteBuilder.Append(floatBuilder);
                        break;

                    case "string":
                        // A string element is encoded as a direct string, under its own DIRECT
                        // tag, and then marked StringConstant.
                        if (Error.Ok != (rc = this.EncodeDIRECTStringSpecifier(node, out byteBuilder)))
                            break;
                        rc = AttachTag((int)TagEnums.Expression.StringConstant, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    case "integer":
                        ByteBuilder intBuilder;
                        // Integer text follows ConvertIntegerTextToValue, so "0x1F", "0b11111" and
                        // "037" all give 31.
                        if (Error.Ok != (rc = EncodeIntegerText(node.InnerText, out intBuilder)))
                            break;

                        byteBuilder.Append(intBuilder);
                        rc = AttachTag((int)TagEnums.Expression.IntegerConstant, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    case "reference":
                        // References take the EncodeReferenceAsExpression path. bAddCriticalParam
                        // is not passed on, so this branch records no critical parameters.
                        rc = EncodeReferenceNodeAsExpression(node, out byteBuilder);
                        break;

                    default:
                        // Every other element name, including operator elements and <expression>,
                        // is read as expression text and handed to the RPN converter.
                        rc = ConvertToRPNAndEncode(node, bAddCriticalParam, ref byteBuilder);
                        break;
                }

                // Every successful branch ends with the explicit Expression tag, so the caller
                // receives one complete, self-contained expression.
                if (Error.Ok == rc)
                    rc = AttachTag((int)TagEnums.ApplicationTag.Expression, TagEnums.TagType.Explicit, ref byteBuilder);
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode expression." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Converts the node's text to reverse Polish order and emits one token per symbol, so
        /// operands always come before their operators in the byte stream. The first symbol that
        /// fails stops the encoding and returns its error.
        /// </summary>
        private Error ConvertToRPNAndEncode(XmlNode node, Boolean bAddCriticalParam, ref ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;

            // These two are shared by every symbol. Each EncodeTag or EncodeInteger call
            // overwrites them, and only iLength bytes are appended.
            byte[] rgEncodedBytes = null;
            int iLength = -1;

            try
            {
                RPNConverter rpnConverter = new RPNConverter();
                // Added a condition to see whether we have InnerText. This is done because we are using a regular <eq> element
                // instead of a <==> element to compare two strings.
                if (!node.InnerText.Equals(""))
                {
                    // InnerText gathers the text of every descendant, so nested elements are read
                    // as one flat string.
                    rpnConverter.ConvertToRPN(node.InnerText);
                }
                else
                {
                    rpnConverter.ConvertToRPN(node.Name);
                }

                // Symbols arrive in postfix order, and each appends its bytes after the previous
                // one. "A + 1" gives the bytes for A, then those for 1, then the Addition tag.
                foreach (RPNConverter.Symbol symbol in rpnConverter.RPNElements)
                {
                    switch (symbol.m_eExpType)
                    {

                        #region Implicit Block

                        // Because the stream is postfix, these operators follow the operands
                        // already written. "(A+1)*2" gives A, 1, Addition, 2, Multiplication.
                        case TagEnums.Expression.LogicalNot:
                        case TagEnums.Expression.Negation:
                        case TagEnums.Expression.Complement:
                        case TagEnums.Expression.Addition:
                        case TagEnums.Expression.Subtraction:
                        case TagEnums.Expression.Multiplication:
                        case TagEnums.Expression.Division:
                        case TagEnums.Expression.Modulus:
                        case TagEnums.Expression.LeftShift:
                        case TagEnums.Expression.RightShift:
                        case TagEnums.Expression.BitwiseAND:
                        case TagEnums.Expression.BitwiseOR:
                        case TagEnums.Expression.BitwiseXOR:
                        case TagEnums.Expression.LogicalAnd:
                        case TagEnums.Expression.LogicalOR:
                        case TagEnums.Expression.LessThan:
                        case TagEnums.Expression.GreaterThan:
                        case TagEnums.Expression.LessOrEqual:
                        case TagEnums.Expression.GreaterOrEqual:
                        case TagEnums.Expression.Equal:
                        case TagEnums.Expression.NotEqual:
                        case TagEnums.Expression.Block:
                        case TagEnums.Expression.CommaOp:
                        case TagEnums.Expression.ConditionalOp:
                        case TagEnums.Expression.LinearConstant:
                        case TagEnums.Expression.LogarithmicConst:
                        case TagEnums.Expression.PIConst:
                        case TagEnums.Expression.CURRENT_ROLE:
                            // These symbols take no operand bytes. Each becomes a single implicit
                            // tag.
                            if (Error.Ok == (rc = EncodeTag((int)symbol.m_eExpType,
                                TagEnums.TagType.Implicit, 0, ref rgEncodedBytes, ref iLength)))
                                byteBuilder.Append(rgEncodedBytes, iLength);
                            break;
                        #endregion Implicit Block

                        case TagEnums.Expression.IntegerConstant:
                            ByteBuilder intBldr = new ByteBuilder();
                            // Integer symbols use the same prefix rules as integer elements, so
                            // hex, binary and octal literals work inside expressions too.
                            if (Error.Ok == (rc = EncodeIntegerText(symbol.m_strSymbol, out intBldr)))
                            {
                                if (Error.Ok == (rc = AttachTag((int)TagEnums.Expression.IntegerConstant,
                                    TagEnums.TagType.Implicit, ref intBldr)))
                                {
                                    byteBuilder.Append(intBldr);
                                }
                            }
                            break;

                        case TagEnums.Expression.VarValueID:
                        case TagEnums.Expression.BlockId:
                            uint unItemID = 0;
                            ByteBuilder varValueBuilder = new ByteBuilder();
                            // Names resolve with ItemType.Unknown, so any item kind matches. The
                            // id is written before the tag.
                            if (Error.Ok == (rc = Tokenizer.SymbolMgr.GetID(symbol.m_strSymbol,ItemObject.ItemType.Unknown, out unItemID)))
                            {
                                // The item id is written before the tag, as in the bare-name
                                // reference form.
                                if (Error.Ok == (rc = EncodeInteger(unItemID, ref rgEncodedBytes, ref iLength)))
                                {
                                    varValueBuilder.Append(rgEncodedBytes, iLength);
                                    if (Error.Ok == (rc = AttachTag((int)symbol.m_eExpType, TagEnums.TagType.Implicit, ref varValueBuilder)))
                                    {
                                        byteBuilder.Append(varValueBuilder);
                                    }
                                }
                                // Only VarValueID, not BlockId, adds critical parameters, and only
                                // when the caller asked for it.
                                if (bAddCriticalParam &&
                                    TagEnums.Expression.VarValueID == symbol.m_eExpType)
                                {
                                    ResolveReference RR = new ResolveReference();
                                    List<uint> lCriticalParams;
                                    // ResolveReference supplies the ids behind the symbol name,
                                    // and each one is passed to the table manager's
                                    // AddCriticalParameter.
                                    RR.GetCriticalParameters(symbol.m_strSymbol, out lCriticalParams);
                                    foreach (uint itemId in lCriticalParams)
                                    {
                                        this.Tokenizer.TableMgr.AddCriticalParameter(itemId);
                                    }
                                }
                            }
                            break;

                        case TagEnums.Expression.VarValueRef:
                        case TagEnums.Expression.SelectorExpr:

                            if (Error.Ok == rc)
                            {
                                ByteBuilder byteRefNode = new ByteBuilder();
                                // Reference and selector symbols go through the same path as
                                // <reference> nodes, so selectors such as ".LABEL" inside an
                                // expression come out in the same form.
                                if (Error.Ok == (rc = EncodeReferenceAsExpression(symbol.m_strSymbol, out byteRefNode)))
                                {
                                    byteBuilder.Append(byteRefNode);
                                }

                                // Add this parameter to the critical params list.
                                if (bAddCriticalParam &&
                                    TagEnums.Expression.VarValueRef == symbol.m_eExpType)
                                {
                                    // As with VarValueID, only VarValueRef symbols add critical
                                    // parameters. SelectorExpr symbols do not.
                                    ResolveReference RR = new ResolveReference();
                                    List<uint> lCriticalParams;
                                    RR.GetCriticalParameters(symbol.m_strSymbol, out lCriticalParams);
                                    foreach (uint itemId in lCriticalParams)
                                    {
                                        this.Tokenizer.TableMgr.AddCriticalParameter(itemId);
                                    }
                                }
                            }
                            break;

                        case TagEnums.Expression.FloatingConstant:
                            ByteBuilder floatBldr = new ByteBuilder();
                            // float.Parse uses the current culture, and a failure ends in the
                            // catch as Error.Fail. Here the value bytes come first and the tag is
                            // attached afterwards, the reverse of the call order for <float> in
                            // EncodeExpression.
                            if (Error.Ok == (rc = EncodeFloat((float.Parse(symbol.m_strSymbol)), out floatBldr)))
                            {
                                if (Error.Ok == (rc = AttachTag((int)TagEnums.Expression.FloatingConstant, TagEnums.TagType.Implicit, ref floatBldr)))
                                {
                                    byteBuilder.Append(floatBldr);
                                }
                            }
                            break;

                        case TagEnums.Expression.StringConstant:
                            // node.OwnerDocument is used only to create the element. The element
                            // is never inserted into the document tree.
                            XmlElement tempElem = node.OwnerDocument.CreateElement("string");
                            // A Value symbol is a literal string. Any other symbol is treated as a
                            // dictionary key and goes into a dictref attribute, which
                            // EncodeStrings reads from the first attribute.
                            if (symbol.m_eSymbolType == RPNConverter.Type.Value)
                                tempElem.InnerText = symbol.m_strSymbol;
                            else
                                tempElem.SetAttribute("dictref", symbol.m_strSymbol);

                            ByteBuilder stringBldr = new ByteBuilder();
                            if (Error.Ok == (rc = EncodeDIRECTStringSpecifier(tempElem, out stringBldr)))
                            {
                                // The string gets DIRECT from EncodeDIRECTStringSpecifier and then
                                // StringConstant, the same two layers as the <string> case in
                                // EncodeExpression.
                                rc = AttachTag((int)TagEnums.Expression.StringConstant, TagEnums.TagType.Implicit, ref stringBldr);
                                byteBuilder.Append(stringBldr);
                            }
                            break;

                        default:
                            Trace(TraceType.Error, "Incorrect symbol.m_eExpType: " + symbol.m_eExpType);
                            // Any symbol type not listed above stops the encoding with
                            // InvalidState.
                            rc = Error.InvalidState;
                            break;
                    }
                    if (Error.Ok != rc)
                    {
                        Trace(TraceType.Debug, "Failed to encode expression.");
                        return rc;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode expression." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        #endregion

        #region Encoding methods for Action Lists and ResponseCodes related specification.


        /// <summary>
        /// This method is used for encoding the Action list specifier.
        /// For Tag Definition List of the stack please See "char.actions.xml" file.
        /// For Encoding Purpose This Xml will be used.
        /// ActionListSpecifier represents the "Char.ACTIONS"
        /// </summary>
        /// <param name="node">It must be node of type "ActionListSpecifier_t"</param>
        /// <param name="encodedBytes">Used for Encoded Bytes Memory allocation and Bytes outputing.</param>
        /// <param name="nOutLength">Used for output no of bytes encoded.</param>
        /// <returns>Returns Result of the Enocoding opertaion.</returns>
        public Error EncodeActionListSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            uint nTagValue = UInt32.MaxValue;
            // Set by whichever branch succeeds and used as the explicit tag for this child.
            uint nFinalEncodedTag = UInt32.MaxValue;
            ByteBuilder byteBuilderFinal = new ByteBuilder();

            try
            {
                // Each child becomes one entry wrapped in its own IF, SELECT or DIRECT tag, and
                // the entries are joined in document order.
                foreach (XmlNode child in node.ChildNodes)
                {
                    ByteBuilder tmpByteBuilder = new ByteBuilder();
                    // The first child that fails stops the loop, and the list is not emitted.
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        child.Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                if (Error.Ok == (rc = EncodeIFAttribute(child,
                                    new AttributeEncoder(EncodeActionListSpecifier), out tmpByteBuilder)))
                                {
                                    nFinalEncodedTag = (uint)TagEnums.Specifier.IF;
                                }
                                break;

                            case TagEnums.Specifier.SELECT:
                                if (Error.Ok == (rc = EncodeSELECTAttribute(child,
                                    new AttributeEncoder(EncodeActionListSpecifier), out tmpByteBuilder)))
                                {
                                    nFinalEncodedTag = (uint)TagEnums.Specifier.SELECT;
                                }
                                break;

                            default:
                                // Direct entries need NotFound, because names such as DEFINITION
                                // or reference are not Specifier names.
                                if (Error.NotFound == rc)
                                {
                                    if (Error.Ok == (rc = EncodeDIRECTActionListSequence(child,
                                                                             out tmpByteBuilder)))
                                    {
                                        nFinalEncodedTag = (uint)TagEnums.Specifier.DIRECT;
                                    }
                                }                                
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nFinalEncodedTag, TagEnums.TagType.Explicit, ref tmpByteBuilder)))
                            {
                                byteBuilderFinal.Append(tmpByteBuilder);
                            }
                        }
                    }
                    if (Error.Ok != rc)
                    {
                        break;
                    }
                }
                if (Error.Ok == rc)
                {
                    // An action list with no children still yields the ActionListSpecifier tag
                    // around an empty body.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.ActionListSpecifier, TagEnums.TagType.Explicit, ref byteBuilderFinal)))
                    {
                        encodedBytes = byteBuilderFinal.ToByteArray();
                        nOutLength = byteBuilderFinal.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode action list." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// This method is an private helper method used for encodeing the DIRECT 
        /// ActionList sequence. This sequence can be listed in tag xml files as 
        /// tagname = "ActionListSequence_t". As when Action list contains "DIRECT" 
        /// option, it can contain either Method Definition <DEFINTION> or Reference
        /// </summary>
        /// <param name="node">XmlNode of child type.</param>
        /// <param name="byteBuilder">output parameter for encoded bytes.</param>
        /// <returns>returns encoding operation result.</returns>
        private Error EncodeDIRECTActionListSequence(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();

            try
            {
                switch (node.Name)
                {
                    case "DEFINITION":
                        byte[] encodedBytes = null;
                        int encodedLength = 0;
                        // EncodeMethodDefinition turns the method body text into a byte string,
                        // which is then marked METHOD.
                        if (Error.Ok != (rc = EncodeMethodDefinition(node,
                            ref encodedBytes, ref encodedLength)))
                            break;
                        byteBuilder.Append(encodedBytes, encodedLength);
                        rc = AttachTag((int)TagEnums.ActionSpecifier.METHOD, TagEnums.TagType.Explicit, ref byteBuilder);
                        break;

                    case "reference":
                        // A reference to a method is encoded as a plain reference and marked
                        // Method_Ref.
                        if (Error.Ok != (rc = EncodeReference(node,
                            out byteBuilder)))
                            break;
                        rc = AttachTag((int)TagEnums.ActionSpecifier.Method_Ref, TagEnums.TagType.Explicit, ref byteBuilder);
                        break;
                    default:
                        Trace(TraceType.Debug, "Invalid XML for direct action list.");
                        rc = Error.Fail;
                        break;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode DIRECT Action List Sequence. " + ex.Message);
                rc = Error.Fail;
            }
            return rc;
        }


       /// <summary>
        /// This method is used for encoding the response code specifier.
        /// ResponseCodeSpecifier is a reference to "string_const" or "{{ response_codes_t }}"
        /// </summary>
        /// <param name="node"></param>
        /// <param name="encodedBytes"></param>
        /// <param name="nOutLength"></param>
        /// <returns></returns>
        public Error EncodeResponseCodes(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            int nTagValue = -1;
            byte[] bytes = null;
            int length = 0;

            try
            {
                // The XPath searches every descendant, so a response_code anywhere below the node,
                // even inside IF or SELECT branches, selects the list form.
                XmlNodeList list = node.SelectNodes("descendant::response_code");
                if (list.Count > 0)
                {
                    rc = EncodeResponseCodeSpecifier(node, ref bytes, ref length);
                    nTagValue = (int)TagEnums.ResponseCode.Resp_Code_List;
                }
                else
                {
                    // Without any response_code descendant, the node is encoded as a reference
                    // specifier instead.
                    rc = EncodeReferenceSpecifier(node, ref bytes, ref length);
                    nTagValue = (int)TagEnums.ResponseCode.Resp_Code_Reference;
                }
                if (Error.Ok == rc)
                {
                    ByteBuilder byteBuilder = new ByteBuilder();
                    byteBuilder.Append(bytes, length);
                    // The inner bytes are wrapped explicitly in Resp_Code_List or
                    // Resp_Code_Reference, so the two forms can be told apart.
                    rc = AttachTag(nTagValue, TagEnums.TagType.Explicit, ref byteBuilder);
                    if (Error.Ok == rc)
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode response code. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }


        // <!--             response_code_specifier             -->
        public Error EncodeResponseCodeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            ByteBuilder byteBuilderResCodes = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), child.Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(child,
                                    new AttributeEncoder(EncodeResponseCodeSpecifier), out byteBuilderResCodes);
                                break;
                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(child,
                                    new AttributeEncoder(EncodeResponseCodeSpecifier), out byteBuilderResCodes);
                                break;
                            default:
                                // Every other lookup result, NotFound included, is treated here as
                                // a direct response code row.
                                rc = EncodeDIRECTResponseCode(child, out byteBuilderResCodes);
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilderResCodes)))
                            {
                                byteBuilder.Append(byteBuilderResCodes);
                            }
                        }
                    }
                    if (Error.Ok != rc)
                    {
                        break;
                    }
                }
                if (Error.Ok == rc)
                {
                    // All rows are wrapped together in the ResponseCodeSpecifier tag. An empty
                    // node gives that tag around an empty body.
                    rc = AttachTag((int)TagEnums.ApplicationTag.ResponseCodeSpecifier, TagEnums.TagType.Explicit, ref byteBuilder);
                    if (Error.Ok == rc)
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode response code specifier. " + ex.Message);
                rc = Error.Fail;
            }
            return rc;
        }

        /// <summary>
        /// A Response Code Specifier represents one row in the Response_Codes table which
        /// has the Response_Codes Specifier as the header. This method is a private helper method which helps
        /// in encoding this for the Binary fomat.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Error EncodeDIRECTResponseCode(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byte[] rgEncodedBytes = null;
            int iEncodedLength = 0;
            uint nTagValue = 0;
            byteBuilder = new ByteBuilder();
            ByteBuilder byteBuilderMaskValue = new ByteBuilder();
            ByteBuilder builderType = new ByteBuilder();
            ByteBuilder descBuilder = new ByteBuilder();
            ByteBuilder helpBuilder = new ByteBuilder();

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Child names are compared in upper case, so "value" and "VALUE" are treated
                    // the same.
                    switch (child.Name.ToUpper())
                    {
                        case "VALUE":
                            // The out call replaces byteBuilderMaskValue, so when VALUE appears
                            // twice only the last value is written.
                            rc = EncodeIntegerText(child.ChildNodes[0].InnerText, out byteBuilderMaskValue);
                            break;
                        case "TYPE":
                            // The TYPE child's first child names the ResponseCodeType keyword. Its
                            // value is appended, so repeated TYPE children all appear.
                            if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.ResponseCodeType), child.ChildNodes[0].Name, out nTagValue)) &&
                                Error.Ok == (rc = EncodeInteger(nTagValue, ref rgEncodedBytes, ref iEncodedLength)))
                            {
                                builderType.Append(rgEncodedBytes, iEncodedLength);
                            }
                            break;
                        case "DESCRIPTION":
                            // Description and help are also replaced through out, so the last
                            // occurrence of each is the one written.
                            rc = EncodeDIRECTStringSpecifier(child.ChildNodes[0], out descBuilder);
                            break;
                        case "HELP":
                            rc = EncodeDIRECTStringSpecifier(child.ChildNodes[0], out helpBuilder);
                            break;
                        default:
                            // Any other child name fails the whole row, and nothing is tagged.
                            rc = Error.Fail;
                            break;
                    }
                    if (Error.Ok != rc)
                    {
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // Appending in one fixed order keeps the layout the same however the XML
                    // orders the children.
                    byteBuilder.Append(byteBuilderMaskValue);
                    byteBuilder.Append(builderType);
                    byteBuilder.Append(descBuilder);
                    byteBuilder.Append(helpBuilder);
                    rc = AttachTag((int)TagEnums.ApplicationTag.ResponseCode, TagEnums.TagType.Explicit, ref byteBuilder);
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode direct response code specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        #endregion

        #region remaining Specification Encoding Methods
        /// <summary>
        /// Display and edit formats share the string specifier encoding and differ only in the
        /// outer implicit tag.
        /// </summary>
        public Error EncodeDisplayFormatSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            byte[] bytes = null;
            int length = 0;
            ByteBuilder byteBuilder = new ByteBuilder();
            try
            {
                // The display format is encoded as a full string specifier, so it can itself be
                // IF, SELECT or direct.
                if (Error.Ok == (rc = EncodeStringSpecifier(node, ref bytes, ref length)))
                {
                    byteBuilder.Append(bytes, length);
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.DisplayFormatSpecifier, TagEnums.TagType.Implicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode display format specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Same path as EncodeDisplayFormatSpecifier, except that the outer implicit tag is
        /// EditFormatSpecifier.
        /// </summary>
        public Error EncodeEditFormatSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            byte[] bytes = null;
            int length = 0;
            ByteBuilder byteBuilder = new ByteBuilder();
            try
            {
                if (Error.Ok == (rc = EncodeStringSpecifier(node, ref bytes, ref length)))
                {
                    byteBuilder.Append(bytes, length);
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.EditFormatSpecifier, TagEnums.TagType.Implicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to edit format specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             min_max_value_specifier             -->
        public Error EncodeMinValueSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder;
            // The min and max entry points differ only in the tag passed to the shared helper.
            if (Error.Ok == (rc = EncodeMinMaxValueSpecifier((int)TagEnums.ApplicationTag.MinValSpecifier, node, out byteBuilder)))
            {
                encodedBytes = byteBuilder.ToByteArray();
                nOutLength = byteBuilder.ByteCount;
            }
            return rc;
        }

        public Error EncodeMaxValueSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder;
            if (Error.Ok == (rc = EncodeMinMaxValueSpecifier((int)TagEnums.ApplicationTag.MaxValSpecifier, node, out byteBuilder)))
            {
                encodedBytes = byteBuilder.ToByteArray();
                nOutLength = byteBuilder.ByteCount;
            }
            return rc;
        }

        /// <summary>
        /// For each child, writes a bound index and then that child's expression, and wraps the
        /// whole sequence in the MIN_VALUE or MAX_VALUE tag given by iMinMaxTag.
        /// </summary>
        private Error EncodeMinMaxValueSpecifier(int iMinMaxTag, XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            byte[] encodedBytes = null;
            int encodedLength = 0;
            uint unIndex = UInt32.MaxValue;

            try
            {
                // Each child is one bound, such as <MIN_VALUE2>. The output alternates index,
                // expression, index, expression, in document order.
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Nine, the length of "Min_Value". A longer child name carries an index
                    // suffix.
                    int minmaxsize = VARIABLE.VariableAttrib.Min_Value.ToString().Length;
                    // Only the length of the name is checked, not its text, so any child longer
                    // than nine characters has its tail read as the index.
                    if (child.Name.Length > minmaxsize)
                    {
                        // The suffix is read as the index, so "MIN_VALUE12" gives 12. A name with
                        // no suffix gives index 1.
                        unIndex = Convert.ToUInt32(child.Name.Substring(minmaxsize));
                    }
                    else
                    {
                        unIndex = 1;
                    }
                    if (Error.Ok == (rc = EncodeInteger(unIndex, ref encodedBytes, ref encodedLength)))
                    {
                        byteBuilder.Append(encodedBytes, encodedLength);
                        // EncodeExpressionSpecifier reads this child's first child, so each bound
                        // can itself be IF, SELECT or a direct expression.
                        if (Error.Ok == (rc = EncodeExpressionSpecifier(child, ref encodedBytes, ref encodedLength)))
                        {
                            byteBuilder.Append(encodedBytes, encodedLength);
                        }
                        else
                        {
                            return rc;
                        }
                    }
                    if (Error.Ok != rc)
                    {
                        Trace(TraceType.Debug, "Failed to encode min/max value specifier.");
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    rc = AttachTag(iMinMaxTag, TagEnums.TagType.Explicit, ref byteBuilder);
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode MinMax value specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// The scaling factor is an expression specifier wrapped in the implicit SCALING_FACTOR
        /// tag.
        /// </summary>
        public Error EncodeVariableScalingSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            byte[] bytes = null;
            int length = 0;
            ByteBuilder byteBuilder = new ByteBuilder();
            try
            {
                if (Error.Ok == (rc = EncodeExpressionSpecifier(node, ref bytes, ref length)))
                {
                    byteBuilder.Append(bytes, length);
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.VariableScalingSpecifier, TagEnums.TagType.Implicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode scalling specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             enumeration_specifier             -->
        public Error EncodeEnumerationSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] sequenceBytes = null;
            int sequenceLength = -1;

            try
            {
                // Each child is one enumeration entry. The first failure returns without writing
                // the outputs.
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (Error.Ok == (rc = EncodeEnumerationSequence(child, ref sequenceBytes, ref sequenceLength)))
                    {
                        byteBuilder.Append(sequenceBytes, sequenceLength);
                    }
                    else
                    {
                        return rc;
                    }
                }

                // An empty node still yields the EnumerationSpecifier tag around an empty body.
                if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.EnumerationSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                {
                    encodedBytes = byteBuilder.ToByteArray();
                    nOutLength = byteBuilder.ByteCount;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode enumeration specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// This is an private Helper method used for encoding sequence of enumeration Properties.
        /// This enumeration tags are defined in "meth_defn.specification.xml" as "enumeration_sequence_t".
        /// As there may be three different way specified in specification.
        /// 1>DIRECT Definition
        /// 2>SELECT
        /// 3>IF 
        /// This method will encode one node of type defined above. On successful encoding it returns Error.Ok,
        /// otherwise corresponding Error.
        /// </summary>
        /// <param name="node">A Node of Enumeration Sequence.</param>
        /// <param name="encodedBytes">Memory allocated output bytes.</param>
        /// <param name="nOutLength">Length of the output bytes.</param>
        /// <returns>Returns Error.Ok if Encoding is Successful Otherwise an Error object</returns>
        private Error EncodeEnumerationSequence(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;
            uint nFinalEncodedTag = UInt32.MaxValue;
            try
            {
                // The node's own name, not a child's, selects IF, SELECT or a direct row.
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nFinalEncodedTag = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node,
                                new AttributeEncoder(EncodeEnumerationSpecifier), out byteBuilder);
                            break;

                        case TagEnums.Specifier.SELECT:
                            nFinalEncodedTag = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node,
                                new AttributeEncoder(EncodeEnumerationSpecifier), out byteBuilder);
                            break;
                        default:
                            // Every other result, NotFound included, is treated as a direct
                            // enumeration row.
                            nFinalEncodedTag = (uint)TagEnums.Specifier.DIRECT;
                            ByteBuilder tempBuilder=new ByteBuilder();
                            if (Error.Ok == (rc = EncodeDIRECTEnumerationSequence(node, out tempBuilder)))
                            {
                                byteBuilder.Append(tempBuilder);
                            }
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nFinalEncodedTag, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode enumeration sequence. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Each child is encoded into its own explicitly tagged field: VALUE, DESC, HELP, CLASS,
        /// STATUS_CLASS or ACTION, kept in XML order. The row is then wrapped in Enumeration.
        /// </summary>
        private Error EncodeDIRECTEnumerationSequence(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();

            ByteBuilder tempBuilder = new ByteBuilder();
            byte[] rgEncodedBytes=null;
            int iEncodedLength=0;

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Each case that succeeds sets the tag. A failing case leads to the return
                    // below before the tag is used.
                    int nodeEncodedTag = 0;
                    // The builder is reused for every child, so it is cleared before each one.
                    tempBuilder.Reset();
                    switch (child.Name)
                    {
                        case "value":
                            // The out call replaces tempBuilder, so the Reset above matters only
                            // for the class and status_class branches, which append to it.
                            rc = EncodeIntegerText(child.ChildNodes[0].InnerText, out tempBuilder);
                            nodeEncodedTag = (int)TagEnums.Enumeration.Const_Value;
                            break;
                        case "description":
                            rc = EncodeDIRECTStringSpecifier(child.ChildNodes[0], out tempBuilder);
                            nodeEncodedTag = (int)TagEnums.Enumeration.Description;
                            break;
                        case "help":
                            rc = EncodeDIRECTStringSpecifier(child.ChildNodes[0], out tempBuilder);
                            nodeEncodedTag = (int)TagEnums.Enumeration.Help;
                            break;
                        case "class":
                             Boolean bIsLocal = false;
                             uint nEncodedVal = 0;
                             // The class element's own first child is passed as the CLASS node.
                             // The LOCAL flag and combined value returned here are not used.
                             if (Error.Ok != (rc = EncodeClassSpecifier(child.ChildNodes[0], ref rgEncodedBytes, ref iEncodedLength, ref bIsLocal, ref nEncodedVal)))
                                 break;

                             tempBuilder.Append(rgEncodedBytes, iEncodedLength);
                             nodeEncodedTag = (int)TagEnums.Enumeration.Class;
                             break;
                        case "status_class":
                            uint nStatusVal = 0;
                            uint nStatusClass = 0;
                            nodeEncodedTag = (int)TagEnums.Enumeration.Status;

                            // A status_class with no children still emits its tag around an empty
                            // body.
                            if (!child.HasChildNodes)
                                break;

                            foreach(XmlNode statusClassChild in child.ChildNodes)
                            {
                                if (Error.Ok !=
                                    (rc = TagEnums.EnumNameToValue(typeof(TagEnums.StatusClass), statusClassChild.Name, out nStatusClass)))
                                {
                                    Trace(TraceType.Debug, "Failed to encode status classes");
                                    // This only leaves the inner loop. The rc check below then
                                    // fails the row.
                                    break;
                                }

                                // Status keywords are OR-ed into one mask, so repeating a keyword
                                // has no effect.
                                nStatusVal |= nStatusClass;
                            }
                            if (Error.Ok != rc)
                                break;

                            if (Error.Ok != (rc = EncodeBitString(nStatusVal, ref rgEncodedBytes, ref iEncodedLength)))
                                break;
                            tempBuilder.Append(rgEncodedBytes, iEncodedLength);
                            break;
                        case "action":
                            // The action is the reference inside the action element.
                            rc = EncodeReference(child.ChildNodes[0], out tempBuilder);
                            nodeEncodedTag = (int)TagEnums.Enumeration.Actions;
                            break;
                        default:
                            rc = Error.Fail;
                            break;
                    }
                    // Each field is wrapped in its explicit tag before it is appended, so the row
                    // becomes a sequence of tagged fields.
                    if (Error.Ok != rc ||
                        Error.Ok != (rc = AttachTag(nodeEncodedTag, TagEnums.TagType.Explicit, ref tempBuilder)))
                    {
                        Trace(TraceType.Debug, "Failed to encode DIRECT enumeration Sequence");
                        return rc;
                    }
                    byteBuilder.Append(tempBuilder);
                    
                }
                
                if (Error.Ok == rc)
                {
                    rc = AttachTag((int)TagEnums.ApplicationTag.Enumeration, TagEnums.TagType.Explicit, ref byteBuilder);
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Invaild XML found for enumeration sequence. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             array_name_specifier             -->
        public Error EncodeArrayNameSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            try
            {
                ByteBuilder byteBuilder;
                // Only the first child is encoded, as a reference, and marked REF_ARRAY_NAME.
                if (Error.Ok == (rc = EncodeReference(node.ChildNodes[0], out byteBuilder)))
                {
                    // The reference is wrapped in the implicit ArrayNameSpecifier tag. Other
                    // children are not read.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.ArrayNameSpecifier, TagEnums.TagType.Implicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to array name specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }



        // <!--             operation_specifier             -->
        public Error EncodeOperationSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();

            uint nTagValue = UInt32.MaxValue;
            uint nFinalTag = UInt32.MaxValue;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nFinalTag = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeOperationSpecifier), out byteBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                nFinalTag = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeOperationSpecifier), out byteBuilder);
                                break;

                            // Every other result, NotFound included, becomes a direct operation,
                            // and only the first child is read.
                            default:
                                nFinalTag = (uint)TagEnums.Specifier.DIRECT;
                                rc = EncodeDIRECTOperationSpecifier(node.ChildNodes[0], out byteBuilder);
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nFinalTag, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }

                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode operation specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// EncodeDIRECTOperationSpecifier is an private helper method used for encoding
        /// operation codes for commands.
        /// </summary>
        /// <param name="node">It should pass child node of the "operation"</param>
        /// <param name="byteBuilder">Output encoded bytes</param>
        /// <returns>Error message</returns>
        private Error EncodeDIRECTOperationSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            // Looks up the operation name in upper case. Only the STRING operation (value 5)
            // carries a string specifier body. Every other operation is just its implicit tag.
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            byte[] encodedBytes = null;
            int encodedLength = -1;
            uint nTagValue = 0;

            try
            {
                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(COMMAND.Operation),
                    node.Name.ToUpper(), out nTagValue)))
                {
                    if (nTagValue == (uint)COMMAND.Operation.STRING)
                    {
                        // The operation node itself goes to EncodeStringSpecifier, which reads its
                        // first child as the string or as an IF or SELECT.
                        if (Error.Ok == (rc = EncodeStringSpecifier(node, ref encodedBytes, ref encodedLength)))
                        {
                            byteBuilder.Append(encodedBytes, encodedLength);
                        }
                    }

                    if (Error.Ok == rc)
                    {
                        // The operation value is the implicit tag. For STRING it covers the string
                        // specifier bytes, and for the other operations the body is empty.
                        rc = AttachTag((int)nTagValue,TagEnums.TagType.Implicit, ref byteBuilder);
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode DIRECT operation specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// The optional "number" attribute (0 when it is absent) is inserted before the encoded
        /// children, so it comes first inside the TransTab tag.
        /// </summary>
        public Error EncodeTransactionSpecifierList(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();

            uint transID = 0;
            XmlNode tempTransAttrib;
            ByteBuilder builder;
            byte[] data = null;
            int length = 0;

            try
            {
                // This attribute is not a REFERENCE ATTRIBUTE
                tempTransAttrib = node.Attributes["number"];
                if (tempTransAttrib != null)
                {
                    // Parsed as decimal only, so "0x3" throws and ends as Error.Fail.
                    transID = Convert.ToUInt32(tempTransAttrib.Value);
                }
                else
                {
                    transID = 0;
                }

                builder = null;
                // Each child is one REQUEST, REPLY or RESPONSE_CODES part, kept in document order.
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (Error.Ok == (rc = EncodeTransactionSpecifier(child, out builder)))
                    {
                        byteBuilder.Append(builder);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Failed to encode transaction specifier list.");
                        return rc;
                    }
                }

                if (Error.Ok == rc)
                {
                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(transID, ref data, ref length)))
                    {
                        // The number is put in front only after every part is encoded. number="3"
                        // gives 3 first, then the parts.
                        byteBuilder.InsertAtBegin(data, length);
                        if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.TransactionSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode transaction specifier list. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// REQUEST and REPLY are data field lists and RESPONSE_CODES is a response code specifier.
        /// The child's own enum value becomes the implicit tag.
        /// </summary>
        private Error EncodeTransactionSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;

            uint transTag = 0;
            byteBuilder = new ByteBuilder();
            byte[] bytes = null;
            int length = 0;

            try
            {
                // The child's name must be a TransactionSpecifier keyword, or the lookup error is
                // returned.
                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.TransactionSpecifier), node.Name, out transTag)))
                {
                    switch ((TagEnums.TransactionSpecifier)transTag)
                    {
                        case TagEnums.TransactionSpecifier.REQUEST:
                        case TagEnums.TransactionSpecifier.REPLY:
                            // The REQUEST or REPLY node itself is the data field list, and its
                            // children are the fields.
                            if (Error.Ok == (rc = EncodeDataFieldSpecifier(node, ref bytes, ref length)))
                            {
                                byteBuilder.Append(bytes, length);
                            }
                            break;

                        case TagEnums.TransactionSpecifier.RESPONSE_CODES:
                            // EncodeResponseCodes looks for response_code descendants to choose
                            // between the list and the reference form.
                            if (Error.Ok == (rc = EncodeResponseCodes(node, ref bytes, ref length)))
                            {
                                byteBuilder.Append(bytes, length);
                            }
                            break;
                        default:
                            rc = Error.Fail;
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        rc = AttachTag((int)transTag, TagEnums.TagType.Implicit, ref byteBuilder);
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode transaction specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// The first child decides IF, SELECT or a direct reference. The direct case is recognized
        /// by NotFound from the Specifier lookup.
        /// </summary>
        public Error EncodeReferenceSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();

            try
            {
                if (node.HasChildNodes)
                {
                    uint nTagValue = UInt32.MaxValue;
                    uint opCode = UInt32.MaxValue;

                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeReferenceSpecifier), out byteBuilder);
                                opCode = (uint)TagEnums.Specifier.IF;
                                break;

                            case TagEnums.Specifier.SELECT:
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeReferenceSpecifier), out byteBuilder);
                                opCode = (uint)TagEnums.Specifier.SELECT;
                                break;

                            default:
                                if (Error.NotFound == rc)
                                {
                                    // Only the first child is encoded. Any further children are
                                    // not read.
                                    rc = EncodeReference(node.ChildNodes[0], out byteBuilder);
                                    opCode = (uint)TagEnums.Specifier.DIRECT;
                                }
                                break;
                        }

                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)opCode, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode reference specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeReference(XmlNode node, out ByteBuilder byteBuilder)
        {
            // Passing false means a bare name is resolved in the item table.
            return this.EncodeReference(node, out byteBuilder, false);
        }

        /// <summary>
        /// Dispatches on the reference form, in this order: the node has children, the text ends
        /// with ']', the text contains '.', or it is a plain name. The order matters, because
        /// "A.B[1]" must reach the index path even though it also contains '.'.
        /// </summary>
        private Error EncodeReference(XmlNode node, out ByteBuilder byteBuilder, bool bIsMember)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            SymbolMgr.SymbolData symbolData = new SymbolMgr.SymbolData();

            try
            {
                switch (node.Name)
                {
                    case "reference":
                        // The reference text is the first attribute's value, whatever that
                        // attribute is called. Empty text throws in the ']' test below, and the
                        // catch returns Error.Fail.
                        string refString = node.Attributes[0].Value;
                        if (node.HasChildNodes)
                        {
                            // A reference with child nodes is encoded as a block, whatever its
                            // text looks like.
                            rc = EncodeReferenceWithChildren(node, ref byteBuilder);
                        }
                        else if (refString[refString.Length - 1] == ']')
                        {
                            rc = EncodeReferencesWithIndex(refString, ref byteBuilder);
                        }
                        // Implict Reference. ex: <reference ref="FILTER_TIME_CONST.VALUE"/>
                        else if (refString.Contains("."))
                        {
                            rc = EncodeIndirectReference(refString, ref byteBuilder);
                        }
                        // Explicit Reference. ex: <reference ref="WIDTH_DUAL"/>
                        else
                        {
                            byte[] encodedBytes = null;
                            int encodedLength = 0;
                            // Replaced by the opcode for the symbol's kind before it is used.
                            int opCode = -1;
                            // A bare name resolves as a member only when the caller is encoding
                            // the tail of a dotted path. Otherwise it resolves as a top-level
                            // item.
                            if (bIsMember == true)
                            {
                                if (Error.Ok != (rc = Tokenizer.SymbolMgr.GetDataByMemberName(refString, out symbolData)))
                                    break;
                            }
                            else
                            {
                                if (Error.Ok != (rc = Tokenizer.SymbolMgr.GetDataByItemName(refString, out symbolData)))
                                    break;
                            }

                            // A member symbol takes the indirect-reference opcode of its SubType.
                            // Any other symbol takes the direct reference opcode of its Type.
                            if (symbolData.Type == ItemObject.ItemType.Member)
                            {
                                // For a member, SubType names the kind of the member's value, and
                                // GetIndirectReferenceTag picks the opcode for that kind.
                                if (Error.Ok != (rc = this.GetIndirectReferenceTag((ItemObject.ItemType)symbolData.SubType, out opCode)))
                                    break;
                            }
                            else
                            {
                                if (Error.Ok != (rc = this.GetReferenceTag(symbolData.Type, out opCode)))
                                    break;
                            }

                            // The output is the symbol id as an encoded integer, followed by the
                            // opcode tag attached to it.
                            if (Error.Ok != (rc = UtilityBase.EncodeInteger(symbolData.ID, ref encodedBytes, ref encodedLength)))
                                break;

                            byteBuilder.Append(encodedBytes, encodedLength);
                            rc = AttachTag(opCode, TagEnums.TagType.Implicit, ref byteBuilder);
                        }
                        break;

                    case "SEPARATOR":
                        // Layout markers carry no data. Each is a single implicit tag.
                        rc = AttachTag((int)TagEnums.Reference.separator_ref, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    case "COLUMNBREAK":
                        rc = AttachTag((int)TagEnums.Reference.columnbreak_ref, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    case "ROWBREAK":
                        rc = AttachTag((int)TagEnums.Reference.rowbreak_ref, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    case "integer":
                    case "float":
                    case "string":
                        // A literal inside a reference list is encoded as a full expression and
                        // marked REF_WITH_PARENTHESIS.
                        if (Error.Ok != (rc = EncodeExpression(node, out byteBuilder)))
                            break;
                        rc = AttachTag((int)TagEnums.Reference.reference_with_args, TagEnums.TagType.Implicit, ref byteBuilder);
                        break;

                    default:
                        Trace(TraceType.Error, "Incorrect node.Name: " + node.Name);
                        rc = Error.InvalidXML;
                        break;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode reference. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeReferenceListSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] encodedVal = null;
            int encodedSize = -1;

            try
            {
                // Each child is one list entry. The first failure returns without output.
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (Error.Ok == (rc = EncodeReferenceListSequence(child, ref encodedVal, ref encodedSize)))
                    {
                        byteBuilder.Append(encodedVal, encodedSize);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Failed to encode reference list specifier.");
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // An empty list still yields the ReferenceListSpecifier tag around an empty
                    // body.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.ReferenceListSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode reference list specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        private Error EncodeReferenceListSequence(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node,
                                new AttributeEncoder(EncodeReferenceListSpecifier), out byteBuilder);
                            break;

                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node,
                                new AttributeEncoder(EncodeReferenceListSpecifier), out byteBuilder);
                            break;
                        default:
                            nTagValue = (uint)TagEnums.Specifier.DIRECT;
                            // Any name other than IF or SELECT goes to EncodeReference, which
                            // accepts references, layout markers and literals and rejects the
                            // rest.
                            rc = EncodeReference(node, out byteBuilder);
                            break;
                    }

                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode reference list sequence. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeDataFieldSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] encodedVal = null;
            int encodedSize = -1;

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Each child is one data field. The first failure returns without output.
                    if (Error.Ok == (rc = EncodeDataFieldSequence(child, ref encodedVal, ref encodedSize)))
                    {
                        byteBuilder.Append(encodedVal, encodedSize);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Failed to encode data field specifier.");
                        return rc;
                    }
                }

                if (Error.Ok == rc)
                {
                    // An empty node still yields the DataFieldSpecifier tag around an empty body.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.DataFieldSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode data field specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        private Error EncodeDataFieldSequence(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node,
                                new AttributeEncoder(EncodeDataFieldSpecifier), out byteBuilder);
                            break;
                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node,
                                new AttributeEncoder(EncodeDataFieldSpecifier), out byteBuilder);
                            break;
                        default:
                            nTagValue = (uint)TagEnums.Specifier.DIRECT;
                            rc = EncodeDIRECTDataFieldSequence(node, out byteBuilder);
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode data field sequence. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// A direct data field. The kind follows the last value child seen. The body is written in
        /// a fixed order: integer, reference, mask, float, and then a flags bit string when there
        /// are flags.
        /// </summary>
        private Error EncodeDIRECTDataFieldSequence(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            byte[] encodedBytes = null;
            int encodedLength = 0;
            uint dataFieldTagValue = 0;
            // Starts as integer, so a field with only mask or flag children is tagged integer.
            TagEnums.DataElement dataElement = TagEnums.DataElement.integer;
            float fValue;
            uint ulDataItemFlags = 0;
            Boolean bFlags = false, bHasMask = false;

            ByteBuilder intBuilder = new ByteBuilder();
            ByteBuilder floatBuilder = new ByteBuilder();
            ByteBuilder refBuilder = new ByteBuilder();
            ByteBuilder maskBuilder = new ByteBuilder();

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    switch (child.Name)
                    {
                        case "integer":
                            dataElement = TagEnums.DataElement.integer;
                            // Each value child replaces its builder through out, so a repeated
                            // integer keeps only the last value.
                            rc = EncodeIntegerText(child.InnerText, out intBuilder);
                            break;
                        case "float":
                            // Parsed with the current culture. Unreadable text throws, and the
                            // catch returns Error.Fail.
                            fValue = float.Parse(child.InnerText);
 
                            if (Error.Ok != (rc = EncodeFloat(fValue, out floatBuilder)))
                                break;
                            dataElement = TagEnums.DataElement.floating_ref;
                            break;
                        case "reference":
                            if (Error.Ok != (rc = EncodeReference(child, out refBuilder)))
                                break;
                            dataElement = TagEnums.DataElement.reference;
                            break;
                        case "data_item_mask":
                            rc = EncodeIntegerText(child.InnerText, out maskBuilder);
                            bHasMask = true;
                            break;

                        case "INFO":
                        case "INDEX":
                            // INFO and INDEX flags are OR-ed together. Repeating a flag changes
                            // nothing.
                            if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.DataElementFlags), child.Name, out dataFieldTagValue)))
                            {
                                ulDataItemFlags |= dataFieldTagValue;
                            }
                            bFlags = true;
                            break;

                        default:
                            // Any other child name fails the field.
                            rc = Error.Fail;
                            break;
                    }
                    if (Error.Ok != rc)
                    {
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // Builders for absent parts are empty and add nothing. A reference with
                    // data_item_mask 0xFF and INFO gives the reference bytes, then 255, then the
                    // flags bit string, tagged varref_width_flags.
                    byteBuilder.Append(intBuilder);
                    byteBuilder.Append(refBuilder);
                    byteBuilder.Append(maskBuilder);
                    byteBuilder.Append(floatBuilder);
                }
                // Flags and a mask only change the tag of a reference field: with both it is
                // varref_width_flags, with flags only varref_flags, and with a mask only
                // varref_width. For integer and float fields, mask bytes are still written but the
                // tag stays unchanged.
                if (dataElement == TagEnums.DataElement.reference)
                {
                    if (bFlags && bHasMask != false)
                    {
                        dataElement = TagEnums.DataElement.varref_width_flags;
                    }
                    else if(bFlags)
                    {
                        dataElement = TagEnums.DataElement.varref_flags;
                    }
                    else if (bHasMask)
                    {
                        dataElement = TagEnums.DataElement.varref_width;
                    }
                    if (bFlags)
                    {
                        // Flags are written only for reference fields. INFO or INDEX on an integer
                        // or float field changes nothing in the output.
                        if (Error.Ok == (rc = EncodeBitString(ulDataItemFlags, ref encodedBytes, ref encodedLength)))
                        {
                            byteBuilder.Append(encodedBytes, encodedLength);
                        }
                    }
                }
                if (Error.Ok == rc)
                {
                    rc = AttachTag((int)dataElement, TagEnums.TagType.Implicit, ref byteBuilder);
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode direct data field sequence. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// cause_parameter and effected_parameter are both optional. Each one that is present is
        /// appended in that order. With neither present the output is empty but the result is Ok.
        /// </summary>
        public Error EncodeUnitSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] encodedBuf = null;
            int length = 0;

            try
            {
                // The enum name serves as the XPath, so this finds the first direct child named
                // cause_parameter.
                XmlNode nodeCauseParam = node.SelectSingleNode(UNIT.UnitAttrib.cause_parameter.ToString());
                if (nodeCauseParam != null)
                {
                    // The cause is a single reference specifier, while the effected parameters
                    // below form a reference list.
                    if (Error.Ok == (rc = EncodeReferenceSpecifier(nodeCauseParam, ref encodedBuf, ref length)))
                    {
                        byteBuilder.Append(encodedBuf, length);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Failed to encode cause_parameterfor item: " + Tokenizer.ActiveItem.Name);
                        // Returns Fail, not the inner error code, after naming the active item in
                        // the trace.
                        return Error.Fail;
                    }
                }
                
                XmlNode nodeEffectedParam = node.SelectSingleNode(UNIT.UnitAttrib.effected_parameter.ToString());
                if (nodeEffectedParam != null)
                {
                    if (Error.Ok == (rc = EncodeReferenceListSpecifier(nodeEffectedParam, ref encodedBuf, ref length)))
                    {
                        byteBuilder.Append(encodedBuf, length);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Failed to encode effected_parameter item: " + Tokenizer.ActiveItem.Name);
                        return Error.Fail;
                    }
                }
                
                if (Error.Ok == rc)
                {
                    encodedBytes = byteBuilder.ToByteArray();
                    nOutLength = byteBuilder.ByteCount;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode unit specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeRefreshSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] encodedBuf = null;
            int length = 0;

            try
            {
               // Unlike the unit specifier, both the cause and the effected parameters are
               // reference lists here.
               XmlNode nodeCauseParam = node.SelectSingleNode(REFRESH.RefreshAttrib.cause_parameter.ToString());
                    if (nodeCauseParam != null)
                    {
                        if (Error.Ok == (rc = EncodeReferenceListSpecifier(nodeCauseParam, ref encodedBuf, ref length)))
                        {
                            byteBuilder.Append(encodedBuf, length);
                        }
                        else
                        {
                            Trace(TraceType.Debug, "Failed to encode cause_parameterfor item: " + Tokenizer.ActiveItem.Name);
                            return Error.Fail;
                        }
                    }

                    XmlNode nodeEffectedParam = node.SelectSingleNode(REFRESH.RefreshAttrib.effected_parameter.ToString());
                    if (nodeEffectedParam != null)
                    {
                        if (Error.Ok == (rc = EncodeReferenceListSpecifier(nodeEffectedParam, ref encodedBuf, ref length)))
                        {
                            byteBuilder.Append(encodedBuf, length);
                        }
                        else
                        {
                            Trace(TraceType.Debug, "Failed to encode effected_parameter item: " + Tokenizer.ActiveItem.Name);
                            return Error.Fail;
                        }
                    }

                    if (Error.Ok == rc)
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode referesh specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeMenuItemsSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            ByteBuilder tmpBuilder;
            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Each child becomes one tagged menu entry. The first failure returns without
                    // output.
                    if (Error.Ok == (rc = EncodeMenuItemSequence(child, out tmpBuilder)))
                    {
                        byteBuilder.Append(tmpBuilder);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Invalid XML found for menu items.");
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // An empty node still yields the MenuItemSpecifier tag around an empty body.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.MenuItemSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode menu items specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        private Error EncodeMenuItemSequence(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                    node.Name, out nTagValue)))
                {

                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node,
                                new AttributeEncoder(EncodeMenuItemsSpecifier), out byteBuilder);
                            break;

                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node,
                                new AttributeEncoder(EncodeMenuItemsSpecifier), out byteBuilder);
                            break;

                        default:
                            // Only NotFound leads to a direct entry, whose children are flags and
                            // references.
                            if (Error.NotFound == rc)
                            {
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                rc = EncodeDIRECTMenuItemsSpecifier(node, out byteBuilder);
                            }
                            break;
                    }
                }

                // This check sits outside the lookup test, but a Fail lookup leaves rc non-Ok, so
                // no tag is attached then.
                if (Error.Ok == rc)
                {
                    rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder);
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode menu items specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Menu flag keywords are OR-ed together, and references are appended in document order.
        /// The flags bit string always comes last, and is written even when no flag is set.
        /// </summary>
        private Error EncodeDIRECTMenuItemsSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            ByteBuilder refBuilder = null;
            uint nFlags = 0;
            uint nTagValue = 0;
            byte[] encodedBval = null;
            int encodedBvalLength = 0;

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // A child whose name is a MenuItem keyword is a flag.
                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.MenuItem), child.Name, out nTagValue)))
                    {
                        // A name found in MenuItem is a flag, so it is never also tried as a
                        // reference.
                        nFlags |= nTagValue;
                    }
                    else if (Error.Ok == (rc = EncodeReference(child, out refBuilder)))
                    {
                        byteBuilder.Append(refBuilder);
                    }
                    if (Error.Ok != rc)
                    {
                        Trace(TraceType.Debug, "Failed to encode direct menu item.");
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // With no flags the mask is 0, and the bit string is still written after the
                    // references.
                    if (Error.Ok == (rc = EncodeBitString(nFlags, ref encodedBval, ref encodedBvalLength)))
                    {
                        byteBuilder.Append(encodedBval, encodedBvalLength);
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode direct menu items specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }


        // <!--             style_specifier             -->
        public Error EncodeStyleSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeStyleSpecifier), out byteBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeStyleSpecifier), out byteBuilder);
                                break;

                            default:
                                if (Error.NotFound == rc)
                                {
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    uint styleValue=0;
                                    // The direct style keyword is looked up in MenuStyle. An
                                    // unknown name returns that lookup error.
                                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.MenuStyle),
                                        node.ChildNodes[0].Name, out styleValue)))
                                    {
                                        // Only App_Specific has a body, which is a direct string.
                                        // The other styles are just their tag.
                                        switch ((TagEnums.MenuStyle)styleValue)
                                        {
                                            case TagEnums.MenuStyle.WINDOW:
                                            case TagEnums.MenuStyle.DIALOG:
                                            case TagEnums.MenuStyle.PAGE:
                                            case TagEnums.MenuStyle.GROUP:
                                            case TagEnums.MenuStyle.MENU:
                                            case TagEnums.MenuStyle.TABLE:
                                                // These styles are written as their own implicit tag
                                                // with no body.
                                                rc = AttachTag((int)styleValue, TagEnums.TagType.Implicit, ref byteBuilder);
                                                break;
                                            case TagEnums.MenuStyle.App_Specific:
                                                // The first child of the App_Specific element is the
                                                // string, encoded as a direct string.
                                                if (Error.Ok != (rc = EncodeDIRECTStringSpecifier(node.ChildNodes[0].FirstChild, out byteBuilder)))
                                                    break;
                                                rc = AttachTag((int)styleValue, TagEnums.TagType.Implicit, ref byteBuilder);
                                                break;
                                            default: // should never reach here.
                                                rc = Error.Fail;
                                                break;
                                        }
                                    }  
                                }
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode style specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             access_specifier             -->
        public Error EncodeAccessSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = uint.MaxValue;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeAccessSpecifier), out byteBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeAccessSpecifier), out byteBuilder);
                                break;

                            default:
                                // This direct branch runs for any other lookup result, and the
                                // MenuAccess lookup then decides.
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                uint accessValue=0;
                                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.MenuAccess),
                                    node.ChildNodes[0].Name, out accessValue)))
                                {
                                    // The access value itself becomes the implicit tag, with no
                                    // body.
                                    rc = AttachTag((int)accessValue, TagEnums.TagType.Implicit, ref byteBuilder);
                                }
                                break;
                        }

                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode access specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeEntrySpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeEntrySpecifier), out byteBuilder);

                                break;

                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeEntrySpecifier), out byteBuilder);
                                break;

                            default:
                                if(Error.NotFound == rc)
                                {
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    uint entryValue=0;
                                    byte[] entryBytes = null;
                                    int entryLength = 0;

                                    // Unlike access and style, the entry value is written as an
                                    // integer body, not used as a tag.
                                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Entry), node.ChildNodes[0].Name, out entryValue)))
                                    {
                                        if (Error.Ok == (rc = EncodeInteger(entryValue, ref entryBytes, ref entryLength)))
                                        {
                                            byteBuilder.Append(entryBytes, entryLength);
                                        }
                                    }
                                }
                                break;
                        }

                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode entry specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             purpose_specifier             -->
        public Error EncodePurposeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            // ChildNodes[0] is read below without a HasChildNodes check. An empty node throws
            // there, and the catch returns Error.Fail.
            try
            {
                // encode the purpose specifier. we need to check what type is specifier which "IF" or "SELECT" or "String". 
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                    node.ChildNodes[0].Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node.ChildNodes[0],
                                new AttributeEncoder(EncodePurposeSpecifier), out byteBuilder);
                            break;

                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                new AttributeEncoder(EncodePurposeSpecifier), out byteBuilder);
                            break;
                        default:
                            if (Error.NotFound == rc)
                            {
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                // The whole node is passed on, so each child is read as a purpose
                                // keyword or a help string.
                                rc = EncodeDIRECTPurposeSpecifier(node, out byteBuilder);
                            }
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue,
                            TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength =  byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode purpose specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Purpose keywords are OR-ed into a bit string. A &lt;string&gt; child, if present, is
        /// encoded as help and appended after the flags. The whole thing is wrapped in LIST.
        /// </summary>
        private Error EncodeDIRECTPurposeSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            ByteBuilder helpBuilder=null;
            uint nFlags=0;
            uint nTagValue=0;
            byte[] encodedBval=null;
            int encodedBValLength=0;
                    
            // An unknown child name makes the lookup fail and returns at once.
            foreach(XmlNode child in node.ChildNodes)
            {
                // A string child holds the help text. A second string replaces the first.
                if(child.Name == "string")
                {
                     rc=EncodeDIRECTStringSpecifier(child, out helpBuilder);
                }
                else
                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.MenuPurpose),
                        child.Name, out nTagValue)))
                {
                    nFlags |= nTagValue;
                }
                if (Error.Ok != rc)
                {
                    return rc;
                }
            }

            if (Error.Ok == (rc = EncodeBitString(nFlags, ref encodedBval, ref encodedBValLength)))
            {
                byteBuilder.Append(encodedBval, encodedBValLength);
            }
            else
            {
                Trace(TraceType.Debug, "Invalid XML found for Purpose specifier.");
                return rc;
            }
            
            // The help string is optional. An absent or empty one adds no bytes.
            if (null != helpBuilder && 0 != helpBuilder.ByteCount)
            {
                byteBuilder.Append(helpBuilder);
            }

            // Purpose is attached here, and the caller then adds DIRECT around it.
            rc = AttachTag((int)TagEnums.ApplicationTag.Purpose, TagEnums.TagType.Explicit, ref byteBuilder);

            return rc;
        }

        public Error EncodeMethodDefinition(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;

            try
            {
                // Only a direct child named code is used.
                XmlNode codeForMethod = node.SelectSingleNode("code");

                if (codeForMethod != null)
                {
                    // The method body is wrapped in braces and ends with a NUL character before
                    // being written as a byte string.
                    string definition = "{" + codeForMethod.InnerText + "}" + "\x0";
                    // EncodeByteString writes straight into the caller's buffer and length.
                    rc = UtilityBase.EncodeByteString(definition, ref encodedBytes, ref nOutLength);
                }
                else
                {
                    Trace(TraceType.Debug, "Invalid XML for method definition.");
                    rc = Error.Fail;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode method definition. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// The result starts as Fail, so a node with no children, or an unknown type name, produces
        /// no bytes.
        /// </summary>
        public Error EncodeMethodTypeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Fail;
            TagEnums.MethodTypeSpecifier methodType;
            byte[] rgEncodedBytes = null;
            int iEncodedLength = 0;
            ByteBuilder byteBuilder = new ByteBuilder();

            try
            {
               if (node.HasChildNodes)
                {
                    // GetMethodTypeTag maps the first child's name to a MethodTypeSpecifier, whose
                    // value is written as a plain integer with no tag.
                    if (Error.Ok == (rc = TagEnums.GetMethodTypeTag(node.ChildNodes[0].Name, out methodType)))
                    {
                        if (Error.Ok ==
                            (rc = EncodeInteger((uint)methodType, ref rgEncodedBytes, ref iEncodedLength)))
                        {
                            byteBuilder.Append(rgEncodedBytes, iEncodedLength);
                        }
                    }
                }
                if (Error.Ok == rc)
                {
                    encodedBytes = byteBuilder.ToByteArray();
                    nOutLength = byteBuilder.ByteCount;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode method type specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Each parameter is written as: type, call-by-reference bits, then IDEN holding the name's
        /// encoded byte length followed by the name. Each parameter is wrapped in
        /// EachMethodParameter and the list in AllMethodParameters. Every child needs a
        /// "call_by_reference" attribute, or the null access throws.
        /// </summary>
        public Error EncodeMethodParametersSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            ByteBuilder paramBuilder = new ByteBuilder();
            ByteBuilder nameBuilder = new ByteBuilder();
            byte[] encodedVal = null;
            int encodedLength = -1;


            try
            {
                TagEnums.MethodTypeSpecifier methodType;
                uint uCallByReference;

                foreach (XmlNode child in node.ChildNodes)
                {
                    if (Error.Ok == (rc = TagEnums.GetMethodTypeTag(child.Name, out methodType)))
                    {
                        if (Error.Ok == (rc = EncodeInteger((uint)methodType, ref encodedVal, ref encodedLength)))
                        {
                            // paramBuilder and nameBuilder are reused for every parameter and
                            // cleared before each one.
                            paramBuilder.Reset();
                            paramBuilder.Append(encodedVal, encodedLength);
                            // GetCallByReferenceModifier maps the attribute text to modifier bits.
                            uCallByReference = TagEnums.GetCallByReferenceModifier(child.Attributes["call_by_reference"].Value);
                            if (Error.Ok == (rc = EncodeBitString(uCallByReference, ref encodedVal, ref encodedLength)))
                            {
                                paramBuilder.Append(encodedVal, encodedLength);
                                // The element's text is the parameter name.
                                if (Error.Ok == (rc = EncodeByteString(child.InnerText, ref encodedVal, ref encodedLength)))
                                {
                                    nameBuilder.Reset();
                                    nameBuilder.Append(encodedVal, encodedLength);
                                    // The length prefix is the size of the encoded byte string,
                                    // not the character count, and it is inserted before those
                                    // bytes.
                                    if (Error.Ok == (rc = EncodeInteger((uint)encodedLength, ref encodedVal, ref encodedLength)))
                                    {
                                        // The prefix value was read from encodedLength before the
                                        // ref argument overwrote it. A name whose byte string is 6
                                        // bytes long therefore gets the prefix 6.
                                        nameBuilder.InsertAtBegin(encodedVal, encodedLength);
                                        if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.NameString, TagEnums.TagType.Implicit, ref nameBuilder)))
                                        {
                                            paramBuilder.Append(nameBuilder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The first failing parameter stops the loop before its partly built bytes are
                    // wrapped.
                    if (Error.Ok != rc)
                    {
                        break;
                    }
                    // Each finished parameter gets its own explicit tag before it joins the list.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.MethodParameter, TagEnums.TagType.Explicit, ref paramBuilder)))
                    {
                        byteBuilder.Append(paramBuilder);
                    }
                }
                if (Error.Ok == rc)
                {
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.MethodParameterSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode method parameter specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeMemberSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            ByteBuilder entryBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // The first child that fails stops the loop, and the member list is not
                    // emitted.
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        child.Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(child,
                                    new AttributeEncoder(EncodeMemberSpecifier), out entryBuilder);
                                break;
                            
                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(child,
                                    new AttributeEncoder(EncodeMemberSpecifier), out entryBuilder);
                                break;

                            default:
                                // Only NotFound leads to a direct member entry.
                                if (Error.NotFound == rc)
                                {
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    rc = EncodeDirectMemberSpecifier(child, out entryBuilder);
                                }
                                break;
                        }
                    }
                    // This test also runs after a Fail lookup. rc is then non-Ok, and the loop
                    // ends below.
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue,
                            TagEnums.TagType.Explicit, ref entryBuilder)))
                        {
                            byteBuilder.Append(entryBuilder);
                        }
                    }
                    if (Error.Ok != rc)
                    {
                        break;
                    }
                }

                if (Error.Ok == rc)
                {
                    // An empty node still yields the MemberSpecifier tag around an empty body.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.MemberSpecifier,
                        TagEnums.TagType.Explicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode member specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Writes the member id, member reference, description and help in that fixed order,
        /// whatever order the XML uses. Unknown child names are ignored.
        /// </summary>
        private Error EncodeDirectMemberSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            uint memberId = 0;
            byte[] rgEncodedBytes = null;
            int iEncodedLength = -1;
            ByteBuilder helpBuilder = new ByteBuilder();
            ByteBuilder memberIdBuilder = new ByteBuilder();
            ByteBuilder descBuilder = new ByteBuilder();
            ByteBuilder referenceBuilder = new ByteBuilder();

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    switch (child.Name)
                    {
                        case "member_identifier":
                            // The member name is the first attribute of the identifier's first
                            // child.
                            string strMemberName= child.ChildNodes[0].Attributes[0].Value;
                            // The member id is resolved on the fly from the MEMBER_NAME string
                            // through the symbol table manager.
                            if (Error.Ok != rc || 
                                Error.Ok != (rc = Tokenizer.SymbolMgr.GetMemberID(strMemberName, out memberId)) ||
                                Error.Ok != (rc = UtilityBase.EncodeInteger(memberId, ref rgEncodedBytes, ref iEncodedLength)))
                            {
                                break;
                            }
                            memberIdBuilder.Append(rgEncodedBytes, iEncodedLength);
                            break;

                        case "member_reference":
                            // The member reference is the first child of member_reference.
                            rc = EncodeReference(child.ChildNodes[0], out referenceBuilder);
                            break;
                        case "description":
                            rc = EncodeDIRECTStringSpecifier(child.ChildNodes[0], out descBuilder);
                            break;

                        case "help":
                            rc = EncodeDIRECTStringSpecifier(child.ChildNodes[0], out helpBuilder);
                            break;

                        default:
                            break;
                    }
                    if (Error.Ok != rc)
                    {
                        break;
                    }
                }
                if (Error.Ok == rc)
                {
                    byteBuilder.Append(memberIdBuilder);
                    byteBuilder.Append(referenceBuilder);
                    byteBuilder.Append(descBuilder);
                    byteBuilder.Append(helpBuilder);

                    rc = AttachTag((int)TagEnums.ApplicationTag.Member, TagEnums.TagType.Explicit, ref byteBuilder);
                }
                else
                {
                    Trace(TraceType.Debug, "Failed to encode direct member specifier. ");
                    return rc;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode direct member specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeBlockBTypeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            byte[] rgEncodedBytes = null;
            int iEncodedLength = 0;
            uint nTagValue = 0;
            ByteBuilder byteBuilder = new ByteBuilder();
            
            try
            {
                // The first child's name must be a BLOCK_B type. Its value is written as a plain
                // integer with no tag.
                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(BLOCK.BlockBTypes), node.ChildNodes[0].Name, out nTagValue)))
                {
                    if (Error.Ok == (rc = EncodeInteger(nTagValue, ref rgEncodedBytes, ref iEncodedLength)))
                    {
                        byteBuilder.Append(rgEncodedBytes, iEncodedLength);
                    }
                }
                // On failure, the lookup or encoding error is traced and returned, and the outputs
                // are left untouched.
                if (Error.Ok == rc)
                {
                    encodedBytes = byteBuilder.ToByteArray();
                    nOutLength = byteBuilder.ByteCount;
                }
                else
                {
                    Trace(TraceType.Debug, "Invalid XML found for BlockB type.");
                    return rc;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode Block_B type specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        public Error EncodeElementsSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            byte[] rgEncodedBytes = null;
            int iEncodedLength = 0;
            ByteBuilder byteBuilder = new ByteBuilder();

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {

                    // Each child is one element entry. The first failure returns without output.
                    if (Error.Ok == (rc = EncodeElementSequence(child, ref rgEncodedBytes, ref iEncodedLength)))
                    {
                        byteBuilder.Append(rgEncodedBytes, iEncodedLength);
                    }
                    else
                    {
                        Trace(TraceType.Debug, "Invalid XML found for element specifier.");
                        return rc;
                    }
                }
                if (Error.Ok == rc)
                {
                    // An empty node still yields the ElementSpecifier tag around an empty body.
                    if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.ElementSpecifier,
                        TagEnums.TagType.Explicit, ref byteBuilder)))
                    {
                        encodedBytes = byteBuilder.ToByteArray();
                        nOutLength = byteBuilder.ByteCount;
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode Block_B type specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        private Error EncodeElementSequence(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier), node.Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node,
                                new AttributeEncoder(EncodeElementsSpecifier), out byteBuilder);
                            break;

                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node,
                                new AttributeEncoder(EncodeElementsSpecifier), out byteBuilder);
                            break;

                        default:
                            // Only NotFound leads to a direct element.
                            if (Error.NotFound == rc)
                            {
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                rc = EncodeDirectElementSpecifier(node, out byteBuilder);
                            }
                            break;
                    }

                    if (Error.Ok == rc)
                    {
                        if (Error.Ok ==(rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit,
                            ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode element sequence. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Writes the element's index, reference, description and help in that fixed order, under
        /// ElementDef. An unknown child name fails the element.
        /// </summary>
        private Error EncodeDirectElementSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            ByteBuilder indexBuilder = new ByteBuilder();
            ByteBuilder referenceBuilder = new ByteBuilder();
            ByteBuilder helpBuilder = new ByteBuilder();
            ByteBuilder descBuilder = new ByteBuilder();
            
            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    switch (child.Name)
                    {
                        case "element_index":
                            // Index text follows the integer prefix rules, so "0x10" gives 16.
                            rc = EncodeIntegerText(child.InnerText, out indexBuilder);
                            break;

                        case "element_reference":
                            // The first child of each wrapper element holds the actual value.
                            rc = EncodeReference(child.FirstChild, out referenceBuilder);
                            break;

                        case "description":
                            rc = EncodeDIRECTStringSpecifier(child.FirstChild, out descBuilder);
                            break;
                       
                        case "help":
                            rc = EncodeDIRECTStringSpecifier(child.FirstChild, out helpBuilder);
                            break;

                        default:
                            rc = Error.Fail;
                            break;
                    }
                    if (Error.Ok != rc)
                    {
                        break;
                    }
                }
                if (Error.Ok == rc)
                {
                    byteBuilder.Append(indexBuilder);
                    byteBuilder.Append(referenceBuilder);
                    byteBuilder.Append(descBuilder);
                    byteBuilder.Append(helpBuilder);
                    rc = AttachTag((int)TagEnums.ApplicationTag.Element, TagEnums.TagType.Explicit, ref byteBuilder);
                }
                if (Error.Ok != rc)
                {
                    Trace(TraceType.Debug, "Invalid XML found direct element specifier.");
                    return rc;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode direct element specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             display_size_specifier             -->
        public Error EncodeDisplaySizeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = uint.MaxValue;
            try
            {
                // ChildNodes[0] is read without a HasChildNodes check. An empty node throws, and
                // the catch returns Error.Fail.
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                    node.ChildNodes[0].Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node.ChildNodes[0],
                                new AttributeEncoder(EncodeDisplaySizeSpecifier), out byteBuilder);
                            break;
                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                new AttributeEncoder(EncodeDisplaySizeSpecifier), out byteBuilder);
                            break;

                        default:
                            if (Error.NotFound == rc)
                            {
                                byte[] sizeBytes = null;
                                int sizeLength = 0;
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                uint sizeValue=0;
                                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.DisplaySize),
                                    node.ChildNodes[0].Name, out sizeValue)))
                                {
                                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(sizeValue, ref sizeBytes, ref sizeLength)))
                                    {
                                        // The size value is tagged DISPLAY_SIZE before the DIRECT
                                        // wrapper is added.
                                        byteBuilder.Append(sizeBytes, sizeLength);
                                        rc = AttachTag((int)TagEnums.ApplicationTag.DisplaySize, TagEnums.TagType.Implicit, ref byteBuilder);
                                    }
                                }
                            }
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode display size specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             chart_type_specifier             -->
        public Error EncodeChartTypeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = uint.MaxValue;
            try
            {
                // As with display size, an empty node throws on ChildNodes[0] and ends as
                // Error.Fail.
                if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                    node.ChildNodes[0].Name, out nTagValue)))
                {
                    switch ((TagEnums.Specifier)nTagValue)
                    {
                        case TagEnums.Specifier.IF:
                            nTagValue = (uint)TagEnums.Specifier.IF;
                            rc = EncodeIFAttribute(node.ChildNodes[0],
                                new AttributeEncoder(EncodeChartTypeSpecifier), out byteBuilder);
                            break;

                        case TagEnums.Specifier.SELECT:
                            nTagValue = (uint)TagEnums.Specifier.SELECT;
                            rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                new AttributeEncoder(EncodeChartTypeSpecifier), out byteBuilder);
                            break;
                        default:
                            if (Error.NotFound == rc)
                            {
                                byte[] chartTypeBytes = null;
                                int chartTypeLength = 0;
                                nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                uint chartTypeValue=0;
                                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.ChartType),
                                    node.ChildNodes[0].Name, out chartTypeValue)))
                                {
                                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(chartTypeValue, ref chartTypeBytes, ref chartTypeLength)))
                                    {
                                        byteBuilder.Append(chartTypeBytes, chartTypeLength);
                                        // The chart type value is tagged TYPE before the DIRECT
                                        // wrapper is added.
                                        rc = AttachTag((int)TagEnums.ApplicationTag.ChartType, TagEnums.TagType.Implicit, ref byteBuilder);
                                    }
                                }
                            }
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue,
                            TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode chart type specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             axis_scaling_specifier             -->
        public Error EncodeAxisScalingSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeAxisScalingSpecifier), out byteBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeAxisScalingSpecifier), out byteBuilder);
                                break;

                            default:
                                if (Error.NotFound == rc)
                                {
                                    byte[] scalingBytes = null;
                                    int scalingLength = 0;
                                    uint scalingValue=0;
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    // Unlike display size and chart type, the direct axis scaling
                                    // value gets no inner tag, only the DIRECT wrapper.
                                    if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.AxisScaling),
                                        node.ChildNodes[0].Name, out scalingValue)))
                                    {
                                        if (Error.Ok == (rc = UtilityBase.EncodeInteger(scalingValue, ref scalingBytes, ref scalingLength)))
                                        {
                                            byteBuilder.Append(scalingBytes, scalingLength);
                                        }
                                    }
                                }
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nTagValue,
                                TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength = byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode axis scaling specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }
        public Error EncodeLineTypeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = 0;

            try
            {
                if (node.HasChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        node.ChildNodes[0].Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeLineTypeSpecifier), out byteBuilder);
                                break;
                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(node.ChildNodes[0],
                                    new AttributeEncoder(EncodeLineTypeSpecifier), out byteBuilder);
                                break;

                            default:
                                if (Error.NotFound == rc)
                                {
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    ByteBuilder builder;
                                    // Only the first child is read as the line type.
                                    if (Error.Ok == (rc = EncodeDIRECTLineTypeSpecifier(node.ChildNodes[0], out builder)))
                                    {
                                        byteBuilder.Append(builder);
                                    }
                                }
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            if (Error.Ok == (rc = AttachTag((int)nTagValue,
                                TagEnums.TagType.Explicit, ref byteBuilder)))
                            {
                                encodedBytes = byteBuilder.ToByteArray();
                                nOutLength =  byteBuilder.ByteCount;
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode line type specifier." + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Named line types are implicit tags, and DATA also writes a 0. A name such as "DATA3" is
        /// not in the enum, so it takes the last branch and writes 3 under DataLineZ.
        /// </summary>
        private Error EncodeDIRECTLineTypeSpecifier(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            byte[] encodedBytes = null;
            uint nTagValue = 0;
            int encodedLength = 0;

            try
            {
                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.LineType), node.Name, out nTagValue)))
                {
                    switch ((TagEnums.LineType)nTagValue)
                    {
                        // Plain DATA writes 0 as its value.
                        case TagEnums.LineType.DATA:
                            if (Error.Ok 
                                != (rc = UtilityBase.EncodeInteger(0,ref encodedBytes, ref encodedLength)))
                            {
                                break;
                            }
                            byteBuilder.Append(encodedBytes, encodedLength);
                            break;
                        // Limit and transparent lines have no body, only their tag.
                        case TagEnums.LineType.LOW_LOW_LIMIT:
                        case TagEnums.LineType.LOW_LIMIT:
                        case TagEnums.LineType.HIGH_LIMIT:
                        case TagEnums.LineType.HIGH_HIGH_LIMIT:
                        case TagEnums.LineType.TRANSPARENT:
                            break;

                        default:
                            rc = Error.Fail;
                            break;
                    }
                    if (Error.Ok == rc)
                    {
                        rc = AttachTag((int)nTagValue,TagEnums.TagType.Implicit, ref byteBuilder);
                    }
                }
                else if (node.Name.Length > 4 && node.Name.Substring(0, 4) == "DATA")
                {
                    // The text after "DATA" must be decimal digits, or Convert throws.
                    uint unVal = Convert.ToUInt32(node.Name.Substring(4));
                    // "DATA12" gives 12, written under the DATA tag just as plain DATA is.
                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(unVal, ref encodedBytes, ref encodedLength)))
                    {
                        byteBuilder.Append(encodedBytes, encodedLength);
                        rc = AttachTag((int)TagEnums.LineType.DATA, TagEnums.TagType.Implicit, ref byteBuilder);
                    }
                }
                else
                {
                    rc = Error.Fail;
                }
            }
            catch (SystemException ex)
            {
                // When Convert throws in the DATA-suffix branch, rc still holds the failed
                // LineType lookup result, so a non-Ok value comes back without becoming Fail.
                Trace(TraceType.Debug, "Failed to encode line type." + ex.Message);
                return rc;
            }
            return rc;
        }

        // <!--             waveform_specifier             -->
        public Error EncodeWaveformTypeSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] rgEncodedBytes = null;
            uint nTagValue = 0;
            int iEncodedLength = 0;

            try
            {
                // Writes the waveform type's value under the implicit TYPE tag, the same tag the
                // direct chart type uses.
                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.WaveformType), node.ChildNodes[0].Name, out nTagValue)))
                {
                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(nTagValue, ref rgEncodedBytes, ref iEncodedLength)))
                    {
                        byteBuilder.Append(rgEncodedBytes, iEncodedLength);
                        if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.WaveformTypeSpecifier, TagEnums.TagType.Implicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode waveform type specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        // <!--             orientation_specifier             -->
        public Error EncodeOrientationSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            byte[] rgEncodedBytes = null;
            uint nTagValue = 0;
            int iEncodedLength = 0;

            try
            {
                // Orientation has no IF or SELECT form. The first child's name must be an
                // Orientation keyword.
                if (Error.Ok == (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Orientation), node.ChildNodes[0].Name, out nTagValue)))
                {
                    if (Error.Ok == (rc = UtilityBase.EncodeInteger(nTagValue, ref rgEncodedBytes, ref iEncodedLength)))
                    {
                        byteBuilder.Append(rgEncodedBytes, iEncodedLength);
                        if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.OrientationSpecifier, TagEnums.TagType.Implicit, ref byteBuilder)))
                        {
                            encodedBytes = byteBuilder.ToByteArray();
                            nOutLength = byteBuilder.ByteCount;
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode orientation specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Each child becomes an IF, SELECT or DIRECT vector list entry, and all of them are
        /// wrapped in Vectors.
        /// </summary>
        public Error EncodeVectorSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            ByteBuilder entryBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;

            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        child.Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(child,
                                    new AttributeEncoder(EncodeVectorSpecifier), out entryBuilder);
                                break;

                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(child,
                                    new AttributeEncoder(EncodeVectorSpecifier), out entryBuilder);
                                break;

                            default:
                                if (Error.NotFound == rc)
                                {
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    // A direct vector goes to EncodeVectorList, which adds the
                                    // VectorList tag.
                                    rc = EncodeVectorList(child, out entryBuilder);
                                }
                                break;
                        }
                    }
                    if (Error.Ok == rc)
                    {
                        if (Error.Ok == (rc = AttachTag((int)nTagValue,
                           TagEnums.TagType.Explicit, ref entryBuilder)))
                        {
                            byteBuilder.Append(entryBuilder);
                        }
                    }
                    if (Error.Ok != rc)
                    {
                        return rc;
                    }
                }

                // An empty node still yields the VectorSpecifier tag around an empty body.
                if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.VectorSpecifier,
                    TagEnums.TagType.Explicit, ref byteBuilder)))
                {
                    encodedBytes = byteBuilder.ToByteArray();
                    nOutLength = byteBuilder.ByteCount;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode vector specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        private Error EncodeVectorList(XmlNode node, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            byteBuilder = new ByteBuilder();
            ByteBuilder byteBuilderVector = new ByteBuilder();

            byteBuilderVector.Reset();
            if (Error.Ok == (rc = EncodeVector(node, ref byteBuilderVector)))
            {
                // Each vector is wrapped in VectorList before it is returned.
                if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.VectorList, TagEnums.TagType.Explicit, ref byteBuilderVector)))
                {
                    byteBuilder.Append(byteBuilderVector);
                }
            }

            return rc;
        }

        /// <summary>
        /// The vector's first child is assumed to be its label string, and the loop starts at 1 for
        /// that reason. The remaining children are references. These are wrapped in Vector, and the
        /// label bytes are then inserted in front of that tag.
        /// </summary>
        private Error EncodeVector(XmlNode node, ref ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;
            ByteBuilder refBuilder = new ByteBuilder();
            ByteBuilder labelBuilder = new ByteBuilder();

            try
            {
                if (node.HasChildNodes)
                {
                    // SelectSingleNode finds the first <string> anywhere among the children, but
                    // the loop below still skips only position 0.
                    XmlNode strNode = node.SelectSingleNode("string");
                    if (null == strNode || Error.Ok != (rc = EncodeDIRECTStringSpecifier(strNode, out labelBuilder)))
                    {
                        Trace(TraceType.Debug, "Invalid XML found for vector.");
                        return rc;
                    }

                    // The children after the first are references, each appended in order.
                    for (int iCounter = 1; iCounter < node.ChildNodes.Count; iCounter++)
                    {
                        refBuilder.Reset();
                        if (Error.Ok == (rc = EncodeReference(node.ChildNodes[iCounter], out refBuilder)))
                        {
                            byteBuilder.Append(refBuilder);
                        }
                        else
                        {
                            return rc;
                        }
                    }

                    if (Error.Ok == rc)
                    {
                        // The Vector tag is applied to the references, and the label is placed in
                        // front of it afterwards, so the label sits outside that tag.
                        if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.Vector, TagEnums.TagType.Explicit, ref byteBuilder)))
                        {
                            byteBuilder.InsertAtBegin(labelBuilder.ToByteArray(), labelBuilder.ByteCount);
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode vector. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        /// <summary>
        /// Each child becomes an IF, SELECT or DIRECT string entry. The whole list is wrapped in
        /// RoleList. The first failure returns without output.
        /// </summary>
        public Error EncodeRoleSpecifier(XmlNode node, ref byte[] encodedBytes, ref int nOutLength)
        {
            Error rc = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();
            uint nTagValue = UInt32.MaxValue;
            try
            {
                ByteBuilder tmpBuilder;
                foreach (XmlNode child in node.ChildNodes)
                {
                    tmpBuilder = new ByteBuilder();
                    if (Error.Fail != (rc = TagEnums.EnumNameToValue(typeof(TagEnums.Specifier),
                        child.Name, out nTagValue)))
                    {
                        switch ((TagEnums.Specifier)nTagValue)
                        {
                            case TagEnums.Specifier.IF:
                                nTagValue = (uint)TagEnums.Specifier.IF;
                                rc = EncodeIFAttribute(child,
                                    new AttributeEncoder(EncodeRoleSpecifier), out tmpBuilder);
                                break;
                            case TagEnums.Specifier.SELECT:
                                nTagValue = (uint)TagEnums.Specifier.SELECT;
                                rc = EncodeSELECTAttribute(child,
                                    new AttributeEncoder(EncodeRoleSpecifier), out tmpBuilder);
                                break;
                            default:
                                if (Error.NotFound == rc)
                                {
                                    nTagValue = (uint)TagEnums.Specifier.DIRECT;
                                    // A direct role is a string element, encoded as a direct
                                    // string.
                                    rc = EncodeDIRECTStringSpecifier(child, out tmpBuilder);
                                }
                                break;
                        }
                        if (Error.Ok == rc)
                        {
                            rc = AttachTag((int)nTagValue, TagEnums.TagType.Explicit, ref tmpBuilder);
                            if (Error.Ok == rc)
                            {
                                byteBuilder.Append(tmpBuilder);
                            }
                        }
                    }
                    if (Error.Ok != rc)
                    {
                        return rc;
                    }
                }
                // An empty node still yields the RoleSpecifier tag around an empty body.
                if (Error.Ok == (rc = AttachTag((int)TagEnums.ApplicationTag.RoleSpecifier, TagEnums.TagType.Explicit, ref byteBuilder)))
                {
                    encodedBytes = byteBuilder.ToByteArray();
                    nOutLength =byteBuilder.ByteCount;
                }
            }
            catch (SystemException ex)
            {
                Trace(TraceType.Debug, "Failed to encode role specifier. " + ex.Message);
                rc = Error.Fail;
            }

            return rc;
        }

        #endregion

        #region Intializing shared encoding methods (static)
        /// <summary>
        /// Parses unsigned integer text. A "0x" or "0X" prefix means hex ("0x1F" gives 31), "0b" or
        /// "0B" means binary ("0b101" gives 5), a leading 0 means octal ("017" gives 15), and
        /// anything else is decimal. Empty text, a sign, bad digits and values above
        /// UInt32.MaxValue all end in Error.Fail instead of an exception.
        /// </summary>
        public static Error ConvertIntegerTextToValue(string intText, out uint ulValue)
        {
            ulValue = 0;
            try 
            {
                // Prefix checks need at least three characters, so "0x" alone falls through to the
                // octal branch and fails there.
                if (intText.Length > 2)
                {
                    string prefix = intText.Substring(0, 2);
                    if (prefix == "0x" || prefix == "0X")
                    {
                        // Convert.ToUInt32 with base 16 accepts the "0x" prefix itself, so the
                        // full text is passed in.
                        ulValue = Convert.ToUInt32(intText, 16);
                        return Error.Ok;
                    }
                    else if (prefix == "0b" || prefix == "0B")
                    {
                        // Base 2 does not accept the prefix, so it is cut off first.
                        ulValue = Convert.ToUInt32(intText.Substring(2), 2);
                        return Error.Ok;
                    }
                }
                // Plain "0" takes the octal branch and still gives 0. Empty text throws here and
                // is turned into Error.Fail.
                if (intText[0] == '0')
                {
                    // Base 8 rejects the digits 8 and 9, so "09" fails while "010" gives 8.
                    ulValue = Convert.ToUInt32(intText, 8);
                }
                else {
                    ulValue = Convert.ToUInt32(intText);
                }
                return Error.Ok;
            }
            catch
            {
            }
            // A null string throws at Length and also ends here as Error.Fail.
            return Error.Fail;
        }

        /// <summary>
        /// Parses integer text as ConvertIntegerTextToValue does and writes it in the standard
        /// integer encoding. On failure the builder is left empty.
        /// </summary>
        public static Error EncodeIntegerText(string intText, out ByteBuilder byteBuilder)
        {
            Error rc = Error.Ok;

            byteBuilder = new ByteBuilder();
            byte[] encodedBytes = null;
            int encodedLength = 0;
            uint unVal = 0;

            if (Error.Ok == (rc = ConvertIntegerTextToValue(intText, out unVal)))
            {
                if (Error.Ok == (rc = UtilityBase.EncodeInteger(unVal, ref encodedBytes, ref  encodedLength)))
                {
                    byteBuilder.Append(encodedBytes, encodedLength);
                }
            }

            return rc;
        }
        #endregion
        
    }
}
