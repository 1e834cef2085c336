/*
 * Runs SyrolioAIClient against a LocalServer on loopback, checking the JSON it sends and how it
 * turns replies, missing fields and error statuses into results or exceptions. The server keeps
 * only the last request, so assertions on it follow the call that made it.
 */
using System.Text.Json.Nodes;

namespace GALRINOR.Syrolio.Client.Tests;

public class SyrolioAIClientTests
{
    /// <summary>
    /// A full reply: content Hi, reasoning Greeting, finish reason stop, model small-1 and usage 7
    /// + 2 = 9.
    /// </summary>
    private const string Reply = """
        {"model": "small-1", "choices": [{"message": {"content": "Hi", "reasoning": "Greeting"}, "finish_reason": "stop"}],
         "usage": {"prompt_tokens": 7, "completion_tokens": 2, "total_tokens": 9}}
        """;

    [Fact]
    public void GetModels_ReadsEachIdAndTheContextWindowWhereGiven()
    {
        // The second model has no context_window, so its ModelInfo is expected to carry null.
        using var server = new LocalServer(200, """{"data": [{"id": "small-1", "context_window": 8192}, {"id": "mini-1"}]}""");
        using var client = new SyrolioAIClient("small-1", "key-1", server.BaseUrl);

        var models = client.GetModels();

        Assert.Equal(new[] { new ModelInfo("small-1", 8192), new ModelInfo("mini-1", null) }, models);
        // The key goes out as a Bearer Authorization header on a GET to /v1/models.
        Assert.Equal("GET /v1/models Bearer key-1", $"{server.Method} {server.Path} {server.Authorization}");
    }

    [Fact]
    public void CompleteChat_SendsMessagesWithOptionsAndReturnsTheReplyWithTheConversation()
    {
        using var server = new LocalServer(200, Reply);
        using var client = new SyrolioAIClient("small-1", "key-1", server.BaseUrl);
        ChatMessage[] messages = [new SystemChatMessage("Be brief."), new UserChatMessage("Hello"), new AssistantChatMessage("Hi"), new UserChatMessage("Again")];

        var reply = client.CompleteChat(messages, enableThinking: true, reasoningEffort: "low", maxTokens: 50, temperature: 0.5);

        // Option names are expected in snake_case, and the assistant turn is sent like the others.
        AssertJson("""
            {"model": "small-1", "stream": false, "max_tokens": 50, "temperature": 0.5, "reasoning_effort": "low",
             "chat_template_kwargs": {"enable_thinking": true},
             "messages": [{"role": "system", "content": "Be brief."}, {"role": "user", "content": "Hello"},
                          {"role": "assistant", "content": "Hi"}, {"role": "user", "content": "Again"}]}
            """, server.RequestBody);
        Assert.Equal("POST /v1/chat/completions", $"{server.Method} {server.Path}");
        Assert.Equal(("Hi", "Greeting", "stop", "small-1", new ChatUsage(7, 2, 9)), (reply.Content, reply.Reasoning, reply.FinishReason, reply.Model, reply.Usage));
        // The conversation is the four messages sent followed by the reply as an
        // AssistantChatMessage at index 4.
        Assert.Equal(messages, reply.Conversation.Take(4));
        Assert.Equal("Hi", Assert.IsType<AssistantChatMessage>(reply.Conversation[4]).Content);
    }

    [Fact]
    public void CompleteChat_LeavesUnsetOptionsOut()
    {
        using var server = new LocalServer(200, Reply);
        using var client = new SyrolioAIClient("small-1", "key-1", server.BaseUrl);

        // A whitespace-only reasoning effort and the unset options are expected to be left out
        // entirely, while stream false is still sent.
        client.CompleteChat([new UserChatMessage("Hello")], reasoningEffort: " ");

        AssertJson("""{"model": "small-1", "stream": false, "messages": [{"role": "user", "content": "Hello"}]}""", server.RequestBody);
    }

    [Fact]
    public void CompleteChat_WithEmptyChoicesAndNoUsageGivesEmptyContentAndZeroUsage()
    {
        using var server = new LocalServer(200, """{"choices": []}""");
        using var client = new SyrolioAIClient("small-1", "key-1", server.BaseUrl);

        var reply = client.CompleteChat([new UserChatMessage("Hello")]);

        // With no model in the reply, the client's own model small-1 is reported; missing choices
        // give empty content and null reasoning and finish reason, and missing usage gives zeros.
        Assert.Equal(("", null, null, "small-1", new ChatUsage(0, 0, 0)), (reply.Content, reply.Reasoning, reply.FinishReason, reply.Model, reply.Usage));
        Assert.Equal("", reply.Conversation[^1].Content);
    }

    [Fact]
    public void ResponseFormat_SendsJsonObjectAndJsonSchemaButNotText()
    {
        using var server = new LocalServer(200, Reply);
        using var client = new SyrolioAIClient("small-1", "key-1", server.BaseUrl);
        // Reuses one server and client: each call's response_format is read right after it from
        // the last body, and null means the field was absent.
        string? SentFormat(ChatResponseFormat format)
        {
            client.CompleteChat([new UserChatMessage("Hello")], responseFormat: format);
            return JsonNode.Parse(server.RequestBody!)!["response_format"]?.ToJsonString();
        }

        Assert.Null(SentFormat(ChatResponseFormat.CreateTextFormat()));
        AssertJson("""{"type": "json_object"}""", SentFormat(ChatResponseFormat.CreateJsonObjectFormat()));
        // The schema text is sent as a nested JSON object, not as a string.
        AssertJson("""{"type": "json_schema", "json_schema": {"name": "answer", "schema": {"type": "object"}, "strict": true}}""",
            SentFormat(ChatResponseFormat.CreateJsonSchemaFormat("answer", """{"type": "object"}""", strict: true)));
    }

    [Fact]
    public void ResponseFormat_RejectsABlankNameAndASchemaThatIsNotJson()
    {
        Assert.Equal("name", Assert.Throws<ArgumentException>(() => ChatResponseFormat.CreateJsonSchemaFormat(" ", "{}")).ParamName);
        // Malformed schema text is rejected when the format is built, before any request, wrapping
        // the JsonException.
        var notJson = Assert.Throws<ArgumentException>(() => ChatResponseFormat.CreateJsonSchemaFormat("answer", "{type: object"));
        Assert.Equal("jsonSchema", notJson.ParamName);
        Assert.IsAssignableFrom<System.Text.Json.JsonException>(notJson.InnerException);
    }

    [Theory]
    [InlineData(404, """{"error": {"message": "No such model", "type": "invalid_request_error"}}""", "Syrolio returned 404: No such model")]
    [InlineData(502, "Bad gateway", "Syrolio returned 502: Bad gateway")]
    public void ServerError_ThrowsWithTheStatusAndTheEnvelopeMessageOrTheRawBody(int status, string body, string message)
    {
        using var server = new LocalServer(status, body);
        using var client = new SyrolioAIClient("small-1", "key-1", server.BaseUrl);

        // The 404 message comes from the error envelope's message; the 502 body is not JSON, so
        // the raw text is used.
        Assert.Equal(message, Assert.Throws<SyrolioAIException>(() => client.CompleteChat([new UserChatMessage("Hello")])).Message);
    }

    [Fact]
    public void Endpoint_FromTheEnvironmentWithTrailingV1AndSlashIsTrimmed()
    {
        using var server = new LocalServer(200, """{"data": []}""");
        // With no base URL passed, the client reads this variable; the trailing /v1/ must be
        // trimmed for the path to stay /v1/models.
        Environment.SetEnvironmentVariable("SYROLIO_API_BASE_URL", server.BaseUrl + "/v1/");
        try
        {
            using var client = new SyrolioAIClient("small-1", "key-1");
            client.GetModels();
        }
        finally
        {
            // Cleared in finally so the process-wide variable does not reach other tests.
            Environment.SetEnvironmentVariable("SYROLIO_API_BASE_URL", null);
        }

        Assert.Equal("/v1/models", server.Path);
    }

    /// <summary>
    /// Parses both texts and compares the trees, so whitespace does not matter; the actual text is
    /// shown on failure.
    /// </summary>
    private static void AssertJson(string expected, string? actual)
        => Assert.True(JsonNode.DeepEquals(JsonNode.Parse(expected), JsonNode.Parse(actual!)), actual);
}
