namespace GALRINOR.Syrolio.Client;

/// <summary>Thrown when the Syrolio API returns a non-success response or an unexpected payload.</summary>
public sealed class SyrolioAIException : Exception
{
    /// <summary>
    /// Message carries the HTTP status code and the server's error text.
    /// </summary>
    public SyrolioAIException(string message)
        : base(message)
    {
    }
}
