// Stand-in for the outside EDD-to-XML converter (EDD_to_XML.exe) that WelviVan runs on an EDD
// source. It converts a plain subset of EDDL into the XML the tokenizer reads: the identification
// lines, #include, VARIABLE (LABEL, HELP, CLASS, HANDLING, TYPE) and MENU (LABEL, ITEMS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace EDD_to_XML
{
    enum EddToXMLReturnCodes
    {
        OK = 0,
        PRINT_HELP = 1,
        USER_ERROR = -100,
        CMD_ARGUMENT_ERROR = -101,
        PARSE_ERROR = -102,
        FILE_ERROR = -103,
        INTERNAL_ERROR = -500
    };

    // An error in the input or the command line; the message names the file and line.
    class EddException : Exception
    {
        public EddToXMLReturnCodes Code;
        public EddException(EddToXMLReturnCodes code, string message) : base(message) { Code = code; }
    }

    class Token
    {
        public char Kind;       // 'i' name, 'n' number, 's' string, else the punctuation character
        public string Text;     // a string's text is without quotes and escapes
        public string File;
        public int Line;
        public int Depth;       // braces open before the token

        public string Where { get { return File + "(" + Line + ")"; } }
        public string Shown { get { return Kind == 's' ? "a string" : "'" + Text + "'"; } }
    }

    // Cuts one file's text into tokens, skipping blanks and // and /* */ comments.
    class Lexer
    {
        string m_sFile, m_sText;
        int m_iPos, m_iLine = 1;

        public Lexer(string file, string text) { m_sFile = file; m_sText = text; }

        char At(int i) { return i < m_sText.Length ? m_sText[i] : '\0'; }

        EddException Error(string message)
        {
            return new EddException(EddToXMLReturnCodes.PARSE_ERROR, m_sFile + "(" + m_iLine + "): error: " + message);
        }

        // Returns null at the end of the text. Before throwing, it moves past the fault, so a
        // caller that goes on past errors goes on with the text after it.
        public Token Next()
        {
            while (m_iPos < m_sText.Length)
            {
                char c = m_sText[m_iPos];
                if (c == '\n')
                {
                    m_iLine++;
                    m_iPos++;
                }
                else if (char.IsWhiteSpace(c))
                    m_iPos++;
                else if (c == '/' && At(m_iPos + 1) == '/')
                {
                    while (m_iPos < m_sText.Length && m_sText[m_iPos] != '\n')
                        m_iPos++;
                }
                else if (c == '/' && At(m_iPos + 1) == '*')
                {
                    int end = m_sText.IndexOf("*/", m_iPos + 2);
                    if (end < 0)
                    {
                        m_iPos = m_sText.Length;
                        throw Error("comment not closed");
                    }
                    for (; m_iPos < end + 2; m_iPos++)
                        if (m_sText[m_iPos] == '\n')
                            m_iLine++;
                }
                else
                    break;
            }
            if (m_iPos >= m_sText.Length)
                return null;

            Token t = new Token { File = m_sFile, Line = m_iLine };
            int start = m_iPos;
            char ch = m_sText[m_iPos];
            if (char.IsLetter(ch) || ch == '_')
            {
                while (char.IsLetterOrDigit(At(m_iPos)) || At(m_iPos) == '_')
                    m_iPos++;
                t.Kind = 'i';
            }
            else if (char.IsDigit(ch))
            {
                // Checked when read as a number, so 0x1F and a bad 12AB are one token each.
                while (char.IsLetterOrDigit(At(m_iPos)))
                    m_iPos++;
                t.Kind = 'n';
            }
            else if (ch == '"')
            {
                StringBuilder sb = new StringBuilder();
                for (m_iPos++; At(m_iPos) != '"'; m_iPos++)
                {
                    bool escaped = At(m_iPos) == '\\';
                    if (escaped)
                        m_iPos++;
                    if (m_iPos >= m_sText.Length || m_sText[m_iPos] == '\n')
                        throw Error("string not closed");
                    sb.Append(escaped && m_sText[m_iPos] == 'n' ? '\n' : m_sText[m_iPos]);
                }
                m_iPos++;
                t.Kind = 's';
                t.Text = sb.ToString();
                return t;
            }
            else if ("{}[]();,&|#".IndexOf(ch) >= 0)
            {
                m_iPos++;
                t.Kind = ch;
            }
            else
            {
                m_iPos++;
                throw Error("unexpected character '" + ch + "'");
            }
            t.Text = m_sText.Substring(start, m_iPos - start);
            return t;
        }
    }

    // Reads the dictionaries and the source into tokens, parses them and writes the XML.
    class Converter
    {
        public List<string> Errors = new List<string>();
        public bool ContinueOnError;
        public List<string> IncludeDirs = new List<string>();

        static readonly string[] s_aIdent = { "MANUFACTURER", "DEVICE_TYPE", "DEVICE_REVISION", "DD_REVISION" };
        static readonly string[] s_aSized = { "INTEGER", "UNSIGNED_INTEGER", "ENUMERATED", "BIT_ENUMERATED", "ASCII",
            "PACKED_ASCII", "PASSWORD", "BITSTRING", "EUC", "OCTET", "VISIBLE" };
        static readonly string[] s_aUnsized = { "FLOAT", "DOUBLE", "DATE", "TIME", "DATE_AND_TIME", "DURATION", "TIME_VALUE", "BOOLEAN" };
        static readonly string[] s_aHandling = { "READ", "WRITE" };
        static readonly string[] s_aClasses = ("DIAGNOSTIC DYNAMIC SERVICE CORRECTION COMPUTATION INPUT_BLOCK ANALOG_OUTPUT " +
            "HART LOCAL_DISPLAY FREQUENCY DISCRETE DEVICE LOCAL INPUT OUTPUT CONTAINED OPERATE ALARM TUNE FACTORY " +
            "LOOP_IN_MANUAL ANALOG_INPUT DIGITAL_INPUT DIGITAL_OUTPUT DISCRETE_INPUT DISCRETE_OUTPUT FREQUENCY_INPUT " +
            "FREQUENCY_OUTPUT").Split(' ');

        string m_sSource;
        List<Token> m_listTokens = new List<Token>();
        int m_iPos;
        Stack<string> m_stackOpen = new Stack<string>();
        Dictionary<string, string> m_dictStrings = new Dictionary<string, string>();
        List<string> m_listUsedKeys = new List<string>();
        HashSet<string> m_setNames = new HashSet<string>();
        List<Token> m_listRefs = new List<Token>();
        XmlDocument m_xDoc = new XmlDocument();
        XmlElement m_xDesc;

        public Converter()
        {
            m_xDesc = (XmlElement)m_xDoc.AppendChild(Elem("EDDL")).AppendChild(Elem("description"));
        }

        XmlElement Elem(string name) { return m_xDoc.CreateElement(name); }

        static EddException Error(Token t, string message, EddToXMLReturnCodes code = EddToXMLReturnCodes.PARSE_ERROR)
        {
            return new EddException(code, t.Where + ": error: " + message);
        }

        // Records the error when going on past errors, else ends the run with it.
        void Report(EddException e)
        {
            if (!ContinueOnError)
                throw e;
            Errors.Add(e.Message);
        }

        static string ReadFile(string path, Token from)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception e)
            {
                throw new EddException(EddToXMLReturnCodes.FILE_ERROR, (from == null ? path : from.Where) + ": error: cannot read " + path + ": " + e.Message);
            }
        }

        // Reads lines of the form [key] "text".
        public void ReadDictionary(string path)
        {
            Lexer lx = new Lexer(path, ReadFile(path, null));
            for (Token t; (t = lx.Next()) != null; )
            {
                Token k = lx.Next(), c = lx.Next(), s = lx.Next();
                if (t.Kind != '[' || k == null || k.Kind != 'i' || c == null || c.Kind != ']' || s == null || s.Kind != 's')
                    throw Error(t, "expected [key] \"text\"");
                if (m_dictStrings.ContainsKey(k.Text))
                    throw Error(k, "dictionary key [" + k.Text + "] given twice", EddToXMLReturnCodes.USER_ERROR);
                m_dictStrings[k.Text] = s.Text;
            }
        }

        // Reads the source's tokens; an #include "file" is looked up in the source's folder, then
        // in each include path, and its tokens take the directive's place.
        public void Read(string source)
        {
            m_sSource = source;
            IncludeDirs.Insert(0, Path.GetDirectoryName(Path.GetFullPath(source)));
            Read(source, null);
        }

        void Read(string path, Token from)
        {
            string full = Path.GetFullPath(path);
            if (m_stackOpen.Contains(full))
                throw Error(from, path + " includes itself");
            Lexer lx = new Lexer(path, ReadFile(path, from));
            m_stackOpen.Push(full);
            while (true)
            {
                try
                {
                    Token t = lx.Next();
                    if (t == null)
                        break;
                    if (t.Kind != '#')
                    {
                        m_listTokens.Add(t);
                        continue;
                    }
                    Token d = lx.Next(), f = lx.Next();
                    if (d == null || d.Text != "include" || f == null || f.Kind != 's')
                        throw Error(t, "expected #include \"file\"");
                    string found = IncludeDirs.ConvertAll(dir => Path.Combine(dir, Program.Norm(f.Text))).Find(File.Exists);
                    if (found == null)
                        throw Error(f, "include file \"" + f.Text + "\" not found", EddToXMLReturnCodes.FILE_ERROR);
                    Read(found, f);
                }
                catch (EddException e)
                {
                    Report(e);
                }
            }
            m_stackOpen.Pop();
        }

        Token Peek { get { return m_iPos < m_listTokens.Count ? m_listTokens[m_iPos] : null; } }

        bool Skip(char kind)
        {
            if (Peek == null || Peek.Kind != kind)
                return false;
            m_iPos++;
            return true;
        }

        Token Take(char kind, string what)
        {
            Token t = Peek;
            if (t == null)
                throw Error(m_listTokens[m_listTokens.Count - 1], "expected " + what + " but the file ends");
            if (t.Kind != kind)
                throw Error(t, "expected " + what + " but found " + t.Shown);
            m_iPos++;
            return t;
        }

        uint Number(Token t)
        {
            try
            {
                string s = t.Text;
                if (s.StartsWith("0x") || s.StartsWith("0X"))
                    return Convert.ToUInt32(s.Substring(2), 16);
                return Convert.ToUInt32(s, s.Length > 1 && s[0] == '0' ? 8 : 10);
            }
            catch (Exception)
            {
                throw Error(t, "'" + t.Text + "' is not a number");
            }
        }

        XmlElement Integer(Token t)
        {
            XmlElement e = Elem("integer");
            e.InnerText = Number(t).ToString();
            return e;
        }

        // A "literal" or a [key] of the dictionaries, written as a reference to the key.
        XmlElement String()
        {
            XmlElement e = Elem("string");
            if (Skip('['))
            {
                Token k = Take('i', "a dictionary key");
                Take(']', "']'");
                if (!m_dictStrings.ContainsKey(k.Text))
                    throw Error(k, "dictionary key [" + k.Text + "] not found", EddToXMLReturnCodes.USER_ERROR);
                e.SetAttribute("dictref", k.Text);
                if (!m_listUsedKeys.Contains(k.Text))
                    m_listUsedKeys.Add(k.Text);
            }
            else
                e.InnerText = Take('s', "a string or [key]").Text;
            return e;
        }

        public void Parse()
        {
            int depth = 0;
            foreach (Token t in m_listTokens)
            {
                if (t.Kind == '}')
                    depth--;
                t.Depth = depth;
                if (t.Kind == '{')
                    depth++;
            }

            while (Peek != null)
            {
                int start = m_iPos;
                try
                {
                    Item();
                }
                catch (EddException e)
                {
                    // Goes on at the next item keyword outside braces.
                    Report(e);
                    m_iPos = Math.Max(m_iPos, start + 1);
                    while (Peek != null && !(Peek.Depth == 0 && (Peek.Text == "VARIABLE" || Peek.Text == "MENU" || Array.IndexOf(s_aIdent, Peek.Text) >= 0)))
                        m_iPos++;
                }
            }

            foreach (Token r in m_listRefs)
                if (!m_setNames.Contains(r.Text))
                    Report(Error(r, "ITEMS names " + r.Text + ", which is not defined", EddToXMLReturnCodes.USER_ERROR));
            foreach (string s in s_aIdent)
                if (m_xDesc.SelectSingleNode(s) == null)
                    Report(new EddException(EddToXMLReturnCodes.PARSE_ERROR, m_sSource + ": error: " + s + " is missing"));
        }

        void Item()
        {
            Token t = Take('i', "MANUFACTURER, DEVICE_TYPE, DEVICE_REVISION, DD_REVISION, VARIABLE or MENU");
            if (Array.IndexOf(s_aIdent, t.Text) >= 0)
            {
                if (m_xDesc.SelectSingleNode(t.Text) != null)
                    throw Error(t, t.Text + " given twice");
                m_xDesc.AppendChild(Elem(t.Text)).AppendChild(Integer(Take('n', "a number")));
                Skip(',');
            }
            else if (t.Text == "VARIABLE")
                Item("VARIABLE", VariableAttribute);
            else if (t.Text == "MENU")
                Item("MENU", MenuAttribute);
            else
                throw Error(t, t.Text + " is outside the EDDL subset this stand-in converts");
        }

        // NAME { ATTRIBUTE value; ... } of a VARIABLE or MENU. The attribute reader fills the
        // attribute's element and returns true when the value ended in '}', which needs no ';'.
        void Item(string kind, Func<Token, XmlElement, bool> attribute)
        {
            Token name = Take('i', "a name");
            XmlElement item = Elem(kind);
            item.SetAttribute("id", name.Text);
            Take('{', "'{'");
            while (!Skip('}'))
            {
                Token a = Take('i', "an attribute or '}'");
                if (item.SelectSingleNode(a.Text) != null)
                    throw Error(a, a.Text + " given twice");
                if (!attribute(a, (XmlElement)item.AppendChild(Elem(a.Text))))
                    Take(';', "';'");
                else
                    Skip(';');
            }
            if (kind == "VARIABLE" && item.SelectSingleNode("TYPE") == null)
                throw Error(name, "VARIABLE " + name.Text + " has no TYPE");
            if (!m_setNames.Add(name.Text))
                throw Error(name, name.Text + " is defined twice", EddToXMLReturnCodes.USER_ERROR);
            m_xDesc.AppendChild(item);
        }

        bool VariableAttribute(Token a, XmlElement e)
        {
            switch (a.Text)
            {
                case "LABEL":
                case "HELP":
                    e.AppendChild(String());
                    return false;
                case "CLASS":
                    Keywords(e, s_aClasses);
                    return false;
                case "HANDLING":
                    Keywords(e, s_aHandling);
                    return false;
                case "TYPE":
                    return Type(e);
            }
            throw Error(a, "VARIABLE attribute " + a.Text + " is outside the EDDL subset this stand-in converts");
        }

        bool MenuAttribute(Token a, XmlElement e)
        {
            if (a.Text == "LABEL")
            {
                e.AppendChild(String());
                return false;
            }
            if (a.Text != "ITEMS")
                throw Error(a, "MENU attribute " + a.Text + " is outside the EDDL subset this stand-in converts");
            Take('{', "'{'");
            do
            {
                Token r = Take('i', "an item name");
                m_listRefs.Add(r);
                XmlElement reference = Elem("reference");
                reference.SetAttribute("ref", r.Text);
                e.AppendChild(Elem("menu_item")).AppendChild(reference);
            } while (Skip(','));
            Take('}', "'}'");
            return true;
        }

        // Keywords joined by & or |, each an empty element: CLASS DYNAMIC & SERVICE.
        void Keywords(XmlElement e, string[] allowed)
        {
            do
            {
                Token k = Take('i', "a keyword");
                if (Array.IndexOf(allowed, k.Text) < 0)
                    throw Error(k, k.Text + " is not a " + e.Name + " keyword");
                e.AppendChild(Elem(k.Text));
            } while (Skip('&') || Skip('|'));
        }

        // NAME [(size)], and for (BIT_)ENUMERATED { { value, text [, help] }, ... }.
        bool Type(XmlElement e)
        {
            Token k = Take('i', "a type");
            bool sized = Array.IndexOf(s_aSized, k.Text) >= 0;
            if (!sized && Array.IndexOf(s_aUnsized, k.Text) < 0)
                throw Error(k, "type " + k.Text + " is outside the EDDL subset this stand-in converts");
            XmlElement type = (XmlElement)e.AppendChild(Elem(k.Text));
            if (sized && Skip('('))
            {
                type.SetAttribute("size", Number(Take('n', "a size")).ToString());
                Take(')', "')'");
            }
            if (k.Text != "ENUMERATED" && k.Text != "BIT_ENUMERATED")
                return false;
            Take('{', "'{'");
            do
            {
                Take('{', "'{'");
                XmlElement en = (XmlElement)e.AppendChild(Elem("enumerator"));
                en.AppendChild(Elem("value")).AppendChild(Integer(Take('n', "a value")));
                Take(',', "','");
                en.AppendChild(Elem("description")).AppendChild(String());
                if (Skip(','))
                    en.AppendChild(Elem("help")).AppendChild(String());
                Take('}', "'}'");
            } while (Skip(','));
            Take('}', "'}'");
            return true;
        }

        // Writes the XML, with the dictionary keys used under USED_DICT_KEYS.
        public void Save(string path)
        {
            if (m_listUsedKeys.Count > 0)
            {
                XmlNode keys = m_xDoc.DocumentElement.AppendChild(Elem("USED_DICT_KEYS"));
                foreach (string k in m_listUsedKeys)
                {
                    XmlElement key = (XmlElement)keys.AppendChild(Elem("DICTIONARY_KEY"));
                    key.SetAttribute("id", k);
                    key.AppendChild(Elem("DICTIONARY_STRING")).AppendChild(Elem("string")).InnerText = m_dictStrings[k];
                }
            }
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                using (XmlWriter w = XmlWriter.Create(path, settings))
                    m_xDoc.Save(w);
            }
            catch (Exception e)
            {
                throw new EddException(EddToXMLReturnCodes.FILE_ERROR, path + ": error: cannot write: " + e.Message);
            }
        }
    }

    class Program
    {
        const string Usage = "usage: EDD_to_XML <file.edd> [-I <include path>]... [-e <trace file>] [-c] -o <xml file> [-d <dictionary>]...\n" +
            "  -c  go on past errors in the source, write the XML and exit with 0";

        // The caller joins paths with backslashes; they are folder separators here too.
        public static string Norm(string path) { return path.Replace('\\', Path.DirectorySeparatorChar); }

        static int Main(string[] args)
        {
            Converter conv = new Converter();
            string sTrace = null;
            EddToXMLReturnCodes code;
            try
            {
                code = Run(args, conv, ref sTrace);
            }
            catch (EddException e)
            {
                conv.Errors.Add(e.Message);
                code = e.Code;
            }
            catch (Exception e)
            {
                conv.Errors.Add("error: " + e);
                code = EddToXMLReturnCodes.INTERNAL_ERROR;
            }

            // Messages go to the trace file when one is given, else to the console.
            if (sTrace != null)
            {
                try
                {
                    File.WriteAllLines(sTrace, conv.Errors);
                    return (int)code;
                }
                catch (Exception e)
                {
                    conv.Errors.Add("error: cannot write " + sTrace + ": " + e.Message);
                }
            }
            foreach (string s in conv.Errors)
                Console.WriteLine(s);
            return (int)code;
        }

        static EddToXMLReturnCodes Run(string[] args, Converter conv, ref string sTrace)
        {
            string sSource = null, sOutput = null;
            List<string> listDicts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "-h" || a == "-?")
                {
                    Console.WriteLine(Usage);
                    return EddToXMLReturnCodes.PRINT_HELP;
                }
                if (a == "-c")
                    conv.ContinueOnError = true;
                else if (a == "-I" || a == "-e" || a == "-o" || a == "-d")
                {
                    if (++i == args.Length)
                        throw new EddException(EddToXMLReturnCodes.CMD_ARGUMENT_ERROR, "error: " + a + " needs a value\n" + Usage);
                    string v = Norm(args[i]);
                    if (a == "-I")
                        conv.IncludeDirs.Add(v);
                    else if (a == "-e")
                        sTrace = v;
                    else if (a == "-o")
                        sOutput = v;
                    else
                        listDicts.Add(v);
                }
                else if (a.StartsWith("-") || sSource != null)
                    throw new EddException(EddToXMLReturnCodes.CMD_ARGUMENT_ERROR, "error: unexpected argument " + a + "\n" + Usage);
                else
                    sSource = Norm(a);
            }
            if (sSource == null || sOutput == null)
                throw new EddException(EddToXMLReturnCodes.CMD_ARGUMENT_ERROR, "error: an EDD file and -o <xml file> are needed\n" + Usage);

            foreach (string d in listDicts)
                conv.ReadDictionary(d);
            conv.Read(sSource);
            conv.Parse();
            conv.Save(sOutput);
            return EddToXMLReturnCodes.OK;
        }
    }
}
