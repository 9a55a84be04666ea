namespace FSG.Log.Responses
{
    /// <summary>
    /// The log service's answer: whether it took the logs, the HTTP status and its message.
    /// </summary>
    public class LogsServiceSubmissionResponse
    {
        public bool success;
        public int statusCode;
        public string message;
    }
}
