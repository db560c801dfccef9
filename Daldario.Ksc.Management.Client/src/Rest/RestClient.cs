/*
 * Sends JSON POST requests to the server and turns each failure into a KscClientException subtype.
 * PostAsync calls PostAsyncImpl, which adds the stored default headers and then the per-call
 * headers, serializes the body, and sends it through SendRequestAsync. ValidateResponse then
 * checks the HTTP status. The body is deserialized into the requested response type, and
 * ValidateContent checks its error object. The default headers are shared by all later requests.
 * After Dispose, a send fails with a KscClientException that wraps the null reference.
 */
namespace Daldario.Ksc.Management.Client.Rest;

using System;
using Common;
using Exceptions;
using HttpUtilities;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using CertificateHelper;
using Dto.ResponsePayload;
using UrlBuilding.Base;
using JsonSerializer = VIIS.Serialization.JsonSerializer;
using ISerializer = VIIS.Serialization.ISerializer;
using VIIS.Logging;
using VIIS.Serialization;

internal class RestClient : IRestClient
{
    private readonly IComponentLogger _logger;
    /// <summary>
    /// Shared by all instances; with DefaultIgnoreCondition.Never, null properties are still
    /// written as JSON null, and responses may contain comments and trailing commas.
    /// </summary>
    private static readonly ISerializer _serializer = new JsonSerializer(new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        AllowTrailingCommas = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString, // Workaround to allow strings to be parsed as int (server returns some numbers as strings)
        ReadCommentHandling = JsonCommentHandling.Skip
    });
    
    /// <summary>
    /// Nullable because Dispose clears it.
    /// </summary>
    private HttpClient? _client;
    /// <summary>
    /// Added to every request before per-call headers; keys use the default ordinal, case-sensitive
    /// comparison.
    /// </summary>
    private readonly Dictionary<string, string[]> _defaultHeaders = new();

    /// <summary>
    /// When no handler is passed, builds the default handler chain; the HttpClient then owns
    /// whichever handler it receives and disposes it with itself.
    /// </summary>
    public RestClient(Uri uri, IComponentLogger parentLogger, HttpMessageHandler? messageHandler = null)
    {
        _logger = parentLogger.CreateChildLogger(GetType());
        // Tracks only a handler created here, so the catch releases that one and never a
        // caller-supplied handler.
        HttpMessageHandler? defaultMessageHandler = null;
        try
        {
            if (messageHandler == null)
            {
                defaultMessageHandler = DefaultMessageHandler();
                messageHandler = defaultMessageHandler;
            }

            _client = new HttpClient(messageHandler)
            {
                BaseAddress = uri
            };
        }
        catch
        {
            // If building the client fails after the default handler was created, that handler is
            // released before rethrowing.
            defaultMessageHandler?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Replaces any earlier values for the same key; affects only requests sent afterwards.
    /// </summary>
    public void SetDefaultHeader(string key, string[] values)
    {
        _defaultHeaders[key] = values;
    }

    public void RemoveDefaultHeader(string key)
    {
        if (_defaultHeaders.ContainsKey(key))
        {
            _defaultHeaders.Remove(key);
        }
    }

    /// <summary>
    /// The body is deserialized only after the HTTP status passed validation, then checked for a
    /// server error. The cast throws InvalidCastException if TResult does not also implement
    /// IKscErrorDto.
    /// </summary>
    public async Task<TResult> PostAsync<TResult>(UrlPart urlPart, object? data, Dictionary<string, string[]>? headers = null)
        where TResult : IResponseDto
    {
        var result =
            await (await PostAsyncImpl(urlPart, data, headers)).Content.ReadAsAsync<TResult>(_serializer);
        ValidateContent((IKscErrorDto)result);
        return result;
    }

    public async Task PostAsync(UrlPart urlPart, object? data, Dictionary<string, string[]>? headers = null)
    {
        // EmptyResponseDto lets the server error check run even though no result is returned.
        await PostAsync<EmptyResponseDto>(urlPart, data, headers);
    }

    public void Dispose()
    {
        // Disposing the client also disposes its handler; later sends find _client null.
        _client?.Dispose();
        _client = null;
    }

    private HttpMessageHandler DefaultMessageHandler()
    {
        // Wraps the factory handler in MessageHandlerForKscRestClient and that in
        // LoggingMessageHandler, which also receives a KscSensitiveDataRemover.
        return new LoggingMessageHandler(_logger, new KscSensitiveDataRemover(), new MessageHandlerForKscRestClient(HttpClientHandlerFactory.Create()));
    }

    private async Task<HttpResponseMessage> PostAsyncImpl<TData>(UrlPart urlPart, TData data, Dictionary<string, string[]>? headers = null)
    {
        // A relative URL is resolved against the BaseAddress set in the constructor.
        var request = new HttpRequestMessage(HttpMethod.Post, urlPart.ToString());
        // Default headers go in before per-call ones; Headers.Add never replaces a value already
        // present.
        FillHeaders(request, _defaultHeaders);
        FillHeaders(request, headers);
        // The body uses the same serializer options that are used to read responses.
        request.Content = _serializer.SerializeToHttpContent(data);
        var response = await SendRequestAsync(request);
        // A response with a non-success status never reaches the caller, because ValidateResponse
        // throws first.
        await ValidateResponse(response);
        return response;
    }

    private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request)
    {
        try
        {
            // If Dispose has run, the null _client raises NullReferenceException, which the
            // general catch wraps.
            return await _client!.SendAsync(request);
        }
        catch (HttpRequestException httpRequestException)
        {
            // Failures while sending, such as TLS or connection errors, arrive as
            // HttpRequestException and are mapped by cause or status.
            throw ConvertToKscException(httpRequestException);
        }
        catch (Exception exception)
        {
            // Any other exception, including a canceled or timed-out request, becomes a
            // KscClientException with the message Unknown error.
            throw new KscClientException("Unknown error", exception);
        }
    }

    private void FillHeaders(HttpRequestMessage request, Dictionary<string, string[]>? headers = null)
    {
        // A null set is allowed for calls that have no per-call headers.
        if (headers == null)
        {
            return;
        }

        foreach (var header in headers)
        {
            // Only request headers fit here; a content header name such as Content-Type makes
            // Headers.Add throw.
            request.Headers.Add(header.Key, header.Value);
        }
    }

    /// <summary>
    /// Checks the cause before the status. An inner AuthenticationException, raised when TLS
    /// authentication fails, gives KscUntrustedException. Otherwise 403, 404 and 401 map to their
    /// own types. Any other status, or none, gives a KscClientException whose message shows the
    /// code; a null code prints as empty text, giving "Http error. Code: ".
    /// </summary>
    private static Exception ConvertToKscException(HttpRequestException exception)
    {
        if (exception.InnerException is AuthenticationException)
        {
            return new KscUntrustedException(exception);
        }

        if (exception.StatusCode!= null)
        {
            switch (exception.StatusCode)
            {
                case System.Net.HttpStatusCode.Forbidden:
                    return new KscForbiddenException(exception);
                case System.Net.HttpStatusCode.NotFound:
                    return new KscNotFoundException(exception);
                case System.Net.HttpStatusCode.Unauthorized:
                    return new KscUnauthorizedException(exception);
            }
        }

        return new KscClientException($"Http error. Code: {exception.StatusCode}", exception);
    }

    /// <summary>
    /// Reads the body as text so both status and content appear in the message. For 403, 404 and
    /// 401 that text sits in an inner exception. Any other failure status, for example 500, puts it
    /// in the KscClientException message itself with no inner exception.
    /// </summary>
    private static async Task ValidateResponse(HttpResponseMessage response)
    {
        // IsSuccessStatusCode covers 200 through 299; any other status ends in a throw.
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            var exception = new Exception($"Http error. Code: {response.StatusCode} Content: {content}");

            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.Forbidden:
                    throw new KscForbiddenException(exception);
                case System.Net.HttpStatusCode.NotFound:
                    throw new KscNotFoundException(exception);
                case System.Net.HttpStatusCode.Unauthorized:
                    throw new KscUnauthorizedException(exception);
                default:
                    throw new KscClientException($"Http error. Code: {response.StatusCode} Content: {content}");
            }
        }
    }

    /// <summary>
    /// Runs on a body whose HTTP status was already a success, and a null Error means the call
    /// succeeded. Codes 1186, 1193 and 2012 map to specific exceptions carrying the server message.
    /// Any other code, say 1000, throws a KscClientException built from Error.ToString().
    /// </summary>
    private static void ValidateContent(IKscErrorDto response)
    {
        var error = response.Error;
        if (error == null)
        {
            return;
        }

        switch (error.Code)
        {
            case 1186:
                throw new KscNotFoundException(error.Message);
            case 1193:
                throw new KscPasswordPolicyException(error.Message);
            case 2012:
                throw new KscUserAlreadyExistsException(error.Message);
            default:
                throw new KscClientException(response.Error.ToString());
        }
    }
}
