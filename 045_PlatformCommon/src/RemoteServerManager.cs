namespace PlatformCommon.Remote
{
    public delegate void RemoteServerMessageEventHandler(string message);

    /// <summary>
    /// Prompts for the operator (e.g. "Insert Shipping Blocks"): shown until dismissed, on the platform's
    /// panel and to remote clients.
    /// </summary>
    public static class RemoteServerManager
    {
        public static string Message { get; private set; } = "";

        public static event RemoteServerMessageEventHandler MessageChanged;

        public static void ShowMessage(string message)
        {
            Message = message ?? "";
            MessageChanged?.Invoke(Message);
        }

        public static void DismissMessage()
        {
            ShowMessage("");
        }
    }
}
