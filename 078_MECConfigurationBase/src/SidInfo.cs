using System;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class SidInfo
    {
        private string _sid;
        private string _displayName;
        private bool _isGroup;

        public bool IsGroup
        {
            get
            {
                return _isGroup;
            }
            set
            {
                _isGroup = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        public string Sid
        {
            get
            {
                return _sid;
            }
            set
            {
                _sid = value;
            }
        }

        private string _username;

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                if (value.IndexOf('@') > 0)
                {
                    var split = value.Split('@');
                    _username = split[1] + @"\" + split[0];
                }
                else
                {
                    _username = value;
                }

            }
        }

        public string Email;

        public string Alias;

    }
}
