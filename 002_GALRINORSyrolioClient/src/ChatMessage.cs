namespace GALRINOR.Syrolio.Client;

// The "messages" array is always OAI-shaped for an OpenAI-API client, regardless of what
// the target model is.
public abstract class ChatMessage
{
    /// <summary>
    /// Only the three sealed subclasses here can exist, because the internal abstract Role cannot
    /// be overridden outside this assembly.
    /// </summary>
    protected ChatMessage(string content)
    {
        // Content is stored as given; empty text is not rejected.
        Content = content;
    }

    // OpenAI role string for this message type — the one place it's defined.
    internal abstract string Role { get; }

    public string Content { get; }
}

public sealed class SystemChatMessage : ChatMessage
{
    public SystemChatMessage(string content) : base(content)
    {
    }

    internal override string Role => "system";
}

public sealed class UserChatMessage : ChatMessage
{
    public UserChatMessage(string content) : base(content)
    {
    }

    internal override string Role => "user";
}

public sealed class AssistantChatMessage : ChatMessage
{
    public AssistantChatMessage(string content) : base(content)
    {
    }

    internal override string Role => "assistant";
}
