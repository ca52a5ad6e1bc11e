using System;
using System.Security.Cryptography;
using Xceed.SSH.Core;
using Xceed.SSH.Protocols;

namespace Example
{
    public static partial class Program
    {
        // 011 Xceed.SSH.Core / 012 Xceed.SSH.Protocols: the algorithms a connection offers and the KEXINIT carrying them.
        static void SshProtocols()
        {
            var manager = new SSHConnectionManager(null, new SSHProtocolsProvider(), null);
            var kexInit = new KeyExchangeInitializationPayload(new RNGCryptoServiceProvider(),
                manager.KeyExchangeAlgorithmList, manager.PublicKeyAlgorithmList,
                manager.EncryptionAlgorithmListClientToServer, manager.EncryptionAlgorithmListServerToClient,
                manager.DataIntegrityAlgorithmListClientToServer, manager.DataIntegrityAlgorithmListServerToClient,
                manager.CompressionAlgorithmListClientToServer, manager.CompressionAlgorithmListServerToClient,
                manager.LanguagesListClientToServer, manager.LanguagesListServerToClient);

            Console.WriteLine("SSH key exchange: {0}", SSHNameList.ToString(kexInit.KeyExchangeAlgorithms));
            Console.WriteLine("SSH host keys: {0}", SSHNameList.ToString(kexInit.ServerHostKeyAlgorithms));
            Console.WriteLine("SSH ciphers: {0}", SSHNameList.ToString(kexInit.EncryptionAlgorithmsClientToServer));
            Console.WriteLine("SSH MACs: {0}", SSHNameList.ToString(kexInit.MacAlgorithmsClientToServer));
            Console.WriteLine("SSH KEXINIT payload: {0} bytes", kexInit.GetPayloadBytes().Length);
        }
    }
}
