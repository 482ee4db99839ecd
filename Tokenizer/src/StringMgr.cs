/*
 * Keeps two string tables, dictionary and literal. Each is a list of StringDef plus a hashtable
 * that maps a name to its uint index in that list, so an id is the position where the string was
 * inserted. Initialize loads the dictionary strings from the source XML, and GetStringId adds
 * literals on demand when asked for one it does not know. Process writes both tables as text files
 * when diagnostic output is requested. The Get...Table methods encode the count and the records
 * into a ByteBuilder in list order, so positions match the ids already handed out.
 */
namespace Tokenizer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class StringMgr : Base
    {
        /// <summary>
        /// For literals, Add receives the string as both name and value, so the two are equal.
        /// </summary>
        public class StringDef
        {
            public StringDef(string sName, string sValue, StringType nType)
            {
                m_sValue = sValue;
                m_sName = sName;
                m_nType = nType;
            }

            public StringType m_nType;
            public string m_sName;
            public string m_sValue;

            public enum StringType
            {
                Unknown = 0, Dictionary, Literal
            }
        }

        /// <summary>
        /// Each list stays in step with its hashtable: Add inserts the hashtable entry first, so a
        /// duplicate name throws before the list changes.
        /// </summary>
        List<StringDef> m_listDictIDs = new List<StringDef>();
        List<StringDef> m_listLitIDs = new List<StringDef>();
        Hashtable m_htDictStrings = new Hashtable();
        Hashtable m_htLiteralStrings = new Hashtable();

        public override Error Initialize(Tokenizer tok)
        {
            Base.Trace(TraceType.Debug, "enter");
            Error err = Error.Ok;

            if ((err = base.Initialize(tok)) == Error.Ok)
            {
                XmlDocument d = this.Tokenizer.SourceXmlDoc;

                try
                {
                    // Selects DICTIONARY_KEY elements at any depth below any USED_DICT_KEYS
                    // element, in document order, and that order fixes the dictionary ids.
                    XmlNodeList lDictIDs = d.SelectNodes("//USED_DICT_KEYS//DICTIONARY_KEY");

                    if (lDictIDs.Count > 0)
                    {
                        float wt = 0;
                        // Progress is measured against the number of keys selected.
                        this.SetProgressParms(lDictIDs.Count, 5);

                        foreach (XmlNode n in lDictIDs)
                        {
                            if (n.Name == "DICTIONARY_KEY")
                            {
                                // Only the first attribute is checked. A key whose first attribute
                                // is not id is skipped, but it still counts toward progress.
                                XmlNode attrib = n.Attributes.Item(0);

                                if (attrib.Name == "id")
                                {
                                    string sDictString;

                                    // The text comes from the first grandchild only when the first
                                    // child is DICTIONARY_STRING and that child's first child is
                                    // string. Otherwise a placeholder is stored, so the id still
                                    // gets its place in the table.
                                    if (n.HasChildNodes &&
                                        n.FirstChild.Name == "DICTIONARY_STRING" &&
                                        n.FirstChild.HasChildNodes &&
                                        n.FirstChild.FirstChild.Name == "string")
                                    {
                                        sDictString = n.FirstChild.FirstChild.InnerText;
                                    }
                                    else
                                    {
                                        Base.Trace(TraceType.Warning, "No string values found for id: " + attrib.FirstChild.InnerText);
                                        sDictString = "<<MISSING DICTIONARY STRING>>";
                                    }

                                    //the Name of the xml attr should be unique
                                    if ((err = Add(
                                            attrib.Value,  
                                            sDictString,
                                            StringDef.StringType.Dictionary)) != Error.Ok)
                                    {
                                        // A repeated id makes the hashtable throw inside Add,
                                        // which returns Fail, and loading stops at that key; keys
                                        // added before it stay.
                                        return err;
                                    }
                                }
                            }

                            if (this.IsIntervalExceeded(++wt))
                                Base.Trace(TraceType.Progress,
                                    this.GetProgressString(wt));
                        }
                    }
                    else
                    {
                        Base.Trace(TraceType.Debug, "//USED_DICT_KEY//DICTIONARY_KEYs not found.");
                    }
                }
                catch
                {
                    // Any exception while reading the document ends loading with Fail, and strings
                    // added before it remain in the tables.
                    Base.Trace(TraceType.Error, "Failed to obtain USED_DICT_KEY node.");
                    err = Error.Fail;
                }
            }
            Base.Trace(TraceType.Debug, "exit");
            return err;
        }

        private Error Add(string sName, string sValue, StringDef.StringType nType)
        {
            try
            {
                // An id equals the list count before the insert, so the third dictionary key added
                // gets 2. Unknown matches neither branch, so nothing is stored and Ok is returned.
                if (nType == StringDef.StringType.Literal)
                {
                    m_htLiteralStrings.Add(sName, (uint)m_listLitIDs.Count);
                    m_listLitIDs.Add(new StringDef(sName, sValue, nType));
                }
                else if (nType == StringDef.StringType.Dictionary)
                {
                    m_htDictStrings.Add(sName, (uint)m_listDictIDs.Count);
                    m_listDictIDs.Add(new StringDef(sName, sValue, nType));
                }

                return Error.Ok;
            }
            catch (System.SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        /// <summary>
        /// Does nothing beyond the base step; the tables are left as they are.
        /// </summary>
        public override Error Uninitialize()
        {
            return base.Uninitialize();
        }


        public override Error Process()
        {
            Error nRet = Error.Ok;
            // Without diagnostic output, nothing is written and Ok is returned.
            if (!this.Tokenizer.CreateDiagnosticOutput)
                return nRet;

            Base.Trace(TraceType.Debug, "enter");

            try
            {
                // Both files are attempted even if the first fails, and either failure makes the
                // result Fail.
                if (WriteDictionaryStrFile() != Error.Ok)
                    nRet = Error.Fail;

                if (WriteLiteralStrFile() != Error.Ok)
                    nRet = Error.Fail;
            }
            catch (System.SystemException e)
            {
                Base.Trace(TraceType.Error, "Failure: " + e.Message);
                nRet = Error.InvalidData;
            }

            Base.Trace(TraceType.Debug, "exit");
            return nRet;
        }

        private Error WriteDictionaryStrFile()
        {
            Error err = Error.Ok;
            FileStream dct = null;
            try
            {
                string sDevOut = this.Tokenizer.OutputDir +
                    this.Tokenizer.OutputMgr.Binary.Head.DevDesc.GetFileDesc();

                // Replaces the last three characters of the output path, so out.xyz becomes
                // out.dct. FileMode.Create then overwrites any existing file.
                sDevOut = sDevOut.Substring(0,sDevOut.Length - 3) + "dct";

                dct = new FileStream(sDevOut, FileMode.Create);
                float wt = 0;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                this.SetProgressParms(m_listDictIDs.Count, 5);

                for (int i = 0; i < m_listDictIDs.Count; i++)
                {
                    StringDef sd = m_listDictIDs[i];
                    // Each entry is an index line such as [0,3] followed by the name, then the
                    // quoted value indented by five spaces, then a blank line. The builder is
                    // cleared after each entry is written as UTF-8.
                    sb.AppendLine("[0," + i.ToString() + "] " + sd.m_sName);
                    sb.Append("     ");
                    sb.Append("\"");
                    sb.Append(sd.m_sValue);
                    sb.AppendLine("\"");
                    sb.AppendLine();
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                    dct.Write(b, 0, b.Length);

                    if (this.IsIntervalExceeded(++wt))
                        Base.Trace(TraceType.Progress, this.GetProgressString(wt));
                    sb.Length = 0;
                }
                // A closing entry whose index equals Count follows the last real entry.
                byte[] aClosingEntry = System.Text.Encoding.UTF8.GetBytes(
                    "[0," + 
                    m_listDictIDs.Count.ToString() + 
                    "]  xxx_highestoffset  \"" + 
                    "@XX@Highest Offset" + 
                    "\"" + 
                    "\r\n" );
                dct.Write(aClosingEntry, 0, aClosingEntry.Length);
                dct.Flush();
                dct.Close();
            }
            catch (System.SystemException e)
            {
                // On failure the stream is closed here, and the file may be left partly written.
                Base.Trace(TraceType.Error, "Failed to generate .dct file." + e.Message);
                err = Error.Fail;
                if (dct != null)
                    dct.Close();
            }
            return err;

        }
        private Error WriteLiteralStrFile()
        {
            Error err = Error.Ok;
            FileStream lit = null;
            try
            {
                string sDevOut = this.Tokenizer.OutputDir +
                    this.Tokenizer.OutputMgr.Binary.Head.DevDesc.GetFileDesc();

                sDevOut = sDevOut.Substring(0, sDevOut.Length - 3) + "lit";

                lit = new FileStream(sDevOut, FileMode.Create);
                float wt = 0;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                this.SetProgressParms(m_listLitIDs.Count, 5);
                // Each literal entry puts the index and the quoted string on one line, followed by
                // a blank line; no closing entry is written.
                for (int i = 0; i < m_listLitIDs.Count; i++)
                {
                    StringDef sd = m_listLitIDs[i];
                    sb.Append(i.ToString());
                    sb.Append("     ");
                    sb.Append("\"");
                    sb.Append(sd.m_sName);
                    sb.AppendLine("\"");
                    sb.AppendLine();
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                    lit.Write(b, 0, b.Length);

                    if (this.IsIntervalExceeded(++wt))
                        Base.Trace(TraceType.Progress, this.GetProgressString(wt));
                    sb.Length = 0;
                }
                lit.Flush();
                lit.Close();
            }
            catch (System.SystemException e)
            {
                Base.Trace(TraceType.Error, "Failed to generate .lit file." + e.Message);
                err = Error.Fail;
                if (lit != null)
                    lit.Close();
            }
            return err;
        }

        public Error GetStringId(string sStr, StringDef.StringType nType, out uint iId)
        {
            // Stays uint.MaxValue whenever no id is found.
            iId = uint.MaxValue;
            try
            {
                if (nType == StringDef.StringType.Dictionary)
                {
                    try
                    {
                        // For a missing key the hashtable returns null, and unboxing null to uint
                        // throws, which is turned into NotFound. Dictionary strings are never
                        // added here.
                        iId = (uint)m_htDictStrings[sStr];
                    }
                    catch
                    {
                        Base.Trace(TraceType.Error, "String not found in hashtable: " + sStr);
                        return Error.NotFound;
                    }
                }
                else
                {
                    // Every type other than Dictionary, including Unknown, takes the literal path.
                    try
                    {
                        iId = (uint)m_htLiteralStrings[sStr];
                    }
                    catch
                    {
                        // An unknown literal is appended with the next index, and the recursive
                        // call then finds it and sets iId, so literal ids follow the order of
                        // first request.
                        if (Add(sStr, sStr, StringDef.StringType.Literal) == Error.Ok)
                            GetStringId(sStr, StringDef.StringType.Literal, out iId);
                        else
                        {
                            Base.Trace(TraceType.Error, "failed to add literal string: " + sStr);
                            return Error.Fail;
                        }
                    }
                }
                return Error.Ok;
            }
            catch
            {
            }
            return Error.Fail;
        }

        /// <summary>
        /// bb is appended to, not cleared, so any bytes already in it stay in front of the table.
        /// </summary>
        public Error GetStringTable(ref ByteBuilder bb)
        {
            try
            {
                byte[] aData = null;
                int iDataLen = 0;
                Error err = Error.Ok;

                // The output is the encoded literal count followed by one record per literal, in
                // id order.
                if ((err = UtilityBase.EncodeInteger((uint)m_listLitIDs.Count,
                    ref aData, ref iDataLen)) == Error.Ok)
                {
                    // encode the string count
                    bb.Append(aData, iDataLen);

                    // make sure the strings are written in the correct order
                    foreach (StringDef sd in m_listLitIDs)
                    {
                        // Each record is built on its own so that its length prefix can be put in
                        // front of the text.
                        ByteBuilder lit = new ByteBuilder();

                        // encode the string
                        if ((err = UtilityBase.EncodeByteString(sd.m_sName,
                            ref aData, ref iDataLen)) != Error.Ok)
                        {
                            Base.Trace(TraceType.Error, "Encode failure (text)");
                            // A failed encode stops the loop and its error is returned, with the
                            // earlier records already in bb.
                            break;
                        }

                        // The next encode reuses aData and iDataLen, so the bytes are copied into
                        // the record first. iDataLen still holds the encoded text length, which
                        // the next step uses.
                        lit.Append(aData, iDataLen);

                        // encode length of string
                        if ((err = UtilityBase.EncodeInteger((uint)iDataLen,
                            ref aData, ref iDataLen)) != Error.Ok)
                        {
                            Base.Trace(TraceType.Error, "Encode failure (length)");
                            break;
                        }

                        // The record is now [text length][text].
                        lit.InsertAtBegin(aData, iDataLen);

                        bb.Append(lit);
                    }
                    return err;
                }
            }
            catch (System.SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }
            // Reached when encoding the count fails or an exception is thrown.
            return Error.Fail;
        }

        /// <summary>
        /// Like GetStringTable, this appends to bb without clearing it.
        /// </summary>
        public Error GetDictionaryStringTable(ref ByteBuilder bb)
        {
            try
            {
                byte[] aData = null;
                int iDataLen = 0;
                Error err = Error.Ok;

                if ((err = UtilityBase.EncodeInteger( 
                    (uint)m_listDictIDs.Count,
                    ref aData, 
                    ref iDataLen)) != Error.Ok)
                {
                    // If the count cannot be encoded, nothing is appended.
                    Base.Trace(TraceType.Error, "EncodeInteger failure");
                    return err;
                }

                // encode the string count
                bb.Append(aData, iDataLen);

                // make sure the strings are written in the correct order
                foreach (StringDef sd in m_listDictIDs)
                {
                    // The record's fields are built back to front with InsertAtBegin, each new
                    // field going in front of those already there.
                    ByteBuilder bbRecord = new ByteBuilder();
                    
                    // encode the string text
                    if ((err = UtilityBase.EncodeByteString(sd.m_sValue,
                        ref aData, ref iDataLen)) != Error.Ok)
                    {
                        Base.Trace(TraceType.Error, "EncodeByteString (string text) failure");
                        break;
                    }

                    bbRecord.Append(aData, iDataLen);

                    // encode length of string text
                    if ((err = UtilityBase.EncodeInteger((uint)iDataLen,
                        ref aData, ref iDataLen)) != Error.Ok)
                    {
                        Base.Trace(TraceType.Error, "EncodeInteger (string text len) failure");
                        break;
                    }

                    // The record is now [text length][text].
                    bbRecord.InsertAtBegin(aData, iDataLen);

                    // encode the string name
                    if ((err = UtilityBase.EncodeByteString(sd.m_sName,
                        ref aData, ref iDataLen)) != Error.Ok)
                    {
                        Base.Trace(TraceType.Error, "EncodeByteString (string name) failure");
                        break;
                    }

                    // The name goes in front of the text-length and text already in bbRecord.
                    bbRecord.InsertAtBegin(aData, iDataLen);

                    // encode length of string name
                    if ((err = UtilityBase.EncodeInteger((uint)iDataLen,
                        ref aData, ref iDataLen)) != Error.Ok)
                    {
                        Base.Trace(TraceType.Error, "EncodeInteger (string name len) failure");
                        break;
                    }

                    // The final record is [name length][name][text length][text].
                    bbRecord.InsertAtBegin(aData, iDataLen);

                    bb.Append(bbRecord);
                }
                return err;
            }
            catch (System.SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }

        public Error GetDictionaryReferenceTable(ref ByteBuilder bb)
        {
            try
            {
                byte[] aData = null;
                int iDataLen = 0;
                Error err = Error.Ok;

                if ((err = UtilityBase.EncodeInteger(
                    (uint)m_listDictIDs.Count,
                    ref aData,
                    ref iDataLen)) == Error.Ok)
                {
                    // encode the string count
                    bb.Append(aData, iDataLen);
                    
                    // After the count, writes the indexes 0 through Count-1 in order, so entry i
                    // refers to dictionary id i.
                    for (int i = 0; i < m_listDictIDs.Count; i++)
                    {
                        UtilityBase.EncodeInteger((uint)i, ref aData, ref iDataLen);
                        bb.Append(aData, iDataLen);
                    }
                }
                return err;
            }
            catch (SystemException e)
            {
                Base.Trace(TraceType.Error, e.Message);
            }
            return Error.Fail;
        }
    }
}
