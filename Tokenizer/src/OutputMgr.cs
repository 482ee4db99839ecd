/*
 * Writes the tokenizer's final binary to disk and, when requested, a tree of per-attribute hex
 * dumps for diagnosis. Initialize must run first because it creates the Binary that the accessor
 * exposes and the Manufacturer setter writes into. Process points the Binary at the tokenizer,
 * runs it, fetches its bytes and writes them to a file named by the device description. Only after
 * that, and only if CreateDiagnosticOutput is set, OutputItemData walks each static item and hands
 * every attribute to WriteFile. Progress is counted in m_fComplete across both stages.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Tokenizer
{
    /// <summary>
    /// Manages output of Binary and diagnostic object
    /// </summary>
    public class OutputMgr : Base
    {
        #region Private variables
        /// <summary>
        /// Created only in Initialize. Until then the accessor returns null and the Manufacturer
        /// setter would dereference null.
        /// </summary>
        Binary      m_Binary    = null;
        /// <summary>
        /// Running count of finished steps, shared by Process and OutputItemData for progress
        /// traces.
        /// </summary>
        float       m_fComplete = 0;
        #endregion
        
        #region Public accessors
        public Binary Binary
        {
            get { return m_Binary; }
        }
        public uint   Manufacturer
        {
            // Writes through to the header of the current Binary, so a later Initialize that
            // replaces m_Binary discards the value.
            set { m_Binary.Head.DevDesc.Manufacturer = value; }
        }
        #endregion

        #region Private methods
        #endregion

        #region Base overrides

        public override Error Initialize(Tokenizer tok)
        {
            // Each call replaces any earlier Binary along with everything stored in it.
            m_Binary = new Binary();

            return base.Initialize(tok);
        }

        public override Error Uninitialize()
        {
            return base.Uninitialize();
        }

        public override Error Process()
        {
            Trace(TraceType.Debug, "enter");

            System.IO.FileStream fileStream = null;
            try
            {
                // The step total is the static item count plus two: one step for Binary.Process,
                // one for the file write, and one more per item in OutputItemData. For 10 items
                // the total is 12.
                SetProgressParms(m_Binary.Static.Item.Count + 2, 5);
                m_fComplete = 0;

                m_Binary.Tokenizer = this.Tokenizer;
                if (m_Binary.Process() == Error.Ok)
                {
                    if (IsIntervalExceeded(++m_fComplete))
                        Trace(TraceType.Progress, GetProgressString(m_fComplete));

                    // A null buffer is reported with the Binary's LastError and ends in Fail, just
                    // like a Process failure.
                    byte[] buf = m_Binary.GetBytes();
                    if (buf != null)
                    {
                        // OutputDir is joined to the file description by plain concatenation, so
                        // it must already end with a path separator. FileMode.Create overwrites
                        // any existing file.
                        string fileName = this.Tokenizer.OutputDir + m_Binary.Head.DevDesc.GetFileDesc();
                        fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                        fileStream.Write(buf, 0, buf.Length);
                        fileStream.Flush();
                        fileStream.Close();
                        if (IsIntervalExceeded(++m_fComplete))
                            Trace(TraceType.Progress, GetProgressString(m_fComplete));

                        // Diagnostic output runs only after the binary file is written and closed,
                        // and the errors it catches itself do not change the Ok result.
                        if (this.Tokenizer.CreateDiagnosticOutput)
                            OutputItemData();

                        Trace(TraceType.Debug, "exit");
                        return Error.Ok;
                    }
                    else
                        Trace(TraceType.Error, "Failed to obtain file binary: " + m_Binary.LastError);
                }
                else
                    Trace(TraceType.Error, "Process failure: " + m_Binary.LastError);
            }
            catch (SystemException e)
            {
                // A SystemException, including I/O errors while writing, closes the stream if it
                // was opened and falls through to Fail.
                Trace(TraceType.Error, e.Message);
                if (fileStream != null)
                    fileStream.Close();
            }
            // Each path reaching here returns Fail; Ok is returned only after the file is written.
            Trace(TraceType.Debug, "exit");
            return Error.Fail;
        }
        /// <summary>
        /// Outputs diagnostic information for all items
        /// </summary>
        private void OutputItemData()
        {
            ItemObject.ItemType nType;
            // Declared outside the loop so the catch can name the directory being built when the
            // error occurred.
            string sDir = "";

            // For each item specification, walk attribute list, generate and write attributes and
            foreach (Binary.StaticObjects.DDItemObject ddio in m_Binary.Static.Item)
            {
                try
                {
                    // Members get output through their parent
                    if ((nType = ddio.Ext.Type) == ItemObject.ItemType.Member)
                        continue;

                    // Type->general directory
                    sDir = this.Tokenizer.OutputDir + nType.ToString();
                    if ( ! System.IO.Directory.Exists(sDir) )
                        System.IO.Directory.CreateDirectory(sDir);

                    // General directory->item subdirectory
                    sDir += @"\"+ ddio.Ext.SymbolData.ID.ToString("X").PadLeft(8,'0');
                    // The item subdirectory is the symbol ID in uppercase hex, zero-padded to 8
                    // digits, so ID 0x1A2B gives 00001A2B. WriteFile reads the item ID back from
                    // these last 8 characters.
                    if (!System.IO.Directory.Exists(sDir))
                        System.IO.Directory.CreateDirectory(sDir);

                    // For each attribute, output an individual file
                    foreach (Binary.StaticObjects.DDItemObject.ItemAttribute attrib in ddio.Ext.AttributeList)
                    {
                        // The tag is cast to the item type's own attribute enum, so its name (for
                        // example Label for an edit display) becomes part of the file name. A tag
                        // with no matching enum member yields its number instead.
                        switch (ddio.Ext.Type)
                        {
                        case ItemObject.ItemType.Variable:      WriteFile(sDir, "VAR_",        ((VARIABLE.VariableAttrib)attrib.AttribTag).ToString(), attrib);                break;
                        case ItemObject.ItemType.Menu:          WriteFile(sDir, "MENU_",       ((MENU.MenuAttrib)attrib.AttribTag).ToString(), attrib);                        break;
                        case ItemObject.ItemType.Command:       WriteFile(sDir, "COMMAND_",    ((COMMAND.CommandAttrib)attrib.AttribTag).ToString(), attrib);                  break;
                        case ItemObject.ItemType.BlockA:        WriteFile(sDir, "BLOCKA_",     ((BlockA.BlockAAttrib)attrib.AttribTag).ToString(), attrib);                    break;
                        case ItemObject.ItemType.Block:         WriteFile(sDir, "BLOCK_",      ((BLOCK.BlockBAttrib)attrib.AttribTag).ToString(), attrib);                     break;
                        case ItemObject.ItemType.Unit:          WriteFile(sDir, "UNIT_",       ((UNIT.UnitAttrib)attrib.AttribTag).ToString(), attrib);                        break;
                        case ItemObject.ItemType.Write_As_One:  WriteFile(sDir, "WAO_",        ((WRITE_AS_ONE.WAOAttrib)attrib.AttribTag).ToString(), attrib);                 break;
                        case ItemObject.ItemType.Refresh:       WriteFile(sDir, "REFRESH_",    ((REFRESH.RefreshAttrib)attrib.AttribTag).ToString(), attrib);                  break;
                        case ItemObject.ItemType.Collection:    WriteFile(sDir, "COLLECTION_", ((COLLECTION.CollectionAttrib)attrib.AttribTag).ToString(), attrib);            break;
                        case ItemObject.ItemType.Method:        WriteFile(sDir, "METHOD_",     ((METHOD.MethodAttrib)attrib.AttribTag).ToString(), attrib);                    break;
                        case ItemObject.ItemType.Record:        WriteFile(sDir, "RECORD_",     ((RECORD.RecordAttrib)attrib.AttribTag).ToString(), attrib);                    break;
                        case ItemObject.ItemType.Array:         WriteFile(sDir, "ARRAY_",      ((ARRAY.ValueArrayAttrib)attrib.AttribTag).ToString(), attrib);                 break;
                        case ItemObject.ItemType.Axis:          WriteFile(sDir, "AXIS_",       ((AXIS.AxisAttrib)attrib.AttribTag).ToString(), attrib);                break;
                        case ItemObject.ItemType.Chart:         WriteFile(sDir, "CHART_",      ((CHART.ChartAttrib)attrib.AttribTag).ToString(), attrib);                break;
                        case ItemObject.ItemType.File:          WriteFile(sDir, "FILE_",       ((FILE.FileAttrib)attrib.AttribTag).ToString(), attrib);                 break;
                        case ItemObject.ItemType.Graph:         WriteFile(sDir, "GRAPH_",      ((GRAPH.GraphAttrib)attrib.AttribTag).ToString(), attrib);                break;
                        case ItemObject.ItemType.Grid:          WriteFile(sDir, "GRID_",       ((GRID.GridAttrib)attrib.AttribTag).ToString(), attrib);                  break;
                        case ItemObject.ItemType.Image:         WriteFile(sDir, "IMAGE_",      ((IMAGE.ImageAttrib)attrib.AttribTag).ToString(), attrib);                 break;
                        case ItemObject.ItemType.List:          WriteFile(sDir, "LIST_",       ((LIST.ListAttrib)attrib.AttribTag).ToString(), attrib);                 break;
                        case ItemObject.ItemType.Response_Codes: WriteFile(sDir, "RESP_",     ((RESPONSE_CODES.ResponseCodeAttrib)attrib.AttribTag).ToString(), attrib);      break;
                        case ItemObject.ItemType.Source:        WriteFile(sDir, "SOURCE_",     ((SOURCE.SourceAttrib)attrib.AttribTag).ToString(), attrib);             break;
                        case ItemObject.ItemType.Waveform:      WriteFile(sDir, "WAVEFORM_",   ((WAVEFORM.WaveformAttrib)attrib.AttribTag).ToString(), attrib);          break;
                        case ItemObject.ItemType.Connection:    WriteFile(sDir, "CONNECTION_", ((CONNECTION.ConnectionAttrib)attrib.AttribTag).ToString(), attrib);      break;
                        case ItemObject.ItemType.Edit_Display:  WriteFile(sDir, "EDIT_DISPLAY_", ((EDIT_DISPLAY.EditDisplayAttrib)attrib.AttribTag).ToString(), attrib); break;
                        case ItemObject.ItemType.Item_Array:    WriteFile(sDir, "ITEM_ARRAY_", ((ITEM_ARRAY.ReferenceArrayAttrib)attrib.AttribTag).ToString(), attrib); break;
                        // Types without a case only produce a debug trace and no files.
                        default:                                Trace(TraceType.Debug, ddio.Ext.Type.ToString()+" not covered"); break;
                        }
                    }
                }
                catch (SystemException e)
                {
                    // A SystemException in one item stops the whole diagnostic walk, not just that
                    // item, and skips its progress step.
                    Trace(TraceType.Error, "Failed to create directory: "+sDir+" " + e.Message);
                    break;
                }
                // Members skipped above do not advance the progress count.
                if (IsIntervalExceeded(++m_fComplete))
                    Trace(TraceType.Progress, GetProgressString(m_fComplete));
            }
        }
        /// <summary>
        /// Converts a specified attribute to ASCII and writes as a file segment
        /// </summary>
        /// <param name="sDir">Directory to which it is to be written</param>
        /// <param name="sPrefix">File name prefix (type specific)</param>
        /// <param name="sAttrib">Attribute name</param>
        /// <param name="attrib">Binary output</param>
        void WriteFile(string sDir, string sPrefix, string sAttrib, Binary.StaticObjects.DDItemObject.ItemAttribute attrib)
        {
            System.IO.FileStream fileStream = null;
            try
            {
                // Relies on sDir ending with the padded 8-digit hex folder built in
                // OutputItemData.
                string                  sItemID = sDir.Substring(sDir.Length - 8);
                // For prefix EDIT_DISPLAY_ and attribute Label the file is EDIT_DISPLAY_LABEL.bin
                // in the item folder, replaced if it already exists.
                fileStream = new System.IO.FileStream(sDir + @"\" + sPrefix + sAttrib.ToUpper() + ".bin", System.IO.FileMode.Create);
                StringBuilder           buf = new StringBuilder();

                // The text starts with a header line such as 00001A2B EDIT_DISPLAY_LABEL, then a
                // Size = N line giving the attribute length in bytes.
                buf.Append(sItemID);
                buf.Append(" ");
                buf.Append(sPrefix + sAttrib.ToUpper());

                buf.AppendLine();
                buf.Append("Size");
                buf.Append(" = ");
                buf.Append(attrib.Length.ToString());
                for (int i = 0 ; i < attrib.Length; i++)
                {
                    // A line break before bytes 0, 32, 64 and so on puts 32 bytes on each line
                    // after the size line.
                    if ((i) % 32 == 0){
                        buf.AppendLine();
                    }
                    // Each byte becomes two uppercase hex digits padded to width three, so 0x0A
                    // prints as a space followed by 0A.
                    buf.Append(attrib.m_Buffer[i].ToString("X").PadLeft(2, '0').PadLeft(3));
                }
                // Ensures the dump ends with a line break. With zero length the text ends after
                // the size line and gets its break here.
                if (buf[buf.Length - 1] != '\n')
                    buf.AppendLine();

                // Passing buf.Length as the byte count relies on every character in the text
                // encoding to a single UTF-8 byte.
                fileStream.Write(Encoding.UTF8.GetBytes(buf.ToString()), 0, buf.Length);
                fileStream.Flush();
                fileStream.Close();
            }
            catch (SystemException e)
            {
                // A failure for one attribute is traced and swallowed, so OutputItemData carries
                // on with the next attribute.
                Trace(TraceType.Error, e.Message);
                if (fileStream != null)
                    fileStream.Close();
                return;
            }
        }
        #endregion
    }
}
