using System;
using System.ComponentModel;
using System.IO;
using Xceed.SSH.SFtp;

namespace Example
{
    public static partial class Program
    {
        // 006 Xceed.SSH.SFtp (with 005 Xceed.FileSystem): an open-for-writing request as version 3 and version 6
        // servers get it, and the licence gate refusing a key.
        static void SFtpMessages()
        {
            SFtpConstants.AccessFlags access = SFtpConstants.AccessFlags.Write | SFtpConstants.AccessFlags.Truncate;
            SFtpConstants.OpenFileFlags flags = SFtpConstants.OpenFileFlags.Create;

            Console.WriteLine( "SFTP v3 open flags: {0}", OpenFilePayload.ToOpenFileFlagsV3( access, flags ) );

            SFtpConstants.AccessFlags accessV6;
            SFtpConstants.OpenFileFlags flagsV6;
            OpenFilePayload.ToOpenFileFlagsV6( access, flags, out accessV6, out flagsV6 );
            Console.WriteLine( "SFTP v6 access: {0}; flags: {1}", accessV6, flagsV6 );

            Attrs attributes = new Attrs { Version = 3, Size = 42, ModifyDateTime = DateTime.Now };
            MemoryStream stream = new MemoryStream();
            attributes.WritePayload( stream );
            Console.WriteLine( "SFTP v3 ATTRS: {0}", BitConverter.ToString( stream.ToArray() ) );

            try
            {
                Xceed.FileSystem.Licenser.LicenseKey = "ANY-KEY";
            }
            catch( LicenseException ex )
            {
                Console.WriteLine( "Licence refused: {0}", ex.Message );
            }
        }
    }
}
