namespace Client.REST
{
    /// <summary>
    /// One request header, as RestFor sends it.
    /// </summary>
    public class RestHeader
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The result type of calls that answer without a body.
    /// </summary>
    public class Nothing
    {
    }
}
