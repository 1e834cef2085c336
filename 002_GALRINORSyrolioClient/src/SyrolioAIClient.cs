/*
 * Wraps a chat-completions style HTTP API: the constructor builds the two endpoint URLs and one
 * authenticated HttpClient, and both calls reuse them. A model listing goes through
 * GetModelsAsync, and a chat request goes through CompleteChatAsync, which converts caller
 * messages into wire records, posts them and maps the first reply choice into a ChatCompletion.
 * Both calls pass non-success responses to ThrowIfError before reading the body. The synchronous
 * wrappers block on the async versions.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GALRINOR.Syrolio.Client;

/// <summary>
/// Simple OpenAI-compatible API client for Syrolio: sends chat completion requests and can list models
/// on the endpoint.
/// </summary>
public sealed class SyrolioAIClient : IDisposable
{
    // Default hosted endpoint. Callers can override it via the constructor's baseUrl argument or the
    // SYROLIO_API_BASE_URL environment variable.
    private const string DefaultBaseUrl = "https://llm-gateway.example";
    /// <summary>
    /// Shared by requests, replies and error bodies: snake_case naming makes MaxTokens go out as
    /// max_tokens, null properties are left out so unset options never reach the server, and
    /// reading ignores property-name case.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true
    };

    private readonly HttpClient _http;
    private readonly string _modelName;
    private readonly string _chatCompletionsUrl;
    private readonly string _modelsUrl;

    /// <summary>
    /// The base URL comes from the argument, then the environment variable, then the default. A
    /// blank model name or key throws before any of this runs.
    /// </summary>
    public SyrolioAIClient(string modelName, string apiKey, string? baseUrl = null)
    {
        if (string.IsNullOrWhiteSpace(modelName))
            throw new ArgumentException("modelName is required.", nameof(modelName));
        if (string.IsNullOrWhiteSpace(apiKey))
            throw new ArgumentException("apiKey is required.", nameof(apiKey));

        _modelName = modelName;
        baseUrl ??= Environment.GetEnvironmentVariable("SYROLIO_API_BASE_URL") ?? DefaultBaseUrl;
        var trimmed = baseUrl.TrimEnd('/');
        if (trimmed.EndsWith("/v1", StringComparison.OrdinalIgnoreCase))
            trimmed = trimmed[..^3].TrimEnd('/');
        _chatCompletionsUrl = trimmed + "/v1/chat/completions";
        _modelsUrl = trimmed + "/v1/models";

        // One client per instance carries the bearer key on every request. Calls that exceed ten
        // minutes are cancelled by the timeout.
        _http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
    }

    /// <summary>Lists models.</summary>
    public IReadOnlyList<ModelInfo> GetModels() => GetModelsAsync().GetAwaiter().GetResult();

    /// <summary>
    /// A missing body or missing data array gives an empty list rather than null.
    /// </summary>
    public async Task<IReadOnlyList<ModelInfo>> GetModelsAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _http.GetAsync(_modelsUrl, cancellationToken).ConfigureAwait(false);
        await ThrowIfError(response, cancellationToken).ConfigureAwait(false);

        var body = await response.Content.ReadFromJsonAsync<OpenAiModelList>(_jsonOptions, cancellationToken)
            .ConfigureAwait(false);
        return body?.Data?.Select(m => new ModelInfo(m.Id, m.ContextWindow)).ToList()
               ?? [];
    }

    /// <summary>Sends a single OpenAI-compatible chat completion request.</summary>
    public ChatCompletion CompleteChat(
        IEnumerable<ChatMessage> messages,
        bool? enableThinking = null,
        string? reasoningEffort = null,
        int? maxTokens = null,
        double? temperature = null,
        ChatResponseFormat? responseFormat = null)
        => CompleteChatAsync(messages, enableThinking, reasoningEffort, maxTokens, temperature, responseFormat)
            .GetAwaiter()
            .GetResult();

    public async Task<ChatCompletion> CompleteChatAsync(
        IEnumerable<ChatMessage> messages,
        bool? enableThinking = null,
        string? reasoningEffort = null,
        int? maxTokens = null,
        double? temperature = null,
        ChatResponseFormat? responseFormat = null,
        CancellationToken cancellationToken = default)
    {
        // The input is enumerated once into a list because it is used twice, for the request and
        // for the returned conversation.
        var messageList = messages?.ToList() ?? throw new ArgumentNullException(nameof(messages));
        if (messageList.Count == 0)
            throw new ArgumentException("At least one message is required.", nameof(messages));

        // Unset options stay null and are omitted. A blank reasoning effort counts as unset.
        // Thinking is sent nested under chat_template_kwargs only when given. A format of type
        // "text" is sent the same way as no format.
        var request = new OpenAiChatRequest
        {
            Model = _modelName,
            Messages = messageList.Select(m => new OpenAiMessage(m.Role, m.Content)).ToList(),
            Stream = false,
            MaxTokens = maxTokens,
            Temperature = temperature,
            ReasoningEffort = string.IsNullOrWhiteSpace(reasoningEffort) ? null : reasoningEffort,
            ChatTemplateKwargs = enableThinking is { } t ? new ChatTemplateKwargs { EnableThinking = t } : null,
            ResponseFormat = responseFormat is not null && responseFormat.Type != "text" ? responseFormat.ToWire() : null
        };

        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, _chatCompletionsUrl)
        {
            Content = JsonContent.Create(request, options: _jsonOptions)
        };

        using var response = await _http.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false);
        await ThrowIfError(response, cancellationToken).ConfigureAwait(false);

        // A JSON null body throws instead of returning an empty completion.
        var body = await response.Content.ReadFromJsonAsync<OpenAiChatResponse>(_jsonOptions, cancellationToken)
                       .ConfigureAwait(false)
                   ?? throw new SyrolioAIException("Syrolio returned an empty response body.");

        // Only the first choice is read. With no choices, the content is empty and the reasoning
        // and finish reason are null.
        var responseChoice = body.Choices is { Count: > 0 } ? body.Choices[0] : null;
        var content = responseChoice?.Message?.Content ?? string.Empty;

        // The result holds the caller's messages followed by the assistant reply.
        var conversation = new List<ChatMessage>(messageList) { new AssistantChatMessage(content) };

        // A reply without usage reports all three counts as zero.
        ChatUsage usage = body.Usage is { } u
            ? new ChatUsage(u.PromptTokens, u.CompletionTokens, u.TotalTokens)
            : new ChatUsage(0, 0, 0);

        // The model name from the reply is preferred, and the configured name is used when the
        // reply has none.
        return new ChatCompletion(
            content,
            responseChoice?.Message?.Reasoning,
            responseChoice?.FinishReason,
            body.Model ?? _modelName,
            usage,
            conversation);
    }

    /// <summary>
    /// The message is error.message from a JSON error envelope. If the body is not such JSON, or
    /// lacks that field, the raw body is used, prefixed with the numeric status: for example, 401
    /// with {"error":{"message":"bad key"}} ends in "401: bad key".
    /// </summary>
    private static async Task ThrowIfError(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
            return;

        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        string message;
        try
        {
            var err = JsonSerializer.Deserialize<OpenAiErrorEnvelope>(body, _jsonOptions);
            message = err?.Error?.Message ?? body;
        }
        catch (JsonException)
        {
            message = body;
        }

        throw new SyrolioAIException($"Syrolio returned {(int)response.StatusCode}: {message}");
    }

    /// <summary>
    /// Releases the shared HttpClient, after which both calls on this instance fail.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
