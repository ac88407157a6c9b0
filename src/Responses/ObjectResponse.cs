using System;

namespace ZENRIVAN.Common.Responses
{
    /// <summary>
    /// Holds a value on success. The exception constructor leaves Object at the default for T.
    /// </summary>
    public class ObjectResponse<T> : SimpleResponse
    {
        public T Object
        {
            get;
            private set;
        }

        public ObjectResponse(T @object) : base()
        {
            Object = @object;
        }

        public ObjectResponse(Exception exception) : base(exception)
        {
        }
    }
}
