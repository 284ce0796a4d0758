/*
 * Defines the exception kinds the REST code raises, all derived from RestServiceException in three
 * branches. RestNetworkException covers transport failures and replies that cannot be read:
 * RestClient wraps request errors in it, and RestResponse raises RestParseErrorException for
 * unparsable bodies. RestTemporarilyException groups server and traffic conditions.
 * RestDataException groups replies whose State field reports a problem, and RestResponse maps each
 * known State to one of its subclasses, such as NoAuth to RestUnauthorizedException. Catching a
 * branch base catches every kind below it.
 */
using System;

namespace Lip
{
    class RestNetworkException : RestServiceException
    {
        public RestNetworkException(string message) : base(message)
        {

        }
    }

    class RestTemporarilyException : RestServiceException
    {
        public RestTemporarilyException(string message) : base(message)
        {

        }
    }

    class RestDataException : RestServiceException
    {
        public RestDataException(string message) : base(message)
        {

        }
    }

    class RestNoNetworkException : RestNetworkException
    {
        public RestNoNetworkException(string message) : base(message)
        {

        }
    }

    class RestNotFoundException : RestNetworkException
    {
        public RestNotFoundException(string message) : base(message)
        {

        }
    }

    class ValidationFailedException : RestNetworkException
    {
        /// <summary>
        /// The message is the model type's name, optionally followed by " : " and the detail.
        /// </summary>
        public ValidationFailedException(Type modelType) : base($"{modelType}")
        {

        }
        public ValidationFailedException(Type modelType, string message) : base($"{modelType} : {message}")
        {

        }
    }

    class RestParseErrorException : RestNetworkException
    {
        public RestParseErrorException(string message) : base(message)
        {

        }
    }


    // resource state --------------------------------------------

    class RestTrafficException : RestTemporarilyException
    {
        public RestTrafficException(string message) : base(message)
        {

        }
    }

    class RestServerException : RestTemporarilyException
    {
        public RestServerException(string message) : base(message)
        {

        }
    }

    class RestUnauthorizedException : RestDataException
    {
        public RestUnauthorizedException(string message) : base(message)
        {

        }
    }

    class RestNGException : RestDataException
    {
        public RestNGException(string message) : base(message)
        {

        }
    }

    class RestNoDataException : RestDataException
    {
        public RestNoDataException(string message) : base(message)
        {

        }
    }

    class RestNoEventException : RestDataException
    {
        public RestNoEventException(string message) : base(message)
        {

        }
    }

    class RestNoContentException : RestDataException
    {
        public RestNoContentException(string message) : base(message)
        {

        }
    }

    /// <summary>
    /// RestResponse raises this for the State Invalid, and RestInvalidRequestException below for
    /// any State it does not list.
    /// </summary>
    class RestInvalidException : RestDataException
    {
        public RestInvalidException(string message) : base(message)
        {

        }
    }

    class RestInvalidRequestException : RestDataException
    {
        public RestInvalidRequestException(string message) : base(message)
        {

        }
    }
}
