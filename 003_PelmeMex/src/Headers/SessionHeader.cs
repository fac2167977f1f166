/*
 * Carries a session reference's Id as the X-Session-Id header on REST requests.
 */
using DalraRex;
using Client.REST;

namespace PelmeMex.Headers
{
    public class SessionHeader : RestHeader {
        public SessionHeader(SessionRef session)
        {
            Name = "X-Session-Id";
            Value = session.Id;
        }
    }
}
