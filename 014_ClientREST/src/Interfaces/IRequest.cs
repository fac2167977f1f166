namespace Client.REST.Interfaces
{
    /// <summary>
    /// Marks a type as a request body.
    /// </summary>
    public interface IRequest
    {
    }
}
