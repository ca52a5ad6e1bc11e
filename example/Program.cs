using System;

namespace Example
{
    /// <summary>
    /// Shows each library's main use, one short section per library (the sections live beside this file).
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            OmsCommon();
            DeliveryAgentCommon();
            CustomDataSource();
            Formatter();
            Utilities();
            SFtpMessages();
            if( args.Length >= 4 )
                SshClient( args );
            ComponentsSocketDriver();
            SshProtocols();
            return 0;
        }
    }
}
