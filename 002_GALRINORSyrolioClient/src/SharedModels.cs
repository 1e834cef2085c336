using System.Collections.Generic;
using System.Text.Json;

namespace GALRINOR.Syrolio.Shared;

// --- Request DTOs sent to the OpenAI-compatible server (shared) ---
// The client's snake_case naming policy gives the wire names, so no attributes are needed.

internal sealed record OpenAiChatRequest {
    public string Model { get; init; } = string.Empty;
    public List<OpenAiMessage> Messages { get; init; } = [];
    public bool Stream { get; init; }
    public int? MaxTokens { get; init; }
    public double? Temperature { get; init; }
    public string? ReasoningEffort { get; init; }
    public ChatTemplateKwargs? ChatTemplateKwargs { get; init; }
    public OpenAiResponseFormat? ResponseFormat { get; init; }
}

internal sealed record OpenAiMessage(string Role, string Content);

internal sealed record ChatTemplateKwargs {
    public bool EnableThinking { get; init; }
}

internal sealed record OpenAiResponseFormat {
    public string Type { get; init; } = string.Empty;
    public OpenAiJsonSchema? JsonSchema { get; init; }
}

internal sealed record OpenAiJsonSchema {
    public string? Name { get; init; }
    public JsonElement Schema { get; init; }
    public bool? Strict { get; init; }
}
