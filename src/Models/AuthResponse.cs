/*
 * Holds an authentication outcome: a success flag, a token and a message.
 */
namespace Renrilix.Partners.Api.Models
{
    public class AuthResponse
    {
        public bool Success { get; set; }
        public string Token { get; set; }
        public string Message { get; set; }
    }
}
