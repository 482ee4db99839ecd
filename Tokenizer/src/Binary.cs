/*
 * Assembles a binary image from the tokenizer's tables. Process first copies the device and block
 * directory bytes from the tokenizer's TableMgr into ObjectData. It then records each table's byte
 * count as a segment size in the static directory objects. After that it processes the static
 * objects, object data, description and header in that order, because each later stage needs sizes
 * computed by an earlier one. GetBytes joins the four resulting buffers in the order header,
 * description, static objects, object data. The Tokenizer property must be set, and items created
 * through StaticObjects.ItemObjectFactory, before Process runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Binary;

namespace Tokenizer
{
    public class Binary : BinaryBase
    {
        /// <summary>
        /// Written first by GetBytes, but its ObjectSize and DataSize are filled in only at the end
        /// of Process.
        /// </summary>
        private Binary.Header m_Header = new Binary.Header();
        /// <summary>
        /// Its SODLen is set by Process from the number of item objects.
        /// </summary>
        private Binary.ObjectDescription m_Description = new Binary.ObjectDescription();
        /// <summary>
        /// Owns the format object, both directory descriptors and the item list. Its Process
        /// assigns every local address and offset.
        /// </summary>
        private Binary.StaticObjects m_StaticObjects = new Binary.StaticObjects();
        /// <summary>
        /// Holds the raw device and block directory bytes plus the attribute payloads of every
        /// item.
        /// </summary>
        private Binary.ObjectData m_ObjectData = new Binary.ObjectData();

        /// <summary>
        /// Must be assigned through the Tokenizer setter before Process. If it is still null, the
        /// first TableMgr access throws, the catch block in Process handles it, and Process returns
        /// Fail with a "Process failure" message.
        /// </summary>
        private Tokenizer m_Tokenizer = null;

        #region Properties
        /// <summary>
        /// Lets the caller fill DevDesc. Process reads DDRevision from it, and Header.IsValid
        /// rejects an invalid device description.
        /// </summary>
        public Binary.Header Head
        {
            get { return m_Header; }
        }

        public Binary.StaticObjects Static
        {
            get { return m_StaticObjects; }
        }

        /// <summary>
        /// Write-only; Process reads the value only through m_Tokenizer.
        /// </summary>
        public Tokenizer Tokenizer
        {
            set
            {
                m_Tokenizer = value;
            }
        }

        #endregion

        /// <summary>
        /// Stops at the first failing stage and returns its code, leaving the stage's message in
        /// m_sLastError. Segment sizes must be recorded before m_StaticObjects.Process runs,
        /// because that step turns them into offsets.
        /// </summary>
        public override Error Process()
        {
            // Each stage reassigns err, so the initial Fail is returned only if nothing else sets
            // it.
            Error err = Error.Fail;      // assume the worst

            try
            {
                #region device directory
                // bb starts as ObjectData's own builder, so bytes appended by
                // GetDeviceDirectoryData land in ObjectData.DeviceDirectory. Because bb is passed
                // by ref, a callee that assigned a new builder would change only the local.
                ByteBuilder bb = m_ObjectData.DeviceDirectory;

                if ((err = m_Tokenizer.TableMgr.GetDeviceDirectoryData(ref bb)) != Error.Ok)
                {
                    m_sLastError = "Failed to get device directory data";
                    return err;
                }

                // Each device directory segment size is the ByteCount of the matching TableMgr
                // buffer. StaticObjects.Process later chains these sizes into offsets.
                m_StaticObjects.DeviceDir.Ext.BlockName.Size = (uint)m_Tokenizer.TableMgr.BlockNameBuffer.ByteCount;
                m_StaticObjects.DeviceDir.Ext.Item.Size = (uint)m_Tokenizer.TableMgr.ItemBuffer.ByteCount;
                m_StaticObjects.DeviceDir.Ext.StringLiteral.Size = (uint)m_Tokenizer.TableMgr.StringLiteralBuffer.ByteCount;
                // Dictionary is the StringReference slot of DeviceDirExt and takes its size from
                // DictionaryRefBuffer.
                m_StaticObjects.DeviceDir.Ext.Dictionary.Size = (uint)m_Tokenizer.TableMgr.DictionaryRefBuffer.ByteCount;
                m_StaticObjects.DeviceDir.Ext.LocalVariable.Size = (uint)m_Tokenizer.TableMgr.LocalVarBuffer.ByteCount;
                m_StaticObjects.DeviceDir.Ext.Image.Size = (uint)m_Tokenizer.TableMgr.ImageBuffer.ByteCount;
                m_StaticObjects.DeviceDir.Ext.DictionaryString.Size = (uint)m_Tokenizer.TableMgr.DictionaryStringBuffer.ByteCount;
                m_StaticObjects.DeviceDir.Ext.Symbol.Size = (uint)m_Tokenizer.TableMgr.SymbolBuffer.ByteCount;
                #endregion

                #region block directory
                // Reuses bb for the block directory builder, so the block directory data lands in
                // ObjectData.BlockDirectory the same way.
                bb = m_ObjectData.BlockDirectory;

                if ((err = m_Tokenizer.TableMgr.GetBlockDirectoryData(ref bb)) != Error.Ok)
                {
                    m_sLastError = "Failed to get block directory data";
                    return err;
                }

                // The twelve block directory sizes can be set in any order. Their offsets are
                // chained in StaticObjects.Process, in the order that method lists them.
                m_StaticObjects.BlockDir.Ext.BlockItemTable.Size = (uint)m_Tokenizer.TableMgr.BlockItemBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.BlockItemNameTable.Size = (uint)m_Tokenizer.TableMgr.BlockItemNameBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.ParameterTable.Size = (uint)m_Tokenizer.TableMgr.ParamBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.ParameterMemberTable.Size = (uint)m_Tokenizer.TableMgr.ParamMemBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.ParameterMemberNameTable.Size = (uint)m_Tokenizer.TableMgr.ParamMemNameBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.ParameterElementTable.Size = (uint)m_Tokenizer.TableMgr.ParamElementBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.CharMemberTable.Size = (uint)m_Tokenizer.TableMgr.CharMemBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.CharMemberNameTable.Size = (uint)m_Tokenizer.TableMgr.CharMemNameBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.RelationTable.Size = (uint)m_Tokenizer.TableMgr.RelationBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.UpdateTable.Size = (uint)m_Tokenizer.TableMgr.UpdateBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.ParameterCommandTable.Size = (uint)m_Tokenizer.TableMgr.ParamCommandBuffer.ByteCount;
                m_StaticObjects.BlockDir.Ext.CriticalParameterTable.Size = (uint)m_Tokenizer.TableMgr.CriticalParmBuffer.ByteCount;

                #endregion

                // Item count plus three, which matches the format object, device directory and
                // block directory that StaticObjects writes before the items. For example, 5 items
                // gives 8. Items added after this line are not counted.
                m_Description.SODLen = (short)(m_StaticObjects.Item.Count + 3);

                #region process the static objects
                // The device description revision is cast to a byte, so only its low 8 bits are
                // kept.
                m_StaticObjects.Format.Ext.DDRev = (byte)m_Header.DevDesc.DDRevision;

                // Static objects go first because that step sets the item local offsets and
                // addresses. Object data then serializes those same items, the description needs
                // SODLen, and the header needs both sizes.
                if ((err = m_StaticObjects.Process()) == Error.Ok)
                {
                    // Assigns the same list reference, so ObjectData walks exactly the items that
                    // StaticObjects just laid out.
                    m_ObjectData.ItemData = m_StaticObjects.Item;
                    if ((err = m_ObjectData.Process()) == Error.Ok)
                    {
                        // DataSize can be computed only after ObjectData has built its buffer.
                        m_Header.DataSize = (uint)m_ObjectData.GetSize();

                        if ((err = m_Description.Process()) == Error.Ok)
                        {
                            // ObjectSize covers the static objects plus the description and does
                            // not include the header.
                            m_Header.ObjectSize = (uint)(m_StaticObjects.GetSize() + m_Description.GetSize());

                            // Header.Process validates the sizes set above and then writes the
                            // header fields.
                            err = m_Header.Process();
                            if (err != Error.Ok)
                                m_sLastError = m_Header.LastError;
                        }
                        else
                            m_sLastError = m_Description.LastError;
                    }
                    else
                        m_sLastError = m_ObjectData.LastError;
                }
                else
                    m_sLastError = m_StaticObjects.LastError;
                #endregion

            }
            catch (System.SystemException se)
            {
                // Any SystemException from any stage ends up here, including one caused by an
                // unset Tokenizer, and Process returns Fail.
                m_sLastError = "Process failure: " + se.Message;
                err = Error.Fail;
            }

            return err;
        }

        /// <summary>
        /// Process must have succeeded first, because this method only concatenates the component
        /// buffers that Process filled. Resetting this object's buffer means repeated calls do not
        /// pile up. Returns null if an append throws.
        /// </summary>
        public override byte[] GetBytes()
        {
            try
            {
                m_Buffer.Reset();
                Append(m_Header.Buffer);
                Append(m_Description.Buffer);
                Append(m_StaticObjects.Buffer);
                Append(m_ObjectData.Buffer);

                return base.GetBytes();
            }
            catch (System.SystemException se)
            {
                m_sLastError = "Failed to append to buffer: " + se.Message;
            }

            return null;
        }

        #region Binary.Header
        /// <summary>
        /// Fixed-layout header. ObjectSize and DataSize use uint.MaxValue as a "not set" marker,
        /// and IsValid rejects that marker before anything is written.
        /// </summary>
        public class Header : BinaryBase
        {
            DeviceDescriptionID m_ddDevDesc;

            uint m_ulMagicNumber = 2134859671u;

            /// <summary>
            /// The other fields that GenerateBuffer writes total 32 bytes, which leaves 10 of the
            /// 42 for the DeviceDescriptionID bytes.
            /// </summary>
            uint m_ulHeaderSize = 42u;
            /// <summary>
            /// uint.MaxValue here and in DataSize means "not yet set". Binary.Process assigns both
            /// before calling Header.Process.
            /// </summary>
            uint m_ulObjectSize = uint.MaxValue;
            uint m_ulDataSize = uint.MaxValue;

            byte m_byteMajorRev = GlobalDefines.TOKENIZER_MAJOR_REV;
            byte m_byteMinorRev = GlobalDefines.TOKENIZER_MINOR_REV;
            /// <summary>
            /// The reserved fields here and below are always written as zeros.
            /// </summary>
            ushort m_usReserved1 = 0;

            uint m_ulReserved2 = 0;
            uint m_ulReserved3 = 0;
            uint m_ulReserved4 = 0;

            public Header()
            {
                m_ddDevDesc = new DeviceDescriptionID();
            }

            #region Properties

            public uint ObjectSize
            {
                set { m_ulObjectSize = value; }
            }

            public uint DataSize
            {
                set { m_ulDataSize = value; }
            }

            public DeviceDescriptionID DevDesc
            {
                get { return m_ddDevDesc; }
            }
            #endregion

            /// <summary>
            /// The reset means a repeated call rebuilds the header instead of appending a second
            /// copy. Validation runs first, so nothing is written while a size is missing.
            /// </summary>
            public override Error Process()
            {
                m_Buffer.Reset();

                if (IsValid() && GenerateBuffer() == Error.Ok)
                    return Error.Ok;

                return Error.Fail;
            }

            private Error GenerateBuffer()
            {
                // Field order is: magic, header size, object size, data size, device description
                // bytes, major and minor revision, a 16-bit reserved field and three 32-bit
                // reserved fields. The || chain stops at the first append that fails.
                if (AppendUInt32(m_ulMagicNumber) != Error.Ok ||
                    AppendUInt32(m_ulHeaderSize) != Error.Ok ||
                    AppendUInt32(m_ulObjectSize) != Error.Ok ||
                    AppendUInt32(m_ulDataSize) != Error.Ok ||
                    Append(m_ddDevDesc.GetBytes()) != Error.Ok ||
                    Append(m_byteMajorRev) != Error.Ok ||
                    Append(m_byteMinorRev) != Error.Ok ||
                    AppendUInt16(m_usReserved1) != Error.Ok ||
                    AppendUInt32(m_ulReserved2) != Error.Ok ||
                    AppendUInt32(m_ulReserved3) != Error.Ok ||
                    AppendUInt32(m_ulReserved4) != Error.Ok)
                    return Error.Fail;

                return Error.Ok;
            }

            /// <summary>
            /// Sets m_sLastError to the first problem found. The checks run in order: device
            /// description, then object size, then data size.
            /// </summary>
            public override bool IsValid()
            {
                if (!m_ddDevDesc.IsValid())
                {
                    m_sLastError = "Device Description is invalid";
                    return false;
                }
                if (m_ulObjectSize == uint.MaxValue)
                {
                    m_sLastError = "Object size not set";
                    return false;
                }
                if (m_ulDataSize == uint.MaxValue)
                {
                    m_sLastError = "Data size not set";
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Binary.ObjectDescription
        /// <summary>
        /// Serializes three unsigned 16-bit values: the index, the first SOD index and the SOD
        /// length. Each value is checked against a MaxValue "not set" marker first.
        /// </summary>
        public class ObjectDescription : BinaryBase
        {
            ushort m_usIndex;
            /// <summary>
            /// Defaults to the same SOD_OBJ_INDEX constant that StaticObjects.Process gives the
            /// format object.
            /// </summary>
            ushort m_usFirstIdxSOD = GlobalDefines.SOD_OBJ_INDEX;
            /// <summary>
            /// Int16.MaxValue marks "not set"; Binary.Process replaces it with the item count plus
            /// three.
            /// </summary>
            Int16 m_nSODLen = Int16.MaxValue;

            public Int16 SODLen
            {
                set { m_nSODLen = value; }
            }

            public override bool IsValid()
            {
                if (m_usIndex == UInt16.MaxValue)
                {
                    m_sLastError = "Index is not set";
                    return false;
                }
                if (m_nSODLen == Int16.MaxValue)
                {
                    m_sLastError = "SOD length not set";
                    return false;
                }
                if (m_usFirstIdxSOD == UInt16.MaxValue)
                {
                    m_sLastError = "First index SOD not set";
                    return false;
                }

                return true;
            }

            /// <summary>
            /// IsValid runs first and short-circuits, so nothing is appended for an invalid
            /// description. SODLen is written reinterpreted as an unsigned 16-bit value.
            /// </summary>
            public override Error Process()
            {
                if (!IsValid() ||
                    AppendUInt16(m_usIndex) != Error.Ok ||
                    AppendUInt16(m_usFirstIdxSOD) != Error.Ok ||
                    AppendUInt16((ushort)m_nSODLen) != Error.Ok)
                    return Error.Fail;

                return Error.Ok;
            }
        }
        #endregion

        #region Binary.StaticObjects
        /// <summary>
        /// Holds the format object, the device directory, the block directory and the item objects.
        /// Process gives them consecutive local addresses in that order and then serializes them in
        /// the same order.
        /// </summary>
        public class StaticObjects : BinaryBase
        {
            FormatObject m_Format = new FormatObject();
            Binary.StaticObjects.DeviceDirectory m_DeviceDir = new Binary.StaticObjects.DeviceDirectory();
            BlockDirectory m_BlockDir = new BlockDirectory();
            /// <summary>
            /// Filled through ItemObjectFactory. List order decides both the address order and the
            /// output order of the items.
            /// </summary>
            List<Binary.StaticObjects.DDItemObject> m_listItem = new List<Binary.StaticObjects.DDItemObject>();

            public StaticObjects()
                : base(1024, 256)
            {
            }

            #region Properties
            public FormatObject Format
            {
                get { return m_Format; }
            }

            public Binary.StaticObjects.DeviceDirectory DeviceDir
            {
                get { return m_DeviceDir; }
            }

            public BlockDirectory BlockDir
            {
                get { return m_BlockDir; }
            }

            public List<Binary.StaticObjects.DDItemObject> Item
            {
                get { return m_listItem; }
            }
            #endregion

            /// <summary>
            /// Creates an item, appends it to the list and returns it. On an exception it records
            /// the message and returns null.
            /// </summary>
            public Binary.StaticObjects.DDItemObject ItemObjectFactory()
            {
                try
                {
                    Binary.StaticObjects.DDItemObject item = new Binary.StaticObjects.DDItemObject();
                    m_listItem.Add(item);
                    return item;
                }
                catch (System.SystemException se)
                {
                    m_sLastError = "Failed to create DDItemObject: " + se.Message;
                }
                return null;
            }

            /// <summary>
            /// ulLastLocalAddress is a running total: each object's LocalAddress is the sum of the
            /// MaxBytes of all objects before it. For example, device directory segments of 10 and
            /// 20 bytes give it MaxBytes 30, so the block directory starts at 30.
            /// </summary>
            public override Error Process()
            {
                try
                {
                    uint ulLastLocalAddress = 0;

                    #region format object
                    // The format object always sits at local address 0.
                    m_Format.Fixed.Index = GlobalDefines.SOD_OBJ_INDEX;
                    m_Format.Fixed.LocalAddress = ulLastLocalAddress;

                    m_Format.Ext.TokMajorRev = GlobalDefines.TOKENIZER_MAJOR_REV;
                    m_Format.Ext.TokMinorRev = GlobalDefines.TOKENIZER_MINOR_REV;
                    // ProfileNumber is set to two zero bytes.
                    m_Format.Ext.ProfileNumber = new byte[2];
                    m_Format.Ext.EDDProfile = GlobalDefines.PROFIBUS_EDD_PROFILE;
                    // ManufactExtSize is set only when an extension array exists, and a length
                    // above 255 is truncated by the byte cast.
                    if (m_Format.Ext.ManufacturerExt != null)
                        m_Format.Ext.ManufactExtSize = (byte)m_Format.Ext.ManufacturerExt.Length;

                    // get the number of bytes in the Format Object.
                    m_Format.Fixed.MaxBytes = 0;// FormatObject needs to supply the length.
                    // With MaxBytes at zero this leaves the address unchanged, so the device
                    // directory also gets LocalAddress 0.
                    ulLastLocalAddress += m_Format.Fixed.MaxBytes;
                    #endregion

                    #region device directory
                    m_DeviceDir.Fixed.Index = GlobalDefines.DEVICE_DIR_OBJ_INDEX;
                    m_DeviceDir.Fixed.LocalAddress = ulLastLocalAddress;
                    // Written as the leading ushort of DeviceDirExt.GetBytes.
                    m_DeviceDir.Ext.Length = 64;

                    //set offsets in device directory
                    m_DeviceDir.Ext.BlockName.Offset = 0;
                    // Each segment starts where the previous one ends, with BlockName at 0. For
                    // example, BlockName size 12 and Item size 40 give Item offset 12 and
                    // StringLiteral offset 52.
                    m_DeviceDir.Ext.Item.Offset = m_DeviceDir.Ext.BlockName.Offset + m_DeviceDir.Ext.BlockName.Size;
                    m_DeviceDir.Ext.StringLiteral.Offset = m_DeviceDir.Ext.Item.Offset + m_DeviceDir.Ext.Item.Size;
                    m_DeviceDir.Ext.Dictionary.Offset = m_DeviceDir.Ext.StringLiteral.Offset + m_DeviceDir.Ext.StringLiteral.Size;
                    m_DeviceDir.Ext.LocalVariable.Offset = m_DeviceDir.Ext.Dictionary.Offset + m_DeviceDir.Ext.Dictionary.Size;
                    m_DeviceDir.Ext.Image.Offset = m_DeviceDir.Ext.LocalVariable.Offset + m_DeviceDir.Ext.LocalVariable.Size;
                    m_DeviceDir.Ext.DictionaryString.Offset = m_DeviceDir.Ext.Image.Offset + m_DeviceDir.Ext.Image.Size;
                    m_DeviceDir.Ext.Symbol.Offset = m_DeviceDir.Ext.DictionaryString.Offset + m_DeviceDir.Ext.DictionaryString.Size;

                    // get the number of bytes in the device directory
                    m_DeviceDir.Fixed.MaxBytes = m_DeviceDir.Ext.Symbol.Offset + m_DeviceDir.Ext.Symbol.Size;
                    // MaxBytes equals the sum of all eight segment sizes, so the block directory
                    // address follows directly after the device directory's data.
                    ulLastLocalAddress += m_DeviceDir.Fixed.MaxBytes;
                    #endregion

                    #region block directory
                    m_BlockDir.Fixed.Index = GlobalDefines.BLOCK_DIR_OBJ_INDEX;
                    m_BlockDir.Fixed.LocalAddress = ulLastLocalAddress;

                    // set offsets
                    m_BlockDir.Ext.BlockItemTable.Offset = 0;
                    // Uses the same chaining as the device directory, over twelve tables starting
                    // at BlockItemTable. The order of these lines defines the layout.
                    m_BlockDir.Ext.BlockItemNameTable.Offset = m_BlockDir.Ext.BlockItemTable.Offset + m_BlockDir.Ext.BlockItemTable.Size;
                    m_BlockDir.Ext.ParameterTable.Offset = m_BlockDir.Ext.BlockItemNameTable.Offset + m_BlockDir.Ext.BlockItemNameTable.Size;
                    m_BlockDir.Ext.ParameterMemberTable.Offset = m_BlockDir.Ext.ParameterTable.Offset + m_BlockDir.Ext.ParameterTable.Size;
                    m_BlockDir.Ext.ParameterMemberNameTable.Offset = m_BlockDir.Ext.ParameterMemberTable.Offset + m_BlockDir.Ext.ParameterMemberTable.Size;
                    m_BlockDir.Ext.ParameterElementTable.Offset = m_BlockDir.Ext.ParameterMemberNameTable.Offset + m_BlockDir.Ext.ParameterMemberNameTable.Size;
                    m_BlockDir.Ext.CharMemberTable.Offset = m_BlockDir.Ext.ParameterElementTable.Offset + m_BlockDir.Ext.ParameterElementTable.Size;
                    m_BlockDir.Ext.CharMemberNameTable.Offset = m_BlockDir.Ext.CharMemberTable.Offset + m_BlockDir.Ext.CharMemberTable.Size;
                    m_BlockDir.Ext.RelationTable.Offset = m_BlockDir.Ext.CharMemberNameTable.Offset + m_BlockDir.Ext.CharMemberNameTable.Size;
                    m_BlockDir.Ext.UpdateTable.Offset = m_BlockDir.Ext.RelationTable.Offset + m_BlockDir.Ext.RelationTable.Size;
                    m_BlockDir.Ext.ParameterCommandTable.Offset = m_BlockDir.Ext.UpdateTable.Offset + m_BlockDir.Ext.UpdateTable.Size;
                    m_BlockDir.Ext.CriticalParameterTable.Offset = m_BlockDir.Ext.ParameterCommandTable.Offset + m_BlockDir.Ext.ParameterCommandTable.Size;

                    // get the number of bytes in the block directory
                    m_BlockDir.Fixed.MaxBytes = m_BlockDir.Ext.CriticalParameterTable.Offset + m_BlockDir.Ext.CriticalParameterTable.Size;
                    // The sum of the twelve block table sizes moves the running address past the
                    // block directory.
                    ulLastLocalAddress += m_BlockDir.Fixed.MaxBytes;
                    #endregion

                    #region item objects
                    // size is reset for each item, so attribute offsets are local to their own
                    // item.
                    uint size = 0;
                    // now adjust the local offset in the item data data
                    foreach (DDItemObject itemObj in m_listItem)
                    {
                        size = 0;
                        // Each attribute's LocalOffset is the sum of the lengths of the attributes
                        // before it, which is the same rule ItemExt.SetOffset applies. For
                        // example, lengths 4, 6 and 2 give offsets 0, 4 and 10 and MaxBytes 12.
                        foreach (DDItemObject.ItemAttribute ia in itemObj.Ext.AttributeList)
                        {
                            ia.LocalOffset = (int)size;
                            size += (uint)ia.Length;
                        }
                        itemObj.Fixed.MaxBytes = size;
                        // Items take consecutive addresses after the block directory, in list
                        // order.
                        itemObj.Fixed.LocalAddress = ulLastLocalAddress;
                        ulLastLocalAddress += itemObj.Fixed.MaxBytes;
                    }
                    #endregion

                    #region generate buffer
                    // Output order is the format object, the device directory, the block directory
                    // and then the items in list order.
                    try
                    {
                        // Append errors caught here set the last error and Process returns Fail.
                        Append(m_Format.GetBytes());
                        Append(m_DeviceDir.GetBytes());
                        Append(m_BlockDir.GetBytes());
                        foreach (DDItemObject di in m_listItem) Append(di.GetBytes());
                    }
                    catch (System.SystemException se)
                    {
                        m_sLastError = "Failed to append to buffer: " + se.Message;
                        // Jumps to out_err, so Process returns Fail with the append message.
                        goto out_err;
                    }

                    #endregion

                } // end try block
                catch (System.SystemException se)
                {
                    m_sLastError = "Failed to process: " + se.Message;
                    goto out_err;
                }

                // The success path returns here, before the out_err label.
                return Error.Ok;
            out_err:
                return Error.Fail;
            }

            #region Binary.StaticObjects.DeviceDirectory
            /// <summary>
            /// Serializes its fixed part followed by its extension.
            /// </summary>
            public class DeviceDirectory : BinaryBase
            {
                DomainFixed m_Fixed = new DomainFixed();
                Binary.StaticObjects.DeviceDirectory.DeviceDirExt m_Ext = new Binary.StaticObjects.DeviceDirectory.DeviceDirExt();

                public DomainFixed Fixed { get { return m_Fixed; } }
                public Binary.StaticObjects.DeviceDirectory.DeviceDirExt Ext { get { return m_Ext; } }

                public override byte[] GetBytes()
                {
                    Append(Fixed.GetBytes());
                    Append(Ext.GetBytes());

                    return base.GetBytes();
                }

                #region Binary.StaticObjects.DeviceDirectory.DeviceDirExt
                /// <summary>
                /// Serializes Length followed by the eight segment descriptors, in enum order.
                /// </summary>
                public class DeviceDirExt : BinaryBase
                {
                    /// <summary>
                    /// Indexes m_Tables, so the order of this enum is also the order in which the
                    /// segments are serialized.
                    /// </summary>
                    private enum Table
                    {
                        BlockName = 0,
                        Item,
                        StringLiteral,
                        /// <summary>
                        /// This slot is exposed through the Dictionary property.
                        /// </summary>
                        StringReference,
                        LocalVariable,
                        Image,
                        DictionaryString,
                        Symbol
                    }

                    ushort m_nLength = 0;

                    /// <summary>
                    /// One segment per Table value; the array length has to match the number of
                    /// enum members for the property indexing to work.
                    /// </summary>
                    DataPartSegment[] m_Tables = { new DataPartSegment(), new DataPartSegment(), new DataPartSegment(),
						                            new DataPartSegment(), new DataPartSegment(), new DataPartSegment(),
                                                    new DataPartSegment(), new DataPartSegment()};

                    public ushort Length
                    {
                        get { return m_nLength; }
                        set { m_nLength = value; }
                    }

                    public DataPartSegment BlockName
                    {
                        get { return m_Tables[(int)Table.BlockName]; }
                    }
                    public DataPartSegment Item
                    {
                        get { return m_Tables[(int)Table.Item]; }
                    }
                    public DataPartSegment StringLiteral
                    {
                        get { return m_Tables[(int)Table.StringLiteral]; }
                    }
                    public DataPartSegment Dictionary
                    {
                        get { return m_Tables[(int)Table.StringReference]; }
                    }
                    public DataPartSegment LocalVariable
                    {
                        get { return m_Tables[(int)Table.LocalVariable]; }
                    }
                    public DataPartSegment Image
                    {
                        get { return m_Tables[(int)Table.Image]; }
                    }
                    public DataPartSegment DictionaryString
                    {
                        get { return m_Tables[(int)Table.DictionaryString]; }
                    }
                    public DataPartSegment Symbol
                    {
                        get { return m_Tables[(int)Table.Symbol]; }
                    }

                    public override byte[] GetBytes()
                    {
                        AppendUInt16(Length);
                        foreach (DataPartSegment dps in m_Tables)
                            Append(dps.GetBytes());

                        return base.GetBytes();
                    }
                }
                #endregion
            }
            #endregion

            #region Binary.StaticObjects.DDItemObject

            /// <summary>
            /// The buffer is reset on every GetBytes call, so a repeated call returns the same
            /// bytes instead of a growing buffer.
            /// </summary>
            public class DDItemObject : BinaryBase
            {
                DomainFixed m_Fixed = new DomainFixed();
                Binary.StaticObjects.DDItemObject.ItemExt m_Ext = new Binary.StaticObjects.DDItemObject.ItemExt();

                public DomainFixed Fixed
                {
                    get { return m_Fixed; }
                }

                public Binary.StaticObjects.DDItemObject.ItemExt Ext
                {
                    get { return m_Ext; }
                }

                public override byte[] GetBytes()
                {
                    m_Buffer.Reset();

                    Append(m_Fixed.GetBytes());
                    Append(m_Ext.GetBytes());

                    return base.GetBytes();
                }

                #region Binary.StaticObjects.DDItemObject.ItemExt
                /// <summary>
                /// Serializes the item's type, subtype, symbol ID, attribute mask and one (tag,
                /// offset, length) triple per attribute. The result is prefixed with its own
                /// length.
                /// </summary>
                public class ItemExt : BinaryBase
                {
                    SymbolMgr.SymbolData m_symbolData;

                    List<Binary.StaticObjects.DDItemObject.ItemAttribute> m_listAttributes = new List<Binary.StaticObjects.DDItemObject.ItemAttribute>();
                    /// <summary>
                    /// Each attribute found sets a bit here; COLLECTION.SetAttribNodes ORs in
                    /// Tokenizer.BITS[n] for attribute number n.
                    /// </summary>
                    uint m_AttribMask = 0;

                    #region Properties
                    public ItemObject.ItemType Type
                    {
                        get { return m_symbolData.Type; }
                    }

                    public short SubType
                    {
                        get { return m_symbolData.SubType; }
                        set { m_symbolData.SubType = value; }
                    }

                    public SymbolMgr.SymbolData SymbolData
                    {
                        get { return m_symbolData; }
                        set { m_symbolData = value; }
                    }

                    public uint AttribMask
                    {
                        get { return m_AttribMask; }
                        set { m_AttribMask = value; }
                    }

                    public List<Binary.StaticObjects.DDItemObject.ItemAttribute> AttributeList
                    {
                        get { return m_listAttributes; }
                    }
                    #endregion

                    /// <summary>
                    /// Gives each attribute a running-sum offset in list order, the same values
                    /// that StaticObjects.Process assigns.
                    /// </summary>
                    public void SetOffset()
                    {
                        int iOffset = 0;
                        foreach (Binary.StaticObjects.DDItemObject.ItemAttribute attr in m_listAttributes)
                        {
                            attr.LocalOffset = iOffset;
                            iOffset += attr.Length;
                        }
                    }

                    /// <summary>
                    /// Creates an attribute with the given tag, appends it to the list and returns
                    /// it through ia. The attribute's length stays 0 and its payload stays null
                    /// until the caller sets the public fields. On any exception ia is null and the
                    /// result is Fail.
                    /// </summary>
                    public Error AttributeFactory(int iTag, out Binary.StaticObjects.DDItemObject.ItemAttribute ia)
                    {
                        try
                        {
                            ia = new Binary.StaticObjects.DDItemObject.ItemAttribute();
                            ia.m_iAttribTag = iTag;
                            m_listAttributes.Add(ia);
                        }
                        catch
                        {
                            ia = null;
                            return Error.Fail;
                        }

                        return Error.Ok;
                    }

                    /// <summary>
                    /// Rebuilds from scratch each time. Type and SubType are each cast to a single
                    /// byte.
                    /// </summary>
                    public override byte[] GetBytes()
                    {
                        m_Buffer.Reset();

                        Append((byte)m_symbolData.Type);
                        Append((byte)m_symbolData.SubType);
                        AppendUInt32(m_symbolData.ID);
                        AppendUInt32(m_AttribMask);

                        foreach (Binary.StaticObjects.DDItemObject.ItemAttribute itemattr in m_listAttributes)
                        {
                            AppendINTEGER(itemattr.m_iAttribTag);
                            AppendINTEGER(itemattr.m_iLocalOffset);
                            AppendINTEGER(itemattr.m_iLength);
                        }

                        // The prefix is the content length measured before the prefix is inserted,
                        // so it excludes its own two bytes. With no attributes the content is 10
                        // bytes, and the prefix is 10.
                        InsertAtBegin((ushort)m_Buffer.ByteCount);

                        return base.GetBytes();
                    }
                }
                #endregion

                #region Binary.StaticObjects.DDItemObject.ItemAttribute
                /// <summary>
                /// Plain holder whose public fields are read directly by ItemExt.GetBytes and
                /// ObjectData.Process.
                /// </summary>
                public class ItemAttribute
                {
                    public int m_iAttribTag = 0;
                    public int m_iLocalOffset = 0;
                    public int m_iLength = 0;
                    /// <summary>
                    /// Attribute payload. ObjectData.Process appends the first m_iLength bytes of
                    /// it.
                    /// </summary>
                    public byte[] m_Buffer;

                    #region Properties
                    public int AttribTag
                    {
                        get { return m_iAttribTag; }
                        set { m_iAttribTag = value; }
                    }

                    /// <summary>
                    /// Write-only property; the value is read through m_iLocalOffset.
                    /// </summary>
                    public int LocalOffset
                    {
                        set { m_iLocalOffset = value; }
                    }

                    /// <summary>
                    /// Read-only property; the value is set through the public m_iLength field.
                    /// </summary>
                    public int Length
                    {
                        get { return m_iLength; }
                    }
                    #endregion
                }
                #endregion
            }
            #endregion
        }
        #endregion

        #region Binary.ObjectData
        /// <summary>
        /// Produces the data area: the device directory bytes, then the block directory bytes, then
        /// each item's attribute payloads. The items and attributes come in the same order
        /// StaticObjects.Process used to assign addresses and offsets.
        /// </summary>
        public class ObjectData : BinaryBase
        {
            private ByteBuilder m_bbDeviceDirectory = new ByteBuilder();
            private ByteBuilder m_bbBlockDirectory = new ByteBuilder();
            /// <summary>
            /// Set by Binary.Process to the static objects' item list. If it is unset, Process
            /// throws inside its try block and returns Fail.
            /// </summary>
            private List<Binary.StaticObjects.DDItemObject> m_listItemData;

            #region Properties

            public ByteBuilder DeviceDirectory
            {
                get { return m_bbDeviceDirectory; }
            }

            public ByteBuilder BlockDirectory
            {
                get { return m_bbBlockDirectory; }
            }

            public List<Binary.StaticObjects.DDItemObject> ItemData
            {
                set { m_listItemData = value; }
            }

            #endregion

            /// <summary>
            /// Any SystemException from the appends is recorded and turned into Fail.
            /// </summary>
            public override Error Process()
            {
                try
                {
                    Append(m_bbDeviceDirectory.ToByteArray());
                    Append(m_bbBlockDirectory.ToByteArray());
                    foreach (Binary.StaticObjects.DDItemObject di in m_listItemData)
                    {
                        foreach (Binary.StaticObjects.DDItemObject.ItemAttribute ia in di.Ext.AttributeList)
                        {
                            // Appends exactly Length bytes of each payload, keeping the data in
                            // step with the offsets computed from Length.
                            Append(ia.m_Buffer, ia.Length);
                        }
                    }
                }
                catch (System.SystemException se)
                {
                    m_sLastError = "Process failure: " + se.Message;
                    goto out_err;
                }

                return Error.Ok;
            out_err:
                return Error.Fail;
            }
        }
        #endregion
    }
}
