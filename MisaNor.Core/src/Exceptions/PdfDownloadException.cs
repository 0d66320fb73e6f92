using System;
using System.Net;
using System.Net.Http;
using Prinonor.Common;

namespace MisaNor.Core.Exceptions
{
    /// <summary>
    /// Represents errors that occur while downloading a pdf-file.
    /// </summary>
    public class PdfDownloadException : Exception
    {
        /// <summary>
        /// The http status code of the response.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }
        /// <summary>
        /// Message and stack trace are taken from the inner HTTP exception, so this exception
        /// reports where the request failed.
        /// </summary>
        private readonly string _message;
        private readonly string _stackTrace;
        
        public override string Message { get => _message; }
        public override string StackTrace { get => _stackTrace; }

        public PdfDownloadException(HttpStatusCode code, HttpRequestException e)
        {
            // The HTTP exception must not be null, as its message and trace are read.
            SimpleContracts.RequiresNotNull(e, nameof(e));
            StatusCode = code;
            _message = e.Message;
            _stackTrace = e.StackTrace;
        }
    }
}
