// Stand-in for the Parse SDK's ParseUser: the signed-in user of the in-memory Parse server.
namespace Parse
{
    public class ParseUser : ParseObject
    {
        internal ParseUser() : base("_User")
        {
        }

        public string Username {
            get { return ContainsKey("username") ? this["username"] as string : null; }
            internal set { this["username"] = value; }
        }

        /// <summary>The user of the last successful login, or null.</summary>
        public static ParseUser CurrentUser { get; internal set; }

        public static void LogOut()
        {
            CurrentUser = null;
        }
    }
}
