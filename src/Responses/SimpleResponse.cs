/*
 * The outcome of an operation. At construction, Success and HasErrors are both derived from
 * whether Error is null, so they start opposite. Subclasses can change either through the
 * protected setters.
 */
using System;

namespace ZENRIVAN.Common.Responses
{
    public class SimpleResponse
    {
        public Exception Error
        {
            get;
            private set;
        }
        public bool Success
        {
            get;
            protected set;
        }
        public bool HasErrors
        {
            get;
            protected set;
        }

        public SimpleResponse() : this(null)
        {
        }

        public SimpleResponse(Exception error)
        {
            Error = error;
            Success = Error == null;
            HasErrors = Error != null;
        }
    }
}
