/*
 * Builds an exception whose message is a fixed logon-failure text, with the optional detail
 * appended directly and no separator.
 */
using System;

namespace RENBEMEX.OMS.Common
{   
    public class OMSLogonExeception : Exception
    {
        public OMSLogonExeception()
            : base("Logon Authentication Failure with OMS...")
        {
        }

        public OMSLogonExeception(string errorstring)
            : base("Logon Authentication Failure with OMS..." + errorstring)
        {
        }
    }
}
