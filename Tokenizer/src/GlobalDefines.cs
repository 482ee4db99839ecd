/*
 * Holds process-wide constants: fixed object indexes, revision numbers, file and item names,
 * symbol numbers for generated items, and XML text for generated helper variables and a
 * characteristics record. The XML strings are built by static field initializers from the name
 * fields declared above them. All fields are public static and not readonly, so any code can
 * reassign them. The XML strings keep the values captured when the class was first initialized.
 */
using Binary;

namespace Tokenizer
{
    //**************************
    // Global defined parameters
    //**************************
    /// <summary>
    /// list of global defined parameters
    /// </summary>
    public class GlobalDefines
    {

	    /// <summary>
	    /// The four indexes run consecutively from 100 to 103, so BEGIN_ITEM_OBJ_INDEX comes right
	    /// after the three fixed indexes.
	    /// </summary>
	    public static ushort	SOD_OBJ_INDEX		                = 100;/*!< stable index of the Start of DD */
	    public static ushort	DEVICE_DIR_OBJ_INDEX                = 101;/*!< stable index of the DD directory */
	    public static ushort	BLOCK_DIR_OBJ_INDEX	                = 102;/*!< stable index of the characteristics record */
        public static ushort    BEGIN_ITEM_OBJ_INDEX                = 103;        /*!< stable index of the first variable */

        public static ushort PROFIBUS_EDD_PROFILE = 3;      /*!< EDD profile  */

        // converts to tokenizer minor and major revision number
        public static byte TOKENIZER_MAJOR_REV = 1;     /*!< tokenizer major revision */
        /// <summary>
        /// Major and minor are separate bytes; with the current values they give revision 1.0.
        /// </summary>
        public static byte TOKENIZER_MINOR_REV = 0;     /*!< tokenizer minor revision */

        public static string SYMBOLS_FILE = "Symbols.txt";       /*!< file containing the symbols */
        /// <summary>
        /// Used as the id attribute of the record in CHARACTERISTICS_RECORD_XML.
        /// </summary>
        public static string CHARACTERISTICS_RECORD_NAME = "_Gen_Block_Char";
        public static string GEN_BLOCK_A_NAME = "_GEN_BLOCK";
        public static string EDD_TO_XML_EXE = "EDD_to_XML.exe";
        public static string SUBTYPE_UNDEFINED = "UNDEFINED";

        /// <summary>
        /// These six values are distinct constants, and the four variable ones correspond by name
        /// to the four generated variables below.
        /// </summary>
        public static uint GEN_BLOCK_A_SYMBOL_NUM = 0x8000FF00;
        public static uint CHARACTERISTICS_RECORD_SYMBOL_NUM = 0x8000FF01;
        public static uint GEN_VAR_INT8_VAR_BLK_CHAR_SYMBOL_NUM = 0x8000FF03;
        public static uint GEN_VAR_UINT8_VAR_BLK_CHAR_SYMBOL_NUM = 0x8000FF04;
        public static uint GEN_VAR_UINT16_VAR_BLK_CHAR_SYMBOL_NUM = 0x8000FF05;
        public static uint GEN_VAR_UINT32_VAR_BLK_CHAR_SYMBOL_NUM = 0x8000FF06;

        /// <summary>
        /// Each name is used as the id and the label text of its generated variable and as a
        /// member_reference target in CHARACTERISTICS_RECORD_XML, so renaming it here changes all
        /// of these together.
        /// </summary>
        public static string GEN_VAR_UINT16_VAR_BLK_CHAR = "uint16_var_blk_char";
        public static string GEN_VAR_UINT32_VAR_BLK_CHAR = "uint32_var_blk_char";
        public static string GEN_VAR_INT8_VAR_BLK_CHAR = "int8_var_blk_char";
        public static string GEN_VAR_UINT8_VAR_BLK_CHAR = "uint8_var_blk_char";
        /// <summary>
        /// Static initializers run in textual order, so the name fields must stay above these
        /// strings; if moved below, they would still be null here and concatenate as empty text.
        /// Enum ToString gives the member name, so the type element is written as &lt;INTEGER
        /// size='1'/&gt;.
        /// </summary>
        public static string XML_GEN_VAR_INT8_VAR_BLK_CHAR = "<VARIABLE id='" + GEN_VAR_INT8_VAR_BLK_CHAR + "'><LABEL><string>" +
                                                       GEN_VAR_INT8_VAR_BLK_CHAR + "</string></LABEL><TYPE><" + VARIABLE.VariableType.INTEGER.ToString() +
                                                       " size='1'/></TYPE><CLASS><INPUT/></CLASS></VARIABLE>";
        /// <summary>
        /// Same shape as the int8 variable, but with UNSIGNED_INTEGER as the type element; the
        /// three unsigned variables differ only in id, label and size attribute.
        /// </summary>
        public static string XML_GEN_VAR_UINT8_VAR_BLK_CHAR = "<VARIABLE id='" + GEN_VAR_UINT8_VAR_BLK_CHAR + "'><LABEL><string>" +
                                                       GEN_VAR_UINT8_VAR_BLK_CHAR + "</string></LABEL><TYPE><" + VARIABLE.VariableType.UNSIGNED_INTEGER.ToString() +
                                                       " size='1'/></TYPE><CLASS><INPUT/></CLASS></VARIABLE>";
        /// <summary>
        /// Traced: this yields &lt;VARIABLE id='uint16_var_blk_char'&gt; with label text
        /// uint16_var_blk_char, type &lt;UNSIGNED_INTEGER size='2'/&gt; and class INPUT.
        /// </summary>
        public static string XML_GEN_VAR_UINT16_VAR_BLK_CHAR = "<VARIABLE id='" + GEN_VAR_UINT16_VAR_BLK_CHAR + "'><LABEL><string>" +
                                                       GEN_VAR_UINT16_VAR_BLK_CHAR + "</string></LABEL><TYPE><" + VARIABLE.VariableType.UNSIGNED_INTEGER.ToString() +
                                                       " size='2'/></TYPE><CLASS><INPUT/></CLASS></VARIABLE>";
        /// <summary>
        /// In the record below, only blk_dd_reference refers to this 4-byte variable.
        /// </summary>
        public static string XML_GEN_VAR_UINT32_VAR_BLK_CHAR = "<VARIABLE id='" + GEN_VAR_UINT32_VAR_BLK_CHAR + "'><LABEL><string>" +
                                                       GEN_VAR_UINT32_VAR_BLK_CHAR + "</string></LABEL><TYPE><" + VARIABLE.VariableType.UNSIGNED_INTEGER.ToString() +
                                                       " size='4'/></TYPE><CLASS><INPUT/></CLASS></VARIABLE>";
        /// <summary>
        /// Defines ten members, each pairing a member_identifier reference with a member_reference
        /// to one generated variable. blk_dd_reference uses the uint32 variable, blk_execution_time
        /// the int8 one, blk_num_display_lists the uint8 one, and the other seven the uint16 one.
        /// Attributes here use double quotes while the variable XML uses single quotes; both are
        /// valid XML.
        /// </summary>
        public static string CHARACTERISTICS_RECORD_XML = "<RECORD id=\"" + CHARACTERISTICS_RECORD_NAME + "\">"
                                          + "<LABEL><string>Generated Record</string></LABEL>"
                                          + "<MEMBERS>"
                                          + "<member><member_identifier><reference ref=\"blk_class\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_parent_class\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_dd_reference\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT32_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_dd_revision\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_profile\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_profile_rev\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_execution_time\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_INT8_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_num_params\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_index_dis\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT16_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "<member><member_identifier><reference ref=\"blk_num_display_lists\"/></member_identifier><member_reference><reference ref=\"" + GEN_VAR_UINT8_VAR_BLK_CHAR + "\"/></member_reference></member>"
                                          + "</MEMBERS>"
                                          + "</RECORD>";
    }
}
