/*
 * Init-only records hold one parsed response choice, which is a message with content and reasoning
 * text plus a finish reason; any field may be null.
 */
using System.Net.Http.Json;
using System.Text.Json;
using GALRINOR.Syrolio.Shared;

namespace GALRINOR.Syrolio.Client;

// --- Response DTOs for parsing HTTP responses (not shared) ---

internal sealed record OpenAiRespMessage
{
    public string? Content { get; init; }
    public string? Reasoning { get; init; }
}

internal sealed record OpenAiChoice
{
    /// <summary>
    /// Stays null when the payload has no message, so check it before reading Content.
    /// </summary>
    public OpenAiRespMessage? Message { get; init; }
    public string? FinishReason { get; init; }
}
