/*
 * Holds one Facebook session's state for other code to fill and read: eight strings, a login flag,
 * a list of albums, and the library's DesktopSession and Api objects. Each value except myAlbums
 * sits in a private field behind a get/set property that adds no checks, so any caller can
 * overwrite it. Nothing here talks to Facebook itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Facebook.Rest;
using Facebook.Schema;
using Facebook.Session;
using Facebook.Utility;

namespace LanleRo
{
    public class FBSession
    {
       /// <summary>
       /// The string fields start as null, not empty, and hold empty strings only after Clear, so
       /// callers checking for a blank value must handle both.
       /// </summary>
       private String _v;
       private String _format;
       private String _call_id;
       private String _session_key;
       private String _sig;
       private String _uid;
       private String _expires;
       private String _secret;
       /// <summary>
       /// Public field with no property and no initial value, so it stays null until some caller
       /// assigns a list.
       /// </summary>
       public IList<Facebook.Schema.album> myAlbums;
       /// <summary>
       /// Starts false, as bool fields do by default, and changes only through FbLoggedIn or Clear.
       /// </summary>
       private bool _fbLoggedIn;
       private DesktopSession _deskSession;
       private Api _facebookAPI;

        public String V
        {
            get { return _v; }
            set { _v = value; }
        }

        public String Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public String Call_id
        {
            get { return _call_id; }
            set { _call_id = value; }
        }

        public String Session_key 
        {
            get { return _session_key; }
            set { _session_key = value; }
        }

        public String Sig
        {
            get { return _sig; }
            set { _sig = value; }
        }

        public String Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public String Expires
        {
            get { return _expires; }
            set { _expires = value; }
        }

        public String Secret
        {
            get { return _secret; }
            set { _secret = value; }
        }

        public bool FbLoggedIn
        {
            get { return _fbLoggedIn; }
            set { _fbLoggedIn = value; }
        }

        public DesktopSession DeskSession
        {
            get { return _deskSession; }
            set { _deskSession = value; }
        }

        public Api FacebookAPI
        {
            get { return _facebookAPI; }
            set { _facebookAPI = value; }
        }        

        /// <summary>
        /// Resets only the strings and the login flag. DeskSession, FacebookAPI and myAlbums keep their
        /// values.
        /// </summary>
        public void Clear()
        {
            _v = "";
            _format = "";
            _call_id = "";
            _session_key = "";
            _sig = "";
            _uid = "";
            _expires = "";
            _secret = "";
            _fbLoggedIn = false;
        }        
    }
}
