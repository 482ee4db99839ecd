/*
 * Turns XML item descriptions into tokenized byte encodings. UtilityBase builds tag headers,
 * base-128 integers, packed bit strings, UTF-8 byte strings and big-endian floats. It combines
 * these into IF and SELECT conditional encodings through the abstract EncodeExpression and a
 * caller-supplied AttributeEncoder. AttachTag encodes a tag over a ByteBuilder's current byte
 * count and prefixes it, so a body must be complete before it is tagged. MANUFACTURER and
 * DEVICE_TYPE copy one integer child into the shared output, while AXIS and WAVEFORM fill
 * per-attribute handler tables indexed by their attribute enums. WAVEFORM also rewrites its XML
 * node in place before base processing, lifting key-point and type-dependent children to the top
 * level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Diagnostics.Contracts;

namespace Tokenizer
{
    /// <summary>
    /// The Utility class contains all the method(s) required for reading
    /// and generating the text buffer for different data types mentioned
    /// in the specification. It helps in reading data which are generic
    /// to the moc_interface specification, but related to the device.
    /// </summary>
    public abstract class UtilityBase : Base
    {
        #region Encoding methods

        //Releated to the encoding.
        public abstract Error EncodeExpression(XmlNode node, out ByteBuilder byteBuilder, bool bAddCriticalParam);

		/// <summary>
		/// Initialize member data.
		/// </summary>
		/// <param name="tok">Reference to the tokenizer object.</param>
		/// <returns>returns error.</returns>
        public override Error Initialize(Tokenizer tok)
        {
            return (base.Initialize(tok));
        }

        /// <summary>
        /// This is function EncodeTag which constructs
        /// the encoded bytes for tags.
        /// </summary>
        /// <param name="nTagValue">Valid Tag value</param>
        /// <param name="eTagType">Valid tag type :Implicit/Explicit</param> see enum TagEnums.TagType
        /// <param name="ulLength">Length of the tag</param>
        /// <param name="encodedBytes">returns the encoded bytes dynamic array</param>
        /// <param name="nOutLength">Length of the encoded bytes</param>
        /// <returns></returns>
        public static Error EncodeTag(int nTagValue, TagEnums.TagType eTagType, ulong ulLength,
            ref byte[] encodedBytes, ref int nOutLength)
        {
            // Builds a tag header of one or two bytes. For explicit tags, the length follows in
            // EncodeInteger's base-128 form. Example: tag 5 explicit with length 3 gives 0x85
            // 0x03, and tag 130 implicit gives 0x7F 0x04. Only the first nOutLength bytes of the
            // 10-byte buffer are meaningful.
            Error Err = Error.Ok;
            encodedBytes = new byte[10];
            nOutLength = 0;
            try
            {

                // A negative tag yields Ok with nOutLength 0, so the caller gets an empty header
                // rather than an error.
                if (nTagValue < 0)
                {
                    return Err;
                }

                // Bit 7 of the first byte is set for explicit tags and clear for implicit ones;
                // the tag number is ORed into the remaining seven bits.
                if (eTagType == TagEnums.TagType.Explicit)
                {
                    encodedBytes[0] = 0x80;
                }
                else
                {
                    encodedBytes[0] = 0;
                }

                // 0x7F in the low seven bits is reserved as an escape meaning the tag continues in
                // the next byte, so 127 cannot fit in one byte and encodes as 0x7F 0x01.
                if (nTagValue <= 126)
                {
                    encodedBytes[0] |= Convert.ToByte(nTagValue);
                    nOutLength = 1;
                }
                else
                {
                  encodedBytes[0] |= 0x7F;
                    // The second byte holds the tag minus 126. Convert.ToByte throws
                    // OverflowException for tags above 381 (381 - 126 = 255), and the catch turns
                    // that into Error.Fail.
                    encodedBytes[1] = Convert.ToByte(nTagValue - 126);
                    nOutLength = 2;
                }

                if (eTagType == TagEnums.TagType.Explicit)
                {
                    // Implicit tags skip this block, so an implicit AttachTag prefixes no length
                    // at all.
                    byte[] encodedLength = new byte[5];
                    int nTagLength = 0;
                    // The length is cast to uint, so at most five length bytes follow the tag
                    // bytes; 2 + 5 stays within the 10-byte buffer.
                    Err = UtilityBase.EncodeInteger((uint)ulLength, ref encodedLength, ref nTagLength);

                    if (Err == Error.Ok)
                    {
                        // If length encoding fails, nOutLength still covers the tag bytes while
                        // Err carries the failure.
                        Buffer.BlockCopy(encodedLength, 0, encodedBytes, nOutLength, nTagLength);
                        nOutLength = nOutLength + nTagLength;
                    }
                }


            }
            catch (System.Exception e)
            {
                Trace(TraceType.Error, "Failed to encode tag."+e.Message);
                Err = Error.Fail;
            }


            return Err;
        }

        /// <summary>
        /// This is a static function  EncodeInteger where
        /// the input is uint, and output is encoded bytes with 
        /// the length of the encoded bytes.
        /// </summary>
        /// <param name="uiValue">Value to be encoded</param>
        /// <param name="encodedBytes">Encoded value(byte[])</param>
        /// <param name="nOutLength">Length of the encoded value</param>
        public static Error EncodeInteger(uint uiValue, ref byte[] encodedBytes, ref int nOutLength)
        {
            // Encodes the value big-endian in base-128: seven bits per byte, with bit 7 set on
            // every byte except the last. Example: 300 writes 0xAC at [4] and 0x82 at [3], clears
            // bit 7 of [4] to 0x2C, then moves both to the front, giving 0x82 0x2C with length 2.
            // A 32-bit value needs at most five groups, which is why the buffer has exactly five
            // bytes.
            encodedBytes = new byte[5];
            nOutLength = 0;
            Error Err = Error.Ok;
            int nLenCnt = 0;
            int nEncodedLenIndex = 4;

            int nSrcAdder = 0;
            try
            {
                // Values up to 127 fit a single byte with bit 7 already clear, so the reverse-fill
                // and shuffle below are skipped.
                if ((uiValue) <= 0x7F)
                {
                    encodedBytes[0] = Convert.ToByte(uiValue); // insert as is
                    nOutLength = 1;
                    return Error.Ok;
                }


                do  // assume at least one entry
                {
                    // Groups are written from index 4 backwards. The post-decrement leaves
                    // nEncodedLenIndex one below the last written slot, reaching -1 for values
                    // that need all five bytes.
                    encodedBytes[nEncodedLenIndex--] = Convert.ToByte((uiValue & (0x7f)) | 0x80); // assume high bit set 
                    uiValue >>= 7;
                } while (uiValue > 0);

                // Number of bytes written; for example, index 2 after two groups gives 2. The
                // increment then points at the first written byte.
                nLenCnt = 4 - nEncodedLenIndex;
                nEncodedLenIndex++;
                // Index 4 always holds the least significant group, which becomes the final byte
                // after the move, so clearing its bit 7 ends the sequence.
                encodedBytes[4] = (byte)(encodedBytes[4] & 0x7F); // not more to come

                // move data to the head of the destination data.
                for (nSrcAdder = 0; nSrcAdder < nLenCnt; nSrcAdder++)
                {
                    // Copying front to back cannot overwrite unread data because the source index
                    // is never below the destination index. Bytes past nOutLength keep stale
                    // values, so callers must use nOutLength rather than the array length.
                    encodedBytes[nSrcAdder] = encodedBytes[nEncodedLenIndex];
                    nEncodedLenIndex++;
                }

                nOutLength = nLenCnt;


            }
            catch (System.Exception e)
            {
                Trace(TraceType.Error, "Failed to encode Integer."+e.Message);
                Err = Error.Fail;
            }


            return Err;
        }

        /// <summary>
        /// This is a BitString function, where the input is 
        /// uint value and the output is encoded bytes.
        /// </summary>
        /// <param name="ulBits">Valid input</param>
        /// <param name="encodedBytes">returns the encoded bytes</param>
        /// <param name="nOutLength">Length of the encoded bytes</param>
        public Error EncodeBitString(uint ulBits, ref byte[] encodedBytes, ref int nOutLength)
        {
            // Packs ulBits least significant bit first. The first byte holds up to four bits in
            // positions 0x08 down to 0x01, flags further bytes with 0x10, and keeps the unused-bit
            // count of the last byte in bits 5 to 7. Each later byte holds seven bits from 0x40
            // down to 0x01, with 0x80 flagging another byte. Example: the value 1 sets 0x08 and
            // leaves 3 unused bits (3 << 5 = 0x60), giving the single byte 0x68.
            nOutLength = 0;
            ByteBuilder byteBuilder = new ByteBuilder();

            try
            {
                // Zero has no data bits, so the result is the header alone with all four nibble
                // positions unused (4 << 5 = 0x80). The array is two bytes long, but only
                // nOutLength 1 counts.
                if (0 == ulBits)
                {
                    encodedBytes = new byte[2];
                    encodedBytes[0] = 0x80;
                    nOutLength = 1;
                    return Error.Ok;
                }

                byte nMask = 0;
                byte[] byteValue = new byte[10];

                // Input bit 0 lands in 0x08, bit 1 in 0x04 and so on, so the order inside the
                // nibble is reversed relative to the input.
                nMask = 0x08;

                // The loop stops as soon as ulBits runs out, leaving nMask at the next unused
                // position; that leftover mask is what GetUnusedBitCount reads.
                for (; nMask > 0 && ulBits > 0; nMask >>= 1, ulBits >>= 1)
                {
                    if (((ulBits & 1) != 0))
                    {
                        byteValue[0] |= nMask;
                    }
                }

                int nSize = 0;
                // The output grows past one byte only when more than four bits remain. nSize then
                // indexes the byte currently being filled.
                if (ulBits > 0)
                {
                    byteValue[nSize++] |= 0x10;

                    do
                    {
                        nMask = 0x40;
                        // Each pass fills up to seven bits of byteValue[nSize]. Thirty-two input
                        // bits need at most 4 + 7 * 4, that is five bytes, well within the 10-byte
                        // buffer.
                        for (; nMask > 0 && ulBits > 0; nMask >>= 1, ulBits >>= 1)
                        {
                            if ((ulBits & 1) != 0)
                            {
                                byteValue[nSize] |= nMask;
                            }

                        }

                        // The continuation flag is set only while bits remain, so the last byte
                        // keeps bit 7 clear and nSize ends up indexing it.
                        if (ulBits > 0)
                        {
                            byteValue[nSize++] |= 0x80;
                        }
                    } while (ulBits > 0);
                }
                

                // Example: 0x1F fills the nibble as 0x0F and sets 0x10, then puts its fifth bit at
                // 0x40 of the second byte, leaving nMask 0x20, which means 6 unused bits. 6 << 5 =
                // 0xC0, so the output is 0xDF 0x40.
                byte nUnusedBitCount = GetUnusedBitCount(nMask);

                if (nUnusedBitCount > 0)
                {
                    byteValue[0] |= Convert.ToByte(nUnusedBitCount << 5);
                }

                // nSize is the index of the last byte, so nSize + 1 bytes are taken.
                byteBuilder.Append(byteValue, nSize + 1);
				encodedBytes = byteBuilder.ToByteArray();
				nOutLength = byteBuilder.ByteCount;
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, "Failed to encode bit string. "+ e.Message);
                return Error.Fail;
            }
            return Error.Ok;
        }

        /// <summary>
        /// Helper function for the EncodedBitString function, identifies 
        /// the left Most bit position for the unmatched string bit.
        /// </summary>
        /// <param name="maskVal">returns the unmatched bit count(0 to 6)</param>
        /// <returns></returns>
        private byte GetUnusedBitCount(byte maskVal)
        {
            
            // Maps the leftover mask to the number of bit positions from that mask down to 0x01,
            // which are unused in the last byte: 0x01 gives 1, 0x04 gives 3, 0x20 gives 6. 0x00
            // means the byte was completely filled and gives 0, and any unlisted mask also gives
            // 0.
            byte count = 0;

            switch (maskVal)
            {
                case 0x00:
                    count = 0;
                    break;

                case 0x01:
                    count = 1;
                    break;

                case 0x02:
                    count = 2;
                    break;

                case 0x04:
                    count = 3;
                    break;

                case 0x08:
                    count = 4;
                    break;

                case 0x10:
                    count = 5;
                    break;

                case 0x20:
                    count = 6;
                    break;
            }

            return count;
        }

        /// <summary>
        /// This function converts the string to a byte string.
        /// Input is the string and output is the UTF-8 bytes
        /// of the corresponding string value.
        /// </summary>
        /// <param name="strToEncode">the string to be encoded</param>
        /// <param name="encodedBytes">Encoded string</param>
        /// <param name="nOutLength">Length</param>
        /// <returns>Success or Failure</returns>
        public static Error EncodeByteString(string strToEncode, ref byte[] encodedBytes, ref int nOutLength)
        {
            // Produces the raw UTF-8 bytes with no length prefix, terminator or byte order mark;
            // AttachTag can add a length afterwards. For example, "é" becomes the two bytes 0xC3
            // 0xA9.
            Error Err = Error.Ok;
            ByteBuilder byteBuilder = new ByteBuilder();

            try
            {
                System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding(false);
                // A null string makes GetBytes throw ArgumentNullException, which becomes
                // Error.Fail with the ref outputs left as they were passed in.
                byte[] strBuffer = utf8.GetBytes(strToEncode);

                byteBuilder.Append(strBuffer, strBuffer.Length);

				encodedBytes = byteBuilder.ToByteArray();
				nOutLength = byteBuilder.ByteCount;
            }
            catch (Exception e)
            {

                Trace(TraceType.Error, "Failed to encode byte string. "+e.Message);
                Err = Error.Fail;
            }

            return Err;
        }

        /// <summary>
        /// EncodeFloat function encodes a floating point value using IEEE FLOAT format,
        /// most significant byte first.
        /// </summary>
        /// <param name="fValue">value to encode</param>
        /// <param name="bytebuilder">destination for encoded value</param>
        /// <returns></returns>
        protected Error EncodeFloat(Single fValue, out ByteBuilder bytebuilder)
        {

            

            // Produces four bytes, most significant first. BitConverter follows the host's byte
            // order, so the reversal gives the layout described below on little-endian hosts.
            // There is no failure path, and the result is always Error.Ok.
            Byte[] bytes=BitConverter.GetBytes(fValue);
            bytebuilder = new ByteBuilder();

            Array.Reverse(bytes);

            bytebuilder.Append(bytes);


            // The device expects the MSBs first.
    
            // To get to the output we do the following,
           
            // source[] = ( 0, 0, 32 , 65 ) // value 10.0 is stored LSB first This is the default in Microsoft.
          
            // We reverse the output and get final output
     
            // final[] = ( 65 , 32, 0 , 0 ) // which gives us the valid expected value

            // Let's say if the value is -10.0 then the result will be -> ( 0, 0, 32, 193 ). Simillarily when we perform
            // Array reversal we will get the final value as expected -> (193, 32, 0, 0)

            return Error.Ok;
        }


        /// <summary>
        /// The AttachTag function gets the encoded string with tag value and 
        /// corresponding length, and inserts the same at the begining of the encodedString.
        /// </summary>
        /// <param name="nTagValue">Input tag value</param>
        /// <param name="tagType">Tag type :Implicit/Explicit</param>
        /// <param name="byteBuilder">Input and returns byte array</param>
        /// <returns>returns Success or failure</returns>
        public static Error AttachTag(int nTagValue, TagEnums.TagType tagType,
            ref ByteBuilder byteBuilder)
        {
            // The length handed to EncodeTag is the builder's byte count at this moment, so bytes
            // appended later are not covered by an explicit tag. Example: a 3-byte body with
            // explicit tag 2 becomes 0x82 0x03 followed by the body.
            Error Err = Error.Ok;
            byte[] encodedBytes = null;
            int nOutlength = 0;

            try
            {

                Err = EncodeTag(nTagValue, tagType, Convert.ToUInt32(byteBuilder.ByteCount),
                    ref encodedBytes, ref nOutlength);

                if (Err == Error.Ok)
                {
                    // On failure nothing is inserted. A negative tag returns Ok with length 0, so
                    // zero bytes are inserted.
                    byteBuilder.InsertAtBegin(encodedBytes, nOutlength);
                }
            }
            catch (SystemException e)
            {

                Trace(TraceType.Error, "Failed to attach tag value. "+e.Message);
                Err = Error.Fail;
            }

            return Err;
        }

        /// <summary>
        /// Signature of the body encoders passed to the IF and SELECT helpers. Each encodes the
        /// given node into encodedBytes and reports the used length in nLength.
        /// </summary>
        protected delegate Error AttributeEncoder(XmlNode node, ref byte[] encodedBytes, ref int nLength);

        /// <summary>
        /// Writes the condition expression, then the THEN body, then the ELSE body if present, back
        /// to back into byteBuilder. No tags are attached here.
        /// </summary>
        protected Error EncodeIFAttribute(XmlNode node, AttributeEncoder encoderFunc, out ByteBuilder byteBuilder)
        {
            Error Err = Error.Ok;
            byte[] encodedBytes = null;
            int nOutLength = 0;
            byteBuilder = new ByteBuilder();

            try
            {
                ByteBuilder expressionBuilder;
                // Only the first attribute is read, whatever its name, so the condition must be
                // the IF element's first attribute.
                string expression = node.Attributes[0].Value;
                // The deep clone has its children replaced by the condition text, so
                // EncodeExpression sees the element's name and attributes but only the condition
                // as content. The original node is left untouched.
                XmlNode expressionNode = node.Clone();
                expressionNode.InnerText = expression;
                Err = EncodeExpression(expressionNode, out expressionBuilder, true);
                if (Err == Error.Ok)
                {
                    string thenXml = "";
                    foreach (XmlNode nodeElement in node)
                    {
                        // Every child except references and ELSE belongs to the THEN body; their
                        // outer XML is concatenated in document order.
                        if (!(nodeElement.Name == "references" || nodeElement.Name == "ELSE"))
                        {
                            thenXml += nodeElement.OuterXml;
                        }
                    }
                    // need a parent with child to give to the encoder delegate, could take a different approach here but
                    // this works
                    expressionNode = node.ParentNode.Clone();
                    // Setting InnerXml on the cloned parent gives a detached element that carries
                    // the parent's name and attributes and whose children are exactly the THEN
                    // elements.
                    expressionNode.InnerXml = thenXml;
                    Err = encoderFunc(expressionNode, ref encodedBytes, ref nOutLength);
                    if (Err == Error.Ok)
                    {
                        expressionBuilder.Append(encodedBytes, nOutLength);
                    
                        // Only the first ELSE child is used, and the ELSE element itself goes to
                        // the encoder, so its own children form the ELSE body.
                        XmlNode elseNode = node.SelectSingleNode("ELSE");
                        if (elseNode != null)
                        {
                            Err = encoderFunc(elseNode, ref encodedBytes, ref nOutLength);
                            if(Err == Error.Ok)
                            {
                                expressionBuilder.Append(encodedBytes, nOutLength);
                            }
                        }
                        // Reached only when the condition and the THEN body both encoded;
                        // otherwise byteBuilder stays empty.
                        byteBuilder.Append(expressionBuilder);
                    }
                }
            }
            catch (SystemException e)
            {
                Trace(TraceType.Debug, "Failed to encode IF attribute codition."+e.Message);
                Err = Error.Fail;
            }

            return Err;
        }

        /// <summary>
        /// Output order is the selector expression, then one block per CASE in document order, then
        /// an optional DEFAULT block. Each CASE block is the case value's expression followed by
        /// the case body, tagged Regular_Case. Because the tag is implicit, no length is stored
        /// with it.
        /// </summary>
        protected Error EncodeSELECTAttribute(XmlNode node, AttributeEncoder encoderFunc, out ByteBuilder byteBuilder)
        {
            Error Err = Error.Ok;
            byteBuilder = new ByteBuilder();
            ByteBuilder builder;
            byte[] encodedBytes = null;
            int nOutLength = 0;

            try
            {
                //expression
                string expression = node.Attributes[0].Value;
                XmlNode expressionNode = node.Clone();
                expressionNode.InnerText = expression;

                Err = EncodeExpression(expressionNode, out builder, true);
                if (Err == Error.Ok)
                {
                    byteBuilder.Append(builder);

                    // CASEs
                    XmlNodeList cases = node.SelectNodes("CASE");
                    foreach (XmlNode caseElement in cases)
                    {
                        expression = caseElement.Attributes[0].Value;
                        // The case value comes from the CASE element's first attribute. It is
                        // placed in a new element named integer, so only that value reaches
                        // EncodeExpression, not the CASE element's body.
                        expressionNode = node.OwnerDocument.CreateNode(XmlNodeType.Element, "integer", "");
                        expressionNode.InnerText = expression;
                        Err = EncodeExpression(expressionNode, out builder, true);

                        if (Err == Error.Ok)
                        {
                            Err = encoderFunc(caseElement, ref encodedBytes, ref nOutLength);
                            if (Err == Error.Ok)
                            {
                                builder.Append(encodedBytes, nOutLength);

                                // The tag is inserted in front of the value and body together,
                                // after both have been appended.
                                Err = AttachTag((int)TagEnums.SELECTSpecifier.Regular_Case, TagEnums.TagType.Implicit, ref builder);
                                if (Err == Error.Ok)
                                {
                                    byteBuilder.Append(builder);
                                }
                                else
                                {
                                    // Any CASE failure returns at once, leaving byteBuilder with
                                    // the selector and any earlier cases already in it.
                                    return Err;
                                }
                            }
                            else
                            {
                                return Err;
                            }
                        }
                        else
                        {
                            return Err;
                        }
                    }

                    // default
                    XmlNode defaultNode = node.SelectSingleNode("DEFAULT");
                    // DEFAULT is optional; without it the output ends after the last CASE block.
                    if (defaultNode != null)
                    {
                        Err = encoderFunc(defaultNode, ref encodedBytes, ref nOutLength);
                        if (Err == Error.Ok)
                        {
                            // builder still holds the last CASE block, or the selector expression
                            // if there were no CASEs. It is cleared so that only the default body
                            // gets the Default_Case tag.
                            builder.Reset();
                            builder.Append(encodedBytes, nOutLength);

                            Err = AttachTag((int)TagEnums.SELECTSpecifier.Default_Case, TagEnums.TagType.Implicit, ref builder);
                            if (Err == Error.Ok)
                            {
                                byteBuilder.Append(builder);
                            }
                        }
                    }
                }
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, "Failed to encode SELECT attribute codition. "+e.Message);
                Err = Error.Fail;
            }

            return Err;
        }

        /// <summary>
        /// Maps an item type to its direct reference tag. Types without one get -1 and
        /// Error.NotFound, so callers must check the result before using the tag.
        /// </summary>
        protected Error GetReferenceTag(ItemObject.ItemType symType, out int iRefTag)
        {
            Error error = Error.Ok;

            switch (symType)
            {
                case ItemObject.ItemType.Variable:
                    iRefTag = (int)TagEnums.Reference.variable_id;
                    break;

                case ItemObject.ItemType.Menu:
                    iRefTag = (int)TagEnums.Reference.menu_id;
                    break;

                case ItemObject.ItemType.Method:
                    iRefTag = (int)TagEnums.Reference.method_id;
                    break;

                case ItemObject.ItemType.BlockA:
                    iRefTag = (int)TagEnums.Reference.block_a_id;
                    break;

                case ItemObject.ItemType.Axis:
                    iRefTag = (int)TagEnums.Reference.axis_id;
                    break;

                case ItemObject.ItemType.Chart:
                    iRefTag = (int)TagEnums.Reference.chart_id;
                    break;

                case ItemObject.ItemType.Graph:
                    iRefTag = (int)TagEnums.Reference.graph_id;
                    break;

                case ItemObject.ItemType.Waveform:
                    iRefTag = (int)TagEnums.Reference.waveform_id;
                    break;

                case ItemObject.ItemType.Source:
                    iRefTag = (int)TagEnums.Reference.source_id;
                    break;

                case ItemObject.ItemType.Image:
                    iRefTag = (int)TagEnums.Reference.image_id;
                    break;

                case ItemObject.ItemType.Block:
                    iRefTag = (int)TagEnums.Reference.block_b_id;
                    break;

                case ItemObject.ItemType.Collection:
                    iRefTag = (int)TagEnums.Reference.collection_id;
                    break;

                case ItemObject.ItemType.Record:
                    iRefTag = (int)TagEnums.Reference.record_id;
                    break;

                case ItemObject.ItemType.Grid:
                    iRefTag = (int)TagEnums.Reference.grid_id;
                    break;

                case ItemObject.ItemType.Edit_Display:
                    iRefTag = (int)TagEnums.Reference.edit_display_id;
                    break;

                case ItemObject.ItemType.Refresh:
                    iRefTag = (int)TagEnums.Reference.refresh_id;
                    break;

                case ItemObject.ItemType.Unit:
                    iRefTag = (int)TagEnums.Reference.unit_id;
                    break;

                case ItemObject.ItemType.Write_As_One:
                    iRefTag = (int)TagEnums.Reference.write_as_one_id;
                    break;

                case ItemObject.ItemType.Array:
                    iRefTag = (int)TagEnums.Reference.array_id;
                    break;

                case ItemObject.ItemType.Response_Codes:
                    iRefTag = (int)TagEnums.Reference.response_codes_id;
                    break;


                case ItemObject.ItemType.File:
                    iRefTag = (int)TagEnums.Reference.file_id;
                    break;

                case ItemObject.ItemType.List:
                    iRefTag = (int)TagEnums.Reference.list_id;
                    break;

                case ItemObject.ItemType.Item_Array:
                    iRefTag = (int)TagEnums.Reference.reference_array_id;
                    break;

                case ItemObject.ItemType.Connection:
                    iRefTag = (int)TagEnums.Reference.connection_id;
                    break;

                default:
                    iRefTag = -1;
                    error = Error.NotFound;
                    break;
            }

            return error;

        }

        /// <summary>
        /// Maps an item type to its via tag. Only ten types are accepted, all of which also appear
        /// in GetReferenceTag; anything else yields -1 with Error.NotFound.
        /// </summary>
        protected Error GetIndirectReferenceTag(ItemObject.ItemType symType, out int iRefTag)
        {
            Error error = Error.Ok;

            switch (symType)
            {
                case ItemObject.ItemType.Item_Array:
                    iRefTag = (int)TagEnums.Reference.via_reference_array;
                    break;

                case ItemObject.ItemType.Record:
                    iRefTag = (int)TagEnums.Reference.via_record;
                    break;

                case ItemObject.ItemType.Collection:
                    iRefTag = (int)TagEnums.Reference.via_collection;
                    break;

                case ItemObject.ItemType.Array:
                    iRefTag = (int)TagEnums.Reference.via_value_array;
                    break;

                case ItemObject.ItemType.List:
                    iRefTag = (int)TagEnums.Reference.via_list;
                    break;

                case ItemObject.ItemType.Variable:
                    iRefTag = (int)TagEnums.Reference.via_bit_enum;
                    break;

                case ItemObject.ItemType.File:
                    iRefTag = (int)TagEnums.Reference.via_file;
                    break;

                case ItemObject.ItemType.Graph:
                    iRefTag = (int)TagEnums.Reference.via_graph;
                    break;

                case ItemObject.ItemType.Source:
                    iRefTag = (int)TagEnums.Reference.via_source;
                    break;
                case ItemObject.ItemType.Chart:
                    iRefTag = (int)TagEnums.Reference.via_chart;
                    break;

                default:
                    iRefTag = -1;
                    error = Error.NotFound;
                    break;
            }

            return error;

        }
        #endregion Encoding methods
    }

    /// <summary>
    /// Copies the manufacturer number from the XML into the output manager. Initialize sets the
    /// profile flag, name and tokenizer directly without calling the base Initialize.
    /// </summary>
    public class MANUFACTURER : ItemObject
    {
        #region Constructor
        /// <summary>
        /// Initializes the item.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            m_bProfile = true;
            m_sName = "Manufacturer";
            Tokenizer = tok;

            return Error.Ok;
        }

        /// <summary>
        /// Reads the manufacturer value.
        /// </summary>
        public override Error ProcessItem(XmlNode node)
        {
            // Base processing runs first. If it fails, the value is not read and the base error is
            // returned unchanged.
            Error err = base.ProcessItem(node);
            try
            {
                if (err == Error.Ok)
                {

                    if (node.ChildNodes.Count > 0)
                    {
                        // value
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            // Children with other names are ignored. With several integer children
                            // the last one wins; with none, err stays Ok and nothing is stored.
                            if (childNode.Name == "integer")
                            {
                                uint uivalue;
                                if ((err = Utility.ConvertIntegerTextToValue(childNode.InnerText, out uivalue)) == Error.Ok)
                                {
                                    // The cast keeps only the low 16 bits in the default unchecked
                                    // context; for example, 0x12345 is stored as 0x2345.
                                    Tokenizer.OutputMgr.Manufacturer = (ushort)uivalue;
                                }
                                else
                                {
                                    return err;
                                }
                            }
                        }
                    }
                    else
                    {
                        Trace(TraceType.Error, "No child node(s) found");
                        err = Error.InvalidData;
                    }
                }
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }

            return err;
        }
        #endregion

    }

    /// <summary>
    /// Axis item whose attribute enum fixes the slot each specifier handler occupies in the
    /// per-type handler table.
    /// </summary>
    public class AXIS : ItemObject
    {
        /// <summary>
        /// The values double as indexes into the handler table, so they must stay contiguous from
        /// 0. Initialize walks 0 to count-1 and casts each index back to this enum.
        /// </summary>
        public enum AxisAttrib
        {
            Label = 0,
            Help = 1,
            Validity = 2,
            Min_Value = 3,
            Max_Value = 4,
            Scaling = 5,
            Constant_Unit = 6,
            ReservedDebug = 7,
        }

        #region Constructor

        /// <summary>
        /// The type and enum type are set in the constructor because Initialize indexes
        /// m_listSpecHandlers by m_nType.
        /// </summary>
        public AXIS()
        {
            m_nType = ItemType.Axis;
            m_tAttribEnumType = typeof(AxisAttrib);
		}

		public override Error Initialize(Tokenizer tok)
		{
			Error err;

			// Base initialization must succeed first; otherwise its error is returned and no
			// handlers are built.
			if ((err = base.Initialize(tok)) != Error.Ok)
			{
				return err;
			}

			// initialize attribute functions
			if(m_listSpecHandlers[(int) m_nType] == null)
			{
				// The table is built only while this type's slot is empty, so later Initialize
				// calls reuse the first table.
				int attribCount = Enum.GetValues(typeof (AxisAttrib)).Length;
				SpecifierHandler[] listHandlers = new SpecifierHandler[attribCount];

				for (int i = 0; i < attribCount; ++i)
				{
					switch ((AxisAttrib)i)
					{
						case AxisAttrib.Label:
						case AxisAttrib.Help:
                        case AxisAttrib.Constant_Unit:
							listHandlers[i] = StringSpecifier;
							break;

						case AxisAttrib.Validity:
							listHandlers[i] = BooleanSpecifier;
							break;

                        case AxisAttrib.Min_Value:
						case AxisAttrib.Max_Value:
							listHandlers[i] = ExpressionSpecifier;
							break;

						case AxisAttrib.Scaling:
							listHandlers[i] = AxisScalingSpecifier;
							break;

						case AxisAttrib.ReservedDebug:
							listHandlers[i] = ReservedDebugSpecifier;
							break;

						default:
							// Reached only for an enum member missing from the switch, in which
							// case its slot stays null.
							Trace(TraceType.Warning, "Attribute not specified: " + ((AxisAttrib)i).ToString());
							break;
					}
				}

				m_listSpecHandlers[(int)m_nType] = listHandlers;
			}

			return Error.Ok;
		}


		/// <summary>
		/// Creates the attribute for iTag on the item passed in, not on this instance. The utility
		/// then encodes the scaling node straight into that attribute's buffer and length. A
		/// factory failure is returned and nothing is encoded.
		/// </summary>
		public Error AxisScalingSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			Binary.StaticObjects.DDItemObject.ItemAttribute attribute;
			Error err;

			err = io.Item.Ext.AttributeFactory(iTag, out attribute);

			if(err == Error.Ok)
			{
				err = Tokenizer.Utility.EncodeAxisScalingSpecifier(node, ref attribute.m_Buffer, ref attribute.m_iLength);
			}

			return err;
		}	
        
        #endregion
    }

    /// <summary>
    /// Waveform item that flattens KEY_POINTS and the TYPE-dependent children into top-level
    /// elements before base processing.
    /// </summary>
    public class WAVEFORM : ItemObject
    {
        /// <summary>
        /// Member names also serve as XML element names: the Modify methods upper-case them, for
        /// example KEYPOINTS_XVALUES or X_VALUES. Renaming a member therefore changes the elements
        /// created or searched for. The values must stay contiguous from 0 for the handler table.
        /// </summary>
        public enum WaveformAttrib
        {
            Label = 0,
            Help = 1,
            Handling = 2,
            Emphasis = 3,
            Line_Type = 4,
            Line_Color = 5,
            Y_Axis = 6,
            KeyPoints_XValues = 7,
            KeyPoints_YValues = 8,
            Type = 9,
            X_Values = 10,
            Y_Values = 11,
            X_Initial = 12,
            X_Increment = 13,
            Number_Of_Points = 14,
            Init_Actions = 15,
            Refresh_Actions = 16,
            Exit_Actions = 17,
            ReservedDebug = 18,
        }

        #region Constructor

        public WAVEFORM()
        {
            m_nType = ItemType.Waveform;
            m_tAttribEnumType = typeof(WaveformAttrib);
        }

        public override Error ProcessItem(XmlNode node)
        {
            Error err = Error.Ok;
            // The node is rewritten in place first, so base processing sees the flattened
            // elements. If rewriting fails, base processing is skipped and the error is returned.
            err = ModifyNode(node);

            if(err == Error.Ok)
            {
                    err = base.ProcessItem(node);
            }
            return (err);
        }

        /// <summary>
        /// Sets the attribute functions for waveforms.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            Error err;

            if ((err = base.Initialize(tok)) != Error.Ok)
            {
                return err;
            }

            // initialize attribute functions 
            if (m_listSpecHandlers[(int)m_nType] == null)
            {
                // Same once-per-slot build as in AXIS; indexes 0 to 18 each get the handler chosen
                // below.
                int attribCount = Enum.GetValues(typeof(WaveformAttrib)).Length;
                SpecifierHandler[] listHandlers = new SpecifierHandler[attribCount];

                for (int i = 0; i < attribCount; ++i)
                {
                    switch ((WaveformAttrib)i)
                    {
                        case WaveformAttrib.Label:
                        case WaveformAttrib.Help:
                            listHandlers[i] = StringSpecifier;
                            break;

                        case WaveformAttrib.Handling:
							listHandlers[i] = HandlingSpecifier;
                            break;

                        case WaveformAttrib.Emphasis:
                            listHandlers[i] = BooleanSpecifier;
                            break;

                        case WaveformAttrib.Line_Type:
                            listHandlers[i] = LineTypeSpecifier;
                            break;

                        case WaveformAttrib.Line_Color:
                        case WaveformAttrib.X_Initial:
                        case WaveformAttrib.X_Increment:
                        case WaveformAttrib.Number_Of_Points:
                            listHandlers[i] = ExpressionSpecifier;
                            break;

                        case WaveformAttrib.Y_Axis:
                            listHandlers[i] = ReferenceSpecifier;
                            break;

                        case WaveformAttrib.KeyPoints_XValues:
                        case WaveformAttrib.KeyPoints_YValues:
                        case WaveformAttrib.X_Values:
                        case WaveformAttrib.Y_Values:
                            // All four list-valued attributes use the reference-list handler,
                            // including the two that ModifyKeyPointNode creates from KEY_POINTS.
                            listHandlers[i] = ReferenceListSpecifier;
                            break;

                        case WaveformAttrib.Type:
                            listHandlers[i] = WaveformTypeSpecifier;
                            break;

                        case WaveformAttrib.Init_Actions:
                        case WaveformAttrib.Refresh_Actions:
                        case WaveformAttrib.Exit_Actions:
                            listHandlers[i] = ActionListSpecifier;
                            break;

                        case WaveformAttrib.ReservedDebug:
                            listHandlers[i] = ReservedDebugSpecifier;
                            break;

                        default:
                            Trace(TraceType.Warning, "Attribute not specified: " + ((WaveformAttrib)i).ToString());
                            break;
                    }
                }

                m_listSpecHandlers[(int)m_nType] = listHandlers;
            }

            return Error.Ok;
        }

		/// <summary>
		/// Same pattern as AxisScalingSpecifier, but the TYPE node goes to the waveform-type
		/// encoder.
		/// </summary>
		public Error WaveformTypeSpecifier(ItemObject io, short iTag, XmlNode node)
		{
			Binary.StaticObjects.DDItemObject.ItemAttribute attribute;
			Error err;

			err = io.Item.Ext.AttributeFactory(iTag, out attribute);

			if(err == Error.Ok)
			{
				err = Tokenizer.Utility.EncodeWaveformTypeSpecifier(node, ref attribute.m_Buffer, ref attribute.m_iLength);
			}

			return err;
		}
        #endregion

        #region Modify node for easier encoding

        /// <summary>
        /// Key points are flattened first, then the type children. The || short-circuit skips the
        /// second step when the first fails, and one trace covers both.
        /// </summary>
        private Error ModifyNode(XmlNode node)
        {
            Error err = Error.Ok;

            if ((err = ModifyKeyPointNode(node)) != Error.Ok ||
                (err = ModifyTypeNode(node)) != Error.Ok)
            {
                Trace(TraceType.Error, "Failed to modify waveform attributes.");
            }

            return err;
        }

        private Error ModifyKeyPointNode(XmlNode node)
        {
            try
            {
                // Only the first KEY_POINTS child is handled. Without one, the node is left
                // unchanged and Ok is returned.
                XmlNode keyPointsNode = node.SelectSingleNode("KEY_POINTS");

                if (keyPointsNode != null)
                {
                    //reference to Xvalues
                    XmlNode xValues = keyPointsNode.SelectSingleNode("X_VALUES");
                    XmlNode child;

                    if (xValues != null)
                    {
                        // The new element receives a copy of X_VALUES's inner XML and is appended
                        // after the waveform's existing children.
                        child = node.OwnerDocument.CreateNode(XmlNodeType.Element,
                                                              WaveformAttrib.KeyPoints_XValues.ToString().ToUpper(), "");
                        if (child != null)
                        {
                            child.InnerXml = xValues.InnerXml;
                            node.AppendChild(child);
                        }
                    }


                    //reference to Yvalues
                    XmlNode yValues = keyPointsNode.SelectSingleNode("Y_VALUES");
                    if (yValues != null)
                    {
                        child = node.OwnerDocument.CreateNode(XmlNodeType.Element,
                                                              WaveformAttrib.KeyPoints_YValues.ToString().ToUpper(), "");
                        if (child != null)
                        {
                            child.InnerXml = yValues.InnerXml;
                            node.AppendChild(child);
                        }
                    }

                    //Remove Keypoint
                    node.RemoveChild(keyPointsNode);
                }

                // KEY_POINTS has now been removed, so the waveform holds KEYPOINTS_XVALUES and/or
                // KEYPOINTS_YVALUES in its place.
                return Error.Ok;
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            // Reached only after an exception; any changes made before it stay in the node.
            return Error.Fail;
        }

        private Error ModifyTypeNode(XmlNode node)
        {
            uint uiEnumIntValue = 0;
            Error err = Error.Ok;
            try
            {
                XmlNode typeNode = node.SelectSingleNode("TYPE");

                if (typeNode != null)
                {
                    // The waveform type comes from the name of TYPE's first child node, looked up
                    // in TagEnums.WaveformType.
                    XmlNode childNode = typeNode.ChildNodes[0];

                    err = TagEnums.EnumNameToValue(typeof(TagEnums.WaveformType), childNode.Name,
                        out uiEnumIntValue);

                    // Each type moves a fixed set of children out of TYPE. XY takes X_VALUES,
                    // Y_VALUES and NUMBER_OF_POINTS; YT takes X_INITIAL, X_INCREMENT, Y_VALUES and
                    // NUMBER_OF_POINTS. HORIZONTAL takes only Y_VALUES and VERTICAL only X_VALUES.
                    switch ((TagEnums.WaveformType)(int)uiEnumIntValue)
                    {
                        case TagEnums.WaveformType.XY:
                            // The chained && stops at the first failing move and returns its
                            // error; the empty block is the success path.
                            if ((err = ModifyChildOfType(node, WaveformAttrib.X_Values.ToString().ToUpper())) == Error.Ok &&
                                (err = ModifyChildOfType(node, WaveformAttrib.Y_Values.ToString().ToUpper())) == Error.Ok &&
                                (err = ModifyChildOfType(node, WaveformAttrib.Number_Of_Points.ToString().ToUpper())) == Error.Ok)
                            {
                            }
                            else
                            {
                                return err;
                            }
                            break;

                        case TagEnums.WaveformType.YT:
                            if ((err = ModifyChildOfType(node, WaveformAttrib.X_Initial.ToString().ToUpper())) == Error.Ok &&
                                (err = ModifyChildOfType(node, WaveformAttrib.X_Increment.ToString().ToUpper())) == Error.Ok &&
                                (err = ModifyChildOfType(node, WaveformAttrib.Y_Values.ToString().ToUpper())) == Error.Ok &&
                                (err = ModifyChildOfType(node, WaveformAttrib.Number_Of_Points.ToString().ToUpper())) == Error.Ok)
                            {
                            }
                            else
                            {
                                return err;
                            }
                            break;

                        case TagEnums.WaveformType.HORIZONTAL:
                            err = ModifyChildOfType(node, WaveformAttrib.Y_Values.ToString().ToUpper());
                            break;

                        case TagEnums.WaveformType.VERTICAL:
                            err = ModifyChildOfType(node, WaveformAttrib.X_Values.ToString().ToUpper());
                            break;

                        default:
                            // An unrecognised type fails here, which makes ProcessItem skip base
                            // processing of the whole waveform.
                            err = Error.Fail;
                            break;
                    }
                }

                // A waveform without TYPE returns Ok unchanged. When TYPE exists, it stays in the
                // node with whatever children were not moved.
                return err;
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }

        /// <summary>
        /// Moves TYPE's named child to the end of the waveform node. XmlNode.AppendChild removes a
        /// node already in the tree from its old position, so this is a move, not a copy. A missing
        /// TYPE or a missing child is not an error.
        /// </summary>
        private Error ModifyChildOfType(XmlNode node, string childName)
        {
            try
            {
                // TYPE is looked up again on every call; it stays findable because only its
                // children are moved.
                XmlNode typeNode = node.SelectSingleNode("TYPE");

                if (typeNode != null)
                {
                    XmlNode childNode = typeNode.SelectSingleNode(childName);
                    if (childNode != null)
                    {
                        node.AppendChild(childNode);
                    }
                }

                return Error.Ok;
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, e.Message);
            }

            return Error.Fail;
        }
        #endregion
    }

    /// <summary>
    /// Works like MANUFACTURER but stores the value as the device type in the binary header's
    /// device description.
    /// </summary>
    public class DEVICE_TYPE : ItemObject
    {
        #region Constructor
        /// <summary>
        /// Initializes the item.
        /// </summary>
        public override Error Initialize(Tokenizer tok)
        {
            m_bProfile = true;
            m_sName = "DeviceType";
            Tokenizer = tok;

            return Error.Ok;
        }

        /// <summary>
        /// Reads the device type value.
        /// </summary>
        public override Error ProcessItem(XmlNode node)
        {
            Error err = base.ProcessItem(node);
            try
            {
                if (err == Error.Ok)
                {

                    if (node.ChildNodes.Count > 0)
                    {
                        // value
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            if (childNode.Name == "integer")
                            {
                                uint uivalue;
                                if ((err = Utility.ConvertIntegerTextToValue(childNode.InnerText, out uivalue)) == Error.Ok)
                                {
                                    // Only the low 16 bits are kept; with several integer
                                    // children, the last one is stored.
                                    Tokenizer.OutputMgr.Binary.Head.DevDesc.Type = (UInt16) uivalue;
                                }
                                else
                                {
                                    return err;
                                }
                            }
                        }
                    }
                    else
                    {
                        Trace(TraceType.Error, "No child node(s) found");
                        err = Error.InvalidData;
                    }
                }
            }
            catch (SystemException e)
            {
                Trace(TraceType.Error, e.Message);
                err = Error.Fail;
            }

            return err;
        }
        #endregion
    }
}
