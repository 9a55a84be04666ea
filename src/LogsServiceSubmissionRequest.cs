namespace FSG.Log.Requests
{
    /// <summary>
    /// A log submission posted to serviceURL; the captured log goes with it.
    /// </summary>
    public class LogsServiceSubmissionRequest
    {
        public string projectCode;
        public string serviceURL;
        public string playerId;
        public string playerDisplayName;
        public string body;
        public string subject;
    }
}
