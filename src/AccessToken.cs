/*
 * Two plain data holders whose string properties each read and write a private field directly,
 * with no checks or conversion. AccessToken pairs an account with its access token, refresh token
 * and expiry. AccessTokenResult holds the same three token values without the account.
 */
namespace AutoBack
{
    public class AccessToken
    {
        private string _account;

        public string account
        {
            get { return _account; }
            set { _account = value; }
        }
        private string _accessToken;

        public string accessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }
        private string _refreshToken;

        public string refreshToken
        {
            get { return _refreshToken; }
            set { _refreshToken = value; }
        }
        private string _expiresDate;

        /// <summary>
        /// The expiry is kept as a string, so nothing here parses or compares it as a time.
        /// </summary>
        public string expiresDate
        {
            get { return _expiresDate; }
            set { _expiresDate = value; }
        }
    }

    /// <summary>
    /// Same token fields as AccessToken but no account.
    /// </summary>
    public class AccessTokenResult
    {
        private string _expiresDate;

        public string expiresDate
        {
            get { return _expiresDate; }
            set { _expiresDate = value; }
        }
        private string _refreshToken;

        public string refreshToken
        {
            get { return _refreshToken; }
            set { _refreshToken = value; }
        }
        private string _accessToken;

        public string accessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }
    }
}
