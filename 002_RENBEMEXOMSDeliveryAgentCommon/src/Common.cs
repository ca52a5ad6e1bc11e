/*
 * Shared utilities for the delivery agent: error publishing, a logon exception, a modal text
 * prompt, a pooled byte-buffer allocator and two file writers. ExceptionMgr sends error text to
 * Notifier and then passes the Exception to every handler added through RegisterErrorHandler.
 * LargeMemoryPool carves large byte arrays into fixed-size LargeMemoryItem slices and keeps them
 * in a concurrent queue. Callers get a slice with GetMemory, fill and read it through the item's
 * copy and To* methods, and return it with FreeMemory or Dispose. Logger and Fileex wrap
 * auto-flushing StreamWriters, the first appending timestamped lines and the second recreating its
 * file.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Cryptography;
using System.Diagnostics;
using RENBEMEX.OMS.DeliveryAgent.Common;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	#region ExceptionMgr
	/// <summary> 
	///  Publishes errors through the Notifier and passes them on to the registered error handler.
	/// </summary>
	public class ExceptionMgr
	{
		public ExceptionMgr()
		{
		}
		/// <summary>
		/// Every registered handler receives the same Exception instance that was published.
		/// </summary>
		public delegate void ErrorOccuredHandler(Exception error);
		/// <summary>
		/// Multicast delegate shared by all Publish overloads; it stays null until
		/// RegisterErrorHandler is first called.
		/// </summary>
		private static ErrorOccuredHandler _registeredHandler;
		static ExceptionMgr()
		{
		}

		/// <summary>
		/// Sends the plain text to Notifier.Notify rather than NotifyError, then hands handlers an
		/// Exception built from that text.
		/// </summary>
		public static void Publish(string _message)
		{
			Notifier.Notify(_message);
			// The exception is created but never thrown, so handlers see a null StackTrace on it.
			Exception exep=new Exception(_message);
			raiseDelegate(exep);
		}
		public static void Publish(string source, Exception error)
		{
			// Source and message, then the stack trace, go out as two separate NotifyError calls.
			Notifier.NotifyError( source + ":" + error.Message);
			
			Notifier.NotifyError("Stack Trace : " + error.StackTrace);
			raiseDelegate(error);
		}

		public static void Publish(Exception error)
		{
			Notifier.NotifyError(GetPublishString(error));
			raiseDelegate(error);
		}

		/// <summary>
		/// Builds a report for the exception and then recurses into InnerException, so the text
		/// always ends with "No inner Exceptions". An exception with one inner exception yields
		/// outer header and frames, inner header and frames, then that closing line.
		/// </summary>
		public static string GetPublishString(Exception error)
		{
			string resultStr = "";
			if (null == error)
			{
				resultStr += ("No inner Exceptions");
				return resultStr;
			}
			else
			{
				StackFrame _frame;
				resultStr+="Error Occured : " + Environment.NewLine +
					"-----------------------------------------" + Environment.NewLine +
					DateTime.Now.ToString(Methods.DateFormat) + ": " + 
					error.ToString() + Environment.NewLine;
				// Frame indexes count from this method. Each recursive call sits one frame deeper,
				// so the same indexes land one frame nearer this method than they did in the
				// caller.
				_frame=new StackFrame(3);
				resultStr += GetStackString(_frame) + Environment.NewLine;

				_frame=new StackFrame(4);
				resultStr += GetStackString(_frame) + Environment.NewLine;

				_frame=new StackFrame(5);
				// Recursion ends when InnerException is null, which takes the early-return branch
				// above.
				resultStr += GetPublishString(error.InnerException);
				return resultStr;
			}

		}
		private static string GetStackString(StackFrame _frame)
		{
			string strTemp="";
			if(_frame!=null)
			{
				
				// Prefixes the frame with the operating-system thread id so interleaved reports
				// from several threads can be told apart.
				strTemp += "\t at Thread :" + AppDomain.GetCurrentThreadId().ToString()+"\t"+_frame.ToString();
			}
			else
			{
				strTemp="No Stack frame";
			}
			return strTemp;
		}
		/// <summary>
		/// Only the type's short Name is used, without its namespace.
		/// </summary>
		public static void Publish(Type source, Exception error)
		{
			Notifier.NotifyError(source.Name + ":" + error.Message);
			Notifier.NotifyError("Stack Trace : " + error.StackTrace);
			raiseDelegate(error);
			
		}
		public static void Publish(System.Reflection.MemberInfo _memberinfo, Exception error)
		{
			// The labels and values are joined with no separators or line breaks into one
			// notification.
			string msg="Error Occured : =========================================" +
				"Class : "+_memberinfo.DeclaringType.Name +
				"Method : "+_memberinfo.Name +
				"Message : "+error.Message +
				"Stack Trace : "+error.StackTrace +
				"=========================================";
			Notifier.NotifyError(msg);
			Notifier.NotifyError("Stack Trace : " + error.StackTrace);
			raiseDelegate(error);
		}
		/// <summary>
		/// The signature matches UnhandledExceptionEventHandler, so it can be attached to
		/// AppDomain.UnhandledException. It assumes ExceptionObject is an Exception; any other
		/// object makes the cast throw.
		/// </summary>
		public static void UnHandledExceptionHandler(object sender,UnhandledExceptionEventArgs error)
		{
			Notifier.NotifyError(((Exception)error.ExceptionObject).Message);
			Notifier.NotifyError(((Exception)error.ExceptionObject).StackTrace);
			raiseDelegate((Exception)error.ExceptionObject);
		}
		/// <summary>
		/// Invokes handlers in registration order; if one throws, later handlers are skipped and
		/// the exception reaches the Publish caller.
		/// </summary>
		private static void raiseDelegate(Exception _error)
		{
			if(_registeredHandler!=null)
				_registeredHandler(_error);
		}
		/// <summary>
		/// Delegates are combined, not replaced, so registering the same handler twice makes it run
		/// twice per error.
		/// </summary>
		public static void RegisterErrorHandler(ErrorOccuredHandler _handler)
		{
			_registeredHandler+=_handler;
		}
	}


	#endregion

	#region OMSLogon Exception
	public class OMSLogonExeception : Exception
	{
		public OMSLogonExeception():base("Logon Authentication Failure with OMS...")
		{
				
		}
		/// <summary>
		/// The caller's text is appended directly after the fixed prefix, with no separator.
		/// </summary>
		public OMSLogonExeception(string errorstring):base("Logon Authentication Failure with OMS..."+errorstring)
		{
		}
	}
	#endregion

	#region CPickPublishInputBox
	/// <summary>
	/// Small fixed-size modal dialog with a message label, one text box and OK/Cancel buttons.
	/// </summary>
	public class InputBox : System.Windows.Forms.Form
	{
		#region Controls
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.TextBox textInput;
		#endregion
		private System.ComponentModel.Container components = null;

		#region ReturnText
		public string ReturnText
		{
			get{return textInput.Text;}
		}
		#endregion

		#region Constructor
		public InputBox(string message, string title, string input)
		{
			InitializeComponent();

			textInput.Text	 = input;
			labelMessage.Text = message;
			this.Text		  = title;
		}
		#endregion

		/// <summary>
		/// The input argument is overwritten with the text box contents whichever button closed the
		/// dialog, so callers must check the returned DialogResult before trusting it.
		/// </summary>
		public static DialogResult ShowInputBox(string message, string title, ref string input)
		{
			InputBox _InputBox = new InputBox(message, title, input);

			DialogResult result = _InputBox.ShowDialog();

			input = _InputBox.ReturnText;
			return result;
		}

		
		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region InitializeComponent - draw the form
		/// <summary>
		/// Both buttons carry a DialogResult, so clicking either closes the modal dialog with that
		/// result; AcceptButton makes Enter act as OK. The label text set here is replaced by the
		/// constructor's message.
		/// </summary>
		private void InitializeComponent() {

			//chargings form
			this.labelMessage = new System.Windows.Forms.Label();
			this.textInput = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//labelmessage
			this.labelMessage.Font = new System.Drawing.Font("Times New Roman", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelMessage.Location = new System.Drawing.Point(13,16);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(264, 72);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "Please enter the IPAddress:Port eg. 192.168.12.22:8080";

			//inputTextBox
			this.textInput.Location = new System.Drawing.Point(13, 96);
			this.textInput.Name = "textInput";
			this.textInput.Size = new System.Drawing.Size(336, 20);
			this.textInput.TabIndex = 1;
			this.textInput.Text = "";

			//okButton
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(290, 12);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(62, 24);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";

			//buttonCancel
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(290, 41);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(62, 24);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";

			//Form1
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 127);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.buttonOK,
																		  this.textInput,
																		  this.labelMessage,
																		  this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBox";
			this.Text = "InputBox";
			this.ResumeLayout(false);
		}
		#endregion
	}
	#endregion

	#region LargeMemeryItem
	/// <summary>
	/// One window of a shared pool array, from Start for Capacity bytes, of which the first Length
	/// bytes hold data. Several items can share the same Data array, so all reads and writes are
	/// offset by m_Start.
	/// </summary>
	internal sealed class LargeMemoryItem : ILargeMemoryItem, IDisposable,ITCPData
    {
        private int m_Length = 0;
        private int m_Capacity = 0;
        private byte[] m_Data;
        private object m_UserObject;
        private int m_Start;
        /// <summary>
        /// Owned while handed out by GetMemory; Free after it is returned.
        /// </summary>
        private LargeMemoryState State = LargeMemoryState.Free;
        private LargeMemoryPool Pool;

        public byte[] Data { get { return m_Data; } }

        public object UserObject
        {
            get { return m_UserObject; }
            set { m_UserObject = value; }
        }

        private byte[] ItemData
        {
            get
            {
                byte[] data = new byte[m_Length];
                Buffer.BlockCopy(Data, Start, data, 0, m_Length);
                return data;
            }
        }

        public int Start
        {
            get { return m_Start; }
        }
        public int Length {
            get { return m_Length; }
        }

        /// <summary>
        /// Lets a caller that wrote directly into Data at Start record how many bytes are valid;
        /// only the upper bound is checked.
        /// </summary>
        public void SetLength(int len) {
            if (len > Capacity) throw new IndexOutOfRangeException("len exceeds capacity while SetLength");
            m_Length = len;
        }

        public int Capacity
        {
            get { return m_Capacity; }
        }

        internal LargeMemoryItem(LargeMemoryPool pool, byte[] data, int start, int capacity)
        {
            Pool = pool;
            m_Data = data;
            m_Start = start;
            m_Capacity = capacity;
        }

        /// <summary>
        /// Called by the pool as the item is handed out.
        /// </summary>
        internal void Block()
        {
            State = LargeMemoryState.Owned;
        }

        /// <summary>
        /// Resets Length and the user object so the next borrower starts empty; the bytes in Data
        /// are left as they were.
        /// </summary>
        internal void Free()
        {
            State = LargeMemoryState.Free;
            m_Length = 0;
            m_UserObject = null;
        }

        /// <summary>
        /// Returns this item to the pool that created it, whose queue takes it back for reuse.
        /// </summary>
        public void FreeMemory()
        {
            UserObject = null;
            Pool.FreeMemory(this);
        }

        public void Dispose()
        {
            FreeMemory();
        }

		/// <summary>
		/// Writes at this item's Start, not at index 0 of Data, and replaces Length with srcLen.
		/// </summary>
		public void CopyMemory(byte[] src, int srcOffset, int srcLen)
		{

			
			if (srcLen > m_Capacity) throw new IndexOutOfRangeException("srcLen exceeds capacity while copymemory in largememoryitem");
			Buffer.BlockCopy(src, srcOffset, m_Data, m_Start, srcLen);
			m_Length = srcLen;
		}

		/// <summary>
		/// Always copies from the beginning of the item's data; srcLen may be shorter than Length
		/// but not longer.
		/// </summary>
		public void CopyMemoryTo(byte[] dest, int destOffset, int srcLen)
		{
			if (srcLen > m_Length) throw new IndexOutOfRangeException("srcLen exceeds Length while copymemoryto in largememoryitem");
			Buffer.BlockCopy(m_Data, m_Start, dest, destOffset, srcLen);
			
		}

        public short ToInt16(int offset)
        {
            // Start cancels on both sides, so the check is offset + 2 > Length. With Length 10,
            // ToInt32(6) reads bytes 6–9, while ToInt32(7) throws.
            if (m_Start + offset + 2 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to INT16, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToInt16(m_Data, m_Start + offset);
        }
        public int ToInt32(int offset)
        {
            if (m_Start + offset + 4 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to INT32, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToInt32(m_Data, m_Start + offset);
        }
        public long ToInt64(int offset)
        {
            if (m_Start + offset + 8 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to INT64, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToInt64(m_Data, m_Start + offset);
        }
        public char ToChar(int offset)
        {
            if (m_Start + offset + 1 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to Char, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToChar(m_Data, m_Start + offset);
        }
        public double ToDouble(int offset)
        {
            if (m_Start + offset + 8 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to Double,  m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToDouble(m_Data, m_Start + offset);
        }
        public string ToBString(int offset, int length)
        {
            if (m_Start + offset + length > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to BSTring, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            // BitConverter.ToString yields hyphen-separated hex pairs such as "0A-1B", not decoded
            // text.
            return BitConverter.ToString(m_Data, m_Start + offset, length);


        }
        public ushort ToUInt16(int offset)
        {
            if (m_Start + offset + 2 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to UINT16, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToUInt16(m_Data, m_Start + offset);
        }
        public uint ToUInt32(int offset)
        {
            if (m_Start + offset + 4 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to UINT32, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToUInt32(m_Data, m_Start + offset);
        }
        public ulong ToUInt64(int offset)
        {
            if (m_Start + offset + 8 > m_Start + Length) throw new IndexOutOfRangeException(string.Format("Index out of range while converting to UINT64, m_Start {0} offset {1} Length {2}", m_Start, offset, Length));
            return BitConverter.ToUInt64(m_Data, m_Start + offset);
        }
		/// <summary>
		/// Copies exactly Length bytes and returns that count; CopyTCPData on another item calls
		/// this to fill its slice.
		/// </summary>
		public int CopyData(byte[] data, int destOffset)
		{
			Buffer.BlockCopy(m_Data, m_Start, data, destOffset, m_Length);
			return m_Length;
		}
		public int CopyData(MemoryStream data, int destOffset, bool appendLen)
		{
			throw new NotImplementedException("Not Implemented");
		}

		public int CopyTCPData(ITCPData data)
		{
			// Length is taken from the source first, then the source writes its bytes at this
			// item's Start. As in CopyMemory, a source longer than Capacity is refused.
			if (data.Length > m_Capacity) throw new IndexOutOfRangeException("data length exceeds capacity while copytcpdata in largememoryitem");
			m_Length = data.Length;
			data.CopyData(this.Data, this.m_Start);
			return Length;
		}

    }
	#endregion

	#region LargeMemoryPool
	/// <summary>
	/// Allocator of fixed-size byte slices, grown one rounded array at a time and never shrunk.
	/// </summary>
	public sealed class LargeMemoryPool
    {
        #region Constants
        private const int MINIMUM_OBJECTSIZE_LOH = 88064;
		public IList<byte[]> ByteArrayList;
        #endregion
        private ConcurrentQueue<LargeMemoryItem> MemoryItems;
        private int ItemSize = 8192;
        private int PoolSize = 0;
        private long PoolFootPrint = 0;
        private object LockObject;
        private int m_CountOfPoolItemsUsed = 0;
        private int m_CountOfPoolItemsFreed = 0;
        /// <summary>
        /// Every constructed pool adds itself here so the static ToString can report all pools.
        /// </summary>
        public static List<LargeMemoryPool> ListOfMemoryPools = new List<LargeMemoryPool>();

        public static LargeMemoryPool Instance = null;


		/// <summary>
		/// Holds a GCHandle for each regular pool array, keeping those arrays reachable for the
		/// life of the pool.
		/// </summary>
		List<GCHandle> handles = new List<GCHandle>();
        #region LargeMemoryPool
        public LargeMemoryPool(int itemSize, int poolSize)
        {
            LockObject = new Object();
            ItemSize = itemSize;
            // Only a starting capacity for ByteArrayList. Integer division happens before
            // doubling: poolSize 100 and itemSize 8192 give 819200 / 88064 = 9, times 2 = 18.
            int arrayCount = (poolSize * itemSize) / MINIMUM_OBJECTSIZE_LOH * 2;
            ByteArrayList = new List<byte[]>(arrayCount);
            MemoryItems = new ConcurrentQueue<LargeMemoryItem>();
            AddMemory();

            // Takes one item and returns it at once, which moves it to the back of the queue and
            // raises both the used and freed counters to 1.
            ILargeMemoryItem memItem = GetMemory(0);
            memItem.FreeMemory();
            ListOfMemoryPools.Add(this);
        }
        #endregion

        #region AddMemory
        private void AddMemory()
        {
            // Rounds the array size up to a whole number of items. With ItemSize 8192 the
            // remainder is 6144, so each array is 88064 + 2048 = 90112 bytes, which is 11 items.
            int remainder = MINIMUM_OBJECTSIZE_LOH % ItemSize;
            int eachArraySize = MINIMUM_OBJECTSIZE_LOH;
            if (remainder != 0)
                eachArraySize = MINIMUM_OBJECTSIZE_LOH + (ItemSize - remainder);
            // At least one array per call; PoolSize is never set above 0, so the product
            // never exceeds eachArraySize and a call adds one array.
            int eachPoolInBytes = Math.Max(PoolSize * ItemSize, eachArraySize);

            for (int iArray = 0; iArray < eachPoolInBytes; iArray += eachArraySize)
            {
                byte[] data = new byte[eachArraySize];
				// GCHandle.Alloc with the default Normal type keeps the array alive but does not
				// pin it.
				handles.Add(GCHandle.Alloc(data));
                // ByteArrayList is a plain List read by ToString under this same lock.
                lock (LockObject)
                {
                    ByteArrayList.Add(data);
                }
                PoolFootPrint += eachArraySize;
                // Each item gets a distinct offset into the same array, stepping by ItemSize.
                for (int i = 0; i < eachArraySize; i += ItemSize)
                {
                    LargeMemoryItem item = new LargeMemoryItem(this, data, i, ItemSize);

                    MemoryItems.Enqueue(item);
                }

            }
        }
        /// <summary>
        /// Oversized requests get a dedicated array of exactly that size as one item. FreeMemory
        /// later enqueues it into the shared queue with its larger Capacity, so a later GetMemory
        /// may receive it.
        /// </summary>
        private LargeMemoryItem AddUnExpectedMemory(int unExpectedSize)
        {
            byte[] data = new byte[unExpectedSize];
            lock (LockObject)
            {
                ByteArrayList.Add(data);
            }

            PoolFootPrint += unExpectedSize;

            LargeMemoryItem item = new LargeMemoryItem(this, data, 0, unExpectedSize);
            return item;
        }

        #endregion

        #region GetMemory
        /// <summary>
        /// A request of 0 up to ItemSize takes a slice from the queue; anything larger gets its own
        /// array. The returned item has Length 0 until the caller writes to it.
        /// </summary>
        public ILargeMemoryItem GetMemory(int expectedSize)
        {
            LargeMemoryItem item;
            if (expectedSize <= ItemSize)
            {
                if (MemoryItems.IsEmpty)
                {
                    // Another thread may drain the queue between IsEmpty and TryDequeue, so each
                    // failed dequeue adds memory before it is retried.
                    AddMemory();
                }
                while (!MemoryItems.TryDequeue(out item)) AddMemory();
            }
            else
                item = AddUnExpectedMemory(expectedSize);

            // Marks the item Owned and counts it with Interlocked, because GetMemory can run on
            // several threads.
            item.Block();
            Interlocked.Increment(ref m_CountOfPoolItemsUsed);
            return item;
        }
        #endregion

        #region FreeMemory
        /// <summary>
        /// Accepts only items created by a LargeMemoryPool; any other ILargeMemoryItem fails the
        /// cast.
        /// </summary>
        public void FreeMemory(ILargeMemoryItem memoryItem)
        {
            LargeMemoryItem item = (LargeMemoryItem)memoryItem;
            Interlocked.Increment(ref m_CountOfPoolItemsFreed);
            item.Free();
            MemoryItems.Enqueue(item);
        }
        #endregion
        #region ToString
        /// <summary>
        /// Static and declared with new, so it hides object.ToString and must be called as
        /// LargeMemoryPool.ToString().
        /// </summary>
        public static new string ToString()
        {
            StringBuilder sblog = new StringBuilder();
            for (int loop = 0; loop < ListOfMemoryPools.Count; loop++)
            {
                LargeMemoryPool _memoryPool = ListOfMemoryPools[loop];
                lock (_memoryPool.LockObject)
                {
                    // "Pool count" is the number of backing arrays, oversized ones included, not
                    // the number of items.
                    sblog.AppendLine(string.Format("Memory Pool - Item Size {0}, Pool count {1}, Used count {2}, Freed count {3}, Memory Footprint {4}", _memoryPool.ItemSize, _memoryPool.ByteArrayList.Count, _memoryPool.m_CountOfPoolItemsUsed, _memoryPool.m_CountOfPoolItemsFreed, _memoryPool.PoolFootPrint));
                }
            }
            return sblog.ToString();
        }
        #endregion
    }
	#endregion

	#region Logger
	/// <summary>
	/// Thread-aware text log that appends to an existing file.
	/// </summary>
	public class Logger
	{
		System.IO.StreamWriter  logfile;
		
		static Logger()
		{
		}

		object writeLock=new object();
		public Logger(string fileName)
		{

			// Append keeps earlier content, FileShare.ReadWrite lets other processes open the file
			// while it is written, and AutoFlush pushes every write to disk at once.
			System.IO.FileStream  filestream = new System.IO.FileStream(fileName ,System.IO.FileMode.Append  , System.IO.FileAccess.Write ,System.IO.FileShare.ReadWrite);
			logfile=new System.IO.StreamWriter(filestream);
			logfile.AutoFlush=true;
		}
		/// <summary>
		/// Each line becomes "timestamp|text", using the format in Methods.DateFormat; the lock
		/// keeps concurrent lines from interleaving.
		/// </summary>
		public void WriteLine(string s)
		{
			if(logfile!=null)
			{
				lock(writeLock)
				{
					string _info=DateTime.Now.ToString(Methods.DateFormat);
					logfile.WriteLine(_info + "|" + s);
				}
			}
		}
		/// <summary>
		/// Uses DateTime's default culture format and adds no newline; it takes no lock, unlike
		/// WriteLine.
		/// </summary>
		public void Write(string s)
		{
			if(logfile!=null)
			{
				logfile.Write(DateTime.Now.ToString()+"|");
				logfile.Write(s);
			}
		}
	}
	#endregion

	#region Fileex
	/// <summary>
	/// Writer that creates a fresh file, making its folder first if needed.
	/// </summary>
	public class Fileex
	{
		StreamWriter  logfile;
		
		public Fileex(string strpath)
		{
			string strDir = Path.GetDirectoryName(strpath);

			if (!Directory.Exists(strDir))
			{
				Directory.CreateDirectory(strDir);
			}
			// FileMode.Create truncates an existing file, so each instance starts it empty.
			System.IO.FileStream  filestream = new System.IO.FileStream(strpath ,System.IO.FileMode.Create  , System.IO.FileAccess.Write ,System.IO.FileShare.ReadWrite);
			logfile=new System.IO.StreamWriter(filestream);
			logfile.AutoFlush=true;
		}
		public void Write(string s)
		{
			logfile.Write(s);
		}
		public void Close()
		{
			logfile.Close();
		}
	}
	#endregion

	#region MarshaledOffsetAttribute
	/// <summary>
	/// Carries no data; code marks members with it and detects it by reflection.
	/// </summary>
	public class MarshaledOffsetAttribute : Attribute
	{
		public MarshaledOffsetAttribute()
		{
		} 
	}
	#endregion


}
