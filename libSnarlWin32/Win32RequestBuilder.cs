/*
 * Builds the request for each action by passing the lower-case action name to the Win32Request
 * constructor, which accepts a bare action as a valid request with no content. It then adds each
 * named value straight to Content in argument order, so the text form lists entries in exactly
 * that order. Values are stored unescaped and are percent-encoded only when the request is turned
 * into text.
 */
namespace fullphat.libSnarlWin32
{
    /// <summary>
    /// Builds the request for each action, with one entry for each value given: an empty string
    /// or a reply port of 0 adds no entry.
    /// </summary>
    public static class Win32RequestBuilder
    {
        public static Win32Request NotifyRequest(string appId, string classId, string title, string text, string icon, string uid, string password, int replyPort, string priority)
        {
            return build("notify", ("app-id", appId), ("class-id", classId), ("title", title), ("text", text), ("icon", icon),
                         ("uid", uid), ("password", password), ("reply-port", port(replyPort)), ("priority", priority));
        }

        public static Win32Request ForwardRequest(string source, string title, string text, string icon, string uid, string password, int replyPort, string priority)
        {
            return build("forward", ("source", source), ("title", title), ("text", text), ("icon", icon),
                         ("uid", uid), ("password", password), ("reply-port", port(replyPort)), ("priority", priority));
        }

        public static Win32Request RegisterRequest(string appId, string title, string icon, string password)
        {
            return build("register", ("app-id", appId), ("title", title), ("icon", icon), ("password", password));
        }

        public static Win32Request SubscribeRequest(int replyPort, string uid)
        {
            return build("subscribe", ("reply-port", port(replyPort)), ("uid", uid));
        }

        /// <summary>
        /// A colon in the target is escaped in the text form, so "host:9887" goes out as
        /// "forward-to=host%3A9887".
        /// </summary>
        public static Win32Request SubscribeRequest(string forwardTo, string uid)
        {
            return build("subscribe", ("forward-to", forwardTo), ("uid", uid));
        }

        public static Win32Request UnsubscribeRequest(string uid)
        {
            return build("unsubscribe", ("uid", uid));
        }

        /// <summary>
        /// Maps 0 to the empty string so that build drops the entry; 9887 becomes "9887".
        /// </summary>
        private static string port(int replyPort)
        {
            return replyPort == 0 ? "" : replyPort.ToString();
        }

        private static Win32Request build(string action, params (string Key, string Value)[] entries)
        {
            Win32Request request = new Win32Request(action);
            // Keys within one builder call are all distinct, so Add never meets a repeated key
            // here.
            foreach ((string key, string value) in entries)
            {
                // Only the empty string is skipped, so "7" is kept as a uid entry while "" for the
                // same field adds nothing.
                if (value != "")
                {
                    request.Content.Add(key, value);
                }
            }
            return request;
        }
    }
}
