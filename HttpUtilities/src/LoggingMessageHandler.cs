/*
 * Sits in a handler pipeline and, when trace logging is enabled, logs the outgoing request and
 * then the received response under one new GUID so the two entries can be matched. URL, headers
 * and bodies pass through ISensitiveDataRemover first; bodies over 100 MB are reported by size
 * only, and JSON bodies are re-indented.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using Common;
using Daldario.VIIS.Logging;

namespace HttpUtilities;

public class LoggingMessageHandler : System.Net.Http.DelegatingHandler
{
    private readonly IComponentLogger _logger;
    private readonly ISensitiveDataRemover _sensitiveDataRemover;

    public LoggingMessageHandler(IComponentLogger parentLogger, 
        HttpMessageHandler innerHandler) 
        : this(parentLogger, new SensitiveDataRemover(), innerHandler)
    {
    }

    public LoggingMessageHandler(IComponentLogger parentLogger, 
        ISensitiveDataRemover sensitiveDataRemover, 
        HttpMessageHandler innerHandler)
        :base(innerHandler)
    {
        // The child logger is created for the runtime type, so subclasses log under their own
        // type.
        _logger = parentLogger.CreateChildLogger(GetType());
        _sensitiveDataRemover = sensitiveDataRemover;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        Guid requestGuid = Guid.NewGuid();

        // The request is logged before base.SendAsync, so if the inner handler throws, only the
        // request entry exists and no response is logged.
        await LogRequestAsync(request, requestGuid).ConfigureAwait(false);

        var response = await base.SendAsync(request, cancellationToken);

        await LogResponseAsync(response, requestGuid);

        return response;
    }

    private async Task LogRequestAsync(System.Net.Http.HttpRequestMessage request, Guid requestGuid)
    {
        // With trace logging off, nothing is built and the content is never read.
        if (!_logger.TraceEnabled)
        {
            return;
        }

        var requestInfo = new StringBuilder();
        requestInfo.AppendLine(
            $"#{requestGuid} HTTP '{request.Method}' request to '{_sensitiveDataRemover.FilterUrl(request.RequestUri)}'");
        requestInfo.Append($"Headers: {Environment.NewLine}{_sensitiveDataRemover.FilterHttpHeaders(request.Headers.ToString())}");

        var contentLength = request.Content?.Headers?.ContentLength;

        // A null ContentLength, meaning the length is unknown, compares as false here, so such a
        // request is logged as "NoContent".
        if (contentLength > 0)
        {
            //100Mb
            if (contentLength > 104857600)
            {
                // The limit 104857600 equals 100 × 1024 × 1024 bytes; bodies above it are not read
                // at all.
                requestInfo.Append($"The content is present but its length is too big for display. ContentLength = '{contentLength}'");
            }
            else
            {
                var content = await request.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body that is not JSON comes back unchanged from TryIndentJsonString, which
                // logs a warning for it.
                content = TryIndentJsonString(content);
                requestInfo.AppendLine();
                requestInfo.Append($"Content: {Environment.NewLine}{_sensitiveDataRemover.FilterHttpBody(content)}");
            }
        }
        else
        {
            requestInfo.Append("NoContent");
        }   

        _logger.Trace(requestInfo.ToString());
    }

    private async Task LogResponseAsync(HttpResponseMessage response,
        Guid requestGuid)
    {
        if (!_logger.TraceEnabled)
        {
            return;
        }

        var responseInfo = new StringBuilder();
        responseInfo.AppendLine($"#{requestGuid} Got a response with HTTP {response.StatusCode}");
        responseInfo.Append($"Headers: {Environment.NewLine}{_sensitiveDataRemover.FilterHttpHeaders(response.Headers.ToString())}");
        if (response.Content != null)
        {
            // 100 MB
            const long oneHundredMb = 104857600;
            // A missing ContentLength lets the body be read, and then the string length in
            // characters is checked against the same limit.
            if (response.Content.Headers.ContentLength > oneHundredMb)
            {
                responseInfo.Append($"The content is present but its length is too big for display. ContentLength = '{response.Content.Headers.ContentLength}'");
            }
            else
            {
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // An empty or whitespace-only body is logged as "NoContent" instead of an empty
                // Content section.
                if(string.IsNullOrWhiteSpace(responseContent))
                {
                    responseInfo.Append("NoContent");
                }
                else if(responseContent.Length> oneHundredMb)
                {
                    responseInfo.Append($"The content is present but its length is too big for display. ContentLength = '{responseContent.Length}'");
                }
                else
                {
                    responseContent = TryIndentJsonString(responseContent);
                    responseInfo.AppendLine();
                    responseInfo.Append($"Content: {Environment.NewLine}{_sensitiveDataRemover.FilterHttpBody(responseContent)}");
                }
            }
        }
        else
        {
            responseInfo.Append("NoContent");
        }

        _logger.Trace(responseInfo.ToString());
    }

    private string TryIndentJsonString(string input)
    {
        try
        {
            // Parses the text and writes it back indented into a memory stream, then flushes the
            // writer before rewinding so that all bytes are there when the reader reads the stream
            // back as a string.
            using (var jsonDocument = JsonDocument.Parse(input))
            using (var memoryStream = new MemoryStream())
            using (var textStream = new StreamReader(memoryStream))
            using (var jsonWriter = new Utf8JsonWriter(memoryStream, new JsonWriterOptions { Indented = true }))
            {
                jsonDocument.WriteTo(jsonWriter);
                jsonWriter.Flush();
                memoryStream.Position = 0;
                return textStream.ReadToEnd();
            }
        }
        catch (Exception e)
        {
            // Any parse failure, including plain text or an empty body, logs a warning and returns
            // the input unchanged.
            _logger.Warn(e, "Error occurred during deserialization");
            return input;
        }
    }
}
