using System.Collections.Generic;

namespace GALRINOR.Syrolio.Client;

/// <summary>A model the endpoint lists; ContextWindow is null when the server does not send it.</summary>
public sealed record ModelInfo(string Id, int? ContextWindow);

/// <summary>Token counts of one completion; all zero when the server sent no usage.</summary>
public sealed record ChatUsage(int PromptTokens, int CompletionTokens, int TotalTokens);

/// <summary>
/// One chat reply. Conversation holds the messages sent plus the reply, ready for the next turn.
/// </summary>
public sealed record ChatCompletion(
    string Content,
    string? Reasoning,
    string? FinishReason,
    string Model,
    ChatUsage Usage,
    IReadOnlyList<ChatMessage> Conversation);
