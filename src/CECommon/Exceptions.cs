using System;

namespace CECommon.Exceptions
{
    /// <summary>
    /// A medium that held only blank pages.
    /// </summary>
    [Serializable]
    public class EmptyDocumentException : Exception
    {
        public EmptyDocumentException() : base() { }
        public EmptyDocumentException(string message) : base(message) { }
    }
}
