// Lists the server's models, sends one prompt with thinking on, then a follow-up turn on the returned
// conversation that asks for a JSON schema reply. The server is SYROLIO_API_BASE_URL, the key SYROLIO_API_KEY.
using GALRINOR.Syrolio.Client;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: dotnet run --project 002_GALRINORSyrolioClient/example -- <model> <prompt>");
    return 1;
}

try
{
    using var client = new SyrolioAIClient(args[0], Environment.GetEnvironmentVariable("SYROLIO_API_KEY") ?? "");

    foreach (var model in client.GetModels())
    {
        Console.WriteLine($"model: {model.Id}, context window: {model.ContextWindow?.ToString() ?? "not given"}");
    }

    var reply = client.CompleteChat(
        [new SystemChatMessage("You are a helpful assistant."), new UserChatMessage(args[1])],
        enableThinking: true);
    Console.WriteLine($"content: {reply.Content}");
    Console.WriteLine($"reasoning: {reply.Reasoning}");
    Console.WriteLine($"finish reason: {reply.FinishReason}, model: {reply.Model}");
    Console.WriteLine($"usage: {reply.Usage.PromptTokens} prompt + {reply.Usage.CompletionTokens} completion = {reply.Usage.TotalTokens} tokens");

    var format = ChatResponseFormat.CreateJsonSchemaFormat(
        "echo",
        """{"type": "object", "properties": {"echo": {"type": "string"}}, "required": ["echo"]}""",
        strict: true);
    var followUp = client.CompleteChat([.. reply.Conversation, new UserChatMessage("Now as JSON, please.")], responseFormat: format);
    Console.WriteLine($"json reply: {followUp.Content}");
    return 0;
}
catch (Exception ex) when (ex is ArgumentException or SyrolioAIException)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}
