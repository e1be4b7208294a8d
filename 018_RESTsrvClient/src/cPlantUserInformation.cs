/*
 * Represents one user linked to a plant, with a numeric ID and three text fields, and maps them to
 * strings with toJSonString.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cPlantUserInformation
    {
        public const string TAG_ID = "ID";
        /// <summary>
        /// Has no initializer, so ID is 0 until set and the map then carries "0".
        /// </summary>
        private Int32 _ID;
        public Int32 ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        public const string TAG_Username = "Username";
        private string _Username = "";
        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
            }
        }
        public const string TAG_Name = "Name";
        private string _Name = "";
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        public const string TAG_Surname = "Surname";
        private string _Surname = "";
        public string Surname
        {
            get
            {
                return _Surname;
            }
            set
            {
                _Surname = value;
            }
        }


        /// <summary>
        /// ID is converted with ToString, and the three strings pass through unchanged, so null
        /// stays null. The trailing comma after the last entry is allowed in a collection
        /// initializer and adds nothing.
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_ID, ID.ToString()},
                {TAG_Username, Username},
                {TAG_Name, Name},
                {TAG_Surname, Surname},
            };
        }
    }
}
