/*
 * User name, password and ID start as empty strings, and the first-time flag starts true.
 */
namespace LanleRo
{
    public class Userinfo
    {
        public string Username = string.Empty;
        public string Password = string.Empty;
        public string UserID = string.Empty;
        public bool isFirstTime = true;
    }
}
