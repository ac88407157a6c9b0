/*
 * Extension helpers that invoke a callback with a newly built response. Passing a value, or
 * nothing, builds a successful response, and passing an exception builds a failed one. A null
 * action throws when invoked.
 */
using System;

namespace ZENRIVAN.Common.Responses.Extensions
{
    public static class ResponseExtensions
    {
        public static void Call<T>(this Action<ObjectResponse<T>> action, T @object)
        {
            action.Invoke(new ObjectResponse<T>(@object));
        }

        public static void Call<T>(this Action<ObjectResponse<T>> action, Exception exception)
        {
            action.Invoke(new ObjectResponse<T>(exception));
        }

        public static void Call(this Action<SimpleResponse> action, Exception exception)
        {
            action.Invoke(new SimpleResponse(exception));
        }

        public static void Call(this Action<SimpleResponse> action)
        {
            action.Invoke(new SimpleResponse());
        }
    }
}
