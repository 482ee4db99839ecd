/*
 * Drives one tokenizing run, from configuration to output. Callers set the properties first.
 * Initialize then opens the trace stream when tracing to a file, stores the given tokenizer as
 * Base's shared reference, loads the source XML and builds six subsystems, passing this object to
 * each so they can reach one another through its properties. Process runs five of the subsystems
 * in turn, stops at the first non-Ok result and always ends with Uninitialize, which tears them
 * down and closes the trace file, so each Initialize pairs with a single Process.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

namespace Tokenizer
{
    public class Tokenizer : Base
    {
        private XmlDocument m_sourceXmlDoc;
        
        private StringMgr   m_StringMgr;
        private ItemMgr     m_ItemMgr;
        private SymbolMgr   m_SymbolMgr;
        private TableMgr    m_TableMgr;
        private OutputMgr   m_OutputMgr;
        private Utility     m_Utility;

        private ItemObject  m_ioActive;

        private State       m_eState;
        private ulong       m_ulTraceFilter = (ulong)TraceType.Error;
        private TraceTarget m_eTraceTarget  = TraceTarget.Stdout;

        private bool        m_bAddSymbols;
        private bool        m_bRequiredAllSymbols;

        private String      m_sTableFile;
        private String      m_sTraceFile;
        private String      m_sSourceDir;
        private String      m_sOutputDir;
        private String      m_sSymbolFile;

        private bool        m_bCreateDiagnosticOutput;

        private String      m_sXMLFile;

        private FileStream  m_fsTrace;




        /// <summary>
        /// Must be set before Initialize, which opens the trace file only when this is File.
        /// </summary>
        public TraceTarget TraceTarget { set { m_eTraceTarget = value; } }


        public ItemObject ActiveItem
        {
            set { m_ioActive = value; }
            get { return m_ioActive; }
        }
        
        public bool AddSymbols
        {
            get { return this.m_bAddSymbols; }
            set { this.m_bAddSymbols = value; }
        }

        public bool RequiredAllSymbols
        {
            get { return this.m_bRequiredAllSymbols; }
            set { this.m_bRequiredAllSymbols = value; }
        }

        public String TableFile
        {
            get 
            {
                // When unset or empty, the name is derived through the shared tokenizer's
                // OutputMgr, which must already be initialized. The last three characters are
                // replaced with tbl, so name.abc becomes name.tbl, and a name shorter than three
                // characters throws.
                if (m_sTableFile == null || m_sTableFile == "")
                {
                    m_sTableFile = Tokenizer.OutputMgr.Binary.Head.DevDesc.GetFileDesc();
                    m_sTableFile = m_sTableFile.Substring(0,m_sTableFile.Length-3) + "tbl";
                }

                return m_sTableFile; 
            }
        }

        public String TraceFile
        {
            get { return this.m_sTraceFile; }
            set { this.m_sTraceFile = value; }
        }

        public String XMLFile
        {
            set { m_sXMLFile = value; }
        }

        public String SourceDir
        {
            set { this.m_sSourceDir = value; }
        }

        public String OutputDir
        {
            get { return this.m_sOutputDir; }
            set { this.m_sOutputDir = value; }
        }

        public String SymbolFile
        {
            get { return this.m_sSymbolFile; }
            set { this.m_sSymbolFile = value; }
        }

        public bool CreateDiagnosticOutput 
        {
            get { return this.m_bCreateDiagnosticOutput; }
            set { this.m_bCreateDiagnosticOutput = value; }
        }

        public ulong TraceFilter 
        {
            get { return this.m_ulTraceFilter; }
            set { this.m_ulTraceFilter = value; }
        }


        public XmlDocument SourceXmlDoc { get { return m_sourceXmlDoc; } }
        public Utility     Utility      { get { return m_Utility;      } } 
        public SymbolMgr   SymbolMgr    { get { return m_SymbolMgr;    } }
        public StringMgr   StringMgr    { get { return m_StringMgr;    } }
        public ItemMgr     ItemMgr      { get { return m_ItemMgr;      } }
        public TableMgr    TableMgr     { get { return m_TableMgr;     } }
        public OutputMgr   OutputMgr    { get { return m_OutputMgr; } }


        State State { set { m_eState = value; Trace(TraceType.Debug, "Tokenizer State = " + m_eState.ToString()); } }

        /// <summary>
        /// Valid only after LoadSourceXml. A document with no /EDDL/description element gives null
        /// here, and ItemNodes then throws.
        /// </summary>
        public XmlNode DescNode { get { return m_sourceXmlDoc.SelectSingleNode("/EDDL/description");} }

        public XmlNodeList ItemNodes { get { return DescNode.ChildNodes; } }


        //----------------------------------------------------------------------------------
        //TRACE STUFF
        public void WriteToTrace(StringBuilder sbText)
        {
            // The File case needs the stream that Initialize opens and Uninitialize closes. A
            // target other than these two writes nothing.
            switch (m_eTraceTarget)
            {
                case TraceTarget.Stdout:
                    System.Console.WriteLine(sbText);
                    break;
                case TraceTarget.File:
                    // The byte count is the character count, which matches because ASCII encoding
                    // gives one byte per character; characters outside ASCII are written as
                    // question marks.
                    m_fsTrace.Write(Encoding.ASCII.GetBytes(sbText.ToString()), 0, sbText.Length);
                    m_fsTrace.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
                    m_fsTrace.Flush();
                    break;
            };
        }

        //----------------------------------------------------------------------------------
        //INIT
        public Tokenizer()
        {
            // The State setter traces, but Trace returns at once unless some tokenizer is already
            // stored in the static reference.
            State = State.Uninitialized;
        }

        //----------------------------------------------------------------------------------
        //Initialize everything - open the trace file, load the source XML, and init the subsystems
        public override Error Initialize(Tokenizer tok)
        {
            Trace(TraceType.Debug, "enter");
            Error eRet = Error.Fail;

            // The trace path is OutputDir and TraceFile joined as plain strings, so OutputDir must
            // end with a separator. A failure to open the file is caught below and returns Fail.
            try
            {
                //Open the trace file when tracing to a file
                if (m_eTraceTarget == TraceTarget.File) { m_fsTrace = new FileStream(OutputDir + TraceFile, FileMode.Create); }

                // The shared reference becomes tok, which Trace and TableFile then use. A null tok
                // returns InvalidData before the XML is loaded.
                eRet = base.Initialize(tok);
                if (eRet != Error.Ok) { return eRet; }

                //Load the source XML file into a doc which we'll provide to all subsystems
                if (Error.Ok != (eRet = LoadSourceXml()))
                {
                    // Traces the message that LoadSourceXml stored and returns its InvalidXML code
                    // without building any subsystem.
                    Trace(TraceType.Error, m_sLastError);
                }
                //Init the sub systems
                else if (Error.Ok == (eRet = InitAllSubSystems()))
                {
                    // The state becomes Initialized only if all six subsystems return Ok;
                    // otherwise the first failing code is returned.
                    this.State = State.Initialized;
                }

            }
            catch (SystemException e) 
            {
                // eRet keeps the value it had when the exception was thrown, which is Fail if the
                // trace file could not be opened.
                Trace(TraceType.Error, m_sLastError + e.Message);
            }

            Trace(TraceType.Debug, "exit");
            return eRet;
        }

        //----------------------------------------------------------------------------------
        //Load the source XML
        private Error LoadSourceXml()
        {
            // Each call replaces the document. Any load exception, such as a missing file or
            // malformed XML, is reported as InvalidXML.
            m_sourceXmlDoc = new XmlDocument();
            try
            {
                m_sourceXmlDoc.Load(m_sXMLFile);
                return Error.Ok;
            }
            catch
            {
                m_nLastError = Error.InvalidXML;
                m_sLastError = "Failed to load XML file: " + m_sXMLFile;
            }

            return m_nLastError;
        }


        //----------------------------------------------------------------------------------
        //Just a clump of init calls
        private Error InitAllSubSystems()
        {
            Trace(TraceType.Debug, "enter");
            Error eRet = Error.Fail;

            try
            {
                // All six objects are constructed before any is initialized, so a subsystem's
                // Initialize can reach the others through this object's properties, although the
                // later ones are not yet initialized at that point. The chain below stops at the
                // first non-Ok code and returns it.
                m_Utility       = new Utility();
                m_ItemMgr       = new ItemMgr();
                m_OutputMgr     = new OutputMgr();
                m_StringMgr     = new StringMgr();
                m_SymbolMgr     = new SymbolMgr();
                m_TableMgr      = new TableMgr();

                //Note that order is important here...
                if (Error.Ok == (eRet = m_Utility.Initialize(this)) &&
                    Error.Ok == (eRet = m_ItemMgr.Initialize(this)) &&
                    Error.Ok == (eRet = m_OutputMgr.Initialize(this)) &&
                    Error.Ok == (eRet = m_StringMgr.Initialize(this)) &&
                    Error.Ok == (eRet = m_SymbolMgr.Initialize(this)) &&
                    Error.Ok == (eRet = m_TableMgr.Initialize(this)))
                {
                    Trace(TraceType.Debug, "Initialize OK");
                }
            }
            catch (SystemException e)
            {
                m_sLastError = e.Message;
                // An error code that was already returned is kept; otherwise the result is Fail.
                // For example, if TableMgr.Initialize throws after the five before it returned Ok,
                // eRet still holds their Ok and becomes Fail.
                m_nLastError = eRet = (eRet != Error.Ok) ? eRet : Error.Fail;
                Trace(TraceType.Error, m_sLastError);
            }

            Trace(TraceType.Debug, "exit");
            return eRet;
        }


        //----------------------------------------------------------------------------------
        //Uninit, dispose, and destroy everything
        public override Error Uninitialize()
        {
            Trace(TraceType.Debug, "enter");
            Error eRet = Error.Ok;
 
            try
            {
                // Utility is not uninitialized here. The other subsystems are torn down in this
                // order, and the chain stops at the first non-Ok code, leaving the state
                // unchanged. If Initialize failed before the subsystems were built, the null field
                // throws and the catch below turns it into Fail.
                if (Error.Ok == (eRet = m_ItemMgr.Uninitialize()) &&
                    Error.Ok == (eRet = m_OutputMgr.Uninitialize()) &&
                    Error.Ok == (eRet = m_StringMgr.Uninitialize()) &&
                    Error.Ok == (eRet = m_SymbolMgr.Uninitialize()) &&
                    Error.Ok == (eRet = m_TableMgr.Uninitialize()))
                {
                    Trace(TraceType.Debug, "subsystem uninit OK");

                    if (Error.Ok == (eRet = base.Uninitialize()))
                    {
                        State = State.Uninitialized;
                    }
                }
            }
            catch (SystemException e)
            {
                m_sLastError = e.Message;
                m_nLastError = eRet = (eRet != Error.Ok) ? eRet : Error.Fail;
                Trace(TraceType.Error, m_sLastError);
            }
            
            Trace(TraceType.Debug, "exit");

            // The trace file is closed whatever the subsystems returned, after the final exit
            // entry has been written.
            if (m_eTraceTarget == TraceTarget.File)
            {
                m_fsTrace.Flush();
                m_fsTrace.Close();
                m_fsTrace = null;
            }

            return eRet;
        }


        //----------------------------------------------------------------------------------
        //This just delegates to the subsystems to produce their binary chunks
        public override Error Process()
        {
            // Base.Process returns Ok, so the body always runs.
            Error eRet = base.Process();
            if (eRet == Error.Ok)
            {
                Trace(TraceType.Debug, "enter");

                try
                {
                    this.State = State.Processing;

                    //Make the Tokens
                    Trace(TraceType.Progress, "0%");
                    // A return here still passes through the finally block, so the subsystems are
                    // torn down and this error code is kept.
                    if (Error.Ok != (eRet = m_ItemMgr.Process())) { return eRet; }

                    if (Error.Ok != (eRet = m_TableMgr.Process())) { return eRet; }

                    //Make the Symbols and additional string table
                    if (Error.Ok != (eRet = m_SymbolMgr.Process())) { return eRet; }

                    if (Error.Ok != (eRet = m_StringMgr.Process())) { return eRet; }

                    if (Error.Ok != (eRet = m_OutputMgr.Process())) { return eRet; }

                    Trace(TraceType.Progress, "100%");
                    this.State = State.ProcessingComplete;
                }
                catch (SystemException e)
                {
                    m_sLastError = e.Message;
                    m_nLastError = eRet = (eRet != Error.Ok) ? eRet : Error.Fail;
                    Trace(TraceType.Error, m_sLastError);
                }
                finally
                {
                    Error eTemp = Uninitialize();
                    // The teardown result replaces eRet only when processing succeeded. Ok from
                    // processing followed by Fail from Uninitialize gives Fail, while an earlier
                    // processing error is kept over the teardown result.
                    eRet = (eRet == Error.Ok) ? eTemp : eRet;
                }
            }

            return eRet;
        }


        /// <summary>
        /// Looks the name up by its position in Enum.GetNames, which orders names by value, instead
        /// of treating iVal as a value. For an enum with A = 0 and B = 5, iVal 1 gives B and iVal 5
        /// is out of range. An out-of-range index or a non-enum type is caught and returns Fail
        /// with sName null.
        /// </summary>
        public static Error ValueToEnumName(Type tType, int iVal, out String sName)
        {
            sName = null;

            try
            {
                String[] arrayNames = Enum.GetNames(tType);
                sName = arrayNames[iVal];
                return Error.Ok;
            }
            catch
            { 
            }

            return Error.Fail;
        }

    }
}
