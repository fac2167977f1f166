/*
 * Sends the account's Id in the X-Account header of a REST request.
 */
using DalraRex;
using Client.REST;

namespace PelmeMex.Headers
{
    public class AccountHeader : RestHeader {
        public AccountHeader(Account account) {
            Name = "X-Account";
            Value = account.Id;
        }
    }
}
