/*
 * Drives a command-line tool that turns an EDD file into tokenized output in two stages: an
 * external converter process writes an XML form of the EDD, and a Tokenizer object then reads that
 * XML. Main fixes the thread culture and hands the arguments to Request. Request.Process runs
 * command-line parsing, XML generation, output folder setup, tokenizing and XML cleanup in that
 * order, stopping at the first step that returns false. The steps share state through Request's
 * fields: parsing fills the switch settings, XML generation normalizes the folders and names the
 * XML file, the folder step reads manufacturer and device type from that XML, and the tokenizer is
 * configured from all of them. A failing step leaves a message in m_sLastError, which Process
 * prints.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using Tokenizer;

namespace WelviVan
{
    /// <summary>
    /// Holds only the entry point; all work is done by the nested Request class.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Private constructor: Main is static and the code creates no Program instance.
        /// </summary>
        Program() { }

        static void Main(string[] args)
        {
            // Fixes the culture to en-US without user overrides, so Convert.ToInt32 on the -W
            // value and other culture-sensitive parsing and formatting behave the same on every
            // machine.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);


            // One Request holds all state for a single run; the boolean it returns is not used
            // here.
            new Request().Process(args);
        }

        /*
        * This class performs all processing of the request
        */
        class Request
        {
            #region Enums
            /// <summary>
            /// Exit codes of the converter sub-process; ProcessXMLGenerator treats OK and
            /// PRINT_HELP as success and every other code as failure.
            /// </summary>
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
            #endregion

            #region Member Data
            //control switches
            string m_sLastError = null;
            /// <summary>
            /// Characters accepted after the - or / prefix, matched case-sensitively, so 'r' and
            /// 'R', 'e' and 'E', 'w' and 'W' are different switches.
            /// </summary>
            static string m_sValidSwitches = "arhdRTWwveXESIc";
            bool m_bAddSymbols = false;
            bool m_bRequiredAllSymbols = false;
            bool m_bCreateDiagnosticOutput = false;
            //default output dir
            string m_sOutputDir = Directory.GetCurrentDirectory() + "\\Release\\";
            /// <summary>
            /// Set from -E or from the first argument that is not a switch; a bare file name
            /// relative to m_sSourceDir.
            /// </summary>
            string m_sEDDFile = null;
            /// <summary>
            /// Has no trailing backslash by default; ProcessXMLGenerator appends one before the
            /// folder is used in paths.
            /// </summary>
            string m_sSourceDir = Directory.GetCurrentDirectory();
            /// <summary>
            /// -d may be given several times; each name is resolved against the source folder and
            /// passed on as its own -d argument.
            /// </summary>
            List<string> m_listDictFile = new List<string>();
            bool m_bProgress;

            /// <summary>
            /// 0 = errors, 1 = errors and warnings, 2 = all but progress; any other number falls
            /// back to the mode-1 filter in ProcessTokenizer.
            /// </summary>
            int m_iTraceMode = 1;
            string m_sTraceFile = null;
            /// <summary>
            /// -I may repeat; every path is passed to the converter in the order given.
            /// </summary>
            List<string> m_listExtIncludePath = new List<string>();

            /// <summary>
            /// First just the EDD name plus ".xml"; ProcessXMLGenerator prefixes the source folder,
            /// unless -X is used.
            /// </summary>
            string m_sGeneratedXMLFileName;

            //These are read form the EDD
            string m_sMfgCode = null;
            /// <summary>
            /// Like m_sMfgCode, uppercase hex text read from the XML by ReadXMLForOutputDirectory
            /// and used as a folder name.
            /// </summary>
            string m_sDeviceType = null;
            /// <summary>
            /// Set by -c; makes ProcessXMLGenerator pass -c to the converter.
            /// </summary>
            bool m_bContinueOnXMLGenError = false;

            //For debugging.
            string m_sDebugXMLFile = null;
            #endregion

            //this routine controls all of the processing
            public bool Process(string[] args)
            {
                Console.WriteLine("The PROFIBUS Tokenizer is initializing the system...Please wait.");

                // The && chain both orders the steps and stops at the first false: ManageOutputDir
                // needs the XML written by ProcessXMLGenerator, and ProcessTokenizer needs the
                // folder ManageOutputDir creates.
                if (ProcessCmdLine(args) && ProcessXMLGenerator() && ManageOutputDir() && ProcessTokenizer() && DeleteXMLFile())
                {
                    return true;
                }
                else
                {
                    // Shows whatever message the failing step stored in m_sLastError.
                    PrintLastError();
                    return false;
                }
            }

            private bool ManageOutputDir()
            {
                bool bSuccessful = true;
                try
                {
                    // Reads manufacturer and device type from the generated or -X XML; on failure
                    // that method has already set m_sLastError.
                    if (!ReadXMLForOutputDirectory())
                    {
                        return false;
                    }
                    //Manage outputdirectory
                    m_sOutputDir += m_sMfgCode.PadLeft(6, '0') + "\\" + m_sDeviceType.PadLeft(4, '0') + "\\";
                    // m_sOutputDir already ends in a backslash here, so manufacturer "1A" and
                    // device type "5" turn the default into ...\Release\00001A\0005\. PadLeft only
                    // adds zeros and never shortens longer codes.
                    if (!System.IO.Directory.Exists(m_sOutputDir))
                    {
                        System.IO.Directory.CreateDirectory(m_sOutputDir);
                    }
                }
                catch (Exception e)
                {
                    bSuccessful = false;
                    m_sLastError = "ERROR: Failed to create the output folder: " + e.Message;
                }
                return bSuccessful;
            }
            //Process the command-line
            private bool ProcessCmdLine(string[] args)
            {
                bool bSuccessful = true;
                try
                {
                    // The two lists stay index-aligned: listValues[i] is always the value of
                    // listSwitches[i], with a placeholder for switches without a value.
                    List<string> listSwitches = new List<string>();
                    List<string> listValues = new List<string>();
                    bool bValue = false;

                    //isolate switches and values
                    for (int i = 0; i < args.Length; ++i)
                    {
                        string sArg = args[i];
                        // Set by a value-taking switch, so the next argument is taken as its value
                        // even when it starts with - or /.
                        if (bValue) //we know this string is the value for the previous switch
                        {
                            listValues.Add(sArg);
                            bValue = false;
                            continue;
                        }
                        // An empty argument makes sArg[0] throw IndexOutOfRangeException, which
                        // the SystemException handler turns into a syntax error.
                        switch (sArg[0])
                        {
                            case '/':
                            case '-':
                                {
                                    listSwitches.Add(sArg);
                                    // These six switches take no value; the single-space
                                    // placeholder keeps the two lists aligned.
                                    if (sArg[1] == 'h' || sArg[1] == 'a' || sArg[1] == 'v' || sArg[1] == 'r' || sArg[1] == 'c' || sArg[1] == 'T') // these have no following value
                                    {
                                        listValues.Add(" ");
                                        bValue = false;
                                        break;
                                    }
                                    bValue = true;
                                    break;
                                }
                            default: //not a switch - must be a EDDx
                                // Contains matches the exact string "-E", so a second bare
                                // argument, or one after an explicit -E, is rejected. Example: "-d
                                // dict.txt dev.ddl -v" yields switches [-d, -E, -v] and values
                                // [dict.txt, dev.ddl, " "].
                                if (!listSwitches.Contains("-E")) //use default value
                                {
                                    listSwitches.Add("-E");
                                    listValues.Add(sArg);
                                    bValue = false;
                                }
                                else
                                {
                                    m_sLastError = "ERROR: Invalid command line switche(s). Use -h for help text.";
                                    bSuccessful = false;
                                }

                                break;
                        }
                        if (!bSuccessful)
                            break;
                    }

                    // With no arguments at all the help text is shown, and Process then stops
                    // because the help case returns false.
                    if (args.Length == 0) //no arguments - show the help text
                        listSwitches.Add("-h");

                    //assign switch values
                    if (bSuccessful && listSwitches.Count > 0)
                    {
                        for (int i = 0; i < listSwitches.Count; ++i)
                        {
                            // IsValid stores its own message, which the line below replaces.
                            if (IsValid(listSwitches[i]) == false)
                            {
                                m_sLastError = "ERROR: Invalid command line switch.  Use -h for help.";
                                bSuccessful = false;
                                break;
                            }
                            // 'w' passes IsValid but has no case here, so the value after it is
                            // consumed and ignored.
                            switch (listSwitches[i][1])
                            {
                                case 'a': //add symbols
                                    m_bAddSymbols = true;
                                    break;
                                case 'r': //require all symbols to be in symbol file
                                    m_bRequiredAllSymbols = true;
                                    break;
                                case 'h': //help
                                    HelpOut();
                                    // Returns false at once, so switches after -h are not assigned
                                    // and Process runs no further step.
                                    return false;
                                case 'd': //dict file
                                    // If a value-taking switch is the last argument, listValues
                                    // has no entry at i and the lookup throws
                                    // ArgumentOutOfRangeException; for example, "dev.ddl -S" ends
                                    // in the syntax-error message.
                                    m_listDictFile.Add(listValues[i]);
                                    break;
                                case 'R': //output dir
                                    m_sOutputDir = listValues[i];
                                    break;
                                case 'T': //diagnostic output
                                    m_bCreateDiagnosticOutput = true;
                                    break;
                                case 'W': //tracing options
                                    // A non-numeric value throws FormatException, which is caught
                                    // below as a command-line syntax error.
                                    m_iTraceMode = Convert.ToInt32(listValues[i]);
                                    break;
                                case 'v': //progress messages
                                    m_bProgress = true;
                                    break;
                                case 'e': //trace filename
                                    m_sTraceFile = listValues[i];
                                    break;
                                case 'E': //EDD file
                                    m_sEDDFile = listValues[i];
                                    // "dev.ddl" gives "dev.ddl.xml"; the source folder is added
                                    // later in ProcessXMLGenerator.
                                    m_sGeneratedXMLFileName = m_sEDDFile + ".xml";
                                    break;
                                case 'S': //source dir where input files are located
                                    m_sSourceDir = listValues[i];
                                    break;
                                case 'I': //include paths
                                    m_listExtIncludePath.Add(listValues[i]);
                                    break;
                                case 'X': // use xml file for debugging    
                                    m_sDebugXMLFile = listValues[i];
                                    break;
                                case 'c':
                                    m_bContinueOnXMLGenError = true;
                                    break;
                            }
                        }
                    }
                }
                catch (System.SystemException e)
                {
                    // Catches the index and format exceptions described above; the partly assigned
                    // switches stay set but Process goes no further.
                    m_sLastError = "ERROR: Invalid command line syntax: " + e.Message;
                    bSuccessful = false;
                }
                return bSuccessful;
            }

            //help text
            private void HelpOut()
            {
                // Blocks on a console read after printing, so a redirected or closed input affects
                // when the help call returns.
                Console.WriteLine("Help Options");
                Console.WriteLine();
                Console.WriteLine();

                Console.WriteLine("-a               Append symbols to existing symbol file");
                Console.WriteLine("-r               Requires all symbols to be in symbol file");
                Console.WriteLine("-h               Help");
                Console.WriteLine("-d <str>         Dictionary file name");
                Console.WriteLine("-R <str>         Output directory");
                Console.WriteLine("-T               Create diagnostic output files");
                Console.WriteLine("-W <int>         Trace Filter: 0=Errors, 1=Errors/Warnings, 2=All");
                Console.WriteLine("-v               Include progress messages in trace output");
                Console.WriteLine("-e <str>         Trace output file name (if omitted, trace to stdout");
                Console.WriteLine("-S <str>         Source directory");
                Console.WriteLine("-I <str>         Include path");

                Console.WriteLine("");

                //if double-clicked from windows explorer we would exit immediately without allowing the user to read the help.
                Console.In.ReadLine();
            }

            //is this switch a valid switch?
            private bool IsValid(string sSwitch)
            {
                // Only the second character is checked; a lone "-" throws on sSwitch[1], which the
                // caller's handler catches.
                if (sSwitch[0] == '/' || sSwitch[0] == '-')
                {
                    if (m_sValidSwitches.IndexOf(sSwitch[1]) != -1)
                        return true;
                    m_sLastError = "ERROR: Invalid switch.  Use -h for help text.";
                }
                else
                    m_sLastError = "ERROR: Invalid prefix.  Use - or /";
                return false;
            }

            private bool ProcessXMLGenerator()
            {
                bool bSuccessful = true;
                try
                {
                    // ensure directory has backslash suffix
                    if (m_sSourceDir[m_sSourceDir.Length - 1] != '\\')
                    {
                        m_sSourceDir += '\\';
                    }
                    // Both folders get a trailing backslash before the -X early return, so
                    // ManageOutputDir and the tokenizer see the same form either way. With -X set,
                    // no converter runs and the debug file is read from the source folder instead.
                    if (m_sOutputDir[m_sOutputDir.Length - 1] != '\\')
                    {
                        m_sOutputDir += '\\';
                    }

                    // if the -X debug XML file testing is set--skip the generation of XML--just use the debug file.
                    if (m_sDebugXMLFile != null)
                        return true;

                    // generated XML file will be in the source directory
                    m_sGeneratedXMLFileName = m_sSourceDir + m_sGeneratedXMLFileName;
                    // ---------------------------------------------------------------------
                    //  here we should invoke the GenXMLFile API
                    // ---------------------------------------------------------------------
                    StringBuilder sb = new StringBuilder();
                    //EDDx file
                    sb.Append("\"" + m_sSourceDir + m_sEDDFile + "\"");

                    //Include Paths
                    foreach (string nextPath in m_listExtIncludePath)
                    {
                        // Each argument is quoted to allow spaces, e.g. "C:\src\dev.ddl" -I "inc"
                        // -o "C:\src\dev.ddl.xml".
                        sb.Append(" -I ");
                        sb.Append("\"" + nextPath + "\"");
                    }

                    //Trace File
                    if (m_sTraceFile != null)
                    {
                        // The same trace file is given to the converter and later to the
                        // tokenizer.
                        sb.Append(" -e ");
                        sb.Append("\"" + m_sTraceFile + "\"");
                    }

                    //continue on error?
                    if (m_bContinueOnXMLGenError)
                    {
                        sb.Append(" -c");
                    }
                    // output file
                    sb.Append(" -o \"" + m_sGeneratedXMLFileName + "\"");

                    // dictionary file
                    foreach (string nextDict in m_listDictFile)
                    {

                        // Dictionary names are always resolved against the source folder, even if
                        // an absolute path was given.
                        string fullDictPath = m_sSourceDir + nextDict;
                        // Opening the file checks that it exists and can be read; if not, OpenRead
                        // throws and the outer handler reports a failure to process the EDD file.
                        FileStream fs = File.OpenRead(fullDictPath);
                        if (fs == null)
                        {
                            m_sLastError = "ERROR: Dictionary file: " + "\"" + fullDictPath + "\"" + " is not readable.";
                            return false;
                        }

                        // FileStream.Name gives the absolute path, so the converter gets a full
                        // path whatever its working folder is.
                        fullDictPath = fs.Name;
                        fs.Close();

                        sb.Append(" -d \"" + fullDictPath) ;
                        sb.Append("\"");
                    }
                    
                    // The converter gets its own console window setting and writes to the same
                    // console, since output is not redirected.
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.CreateNoWindow = false;
                    psi.Arguments = sb.ToString();

                    // invoke EDD_To_XML.exe as a sub-process
                    psi.FileName = GlobalDefines.EDD_TO_XML_EXE;
                    psi.RedirectStandardOutput = false;
                    psi.UseShellExecute = false;
                    // Relative include paths and the trace file name are resolved by the converter
                    // against the source folder. Its trailing backslash is left off, since the
                    // child does not start in a folder named with one under Mono.
                    psi.WorkingDirectory = m_sSourceDir.TrimEnd('\\');
                    // The converter path comes from GlobalDefines.EDD_TO_XML_EXE.
                    System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi);
                    if (p == null)
                    {
                        m_sLastError = "ERROR: Failed to start EDD_To_XML.exe.";
                        bSuccessful = false;
                    }
                    else
                    {
                        // Blocks until the converter exits, printing one dot about every half
                        // second as a progress sign.
                        Thread.Sleep(500);

                        while(!p.HasExited)
                        {
                            Thread.Sleep(500);
                            Console.Write(".");
                        }
                        // Exit code 1 counts as success too; any negative code from the enum, or
                        // any other value, fails the run.
                        switch (p.ExitCode)
                        {
                            case (int)EddToXMLReturnCodes.OK:
                            case (int)EddToXMLReturnCodes.PRINT_HELP:
                                // print help - message will appear in XML file
                                // success - XML file will contain details
                                break;
                            default:
                                m_sLastError = "ERROR: Failed to process EDD file.";
                                bSuccessful = false;
                                break;
                        }
                    }
                    
                }
                catch (Exception e)
                {
                    m_sLastError = "ERROR: Failed to process EDD file. " + e.Message;
                    bSuccessful = false;
                }

                return bSuccessful;
            }
            private bool ProcessTokenizer()
            {
                Console.WriteLine();
                Console.WriteLine();


                // Configured entirely from the fields filled by the earlier steps.
                Tokenizer.Tokenizer tokenizer = new Tokenizer.Tokenizer();

                // tokenizer control parameters
                tokenizer.OutputDir = this.m_sOutputDir;
                tokenizer.SourceDir = this.m_sSourceDir;
                // The symbol file name is fixed by GlobalDefines and is not a command-line option.
                tokenizer.SymbolFile = GlobalDefines.SYMBOLS_FILE;

                // User can opt to see the generated XML (for diagnostic purposes), or allow program to create
                // file in the source directory.
                if (this.m_sDebugXMLFile != null)
                    tokenizer.XMLFile = this.m_sSourceDir + this.m_sDebugXMLFile;
                else
                    tokenizer.XMLFile = this.m_sGeneratedXMLFileName;

                // -a and -r are passed through unchanged.
                tokenizer.AddSymbols = this.m_bAddSymbols;
                tokenizer.RequiredAllSymbols = this.m_bRequiredAllSymbols;
                tokenizer.TraceFile = this.m_sTraceFile;
                tokenizer.CreateDiagnosticOutput = this.m_bCreateDiagnosticOutput;

                // Example: -W 2 -v first sets All, clears Progress, then adds Progress back at the
                // check below; -W 0 -v gives Error plus Progress.
                switch (this.m_iTraceMode)
                {
                    case 0: // error
                        tokenizer.TraceFilter = (ulong)TraceType.Error;
                        break;
                    case 2: // warning, info, and debug
                        tokenizer.TraceFilter = (ulong)TraceType.All;
                        tokenizer.TraceFilter &= ~(ulong)TraceType.Progress;
                        break;
                    case 1: // error and warning
                    default:
                        tokenizer.TraceFilter = (ulong)TraceType.Error | (ulong)TraceType.Warning;
                        break;
                }

                if (this.m_bProgress)
                    tokenizer.TraceFilter |= (ulong)TraceType.Progress;

                // Tracing goes to the -e file when one was given, otherwise to standard output.
                tokenizer.TraceTarget = (m_sTraceFile != null) ? TraceTarget.File : TraceTarget.Stdout;

                // set tracing targets in the manager
                Error error = tokenizer.Initialize(tokenizer);
                // Process runs only if initialization succeeded; either failure leaves error
                // non-Ok.
                if (error == Error.Ok)
                {
                    error = tokenizer.Process();
                }

                Console.WriteLine(); // skip line for the progress dots
                if (error != Error.Ok)
                {
                    Console.WriteLine("ERROR: Tokenizing failed.");
                }
                // Always true, so a tokenizing failure is only reported on the console and Process
                // still runs DeleteXMLFile.
                return true;
            }

            private bool DeleteXMLFile()
            {

                // With -T the XML is kept as diagnostic output; any delete error is ignored so
                // cleanup never fails the run.
                if (!m_bCreateDiagnosticOutput && m_sGeneratedXMLFileName != null)
                {
                    try
                    {
                        System.IO.File.Delete(m_sGeneratedXMLFileName);
                    }
                    catch
                    {
                        // ignore error
                    }
                }
                return true;
            }

            private void PrintLastError()
            {
                // Prints the stored message, then a blank line.
                System.Console.Out.WriteLine(m_sLastError);
                System.Console.WriteLine("\r\n");
            }

            /***********************************************************************
 *
 *  Function:   ReadXMLForOutputDirectory
 *
 *  Purpose:    Reads the Manufacturer ID and Device type information from the
 *                  XML to create a output directory
 *
 *  Returns:  true = read the value,  false=value not read or element not found
 *
 ***********************************************************************/
            private bool ReadXMLForOutputDirectory()
            {
                // A missing manufacturer does not stop the device type read; if both fail, the
                // device-type message is the one kept.
                bool bSuccess = true;
                try
                {
                    string sXMLFileName;
                    if (this.m_sDebugXMLFile != null)
                        sXMLFileName = this.m_sSourceDir + this.m_sDebugXMLFile;
                    else
                        sXMLFileName = this.m_sGeneratedXMLFileName;
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the XML are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.Load(sXMLFileName);

                    // Expects the manufacturer as the first child of
                    // /EDDL/description/MANUFACTURER; its text is converted to a number by
                    // Tokenizer.Utility.
                    XmlNode root = doc.SelectSingleNode("/EDDL/description/MANUFACTURER");
                    if ((root != null) && root.HasChildNodes)
                    {
                        uint value;
                        Tokenizer.Utility.ConvertIntegerTextToValue(root.FirstChild.InnerText, out value);
                        // The number is written as uppercase hex without leading zeros, e.g. 26
                        // becomes "1A"; ManageOutputDir pads it to six digits.
                        m_sMfgCode = value.ToString("X");
                    }
                    else
                    {
                        m_sLastError = "ERROR: Failed to read manufacturer code from XML file." ;
                        bSuccess = false;
                    }

                    root = doc.SelectSingleNode("/EDDL/description/DEVICE_TYPE");

                    if ((root != null) && root.HasChildNodes)
                    {
                        uint value;
                        Tokenizer.Utility.ConvertIntegerTextToValue(root.FirstChild.InnerText, out value);
                        // Same format as the manufacturer code, later padded to four digits, e.g.
                        // 5 becomes "5" and then "0005".
                        m_sDeviceType = value.ToString("X");
                    }
                    else
                    {
                        m_sLastError = "ERROR: Failed to read device type from XML file. ";
                        bSuccess = false;
                    }
                }
                catch (Exception e)
                {
                    bSuccess = false;
                    m_sLastError = "ERROR: Failed to read XML file: " + e.Message;
                }
                return bSuccess;
            }

        }
    }
}
