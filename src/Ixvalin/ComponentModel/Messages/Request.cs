/*
 * Sends form POST requests through Unity's WWW and exposes them as yield instructions, so a
 * coroutine can yield a request and read the reply once it finishes. Each nested request class
 * builds a pipe-separated payload in its constructor and supplies a URL from a [Configurable]
 * field. The base class appends the server token, Base64-encodes the result and posts it as a
 * single data field. The WWW is created lazily on the first keepWaiting read, so RawResponse,
 * Error, Success and the typed Response properties may only be read after the request has been
 * yielded. Account requests check their inputs against configured regular expressions first and
 * record the outcome in State.
 */
namespace Ixvalin.ComponentModel.Messages
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    using UnityEngine;

    using Configuration;

    [Obsolete("Request has been deprecated. Use WebApi instead")]
    public abstract class Request : CustomYieldInstruction, IDisposable
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Appended to every payload by Compose.
        /// </summary>
        [Configurable("server.token")]
        private string _token;
        private WWW _www;

        #endregion

        #region Constructors

        protected Request()
        {
            // Runs in the base constructor, which completes before any derived constructor body.
            // Anything it assigns is therefore in place for the validation in ResetPassword,
            // SignIn and SignUp.
            ConfigurationManager.Config(this, true);
        }

        #endregion

        #region Properties

        public abstract string Url { get; }

        /// <summary>
        /// Raw payload before Compose adds the token; it is read again on every Compose call.
        /// </summary>
        public abstract string PosData { get; }

        public override bool keepWaiting
        {
            get
            {
                // The first poll starts the request and later polls only check isDone. Url and
                // PosData are read at this point, not in the constructor.
                if (_www == null) _www = new WWW(Url, Compose(PosData));
                return !_www.isDone;
            }
        }

        /// <summary>
        /// _www is null until keepWaiting has been read at least once, so this throws before that.
        /// </summary>
        public string RawResponse
        {
            get { return _www.text; }
        }

        public string RawPostData
        {
            // Decodes the same body that is posted, so it shows "data=" followed by Base64 text,
            // not the plain payload.
            get { return Encoding.UTF8.GetString(Compose(PosData)); }
        }

        public string Error
        {
            get { return _www.error; }
        }

        public bool Success
        {
            // Any non-empty error string counts as failure.
            get { return string.IsNullOrEmpty(Error); }
        }

        #endregion

        #region Methods

        private byte[] Compose(string input)
        {
            // Example: PosData "5" with token "abc" gives "5|abc", which becomes Base64 "NXxhYmM="
            // and the body bytes of "data=NXxhYmM=". A null input formats as empty, giving "|abc".
            return Encoding.UTF8.GetBytes(string.Format("data={0}", Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}|{1}", input, _token)))));
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hex characters. BitConverter yields "AB-01-..."
        /// and the dashes are stripped, so bytes AB 01 become "ab01".
        /// </summary>
        protected static string Encrypt(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty).ToLower();
        }

        protected static string ToBase64(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
        }

        protected static string FromBase64(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }

        /// <summary>
        /// Does nothing if keepWaiting was never read, since no WWW exists yet.
        /// </summary>
        public void Dispose()
        {
            if (_www != null) _www.Dispose();
        }

        #endregion

        #region Sub-Classes

        public sealed class AddBookmark : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.bookmarks.add")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public AddBookmark(int userID, int imgID, float size)
            {
                // Invariant culture keeps the decimal point fixed, so (7, 3, 1.5f) gives "7|3|1.5"
                // on any locale.
                _posData = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}|{2}", userID, imgID, size);
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public Response.AddBookmark Response
            {
                // Parses RawResponse on every read and returns a new object each time.
                get { return new Response.AddBookmark(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class GetBookmarks : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.bookmarks.get")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public GetBookmarks(int userID)
            {
                _posData = string.Format("{0}", userID);
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public Response.GetBookmarks Response
            {
                get { return new Response.GetBookmarks(RawResponse); }
            }

            #endregion
        }

        /// <summary>
        /// Obsolete at error level, so any code that refers to this class fails to compile.
        /// PostComment, SignIn and SignUp carry the same marker.
        /// </summary>
        [Obsolete("Request has been deprecated. Use WebApi instead", true)]
        public sealed class GetComments : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.comments.get")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public GetComments(string tid)
            {
                // The id is sent as the whole payload.
                _posData = string.Format("{0}", tid);
            }

            #endregion

            #region Properties

            public Response.GetComments Response
            {
                get { return new Response.GetComments(RawResponse); }
            }

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class GetMatches : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.getmatches")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public GetMatches(int userID, string vuforiaID)
            {
                // The first field is 1 when a user id is sent. The other constructor sends 0 with
                // the user slot zeroed, so ("abc") gives "0|0|abc".
                _posData = string.Format("1|{0}|{1}", userID, vuforiaID);
            }

            public GetMatches(string vuforiaID)
            {
                _posData = string.Format("0|0|{0}", vuforiaID);
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public Response.GetMatches Response
            {
                get { return new Response.GetMatches(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class GetRecoImage : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.getimg")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public GetRecoImage(int userID, int imgID, bool preview)
            {
                // The last field is inverted: preview true is sent as 0 and false as 1, so (4, 9,
                // true) gives "1|4|9|0".
                _posData = string.Format("1|{0}|{1}|{2}", userID, imgID, preview ? 0 : 1);
            }

            public GetRecoImage(int imgID, bool preview)
            {
                _posData = string.Format("0|0|{0}|{1}", imgID, preview ? 0 : 1);
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public Response.GetRecoImage Response
            {
                get { return new Response.GetRecoImage(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead", true)]
        public sealed class PostComment : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.comments.post")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public PostComment(string pid, string comment)
            {
                // The comment text is placed between the pipe separators exactly as given.
                _posData = string.Format("{0}|{1}", pid, comment);
            }

            #endregion

            #region Properties

            public Response.PostComment Response
            {
                get { return new Response.PostComment(RawResponse); }
            }

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class RemoveBookmark : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.bookmarks.remove")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public RemoveBookmark(int userID, int imgID)
            {
                // Unlike AddBookmark, no size field is sent, so (7, 3) gives "7|3".
                _posData = string.Format("{0}|{1}", userID, imgID);
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public Response.RemoveBookmark Response
            {
                get { return new Response.RemoveBookmark(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class ResetPassword : Request
        {
            #region Enums

            /// <summary>
            /// Valid is the default value, so State stays Valid unless a check in the constructor
            /// fails.
            /// </summary>
            public enum States
            {
                Valid,
                InvalidEmail
            }

            #endregion

            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.account.reset")]
            private string _url;

            #endregion

            #region _mailValid

            [Configurable("server.validation.email")]
            private string _mailValid;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public ResetPassword(string email)
            {
                // Regex.IsMatch finds a match anywhere in the input unless the configured pattern
                // is anchored. When the check fails, _posData stays null and Compose then posts
                // only "|" plus the token.
                if (!Regex.IsMatch(email, _mailValid))
                    State = States.InvalidEmail;
                if (State == States.Valid)
                    _posData = email;
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public States State { get; private set; }

            public Response.ResetPassword Response
            {
                get { return new Response.ResetPassword(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead", true)]
        public sealed class SignIn : Request
        {
            #region Enums

            public enum States
            {
                Valid,
                InvalidUserName,
                InvalidPassword
            }

            #endregion

            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.account.signin")]
            private string _url;

            #endregion

            #region _userValid

            [Configurable("server.validation.username")]
            private string _userValid;

            #endregion

            #region _mailValid

            [Configurable("server.validation.email")]
            private string _mailValid;

            #endregion

            #region _passwordValid

            [Configurable("server.validation.password")]
            private string _passwordValid;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public SignIn(string userName, string password)
            {
                // The user name may match either the username pattern or the email pattern, joined
                // with a regex alternation. The checks stop at the first failure, so State reports
                // only the first invalid field.
                if (!Regex.IsMatch(userName, _userValid + "|" + _mailValid))
                    State = States.InvalidUserName;
                else if (!Regex.IsMatch(password, _passwordValid))
                    State = States.InvalidPassword;
                if (State == States.Valid)
                    _posData = string.Format("{0}|{1}", userName, Encrypt("ixvalin" + Encrypt(password)));
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public States State { get; private set; }

            public Response.SignIn Response
            {
                get { return new Response.SignIn(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead", true)]
        public sealed class SignUp : Request
        {
            #region Enums

            public enum States
            {
                Valid,
                InvalidUserName,
                InvalidEmail,
                InvalidPassword,
                PasswordRepeatFailed
            }

            #endregion

            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.account.signup")]
            private string _url;

            #endregion

            #region _userValid

            [Configurable("server.validation.username")]
            private string _userValid;

            #endregion

            #region _mailValid

            [Configurable("server.validation.email")]
            private string _mailValid;

            #endregion

            #region _passwordValid

            [Configurable("server.validation.password")]
            private string _passwordValid;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public SignUp(string userName, string email, string password, string repeat)
            {
                // The order decides which State is reported: user name, email, password, then the
                // repeat comparison, which is an exact, case-sensitive string match.
                if (!Regex.IsMatch(userName, _userValid))
                    State = States.InvalidUserName;
                else if (!Regex.IsMatch(email, _mailValid))
                    State = States.InvalidEmail;
                else if (!Regex.IsMatch(password, _passwordValid))
                    State = States.InvalidPassword;
                else if (password != repeat)
                    State = States.PasswordRepeatFailed;
                if (State == States.Valid)
                    _posData = string.Format("{0}|{1}|{2}", userName, email, Encrypt("ixvalin" + Encrypt(password)));
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public States State { get; private set; }

            public Response.SignUp Response
            {
                get { return new Response.SignUp(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class SyncBookmarks : Request
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.bookmarks.sync")]
            private string _url;

            #endregion

            private string _posData;

            #endregion

            #region Constructors

            public SyncBookmarks(int userID, string data)
            {
                // data is appended as given after the user id.
                _posData = string.Format("{0}|{1}", userID, data);
            }

            #endregion

            #region Properties

            public override string Url
            {
                get { return _url; }
            }

            public override string PosData
            {
                get { return _posData; }
            }

            public Response.SyncBookmarks Response
            {
                get { return new Response.SyncBookmarks(RawResponse); }
            }

            #endregion
        }

        [Obsolete("Request has been deprecated. Use WebApi instead")]
        public sealed class UploadVideo : CustomYieldInstruction, IDisposable
        {
            #region Readonly & Static Fields

            #region _url

            [Configurable("server.request.upload")]
            private string _url;

            #endregion

            #region _token

            [Configurable("server.token")]
            private string _token;

            #endregion

            private WWW _www;
            private WWWForm _form;

            #endregion

            #region Constructors

            public UploadVideo(int userID, string file)
            {
                // Runs before _token is read for the form three lines below.
                ConfigurationManager.Config(this, false);
                _form = new WWWForm();
                _form.AddField("uid", userID);
                _form.AddField("token", _token);
                // Reads the whole file into memory during construction, so a missing file throws
                // here and not when the upload starts. The part is always labelled video/mp4 and
                // carries the file's name.
                _form.AddBinaryData("file", File.ReadAllBytes(file), Path.GetFileName(file), "video/mp4");
            }

            #endregion

            #region Properties

            public override bool keepWaiting
            {
                get
                {
                    // As in Request, the upload starts on the first poll.
                    if (_www == null) _www = new WWW(_url, _form);
                    return !_www.isDone;
                }
            }

            public string Error
            {
                // Like Request.Error, this needs keepWaiting to have been read first.
                get { return _www.error; }
            }

            public bool Success
            {
                get { return string.IsNullOrEmpty(Error); }
            }

            public string RawResponse
            {
                get { return _www.text; }
            }

            public Response.UploadVideo Response
            {
                get { return new Response.UploadVideo(RawResponse); }
            }

            #endregion

            #region Methods

            public void Dispose()
            {
                // Does nothing if the upload was never started.
                if (_www != null) _www.Dispose();
            }

            #endregion
        }

        #endregion
    }
}
