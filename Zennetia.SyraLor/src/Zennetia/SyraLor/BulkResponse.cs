/*
 * Holds one result per request together with a parallel array of error messages. It is built
 * either by running a function over each request or by parsing each JSON response. Errors stays
 * null when no item failed; otherwise it has one slot per item, null where that item succeeded.
 */
using System;
using Zennetia.SyraLor.GeoStream;

namespace Zennetia.SyraLor
{
    public class BulkResponse<TResponse>
    {
        private TResponse[] responses;
        private string[] errors;

        internal BulkResponse(TResponse[] responses, string[] errors)
        {
            Responses = responses;
            Errors = errors;
        }

        public TResponse[] Responses
        {
            get { return responses; }
            private set { responses = value; }
        }
        public string[] Errors
        {
            get { return errors; }
            private set { errors = value; }
        }

        internal static BulkResponse<TResponse> Create<TRequest>(
            TRequest[] requestList, Func<TRequest, TResponse> function, bool throwImmediately)
        {
            var count = requestList.Length;
            var responses = new TResponse[count];
            string[] messages = null;

            for (var i = 0; i < count; i++)
            {
                try
                {
                    responses[i] = function(requestList[i]);
                }
                catch (Exception e)
                {
                    // With throwImmediately set, the first exception propagates unchanged and no
                    // BulkResponse is returned. Otherwise the failed slot keeps default(TResponse)
                    // and processing continues.
                    if (throwImmediately)
                    {
                        throw;
                    }

                    // The message array is allocated only on the first failure, so a run without
                    // errors leaves Errors null.
                    if (messages == null)
                    {
                        messages = new string[count];
                    }
                    messages[i] = e.Message;
                }
            }

            return new BulkResponse<TResponse>(responses, messages);
        }

        internal static BulkResponse<TResponse> Create(
            JSONResponse[] responses, Func<object, TResponse> parseResponseFunc)
        {
            var count = responses.Length;
            var parsedResponses = new TResponse[count];
            string[] messages = null;

            for (var i = 0; i < count; i++)
            {
                var response = responses[i];
                // The result is parsed even for responses that carry errorInfo, so those slots
                // hold whatever parseResponseFunc returns for them.
                parsedResponses[i] = parseResponseFunc(response.result);
                if (response.errorInfo != null)
                {
                    if (messages == null)
                    {
                        messages = new string[count];
                    }

                    messages[i] = response.errorInfo.Message;
                }
            }

            return new BulkResponse<TResponse>(parsedResponses, messages);
        }
    }
}
