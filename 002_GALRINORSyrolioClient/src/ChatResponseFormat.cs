/*
 * Models the response format a chat request asks for: plain text, any JSON object, or JSON
 * matching a supplied schema. The constructor is private, so instances come only from the three
 * factories. CreateJsonSchemaFormat checks and parses the schema text up front, which lets ToWire
 * attach a json_schema block whenever a parsed schema exists.
 */
using System;
using System.Text.Json;

namespace GALRINOR.Syrolio.Client;

// Kept as a separate type (not a string) for parity with the official SDK's
// ChatResponseFormat.
public sealed class ChatResponseFormat
{
    private ChatResponseFormat(string type, string? schemaName = null, JsonElement? schema = null, bool? strict = null)
    {
        Type = type;
        SchemaName = schemaName;
        Schema = schema;
        Strict = strict;
    }

    internal string Type { get; }

    // These three are null for the non-schema factories.
    internal string? SchemaName { get; }
    internal JsonElement? Schema { get; }
    internal bool? Strict { get; }

    public static ChatResponseFormat CreateTextFormat()
        => new("text");

    public static ChatResponseFormat CreateJsonObjectFormat()
        => new("json_object");

    public static ChatResponseFormat CreateJsonSchemaFormat(string name, string jsonSchema, bool? strict = null)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("A schema name is required.", nameof(name));
        if (string.IsNullOrWhiteSpace(jsonSchema))
            throw new ArgumentException("A JSON schema is required.", nameof(jsonSchema));

        JsonElement schemaElement;
        try
        {
            using var doc = JsonDocument.Parse(jsonSchema);
            // Clone is required because elements of a JsonDocument stop being valid once the
            // document is disposed at the end of this using block.
            schemaElement = doc.RootElement.Clone();
        }
        catch (JsonException ex)
        {
            // Parse errors are rethrown as ArgumentException, keeping the original as the inner
            // exception, so callers get one exception type for every bad argument.
            throw new ArgumentException("jsonSchema is not valid JSON: " + ex.Message, nameof(jsonSchema), ex);
        }

        return new ChatResponseFormat("json_schema", name, schemaElement, strict);
    }

    internal OpenAiResponseFormat ToWire()
    {
        // JsonSchema stays null for the text and json_object formats, since only the schema
        // factory sets Schema.
        return new OpenAiResponseFormat
        {
            Type = Type,
            JsonSchema = Schema is { } schema
                ? new OpenAiJsonSchema { Name = SchemaName, Schema = schema, Strict = Strict }
                : null,
        };
    }
}
