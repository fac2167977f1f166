/*
 * Checks an access token, answering Valid, Invalid or Unknown.
 */
using DalraRex;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    /// <summary>
    /// InvalidToken and OperationIsFailed are aliases with the same values as Invalid and Unknown.
    /// </summary>
    public enum TokenValidationResult { Valid, Invalid, Unknown, InvalidToken = Invalid, OperationIsFailed = Unknown }

    public interface IObbetroTokenValidator {
        Task<TokenValidationResult> IsObbetroTokenValid(AccessToken token);
    }
}
