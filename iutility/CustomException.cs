using System;

namespace iutility
{
    /// <summary>
    /// Clascs for Custom Exceptions
    /// </summary>
    public class CustomException : Exception
    {
        /// <summary>
        /// Wrapped inner exception; it is also passed to the base Exception as InnerException.
        /// </summary>
        private Exception ex;
        private string sMsgCd;
        private string sMsgReplace;

        //Getters and Setters
        public string MsgCd
        {
            get { return sMsgCd; }
        }

        /// <summary>
        /// Text meant to be replaced into the message looked up by MsgCd; may be null.
        /// </summary>
        public string MsgReplace
        {
            get { return sMsgReplace; }
            set { sMsgReplace = value; }
        }

        /// <summary>
        /// Constructor with parameter Message code sMsgCd, Exception ex and Replace string replace
        /// </summary>
        public CustomException(String sMsgCd, Exception ex, String replace)
            : base(null, ex)
        {
            this.ex = ex;
            this.sMsgCd = sMsgCd;
            MsgReplace = replace;
        }

        /// <summary>
        /// Constructor with parameter Message code sMg
        /// </summary>
        public CustomException(String sMsgCd)
            : this(sMsgCd, null, null)
        {
            // Repeats what the chained constructor already set; the values are identical.
            this.ex = null;
            this.sMsgCd = sMsgCd;
            MsgReplace = null;
        }

        /// <summary>
        /// Constructor with parameter Message code sMsgCd and Replace string replace
        /// </summary>
        public CustomException(String sMsgCd, String replace)
            : this(sMsgCd, null, replace)
        {
            // Same values the chained constructor already assigned.
            this.ex = null;
            this.sMsgCd = sMsgCd;
            MsgReplace = replace;
        }

    }
}
