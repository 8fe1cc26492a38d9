/*
 * Defines the exception types that the conversion and annotation code throws, each derived from
 * Exception and marked serializable. ConversionException carries the path of the failing file in
 * ErrFile. The command-line and Aspose variants derive from it, so one catch on
 * ConversionException receives either and can read ErrFile. PdfAValidationException stands apart
 * and keeps a second path, ValidationFile, beside ErrFile.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PelvaDex
{
    [Serializable()]
    public class AnnotationException : Exception
    {
        public AnnotationException() : base() { }
        public AnnotationException(string message) : base(message) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        public AnnotationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class ConversionException : Exception
    {
        /// <summary>
        /// Path of the file whose conversion failed; the parameterless constructor leaves it null.
        /// </summary>
        public string ErrFile { get; set; }

        public ConversionException() : base() { }
        /// <summary>
        /// The message goes to Exception.Message, while the file path is kept separately in
        /// ErrFile.
        /// </summary>
        public ConversionException(string message, string errFile) : base(message) { ErrFile = errFile; }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        public ConversionException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class PdfAValidationException : Exception
    {
        public string ErrFile { get; set; }
        /// <summary>
        /// Second path kept alongside ErrFile; only the three-argument constructor sets it.
        /// </summary>
        public string ValidationFile { get; set; }

        public PdfAValidationException() : base()
        {
        }

        /// <summary>
        /// Both paths are stored as given; neither is checked for null or for existence.
        /// </summary>
        public PdfAValidationException(string message, string errFile, string validationFile) : base(message)
        {
            ErrFile = errFile;
            ValidationFile = validationFile;
        }

        public PdfAValidationException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Inherits ErrFile, so handlers written for ConversionException also catch this type.
    /// </summary>
    [Serializable()]
    public class CommandLineConversionException : ConversionException
    {
        public CommandLineConversionException() : base() { }
        public CommandLineConversionException(string message, string errFile) : base(message, errFile) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        public CommandLineConversionException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    [Serializable()]
    public class AsposeConversionException : ConversionException
    {
        public AsposeConversionException() : base() { }
        public AsposeConversionException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Passes the message and file path on to ConversionException, which stores the path in
        /// ErrFile.
        /// </summary>
        public AsposeConversionException(string message, string errFile) : base(message, errFile) { }
    }
}
