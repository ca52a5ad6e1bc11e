/*
 * Wraps a database-related exception with a reason text; the message is copied from the wrapped
 * exception, which is kept in Excp and returned again by ErrorDescription.
 */
using System;

namespace RENBEMEX.OMS.Common
{
    /// <summary>
    /// All Database Exceptions will be handled in this class
    /// </summary>
    public class DBException : Exception
    {
        private string m_reasonString = "";
        private Exception m_excp;
        public Exception Excp
        {
            get
            {
                return m_excp;
            }
            set
            {
                m_excp = value;
            }
        }

        public string Reason
        {
            get
            {
                return m_reasonString;
            }
        }

        public Exception ErrorDescription
        {
            get
            {
                return m_excp;
            }
        }

        /// <summary>
        /// excp must not be null, because its Message is read before the body runs.
        /// </summary>
        public DBException(Exception excp, string reason)
            : base(excp.Message)
        {
            m_excp = excp;
            m_reasonString = reason;
        }
    }
}
