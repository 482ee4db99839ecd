/*
 * Collects the numeric codes the tokenizer writes for tags and attribute values as nested enums.
 * Three static helpers go with them: one maps a method parameter type name to its type code, one
 * gives the call-by-reference modifier bit, and one converts any enum member name to its number.
 * The helpers hold no state and can be called in any order.
 */
using System;

namespace Tokenizer
{
	public class TagEnums
	{
		// **************** Enums ***************
		public enum ApplicationTag
		{
			/// <summary>
			/// Each tag has an explicit number and the members are not listed in numeric order, so
			/// a new tag needs a number that is not already used here.
			/// </summary>
			ActionListSpecifier		= 92,
			MethodDefination		    = 47,
			ArrayNameSpecifier		= 50,
			ChartType				    = 51,
			DataFieldSpecifier		= 78,
			DisplayFormatSpecifier	= 34,
			DisplaySize				= 52,
			EditFormatSpecifier 	= 35,
			ElementSpecifier		= 82,
			Element					= 83,
			EnumerationSpecifier	= 76,
			Enumeration				= 77,
			Expression				= 86,
			MaxValSpecifier			= 36,
			MemberSpecifier			= 84,
			Member					= 85,
			MenuItemSpecifier		= 81,
			MethodParameter			= 90,
			MethodParameterSpecifier	= 91,
			MinValSpecifier			= 37,
			NameString				= 57,
			OrientationSpecifier	= 55,
			Purpose				    = 61,
			ReferenceListSpecifier	= 75,
			ArgumentList            = 93,
			ResponseCodeSpecifier	= 79,
			ResponseCode			= 80,
			VariableScalingSpecifier= 38,
			String					= 62,
			TransactionSpecifier	= 42,
			VectorSpecifier			= 89,
			VectorList			    = 88,
			Vector				    = 56,	
			WaveformTypeSpecifier	= 54,
			RoleSpecifier 			= 94
		};

	

		public	enum	AxisScaling
		{
			LINEAR = 0x01,
			LOGARITHMIC = 0x02,
		};

		/// <summary>
		/// Inside TagEnums this nested enum hides System.Boolean, so the plain name Boolean here
		/// refers to this enum.
		/// </summary>
		public	enum	Boolean
		{
			False = 0,
			True = 1
		};

		public	enum	ChartType
		{
			GAUGE = 0x01,
			HORIZONTAL_BAR = 0x02,
			SCOPE = 0x03,
			STRIP = 0x04,
			SWEEP = 0x05,
			VERTICAL_BAR = 0x06,
		};
		  
		public	enum	Classes
		{
			/// <summary>
			/// Each class is a distinct single bit, so several classes combine into one mask with
			/// bitwise OR; no member uses 0x00080000.
			/// </summary>
			DIAGNOSTIC = 0x00000001,	
			DYNAMIC = 0x00000002,		
			SERVICE = 0x00000004,		
			CORRECTION = 0x00000008,	
			COMPUTATION = 0x00000010,	
			INPUT_BLOCK = 0x00000020,	
			ANALOG_OUTPUT = 0x00000040,	
			HART = 0x00000080,	
			LOCAL_DISPLAY = 0x00000100,	
			FREQUENCY = 0x00000200,	
			DISCRETE = 0x00000400,	
			DEVICE = 0x00000800,	
			LOCAL = 0x00001000,	
			INPUT = 0x00002000,	
			OUTPUT = 0x00004000,	
			CONTAINED = 0x00008000,	
			OPERATE = 0x00010000,	
			ALARM = 0x00020000,	
			TUNE = 0x00040000,	
			FACTORY = 0x00100000,	
			LOOP_IN_MANUAL = 0x00200000,	
			ANALOG_INPUT = 0x00400000,
			DIGITAL_INPUT = 0x00800000,
			DIGITAL_OUTPUT = 0x01000000,
			DISCRETE_INPUT = 0x02000000,
			DISCRETE_OUTPUT = 0x04000000,
			FREQUENCY_INPUT = 0x08000000,
			FREQUENCY_OUTPUT = 0x10000000,
		};
  
		public	enum	DataElement
		{
			/// <summary>
			/// Values 0 to 5 are consecutive selectors rather than bits, unlike DataElementFlags
			/// below, whose two members can be ORed together.
			/// </summary>
			integer = 0,
			reference = 1,
			varref_flags = 2,
			varref_width = 3,
			varref_width_flags = 4,
			floating_ref = 5,
		};

		public	enum	DataElementFlags
		{
			info = 0x01,
			index = 0x02,
		};
		  
		public	enum	DisplaySize
		{
			XX_SMALL = 0x01,
			X_SMALL = 0x02,
			SMALL = 0x03,
			MEDIUM = 0x04,
			LARGE = 0x05,
			X_LARGE = 0x06,
			XX_LARGE = 0x07,
		};

		public	enum	Entry
		{
			ROOT = 0x01,
		};

		public	enum	Enumeration
		{
			Const_Value = 0x00,
			Status = 0x01,
			Actions = 0x02,
			Description = 0x03,
			Help = 0x04,
			Class = 0x05,
		}

		public enum Expression
		{
			/// <summary>
			/// Operator and operand codes run without gaps from 0x00 to 0x29.
			/// </summary>
			UNDEFINED = 0x00,
			LogicalNot = 0x01,
			Negation = 0x02,
			Complement = 0x03,
			Addition = 0x04,
			Subtraction = 0x05,
			Multiplication = 0x06,
			Division = 0x07,
			Modulus = 0x08,
			LeftShift = 0x09,
			RightShift = 0x0A,
			BitwiseAND = 0x0B,
			BitwiseOR = 0x0C,
			BitwiseXOR = 0x0D,
			LogicalAnd = 0x0E,
			LogicalOR = 0x0F,
			LessThan = 0x10,
			GreaterThan = 0x11,
			LessOrEqual = 0x12,
			GreaterOrEqual = 0x13,
			Equal = 0x14,
			NotEqual = 0x15,
			IntegerConstant = 0x16,
			FloatingConstant = 0x17,
			VarValueID = 0x18,
			MaxValue = 0x19,
			MinValue = 0x1A,
			VarValueRef = 0x1B,
			MaxValueRef = 0x1C,
			MinValueRef = 0x1D,
			Block = 0x1E,
			BlockId = 0x1F,
			BlockRef = 0x20,
			StringConstant = 0x21,
			Reserved = 0x22,
			CommaOp = 0x23,
			ConditionalOp = 0x24,
			LinearConstant = 0x25,
			LogarithmicConst = 0x26,
			PIConst = 0x27,
			CURRENT_ROLE = 0x28,
			SelectorExpr = 0x29,
		};

		public	enum	Handling
		{
			Read = 0x01,
			Write = 0x02,
		};

		public	enum	LineType
		{
			DATA = 0x01,
			LOW_LOW_LIMIT = 0x02,
			LOW_LIMIT = 0x03,
			HIGH_LIMIT = 0x04,
			HIGH_HIGH_LIMIT = 0x05,
			TRANSPARENT = 0x06,
		};

		public	enum	MenuAccess
		{
			ONLINE = 0x00,
			OFFLINE = 0x01,
		};

		public	enum	MenuItem
		{
			/// <summary>
			/// Each item flag is one bit from 0x01 to 0x40, so flags combine with OR; for example,
			/// READ_ONLY | NO_LABEL is 0x09.
			/// </summary>
			READ_ONLY = 0x01,
			DISPLAY_VALUE = 0x02,
			REVIEW = 0x04,
			NO_LABEL = 0x08,
			NO_UNIT = 0x10,
			INLINE = 0x20,
			HIDDEN = 0x40,
		};

		public	enum	MenuPurpose
		{
			/// <summary>
			/// Purposes are single bits from 0x01 to 0x80, so any set of purposes fits in one byte.
			/// </summary>
			CATALOG = 0x01,
			DIAGNOSE = 0x02,
			LOAD_TO_APPLICATION = 0x04,
			LOAD_TO_DEVICE = 0x08,
			MENU = 0x10,
			PROCESS_VALUE = 0x20,
			SIMULATION = 0x40,
			TABLE = 0x80,
		};
  
		public	enum	MenuStyle
		{
			WINDOW = 0x01,
			DIALOG = 0x02,
			PAGE = 0x03,
			GROUP = 0x04,
			MENU = 0x05,
			TABLE = 0x06,
			App_Specific = 0x07,
		};
		  
		public	enum	MethodTypeModifier
		{
			ARRAY_FLAG = 0x01,
			REFERENCE_FLAG = 0x02,
			CONST_FLAG = 0x04,
		};
		  
		public static	Error	GetMethodTypeTag(string strType, out MethodTypeSpecifier iTagValue)
		{
			// An unknown name returns Fail and leaves the output at TYPE_VOID, which is also what
			// a real void maps to, so callers must test the error and not the output.
			iTagValue = MethodTypeSpecifier.TYPE_VOID;
					
			// Matching is case-sensitive. int and long both give TYPE_INT32, unsigned_int and
			// unsigned_long both give TYPE_UINT32, and char gives signed TYPE_INT8. No name maps
			// to TYPE_INT64 or TYPE_UINT64.
			switch (strType)
			{
			  
				case "DD_ITEM":
					iTagValue = MethodTypeSpecifier.TYPE_DD_ITEM;
					break;
		  
				case "DD_STRING":
					iTagValue = MethodTypeSpecifier.TYPE_DD_STRING;
					break;
		  
				case "char":
					iTagValue = MethodTypeSpecifier.TYPE_INT8;
					break;
		  
				case "double":
					iTagValue = MethodTypeSpecifier.TYPE_DOUBLE;
					break;
		  
				case "float":
					iTagValue = MethodTypeSpecifier.TYPE_FLOAT;
					break;
		  
				case "int":
				case "long":
					iTagValue = MethodTypeSpecifier.TYPE_INT32;
					break;
		  
				case "short":
					iTagValue = MethodTypeSpecifier.TYPE_INT16;
					break;
		  
				case "unsigned_char":
					iTagValue = MethodTypeSpecifier.TYPE_UINT8;
					break;
		  
				case "unsigned_int":
				case "unsigned_long":
					iTagValue = MethodTypeSpecifier.TYPE_UINT32;
					break;
		  
				case "unsigned_short":
					iTagValue = MethodTypeSpecifier.TYPE_UINT16;
					break;
		  
				case "void":
					iTagValue = MethodTypeSpecifier.TYPE_VOID;
					break;
		  
				default:
					return (Error.Fail);
			}
			return (Error.Ok);
		}
		  
		public	enum	MethodTypeSpecifier
		{
			/// <summary>
			/// These codes are consecutive from 0x00 to 0x0C.
			/// </summary>
			TYPE_VOID = 0x00,
			TYPE_INT8 = 0x01,
			TYPE_INT16 = 0x02,
			TYPE_INT32 = 0x03,
			TYPE_FLOAT = 0x04,
			TYPE_DOUBLE = 0x05,
			TYPE_UINT8 = 0x06,
			TYPE_UINT16 = 0x07,
			TYPE_UINT32 = 0x08,
			TYPE_INT64 = 0x09,
			TYPE_UINT64 = 0x0A,
			TYPE_DD_STRING = 0x0B,
			TYPE_DD_ITEM = 0x0C,
		};

		public enum ActionSpecifier
		{
			Method_Ref = 0,
			METHOD = 1,
		}
		  

	
	
		public	enum	ObjectReferenceValue
		{
			ROOT = 0x0000,
			PARENT = 0x0001,
			CHILD = 0x0002,
			SELF = 0x0003,
			NEXT = 0x0004,
			PREV = 0x0005,
			FIRST = 0x0006,
			LAST = 0x0007,
		}


		public	enum	Orientation
		{
			VERTICAL = 0x01,
			HORIZONTAL = 0x02,
		}

		public enum Reference
		{
			/// <summary>
			/// Reference kinds run without gaps from 0 to 48.
			/// </summary>
			item_id = 0,
			reference_array_id = 1,
			collection_id = 2,
			via_reference_array = 3,
			via_collection = 4,
			via_record = 5,
			via_value_array = 6,
			via_var_list = 7,
			via_PARAM = 8,
			via_param_list = 9,
			via_block_a = 10,
			block_a_id = 11,
			variable_id = 12,
			menu_id = 13,
			edit_display_id = 14,
			method_id = 15,
			refresh_id = 16,
			unit_id = 17,
			write_as_one_id = 18,
			record_id = 19,
			array_id = 20,
			var_list_id = 21,
			program_id = 22,
			domain_id = 23,
			response_codes_id = 24,
			file_id = 25,
			chart_id = 26,
			graph_id = 27,
			axis_id = 28,
			waveform_id = 29,
			source_id = 30,
			list_id = 31,
			image_id = 32,
			separator_ref = 33,
			constant_ref = 34,
			via_file = 35,
			via_list = 36,
			via_bit_enum = 37,
			grid_id = 38,
			rowbreak_ref = 39,
			via_chart = 40,
			via_graph = 41,
			via_source = 42,  
			selector = 43,
			via_local_param = 44,
            block_b_id = 45,
            connection_id = 46,
            columnbreak_ref = 47,
            reference_with_args = 48
		};

		public	enum	ResponseCode
		{
			Resp_Code_Reference = 0,
			Resp_Code_List = 1
		};

		public	enum	ResponseCodeType
		{
			SUCCESS = 0x01,
			MISC_WARNING = 0x02,
			DATA_ENTRY_WARNING = 0x03,
			DATA_ENTRY_ERROR = 0x04,
			MODE_ERROR = 0x05,
			PROCESS_ERROR = 0x06,
			MISC_ERROR = 0x07,
		};

		public	enum	SELECTSpecifier
		{
			Regular_Case = 0,
			Default_Case = 1,
		}

		public	enum	ScopeSpecifier
		{
			scaling_builtins = 0x01,
			/// <summary>
			/// non_scaling_builtins is 0x10 instead of the next bit 0x02, so the two values still
			/// never overlap when ORed.
			/// </summary>
			non_scaling_builtins = 0x10, // 16
		};

		public	enum	Selector
		{
			/// <summary>
			/// Selector codes run without gaps from 0x0000 to 0x0011.
			/// </summary>
			CAPACITY = 0x0000,	
			CONSTANT_UNIT = 0x0001,	
			COUNT = 0x0002,
			DEFAULT_VALUE = 0x0003,
			FIRST = 0x0004,
			HELP = 0x0005,
			INITIAL_VALUE = 0x0006,
			LABEL = 0x0007,
			LAST = 0x0008,
			MAX_VALUE_n = 0x0009,
			MIN_VALUE_n = 0x000A,
			SCALING = 0x000B,
			SCALING_FACTOR = 0x000C,
			VARIABLE_STATUS = 0x000D,
			VIEW_MAX = 0x000E,
			VIEW_MIN = 0x000F,
			X_AXIS = 0x0010,
			Y_AXIS = 0x0011
		};

		public enum Specifier
		{
			/// <summary>
			/// These have no explicit values, so IF is 0, SELECT is 1 and DIRECT is 2.
			/// </summary>
			IF,
			SELECT,
			DIRECT
		};
		  
		public	enum	StatusClass
		{
			/// <summary>
			/// Each status class is a distinct single bit from 0x00000001 to 0x00100000, so classes
			/// combine with OR.
			/// </summary>
			HARDWARE = 0x00000001,
			SOFTWARE = 0x00000002,
			PROCESS = 0x00000004,
			MODE = 0x00000008,
			DATA = 0x00000010,
			MISC = 0x00000020,
			EVENT = 0x00000040,
			STATE = 0x00000080,
			SELF_CORRECTING = 0x00000100,
			CORRECTABLE = 0x00000200,
			UNCORRECTABLE = 0x00000400,
			SUMMARY = 0x00000800,
			DETAIL = 0x00001000,
			MORE = 0x00002000,
			COMM = 0x00004000,
			IGNORE_IN_TMPORARY_MASTER = 0x00008000,
			BAD = 0x00010000,
			IGNORE_IN_HOST_STATUS = 0x00020000,
			ERROR_STATUS = 0x00040000,
			WARNING_STATUS = 0x00080000,
			INFO_STATUS = 0x00100000,
		};

		public enum StringTag
		{
			/// <summary>
			/// These take implicit values 0 to 6 in the order listed.
			/// </summary>
			StringLiteral,
			VarString,
			EnumString,
			DictionaryString,
			VarRefString,
			EnumRefString,
			Selector_string
		};  

		public	enum	TagType
		{
			Implicit = 0x00,
			Explicit = 0x01,
		};

		public	enum	TransactionSpecifier
		{
			REQUEST = 0x00,
			REPLY = 0x01,
			RESPONSE_CODES = 0x02,
		};

		public	enum	WaveformType
		{
			YT = 0x01,
			XY = 0x02,
			HORIZONTAL = 0x03,
			VERTICAL = 0x04
		};

		  
		// *************** Methods **************

		public static	uint	GetCallByReferenceModifier(string sVal)
		{
			// Only the exact lowercase text true sets the bit; True, TRUE, null or anything else
			// gives 0. The result is either 0 or the REFERENCE_FLAG value 2.
			uint	iCallByReferenceBit = 0;

			if (sVal == "true")
			{
				iCallByReferenceBit = (uint)TagEnums.MethodTypeModifier.REFERENCE_FLAG;
			}

			return (iCallByReferenceBit);
		}
		  
		/// <summary>
		/// Converts an enum member name to its value
		/// </summary>
		/// <param name="tType"></param>
		/// <param name="sName"></param>
		/// <param name="iRtn"></param>
		public static	Error	EnumNameToValue(Type tType, string sName, out uint iRtn)
		{
			Error		nRetVal = Error.Fail;

			// On failure the output stays at uint.MaxValue.
			iRtn = uint.MaxValue;

			try
			{
				// Enum.Parse ignores case and also accepts a number string or comma-separated
				// names, so EnumNameToValue(typeof(Handling), "read, write", out v) gives 3.
				iRtn = Convert.ToUInt32(Enum.Parse(tType,sName,true));
				nRetVal = Error.Ok;
			}
			catch (ArgumentException)
			{
				// An unknown name, an empty or null name, or a tType that is not an enum all throw
				// ArgumentException or a subclass of it, and each is reported as NotFound.
				nRetVal = Error.NotFound;
			}
			catch
			{
				// Any other failure, such as a negative member value that Convert.ToUInt32 cannot
				// hold, is reported as Fail.
				nRetVal = Error.Fail;
			}
			return (nRetVal);
		}
	}
}
