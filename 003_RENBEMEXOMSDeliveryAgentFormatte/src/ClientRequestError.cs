/*
 * Holds one failed client request, pairing where it came from (address, port, ID) with what went
 * wrong (message text and exception), as plain settable properties that accept any value
 * unchecked.
 */
using System;

namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    public class ClientRequestError
    {
        //Request Attributes
        private string m_IPAddress = "0.0.0.0";
        private int m_Port = 0;
        private int m_ID;

        //Error Attributes
        private string m_ErrorString;
        private System.Exception m_Exception;

        public string IPAddress
        {
            get { return m_IPAddress; }
            set { m_IPAddress = value; }
        }

        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string ErrorString
        {
            get { return m_ErrorString; }
            set { m_ErrorString = value; }
        }

        public System.Exception Exception
        {
            get { return m_Exception; }
            set { m_Exception = value; }
        }

    }
}
