/*
 * Empty class with no data; it does not derive from BasicFamily.
 */
namespace Solredex.CC.Protocol
{
    public class LoginTokenRequest
    {
        public LoginTokenRequest()
        {
        }
    }
}
