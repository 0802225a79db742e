// Stand-in for the Parse SDK's ParseFacebookUtils: logs in to the in-memory Parse server with a Facebook id and token.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseFacebookUtils
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, ParseUser> usersByFacebookId = new Dictionary<string, ParseUser>();
        static int userCount;

        /// <summary>
        /// A finished task: the Parse user linked to the Facebook id (made on first login), which
        /// becomes ParseUser.CurrentUser; faulted with a ParseException when the id or token is
        /// empty or the expiration is already past.
        /// </summary>
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
        {
            if (string.IsNullOrEmpty(userId)) {
                return Fail(ParseException.ErrorCode.InvalidArguments, "Facebook login needs a Facebook user id");
            }
            if (string.IsNullOrEmpty(accessToken)) {
                return Fail(ParseException.ErrorCode.InvalidArguments, "Facebook login needs an access token");
            }
            if (expiration <= DateTime.Now) {
                return Fail(ParseException.ErrorCode.SessionExpired, "The Facebook session expired at " + expiration.ToString("o"));
            }

            ParseUser user;
            lock (gate) {
                if (!usersByFacebookId.TryGetValue(userId, out user)) {
                    userCount++;
                    user = new ParseUser();
                    user.ObjectId = "u" + userCount.ToString("D9");
                    user.Username = "facebook-" + userId;
                    usersByFacebookId[userId] = user;
                }
                user["authData"] = new Dictionary<string, object> {
                    { "facebook", new Dictionary<string, object> {
                        { "id", userId },
                        { "access_token", accessToken },
                        { "expiration_date", expiration.ToUniversalTime().ToString("o") }
                    } }
                };
                ParseUser.CurrentUser = user;
            }
            Console.Error.WriteLine("[Parse stand-in] logged in Facebook user " + userId + " as " + user.ObjectId);
            return Task.FromResult(user);
        }

        static Task<ParseUser> Fail(ParseException.ErrorCode code, string message)
        {
            Console.Error.WriteLine("[Parse stand-in] login failed: " + message);
            return Task.FromException<ParseUser>(new ParseException(code, message));
        }
    }
}
