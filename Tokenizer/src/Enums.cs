using System;
using System.Xml;

namespace Tokenizer
{
    public enum Error
    {
        Ok = 0,            // All ok
        Fail = 1,          // All other errors
        InvalidXML = 2,    // XmlParsingError
        NotFound = 3,      // File not found or otherwise 
        /// <summary>
        /// These are numbered implicitly after NotFound: InvalidRequest is 4 through AlreadyExists
        /// at 8.
        /// </summary>
        InvalidRequest,    // Request is invalid
        Unavailable,       // Request unavailable or not supported 
        InvalidData,       // Data request is to read or write was invalid
        InvalidState,      // Object or setting are in an invalid state
        AlreadyExists,     // Requesting to add/create something that already exists

    }
    /// <summary>
    /// iTag is the attribute's index within the item type's attribute enum.
    /// </summary>
    public delegate Error SpecifierHandler(ItemObject io, short iTag, XmlNode node);

    public enum State
    {
        Uninitialized = 0,
        Initialized = 1,
        Processing = 2,
        ProcessingComplete = 3,
    }

    public enum TraceTarget
    {
        None = 0,
        File = 1,
        Stdout = 2,
    }

    /// <summary>
    /// Values are single bits so they can be combined; All is 15, all four bits set.
    /// </summary>
    public enum TraceType
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Progress = 4,
        Debug = 8,
        All = 15,
        Info = 16,
    }
}
