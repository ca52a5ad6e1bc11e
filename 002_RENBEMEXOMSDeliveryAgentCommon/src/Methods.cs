using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Net;
using System.Threading;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	public class Methods
	{
		#region Variables
		static DateTime FromTime = DateTime.Parse("01-01-1970");
		public const short OFFSET_MESSAGECODE = 4;
		public const short OFFSET_MESSAGELENGTH = 17;
		public const short OFFSET_MARKETSEGMENT = 19;
		public const int SocketAsyncPoolInterval = 10000;
		public const short MESSAGE_HEADER_LENGTH = 21;
		public const int MULTICAST_TIMETOLIVE = 255;
		public static string DateFormat = "dd-MM-yyyy HH:mm:ss.ffff";
		static byte[] FillByteNum = new byte[]{(byte)'0',(byte)'0',(byte)'0',(byte)'0',(byte)'0'};
		#endregion

		#region Str Functions

		static string pad0 = "00000";
		static string pad1 = "0000";
		static string pad2 = "000";
		static string pad3 = "00";
		static string pad4 = "0";

		/// <summary>
		/// checks for s null or db null
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public static bool IsStringEmpty(object s)
		{
			if (s == null)
			{
				return true;
			}
			else
			{
				string _sLocal = s.ToString();
				if (_sLocal.Length == 0)
				{
					return true;
				}
			}

			return false;
		}

		public static void Round(ref long nValue, short nMultiplier)
		{
			if (nMultiplier > 0)
			{
				short remainder = Math.Abs((short)(nValue % nMultiplier));
				if (remainder > nMultiplier / 2)
					nValue = nValue + (nMultiplier - remainder);
				else
					nValue = nValue - remainder;
			}
		}

		/// <summary>
		/// Converts a byte array into a string. This function
		/// will parse the contents of byteArray till the first
		/// terminating character is encountered i.e. 0.
		/// </summary>
		/// <param name="byteArray">A byte array from which the
		/// string is to be extracted.</param>
		/// <returns>A string.</returns>
		public static string ConvertToString(byte[] byteArray)
		{
			if (byteArray == null)
				return "";
			int nLength = 0;
			System.Collections.IEnumerator enumByteArray = byteArray.GetEnumerator();
			enumByteArray.Reset();
			while (enumByteArray.MoveNext())
			{
				if ((byte)enumByteArray.Current == 0)
				{
					break;
				}
				nLength ++;
			}
			
			return (Encoding.ASCII.GetString(byteArray, 0, nLength));
		}

		public static string ConvertToString(byte[] byteArray, int offset, int length)
		{
			if(byteArray == null)
				return string.Empty;
			return (Encoding.ASCII.GetString(byteArray, offset, length)); 
		}

		public static void ConvertToByteArray(ref byte[] byteArray, 
			string str, int capacity)
		{
			if(str.Length>0)
			{
				byte [] bytes = Encoding.ASCII.GetBytes(str);
				int copyLength=Math.Min(bytes.Length,capacity);
				Array.Copy(bytes,0,byteArray,0,copyLength);
			}  
		}
        
		public static void ConvertToByteArray(ref byte[] byteArray, int offset, string str, int capacity)
		{
			if(str.Length>0)
			{
				byte [] bytes = Encoding.ASCII.GetBytes(str);
				int copyLength=Math.Min(bytes.Length,capacity);
				Buffer.BlockCopy(bytes,0,byteArray,offset,copyLength);
				while(copyLength<capacity)
				{
					byteArray[offset + copyLength] = 0; 
					copyLength++;
				}
			}  
		}

		#endregion

		#region Loggers

		/// <summary>
		/// For Logger
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static string GetFormattedStringForLogging(string message)
		{
			return GetFormattedStringForLogging(message, DateTime.Now);
		}

		public static string GetFormattedStringForLogging(string message, DateTime dt)
		{
			return dt.ToString(DateFormat) + "|" + message + Environment.NewLine;
		}

		#endregion

		#region Byte Functions
		/// <summary>
		/// For getter
		/// </summary>
		/// <param name="bytData"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string GetString(byte[] bytData, int offset, int len)
		{
			return Encoding.ASCII.GetString(bytData, offset, len);
		}

		/// <summary>
		/// For Setter
		/// </summary>
		/// <param name="bytData"></param>
		/// <param name="data"></param>
		public static void FillByteArray(ref byte[] bytData, string data)
		{
			byte [] bytes = System.Text.Encoding.ASCII.GetBytes(data);
			System.Buffer.BlockCopy(bytes, 0, bytData, 0, data.Length);			
		}

		/// <summary>
		/// for Setter
		/// </summary>
		/// <param name="data"></param>
		/// <param name="dataLen"></param>
		/// <returns></returns>
		public static byte[] GetByteArray(string data, int dataLen)
		{
			string s = new string(' ',(dataLen - (data.Length + 1)));
			data = data + s + (char)0;
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(data);
			return bytes;
		}

		/// <summary>
		/// for Getter
		/// </summary>
		/// <param name="dataLen"></param>
		/// <returns></returns>
		public static byte[] GetByteArray(int dataLen)
		{
			return new byte[dataLen];
		}

		public static short GetMessageCode(byte[] bytMessage, int offset)
		{
			short s = BitConverter.ToInt16(bytMessage, offset);
			s = IPAddress.NetworkToHostOrder(s);
			return s;
		}

		#endregion

		#region Struct Functions

		/// <summary>
		/// Converts a struct into an array of bytes.
		/// </summary>
		/// <param name="structure">A Data Transfer Object whose byte
		/// representation is required</param>
		/// <param name="StructByte">Contains the byte representation
		/// of the strucute</param>
		/// <returns>The byte representation of the structure.</returns>
		public static byte[] StructToBytes(object structure, out byte[] StructByte)
		{
			int nSize = Marshal.SizeOf(structure);
			StructByte = new byte[nSize];
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.StructureToPtr(structure, structPtr, false);
			Marshal.Copy(structPtr, StructByte, 0, nSize);
			Marshal.FreeCoTaskMem(structPtr);
			return StructByte;
		}

		/// <summary>
		/// Returns a byte array containing the structure
		/// </summary>
		/// <param name="structure">Structure.</param>
		public static byte[] StructToBytes(object structure)
		{
			int nSize = Marshal.SizeOf(structure);
			byte[] StructByte = new byte[nSize];
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.StructureToPtr(structure, structPtr, false);
			Marshal.Copy(structPtr, StructByte, 0, nSize);
			Marshal.FreeCoTaskMem(structPtr);
			return StructByte;
		}

		/// <summary>
		/// Copies the structure into buffer at offset and returns its size
		/// </summary>
		/// <param name="structure">Structure.</param>
		public static int StructToBytes(object structure, byte[] buffer, int offset)
		{
			int nSize = Marshal.SizeOf(structure);
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.StructureToPtr(structure, structPtr, false);
			Marshal.Copy(structPtr, buffer, offset, nSize);
			Marshal.FreeCoTaskMem(structPtr);
			return nSize;
		}

		/// <summary>
		/// Copies the structure into the item's data at offset and returns its size
		/// </summary>
		/// <param name="structure">Structure.</param>
		public static int StructToBytes(object structure, ILargeMemoryItem item, int offset)
		{
			int nSize = Marshal.SizeOf(structure);
			item.SetLength(offset + nSize);
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.StructureToPtr(structure, structPtr, false);
			Marshal.Copy(structPtr, item.Data, item.Start + offset, nSize);
			Marshal.FreeCoTaskMem(structPtr);
			return nSize;
		}

		
		/// <summary>
		/// Converts a struct into an array of bytes of the given length.
		/// </summary>
		/// <param name="structure">A Data Transfer Object whose byte
		/// representation is required</param>
		/// <param name="StructByte">Contains the byte representation
		/// of the strucute</param>
		public static void StructToBytes(object structure, out byte[] StructByte, int Length)
		{
			byte[] tmpBuffer = new byte[Length];
			int nSize = Marshal.SizeOf(structure);
			StructByte = new byte[nSize];

			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.StructureToPtr(structure, structPtr, false);
			Marshal.Copy(structPtr, StructByte, 0, nSize);
			Buffer.BlockCopy(StructByte, 0, tmpBuffer, 0, Math.Min(nSize, Length));
			Marshal.FreeCoTaskMem(structPtr);
			StructByte = tmpBuffer;
		}


		/// <summary>
		/// Returns a new structure with the data from
		/// byteArray.
		/// </summary>
		/// <param name="byteArray">Byte Array.</param>
		/// <param name="structType">Type of Structure.</param>
		/// <returns>A structure.</returns>
		public static Object BytesToStruct(byte[] byteArray, Type structType)
		{
			int nSize = Marshal.SizeOf(structType);
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.Copy(new byte[nSize], 0, structPtr, nSize);
			Marshal.Copy(byteArray, 0, structPtr, Math.Min(byteArray.Length, nSize));
			object structResult = Marshal.PtrToStructure(structPtr, structType);
			Marshal.FreeCoTaskMem(structPtr);
			return structResult;
		}

		/// <summary>
		/// Copies the data in byteArray to the
		/// structure.
		/// </summary>
		/// <param name="byteArray">Byte Array.</param>
		/// <param name="structType">Type of Structure.</param>
		public static void BytesToStruct(byte[] byteArray, Type structType, object obj)
		{
			int nSize = Marshal.SizeOf(structType);
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.Copy(new byte[nSize], 0, structPtr, nSize);
			Marshal.Copy(byteArray, 0, structPtr, Math.Min(byteArray.Length, nSize));
			Marshal.PtrToStructure(structPtr, obj);
			Marshal.FreeCoTaskMem(structPtr);
		}

		/// <summary>
		/// Returns a new structure with the data from
		/// byteArray starting at offset.
		/// </summary>
		/// <param name="byteArray">Byte Array.</param>
		/// <param name="structType">Type of Structure.</param>
		/// <returns>A structure.</returns>
		public static Object BytesToStruct(byte[] byteArray, Type structType, int offset)
		{
			int nSize = Marshal.SizeOf(structType);
			IntPtr structPtr = Marshal.AllocCoTaskMem(nSize);
			Marshal.Copy(byteArray, offset, structPtr, nSize);
			object structResult = Marshal.PtrToStructure(structPtr, structType);
			Marshal.FreeCoTaskMem(structPtr);
			return structResult;
		}

		#endregion

		#region Date Functions

		/// <summary>
		/// Returns to timestamp with reference to 1-1-1970
		/// </summary>
		/// <param name="dateTime">Time to convert.</param>
		/// <returns>Number of seconds since 1-1-1970</returns>
		public static int GetTimeInSeconds(DateTime dateTime)
		{
			return (int)(dateTime - FromTime).TotalSeconds;
		}

		/// <summary>
		/// Converts timestamp with reference to 1-1-1970 into a DateTime object
		/// </summary>
		/// <param name="Seconds">Timestamp with reference to 1-1-1970</param>
		/// <returns>DateTime object</returns>
		public static DateTime GetDateTime(int Seconds)
		{
			return DateTime.Parse("01-01-1970").AddSeconds(Seconds);
		}

		/// <summary>
		/// Converts timestamp with reference to 1-1-1970 into a DateTime object
		/// </summary>
		/// <param name="Seconds">Timestamp with reference to 1-1-1970</param>
		/// <returns>DateTime object</returns>
		public static DateTime GetDateTime(uint Seconds)
		{
			return DateTime.Parse("01-01-1970").AddSeconds(Seconds);
		}

		/// <summary>
		/// Formats dates in the formatStyle. All avaliable specifiers can
		/// be obtained by pressing the F1 key on the formatStyle param.
		/// </summary>
		/// <param name="formatStyle">Type of date format.</param>
		/// <param name="dateToFormat">Date/Time to Format.</param>
		/// <param name="upper">Specifies the case of the result. Set
		/// this to true if the returned string should be in uppercase.</param>
		/// <returns>The formatted date.</returns>
		public static string FormatDate(string formatStyle, DateTime dateToFormat,
										bool upper)
		{
			string formattedDate = dateToFormat.ToString(formatStyle);
			if(upper)
			{
				return formattedDate.ToUpper();
			}
			else
			{
				return formattedDate.ToString();
			}
			
		}

		/// <summary>Formats dates in the formatStyle. All avaliable specifiers can
		/// be obtained by pressing the F1 key on the formatStyle param.
		/// </summary>
		/// <param name="formatStyle">Type of date format.</param>
		/// <param name="dateToFormat">Date/Time to Format.</param>
		/// <param name="upper">Specifies the case of the result. Set
		/// this to true if the returned string should be in uppercase.</param>
		/// <returns>The formatted date.</returns>
		public static string FormatDate(string formatStyle, int ticks,
			bool upper)
		{
			DateTime dateToFormat = GetDateTime(ticks);
			string formattedDate = dateToFormat.ToString(formatStyle);
			if(upper)
			{
				return formattedDate.ToUpper();
			}
			else
			{
				return formattedDate.ToString();
			}
			
		}
		#endregion
	
		#region Numeric Functions

		/// <summary>
		/// Formats a number to the specified number af places after
		/// the decimal point.
		/// </summary>
		/// <param name="o">The number to format.</param>
		/// <param name="places">Decimal places, after which point, to
		/// obatin as part of the result.</param>
		/// <returns>A string containing the formatted number.</returns>
		public static string FormatPrice(object o, int places)
		{
			if(o is decimal)
				return FormatPrice((decimal)o, places);	
			else if (o is int)
				return FormatPrice((int)o, places);	
			else if (o is double)
				return FormatPrice((double)o, places);	
			else 
				return "";

		}

		/// <summary>
		/// Formats a number to the specified number af places after
		/// the decimal point.
		/// </summary>
		/// <param name="o">The number to format.</param>
		/// <param name="places">Decimal places, after which point, to
		/// obatin as part of the result.</param>
		/// <returns>A string containing the formatted number.</returns>
		public static string FormatPrice(int i, int places)
		{
			return i.ToString(GetDigitsAfterDecimalFormatString(places));	
		}

		/// <summary>
		/// Formats a number to the specified number af places after
		/// the decimal point.
		/// </summary>
		/// <param name="o">The number to format.</param>
		/// <param name="places">Decimal places, after which point, to
		/// obatin as part of the result.</param>
		/// <returns>A string containing the formatted number.</returns>
		public static string FormatPrice(decimal i, int places)
		{
			return i.ToString(GetDigitsAfterDecimalFormatString(places));	
		}

		/// <summary>
		/// Formats a number to the specified number af places after
		/// the decimal point.
		/// </summary>
		/// <param name="o">The number to format.</param>
		/// <param name="places">Decimal places, after which point, to
		/// obatin as part of the result.</param>
		/// <returns>A string containing the formatted number.</returns>
		public static string FormatPrice(double i, int places)
		{
			return i.ToString(GetDigitsAfterDecimalFormatString(places));	
		}

		/// <summary>
		/// A decimal formatting string with the given number of places after the decimal point
		/// </summary>
		/// <param name="places"></param>
		/// <returns></returns>
		public static string GetDigitsAfterDecimalFormatString(int places)
		{
			string _s = new string('0', places);
			return "0." + _s;
		}

		#endregion

		#region Fixed Functions

		/// <summary>
		/// Converts a given integer object to Thousands (e.g. 1400 => 1.4)
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		public static double InThousands(object val)
		{
			if(val==System.DBNull.Value)
				return (double)0;
			else
			{
				int i = (int) val;
				return i / 1000.0d;				
			}

		}

		#endregion

		#region Method for Date and time

		/// <summary>
		/// Returns datetime string
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public static string FormatDateTime(object i)
		{
			return i.ToString();
		}

		#endregion
		
		/// <summary>
		/// Serializes an Array List object
		/// </summary>
		/// <param name="list">ArrayList Object to Serialize</param>
		/// <param name="filepath">Filepath to save the Serialized Object</param>
		public static void SerializeArrayList(ArrayList list, string filepath)
		{
			StreamWriter writer = new StreamWriter(filepath, false, Encoding.ASCII);
			XmlSerializer s = new XmlSerializer(typeof(ArrayList));
			s.Serialize(writer, list);
			writer.Close();
		}

		/// <summary>
		/// De-serializes a Array List object
		/// </summary>
		/// <param name="filepath">Filepath of the file having Serialized data</param>
		/// <returns></returns>
		public static ArrayList DeSerializeArrayList(string filepath)
		{
			Type t = typeof(ArrayList);
			XmlSerializer s = new XmlSerializer(t);
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			ArrayList list;
			using (StreamReader reader = new StreamReader(filepath, Encoding.ASCII))
			using (XmlReader xmlReader = XmlReader.Create(reader, settings))
			{
				list =(ArrayList) s.Deserialize(xmlReader);
			}
			return list;
		}

		public static string GetUniqueID()
		{
			return "M" + GetTimeInSeconds(DateTime.Now);
		}

		#region FastMethod

		public static void PadLeft(int dataLen, byte[] buffer, int offset)
		{
			int digit = 0;
			int position = offset + 5;
			while (dataLen != 0)
			{
				dataLen = Math.DivRem(dataLen, 10, out digit);
				buffer[--position] = (byte)(digit + 48);
			}
			while (position != offset)
				buffer[--position] = 48;
		}

		public static void PadlMemoryStream(int value, MemoryStream stream)
		{
			lock(FillByteNum)
			{
				PadLeft(value, FillByteNum, 0);
				stream.Write(FillByteNum, 0, 5);
			}
		}
		
		public static string PadLeftex(int i)
		{
			String str = i.ToString().Trim();
			switch (str.Length)
			{
				case 0 : return pad0;
				case 1 : return pad1 + str;
				case 2 : return pad2 + str;
				case 3 : return pad3 + str;
				case 4 : return pad4 + str;
				default: return str;
			}
		}

		public static int ToInt32(byte[] databytes, int offset, int length)
		{
			int result = 0;
			for (int i = offset, j = 0; j < length ; i++, j++)
			{
				result *=10;
				result += databytes[i]-48;
			}
			return result;
		}

		public static int ToInt32Fixed(byte[] databytes, int offset)
		{
			int result = 0;
			int i = offset;
			result *=10;
			result += databytes[i]-48;
			i++;
			result *=10;
			result += databytes[i]-48;
			i++;
			result *=10;
			result += databytes[i]-48;
			i++;
			result *=10;
			result += databytes[i]-48;
			i++;
			result *=10;
			result += databytes[i]-48;
			return result;
		}
		#endregion

		public static int isLength(byte[] data, int offset, int len)
		{
			int result = 0;
			int i = offset;
			// bit is a space so it is invalid
			if (data[offset] != (byte)'0') return -1;
			
			for (int j=0; j< len; j++, i++)
			{
				if (data[offset + j] < ((byte)'0') || data[offset + j] > ((byte)'9')) return -1;
				result *=10;
				result += data[i]-48;
			}
			return result;
		}

		public static int isLengthFixed(byte[] data, int offset)
		{
			int result = 0;
			int i = offset;
			// bit is a space so it is invalid
			{
				if ((data[i] >= ((byte)'0')) && (data[i] <= ((byte)'9')))
				{
					result *=10;
					result += data[i]-48;
				}
				else if (data[i] != ((byte)'0'))
				{
					return -1;
				}
			}
			i++;
			if ((data[i] >= ((byte)'0')) && (data[i] <= ((byte)'9')))
			{
				result *=10;
				result += data[i]-48;
			}
			else if (data[i] != ((byte)'0'))
			{
				return -1;
			}
			i++;
			if ((data[i] >= ((byte)'0')) && (data[i] <= ((byte)'9')))
			{
				result *=10;
				result += data[i]-48;
			}
			else if (data[i] != ((byte)'0'))
			{
				return -1;
			}
			i++;
			if ((data[i] >= ((byte)'0')) && (data[i] <= ((byte)'9')))
			{
				result *=10;
				result += data[i]-48;
			}
			else if (data[i] != ((byte)'0'))
			{
				return -1;
			}
			i++;
			if ((data[i] >= ((byte)'0')) && (data[i] <= ((byte)'9')))
			{
				result *=10;
				result += data[i]-48;
			}
			else if (data[i] != ((byte)'0'))
			{
				return -1;
			}

			return result;
		}

		public static double GetElapsedMillisecs()
		{
			DateTime now = DateTime.Now;
			return (now - StartTime).TotalMilliseconds;			
		}

		public static double GetElapsedNanosecs()
		{
			return 0;			
		}

		static DateTime StartTime = DateTime.Now;

		// This method checks for a previous instance
		// of the application started from the same directory.
		static Mutex instanceMutex;
		public static bool AppPrevInstanceExists()
		{
			bool createdNew;
			string mutexName = Environment.CurrentDirectory.Replace("\\"," ");
			mutexName = mutexName.Replace(":"," ");
			instanceMutex = new Mutex(true, mutexName, out createdNew);
			return (!createdNew);
		}

		public static unsafe void SetBytes(byte[] bytes, int offset, long value)
		{ 
			fixed (byte* b = bytes) 
				*(long*)(b + offset) = value; 
		}
		
		public static void SetBytes (byte[] bytes, int offset, string value)
		{
			byte[] conv_bytes = System.Text.Encoding.Default.GetBytes(value);
			System.Buffer.BlockCopy(conv_bytes, 0, bytes, offset, conv_bytes.Length);
		}
	
		public static void SetBytes(byte[] bytes, int offset, char value)				{ SetBytes(bytes, offset, (short)value); }
		public static void SetBytes(byte[] bytes, int offset, byte[] value)				{ System.Buffer.BlockCopy(value, 0, bytes, offset, value.Length); }
		public static unsafe void SetBytes(byte[] bytes, int offset, short value)		{ fixed (byte* b = bytes) *(short*)(b + offset) = value; }
		public static unsafe void SetBytes(byte[] bytes, int offset, int value)			{ fixed (byte* b = bytes) *(int*)(b + offset) = value; }
		public static void SetBytes(byte[] bytes, int offset, ushort value)				{ SetBytes(bytes, offset, (short)value); }
		public static void SetBytes(byte[] bytes, int offset, uint value)				{ SetBytes(bytes, offset, (int)value); }
		public static void SetBytes(byte[] bytes, int offset, ulong value)				{ SetBytes(bytes, offset, (long)value); }
		public static unsafe void SetBytes(byte[] bytes, int offset, float value)		{ SetBytes(bytes, offset, *(int*)&value); }
		public static unsafe void SetBytes(byte[] bytes, int offset, double value)		{ SetBytes(bytes, offset, *(long*)&value); }

		public static short GetShort(byte[] bytes, int offset) { return BitConverter.ToInt16(bytes, offset); }
		public static int GetInt(byte[] bytes, int offset) { return BitConverter.ToInt32(bytes, offset); }
		public static long GetLong(byte[] bytes, int offset) { return BitConverter.ToInt64(bytes, offset); }
	}

}
