/*
 * An exception for a failed similarity-search call that keeps the HTTP status code next to the
 * message, so callers can tell failures apart.
 */
using System;
using System.Net;

namespace Elsa.Services.SimilaritySearch
{
    public sealed class SimilaritySearchClientException : Exception
    {
        private readonly HttpStatusCode _statusCode;

        public SimilaritySearchClientException(string message, HttpStatusCode statusCode) : base(message)
        {
            _statusCode = statusCode;
        }

        public HttpStatusCode StatusCode => _statusCode;
    }
}
