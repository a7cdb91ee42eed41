/*
 * Holds the username that LoginSocial reads for a session id.
 */
namespace Database.Models
{
    public class DbAccount
    {
        public string username;
    }
}
