/*
 * Carries an HTTP status code alongside the message and an optional inner exception, so a catch
 * block can act on the status of the failed call.
 */
using System;
using System.Net;

namespace UiPath.Studio.Entities.Models.Api
{
    public sealed class EntitiesHttpException : Exception
    {
        public EntitiesHttpException(HttpStatusCode statusCode, Exception exception, string errorMessage)
            : base(errorMessage, exception) =>
            StatusCode = statusCode;

        public EntitiesHttpException(HttpStatusCode statusCode, string errorMessage) : base(errorMessage) =>
            StatusCode = statusCode;

        public HttpStatusCode StatusCode { get; }
    }
}
