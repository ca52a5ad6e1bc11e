using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace RENBEMEX.Utilities
{
	/// <summary>
	/// This class is used for defragementation of Messages on the client commected to RENBEMEX message server.
	/// </summary>
	public class Defragmentor
	{
        private Compressor compressor = null;
        
        private bool isCompressionEnabled = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public Defragmentor()
		{
			compressor = new Compressor(Constants.COMPRESSOR_XCEED);
		}

        public Compressor FTCompressor
        {
            get
            {
                if (compressor == null)
                {
                    compressor = new Compressor(Constants.COMPRESSOR_XCEED);
                }

                return compressor;
            }
        }

        public Defragmentor(short compressionType)
        {
            if ((compressionType != Constants.COMPRESSOR_LZO && compressionType != Constants.COMPRESSOR_XCEED))
                compressionType = Constants.COMPRESSOR_XCEED;

            if (compressor == null)
                compressor = new Compressor(compressionType);
        }

        private byte m_DriverType;
        public Defragmentor(short compressionType, byte driverType)
        {
            if (compressionType == Constants.COMPRESSOR_NONE)
                isCompressionEnabled = false;

            m_DriverType = driverType;
            if ((compressionType != Constants.COMPRESSOR_LZO && compressionType != Constants.COMPRESSOR_XCEED && compressionType != Constants.COMPRESSOR_1F_LZO))
                compressionType = Constants.COMPRESSOR_NONE;

            if (compressor == null)
                compressor = new Compressor(compressionType);
        }

        #region private members
        private static string pad0 = "00000";
        private static string pad1 = "0000";
        private static string pad2 = "000";
        private static string pad3 = "00";
        private static string pad4 = "0";
        #endregion

        private string PadLeft(int i)
        {
            string si = i.ToString().Trim();
            switch (si.Length)
            {
                case 0:
                    return pad0;
                case 1:
                    return pad1 + si;
                case 2:
                    return pad2 + si;
                case 3:
                    return pad3 + si;
                case 4:
                    return pad4 + si;
                default:
                    return si;
            }
        }

        public byte[] FragmentServerMessage(byte[] message)
        {
            byte[] finalMsg = new byte[message.Length + 5];
            string defragData = PadLeft(message.Length);
            System.Text.Encoding.ASCII.GetBytes(defragData, 0, defragData.Length, finalMsg, 0);
            System.Buffer.BlockCopy(message, 0, finalMsg, 5, message.Length);
            return FragmentClientMessage(finalMsg);
        }

        public byte[] FragmentServerMessageMain(byte[] message)
        {
            byte[] compressedMsg = compressor.Compress(message);

            //next 5 bytes for length of the data
            byte[] finalMsg = new byte[compressedMsg.Length + 10];
                        
            int protocolKeyRequiredLength = (finalMsg.Length - 10).ToString().Length;
            string protocolLength = "";
            for (byte index = 0; index < (5 - protocolKeyRequiredLength); index++)
                protocolLength += "0";
            
            protocolLength += Convert.ToString(finalMsg.Length-10);
            System.Text.Encoding.ASCII.GetBytes(protocolLength, 0, protocolLength.Length, finalMsg, 5);
            System.Buffer.BlockCopy(compressedMsg, 0, finalMsg, 10, compressedMsg.Length);

            protocolKeyRequiredLength = (finalMsg.Length - 5).ToString().Length;
            protocolLength = "";
            for (byte index = 0; index < (5 - protocolKeyRequiredLength); index++)
                protocolLength += "0";
            

            protocolLength += Convert.ToString(finalMsg.Length-5);
            
            System.Text.Encoding.ASCII.GetBytes(protocolLength, 0, protocolLength.Length, finalMsg, 0);

            return finalMsg;
        }

        public byte[] FragmentClientMessage(byte[] message)
        {
            byte[] compressedMsg = null;
            if (!isCompressionEnabled)
                compressedMsg = message;
            else
                compressedMsg = compressor.Compress(message);

            byte[] finalMsg = new byte[compressedMsg.Length + 5];
            string pkLength = PadLeft(compressedMsg.Length);

            System.Text.Encoding.ASCII.GetBytes(pkLength, 0, pkLength.Length, finalMsg, 0);
            System.Buffer.BlockCopy(compressedMsg, 0, finalMsg, 5, compressedMsg.Length);
            return finalMsg;
        }

        public byte[] FragmentMessageTemp(byte[] message)
        {
            int protocolKeyRequiredLength = message.Length.ToString().Length;
            string protocolLength = "";
            for (byte index = 0; index < (5 - protocolKeyRequiredLength); index++)
                protocolLength += "0";
            
            protocolLength += Convert.ToString(message.Length);
            byte[] finalMsg = new byte[message.Length + 5];
            System.Text.Encoding.ASCII.GetBytes(protocolLength,0,protocolLength.Length,finalMsg,0);
            System.Buffer.BlockCopy(message,0,finalMsg,5,message.Length);

            byte[] TempCompressedMsg = new byte[finalMsg.Length * 2];
            System.Buffer.BlockCopy(finalMsg, 0, TempCompressedMsg, 0, finalMsg.Length);
            System.Buffer.BlockCopy(finalMsg, 0, TempCompressedMsg, finalMsg.Length, finalMsg.Length);

            return FragmentClientMessage(TempCompressedMsg);
        }


        public System.Collections.ArrayList DefragMessageOld(byte[] message, ref byte[] pendingBytes, ref string errorString)
        {
            if (message == null || message.Length == 0)
            {
                errorString = "Message Bytes sent for defragmentaion is null !";
                return null;
            }

            byte[] tempMessage = null;

            if (pendingBytes != null && pendingBytes.Length != 0)
            {
                tempMessage = new byte[message.Length + pendingBytes.Length];
                System.Buffer.BlockCopy(pendingBytes, 0, tempMessage, 0, pendingBytes.Length);
                System.Buffer.BlockCopy(message, 0, tempMessage, pendingBytes.Length, message.Length);
                pendingBytes = null;
            }
            else
            {
                tempMessage = message;
            }

            if (tempMessage.Length < 5)
            {
                pendingBytes = tempMessage;
                return null;
            }

            System.Collections.ArrayList al = new System.Collections.ArrayList();

            while (true)
            {
                if (tempMessage.Length < 5)
                {
                    pendingBytes = tempMessage;
                    break;
                }
                
                //get the si length from the current starting index
                int siLength = GetMessageLength(tempMessage);

                //if there is no complete structure in the tempMessage, then store it in the pendingBytes and get the next message for the same
                if (tempMessage.Length < (siLength + 5))
                {
                    pendingBytes = tempMessage;
                    break;
                }
                else
                {
                    pendingBytes = null;
                }

                //get the full structure
                byte[] structureBytes = GetFullStructure(tempMessage, siLength);
                byte[] siBytes = GetUncompressedMessage(structureBytes);

                if (siBytes == null)
                {
                    break;
                }

                al.Add(siBytes);
                if (tempMessage.Length == (siLength + 5))
                    break;

                byte[] bytes = new byte[tempMessage.Length - (siLength + 5)];
                System.Buffer.BlockCopy(tempMessage, siLength + 5, bytes, 0, tempMessage.Length - (siLength + 5));
                tempMessage = bytes;
            }
            return al;
        }

        public System.Collections.ArrayList DefragMSMQMessage(byte[] compressedBytes, int lengthOffset)
        {
            byte[] messageBytes = GetUncompressedMessage(compressedBytes);
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            int index = lengthOffset;

            do
            {
                short length = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt16(messageBytes, index));
                byte[] messages = new byte[length];
                System.Buffer.BlockCopy(messageBytes, index - lengthOffset, messages, 0, length);
                al.Add(messages);
                index += length;
            } while (index < messageBytes.Length);

            return al;
        }

        public string DefragMSMQMessage(byte[] messageToDefrag, ref List<byte[]> msgList)
        {
            string errorString = string.Empty;
            if (messageToDefrag.Length == 0)
            {
                errorString = "0 length received in messageToDefrag.";
                return errorString;
            }

            try
            {
                int index = 0;
                msgList.Clear();
                byte[] decompressedMsg = compressor.UnCompress(messageToDefrag);
                while (index < decompressedMsg.Length)
                {
                    int msgLength = GetMessageLength(decompressedMsg, index);
                    index += 5;
                    byte[] buffer = new byte[msgLength];
                    System.Buffer.BlockCopy(decompressedMsg, index, buffer, 0, buffer.Length);
                    msgList.Add(buffer);
                    index += buffer.Length;
                }
            }
            catch (Exception e)
            {
                errorString = e.Message;
            }

            return errorString;
        }

        private int GetMessageLength(byte[] message, int index)
        {
            if (message[index] == 0 || message[index] < 48 || message[index] > 57)
            { return 0; }

            try
            {
                return int.Parse(Encoding.ASCII.GetString(message, index, 5));
            }
            catch
            {
                return 0;
            }
        }

        public byte[] FragmentMSMQMessage(List<byte[]> messages)
        {
            byte[] compressedMsg = null;
            for (int index = 0; index < messages.Count; index++)
            {
                byte[] msg = messages[index];
                byte[] res = null;
                byte[] finalMsg = new byte[msg.Length + 5];
                int pkRequiredLength = msg.Length.ToString().Length;
                string pkLength = new String('0', 5 - pkRequiredLength);
                pkLength += Convert.ToString(msg.Length);
                Encoding.ASCII.GetBytes(pkLength, 0, pkLength.Length, finalMsg, 0);
                System.Buffer.BlockCopy(msg, 0, finalMsg, 5, msg.Length);
                if (index == 0)
                {
                    res = new byte[finalMsg.Length];
                    System.Buffer.BlockCopy(finalMsg, 0, res, 0, finalMsg.Length);
                }
                else
                {
                    res = new byte[compressedMsg.Length + finalMsg.Length];
                    System.Buffer.BlockCopy(compressedMsg, 0, res, 0, compressedMsg.Length);
                    System.Buffer.BlockCopy(finalMsg, 0, res, compressedMsg.Length, finalMsg.Length);
                }
                compressedMsg = res;
            }
            return compressor.Compress(compressedMsg);
        }

        public System.Collections.ArrayList DefragMessage(byte[] bytData, ref byte[] GlobalPendingBytes, ref string errorString, bool toEnableMultiPack)
        {
            if (m_DriverType == 1)
                return DefragClientMessage(bytData, ref GlobalPendingBytes, ref errorString);
            if (!toEnableMultiPack)
                return DefragClientMessage(bytData, ref GlobalPendingBytes, ref errorString);
            else
                return DefragServerMessage(bytData, ref GlobalPendingBytes, ref errorString);
        }

        public System.Collections.ArrayList DefragClientMessage(byte[] message, ref byte[] pendingBytes, ref string errorString)
        {
            byte[] res = null;
            if (pendingBytes != null)
            {
                res = new byte[pendingBytes.Length + message.Length];
                System.Buffer.BlockCopy(pendingBytes, 0, res, 0, pendingBytes.Length);
                System.Buffer.BlockCopy(message, 0, res, pendingBytes.Length, message.Length);
                message = res;
                pendingBytes = null;
            }

            if (message == null || message.Length == 0)
            {
                errorString = "Message Bytes sent for defragmentaion is null !";
                return null;
            }

            byte[] tempMessage = message;

            if (tempMessage.Length < 5)
            {
                pendingBytes = tempMessage;
                return null;
            }

            System.Collections.ArrayList al = new System.Collections.ArrayList();

            while (true)
            {
                if (tempMessage.Length < 5)
                {
                    pendingBytes = tempMessage;
                    break;
                }

                //get the si length from the current starting index
                int siLength = GetMessageLength(tempMessage);

                //if there is no complete structure in the tempMessage, then store it in the pendingBytes and get the next message for the same
                if (tempMessage.Length < (siLength + 5))
                {
                    pendingBytes = tempMessage;
                    break;
                }
                else
                {
                    pendingBytes = null;
                }

                //get the full structure
                byte[] structureBytes = GetFullStructure(tempMessage, siLength);
                byte[] siBytes = GetUncompressedMessage(structureBytes);

                if (siBytes == null)
                {
                    break;
                }

                al.Add(siBytes);
                if (tempMessage.Length == (siLength + 5))
                    break;

                byte[] bytes = new byte[tempMessage.Length - (siLength + 5)];
                System.Buffer.BlockCopy(tempMessage, siLength + 5, bytes, 0, tempMessage.Length - (siLength + 5));
                tempMessage = bytes;
            }
            return al;
        }

        public System.Collections.ArrayList DefragServerMessage(byte[] bytData, ref byte[] GlobalPendingBytes, ref string errorString)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();

            if (bytData == null || bytData.Length == 0)
            {
                return null;
            }

            bool bContinue = true;
            int siLength = 0;
            byte[] tempMessage = null;

            al.Clear();
            if (GlobalPendingBytes != null)
            {
                tempMessage = new byte[GlobalPendingBytes.Length + bytData.Length];
                Buffer.BlockCopy(GlobalPendingBytes, 0, tempMessage, 0, GlobalPendingBytes.Length);
                Buffer.BlockCopy(bytData, 0, tempMessage, GlobalPendingBytes.Length, bytData.Length);
                bytData = tempMessage;
                GlobalPendingBytes = null;
            }
            while (bContinue)
            {
                if (bytData.Length < 5)
                {
                    GlobalPendingBytes = bytData;
                    bContinue = false;
                    break;
                }
                //get the si length from the current starting index
                siLength = GetMessageLength(bytData);
                if (siLength <= 0)
                {
                    errorString = "DefragMessage->Invalid Message Length = " + siLength.ToString();
                    return null;
                }

                //if there is no complete structure in the tempMessage, then store it in the pendingBytes and get the next message for the same
                if (bytData.Length < (siLength + 5))
                {
                    GlobalPendingBytes = bytData;
                    bContinue = false;
                    break;
                }
                else
                {
                    GlobalPendingBytes = null;
                }

                //get the full structure
                byte[] structureBytes = GetFullStructure(bytData, siLength);

                byte[] siBytes = null;

                siBytes = GetUncompressedMessage(structureBytes);
                if (siBytes == null)
                {
                    bContinue = false;
                    break;
                }
                byte[] remainingSiBytes = new byte[siBytes.Length];
                System.Buffer.BlockCopy(siBytes, 0, remainingSiBytes, 0, siBytes.Length);
                while (true)
                {
                    int Length = 0;
                    if (remainingSiBytes.Length >= 5)
                        Length = GetMessageLength(remainingSiBytes);
                    if (Length <= 0 || Length > remainingSiBytes.Length - 5)
                    {
                        siBytes = null;
                        remainingSiBytes = null;
                        break;
                    }
                    byte[] TempData = new byte[Length];
                    System.Buffer.BlockCopy(remainingSiBytes, 5, TempData, 0, Length);
                    al.Add(TempData);

                    byte[] restBytes = new byte[remainingSiBytes.Length - Length - 5];
                    if (restBytes.Length == 0)
                    {
                        siBytes = null;
                        remainingSiBytes = null;
                        break;
                    }
                    System.Buffer.BlockCopy(remainingSiBytes, Length + 5, restBytes, 0, remainingSiBytes.Length - (Length + 5));
                    remainingSiBytes = restBytes;
                }
                if (bytData.Length == (siLength + 5))
                {
                    bContinue = false;
                    siBytes = null;
                    remainingSiBytes = null;
                    break;
                }

                byte[] bytes = new byte[bytData.Length - (siLength + 5)];
                System.Buffer.BlockCopy(bytData, siLength + 5, bytes, 0, bytData.Length - (siLength + 5));
                siBytes = null;
                bytData = bytes;
            }
            tempMessage = null;
            bytData = null;
            return al;
        }

        private int GetMessageLength(byte[] message)
        {
            if (message[0] == 0 || message[0] < 48 || message[0] > 57)
            { return 0; }

            try
            {
                return int.Parse(System.Text.Encoding.ASCII.GetString(message, 0, 5));
            }
            catch
            {
                return 0;
            }
        }

        private byte[] GetFullStructure(byte[] message, int length)
        {
            byte[] structureBytes = new byte[length];
            System.Buffer.BlockCopy(message, 5, structureBytes, 0, length);
            return structureBytes;
        }

        private byte[] GetUncompressedMessage(byte[] compressedMessage)
        {
            if (!isCompressionEnabled)
                return compressedMessage;
            byte[] data = null;


            lock (compressor)
            {
                data = compressor.UnCompress(compressedMessage);
            }

            return data;
        }

        public System.Collections.ArrayList DefragMessage(byte[] bytData, ref byte[] GlobalPendingBytes, ref string errorString)
        {
            System.Collections.ArrayList al = new System.Collections.ArrayList();

            if (bytData == null || bytData.Length == 0)
            {
                return null;
            }

            bool bContinue = true;
            int siLength = 0;
            byte[] tempMessage = null;

            al.Clear();
            if (GlobalPendingBytes != null)
            {
                tempMessage = new byte[GlobalPendingBytes.Length + bytData.Length];
                Buffer.BlockCopy(GlobalPendingBytes, 0, tempMessage, 0, GlobalPendingBytes.Length);
                Buffer.BlockCopy(bytData, 0, tempMessage, GlobalPendingBytes.Length, bytData.Length);
                bytData = tempMessage;
                GlobalPendingBytes = null;
            }
            while (bContinue)
            {
                if (bytData.Length < 5)
                {

                    GlobalPendingBytes = bytData;
                    bContinue = false;
                    break;
                }
                //get the si length from the current starting index
                siLength = GetMessageLength(bytData);
                if (siLength <= 0)
                {
                    errorString = "DefragMessage->Invalid Message Length = " + siLength.ToString();

                    return null;
                }

                //if there is no complete structure in the tempMessage, then store it in the pendingBytes and get the next message for the same
                if (bytData.Length < (siLength + 5))
                {
                    GlobalPendingBytes = bytData;
                    bContinue = false;
                    break;
                }
                else
                {
                    GlobalPendingBytes = null;
                }

                //get the full structure
                byte[] structureBytes = GetFullStructure(bytData, siLength);

                byte[] siBytes = null;

                siBytes = GetUncompressedMessage(structureBytes);
                if (siBytes == null)
                {
                    bContinue = false;
                    break;
                }
                byte[] remainingSiBytes = new byte[siBytes.Length];
                System.Buffer.BlockCopy(siBytes, 0, remainingSiBytes, 0, siBytes.Length);

                if (remainingSiBytes.Length > 0 && remainingSiBytes[0] != '0')
                {
                    al = DefragMessageOld(bytData, ref GlobalPendingBytes, ref errorString);
                    break;
                }
                else
                {
                    while (true)
                    {
                        int Length = 0;
                        if (remainingSiBytes.Length >= 5)
                            Length = GetMessageLength(remainingSiBytes);
                        if (Length <= 0 || Length > remainingSiBytes.Length - 5)
                        {
                            siBytes = null;
                            remainingSiBytes = null;
                            break;
                        }
                        byte[] TempData = new byte[Length];
                        System.Buffer.BlockCopy(remainingSiBytes, 5, TempData, 0, Length);
                        al.Add(TempData);

                        byte[] restBytes = new byte[remainingSiBytes.Length - Length - 5];
                        if (restBytes.Length == 0)
                        {
                            siBytes = null;
                            remainingSiBytes = null;
                            break;
                        }
                        System.Buffer.BlockCopy(remainingSiBytes, Length + 5, restBytes, 0, remainingSiBytes.Length - (Length + 5));
                        remainingSiBytes = restBytes;
                    }
                    if (bytData.Length == (siLength + 5))
                    {
                        bContinue = false;
                        siBytes = null;
                        remainingSiBytes = null;
                        break;
                    }

                    byte[] bytes = new byte[bytData.Length - (siLength + 5)];
                    System.Buffer.BlockCopy(bytData, siLength + 5, bytes, 0, bytData.Length - (siLength + 5));
                    siBytes = null;
                    bytData = bytes;
                }
            }
            tempMessage = null;
            bytData = null;
            return al;
        }
    }
}
