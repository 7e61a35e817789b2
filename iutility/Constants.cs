/*
 * Holds shared compile-time constants: database column names, an admin user name, flag strings,
 * user-type and category codes, index positions, a date format, a color string and paired
 * validation-kind codes. Because they are const, each value is copied into any assembly that uses
 * it when that assembly is compiled, so changing a value here means rebuilding those callers.
 */
namespace iutility
{
    public class Constants
    {
        public const string USERNAME_DBFIELD = "Fs_UserName";
        /// <summary>
        /// USERID_DBFIELD, CLIENTID_DBFIELD and BOOKID_DBFIELD hold the same column name, so
        /// editing one of them leaves the other two unchanged.
        /// </summary>
        public const string USERID_DBFIELD = "Fn_Id";
        public const string USERRIGHTS_DBFIELD = "Fs_Rights";
        public const string PASSWORD_DBFIELD = "Fs_Password";
        public const string CLIENTNAME_DBFIELD = "Fs_ClientName";
        public const string CLIENTDESC_DBFIELD = "Fs_ClientDesc";
        public const string CLIENTADDRESS_DBFIELD = "Fs_ClientAddress";
        public const string CLIENTID_DBFIELD = "Fn_Id";
        public const string BOOKISBN_DBFIELD = "Fs_ISBNumber";
        public const string BOOKID_DBFIELD = "Fn_Id";
        public const string ADMIN_USER = "ADMIN";
        /// <summary>
        /// The flags are the strings "1" and "0", so compare them with stored text using string
        /// equality, not with a bool or an int.
        /// </summary>
        public const string FLG_ON = "1";
        public const string FLG_OFF = "0";
        public const string USER_SYSTEM = "HTWP";
        public const int PAGEPATH_EL = 0;
        public const int USERTYPE_EL = 1;
        public const string USERTYPE_SYSTEM = "S";
        public const string USERTYPE_USER = "U";
        public const string USERTYPE_ADMIN = "A";
        public const string USERTYPE_TUTOR = "T";
        public const string USERTYPE_STUDENT = "N";
        /// <summary>
        /// In .NET formatting "/" stands for the culture's date separator, so format with the
        /// invariant culture to get literal slashes.
        /// </summary>
        public const string DATE_FORMAT = "dd/MM/yyyy";
        public const string COLOR_MANDATORY = "#ffffcc";
        public const int CATEGORY_ALL = 0;
        public const int CATEGORY_SCHOOL = 1;
        public const int CATEGORY_DIPLOMO = 2;
        public const int CATEGORY_UG = 3;
        public const int CATEGORY_PG = 4;
        /// <summary>
        /// The codes run from "1" to "20" as strings; each mandatory kind is odd and its
        /// non-mandatory twin is the next even number.
        /// </summary>
        public const string VALID_MANDATORY_ALPHABET = "1";
        public const string VALID_NONMANDATORY_ALPHABET = "2";
        public const string VALID_MANDATORY_ALPHANUMERIC = "3";
        public const string VALID_NONMANDATORY_ALPHANUMERIC = "4";
        public const string VALID_MANDATORY_NUMERIC = "5";
        public const string VALID_NONMANDATORY_NUMERIC = "6";
        public const string VALID_MANDATORY_SELECTION = "7";
        public const string VALID_NONMANDATORY_SELECTION = "8";
        public const string VALID_MANDATORY_EMAIL = "9";
        public const string VALID_NONMANDATORY_EMAIL = "10";
        public const string VALID_MANDATORY_DATE = "11";
        public const string VALID_NONMANDATORY_DATE = "12";
        public const string VALID_MANDATORY_PHONE = "13";
        public const string VALID_NONMANDATORY_PHONE = "14";
        public const string VALID_MANDATORY_MOBILE = "15";
        public const string VALID_NONMANDATORY_MOBILE = "16";
        public const string VALID_MANDATORY_PASSWORD = "17";
        public const string VALID_NONMANDATORY_PASSWORD = "18";
        public const string VALID_MANDATORY_FILE = "19";
        public const string VALID_NONMANDATORY_FILE = "20";
    }
}
