/*
 * Records that System.Text.Json fills from OpenAI-style JSON replies: chat completions with token
 * usage, the model list, and error envelopes. JsonPropertyName maps each property to its
 * snake_case field, and most properties are nullable, so a missing field yields null instead of an
 * error.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GALRINOR.Syrolio.Client;

internal sealed record OpenAiUsage {
    /// <summary>
    /// The token counts are non-nullable ints, so a usage object that lacks a field reads that
    /// count as 0.
    /// </summary>
    [JsonPropertyName("prompt_tokens")]
    public int PromptTokens { get; init; }

    [JsonPropertyName("completion_tokens")]
    public int CompletionTokens { get; init; }

    [JsonPropertyName("total_tokens")]
    public int TotalTokens { get; init; }
}

internal sealed record OpenAiChatResponse {
    [JsonPropertyName("model")]
    public string? Model { get; init; }

    [JsonPropertyName("choices")]
    public List<OpenAiChoice>? Choices { get; init; }

    [JsonPropertyName("usage")]
    public OpenAiUsage? Usage { get; init; }
}

// GET /v1/models entry. context_window is NOT part of OpenAI's spec and may be absent.
internal sealed record OpenAiModel {
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("context_window")]
    public int? ContextWindow { get; init; }
}

internal sealed record OpenAiModelList {
    [JsonPropertyName("data")]
    public List<OpenAiModel>? Data { get; init; }
}

internal sealed record OpenAiErrorBody {
    [JsonPropertyName("message")]
    public string? Message { get; init; }

    [JsonPropertyName("type")]
    public string? Type { get; init; }
}

internal sealed record OpenAiErrorEnvelope {
    [JsonPropertyName("error")]
    public OpenAiErrorBody? Error { get; init; }
}
