/*
 * Holds the outcome of SendRequest: a status and the server's token, with every status other than
 * OK carrying a token of 0.
 */
namespace fullphat.libSnarlWin32
{
    public enum StatusCodes
    {
        OK,
        BadRequest,
        NotRunning,
        Failed
    }

    public class Win32Response
    {
        public StatusCodes StatusCode { get; }
        public int Token { get; }

        internal Win32Response(StatusCodes statusCode, int token)
        {
            StatusCode = statusCode;
            Token = token;
        }
    }
}
