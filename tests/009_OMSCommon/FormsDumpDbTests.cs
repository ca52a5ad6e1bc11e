using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using RENBEMEX.OMS.Common;
using Xunit;

namespace Tests.OmsCommon
{
    public class Inspected
    {
        public int Price = 42;
        public string Symbol { get { return "ABC"; } }
    }

    public class FormsDumpDbTests
    {
        [Fact]
        public void PublishAndDumpErrorShowsTheDumpDialog()
        {
            List<Exception> errors = new List<Exception>();
            Exception ex = new Exception("outer", new Exception("inner cause"));
            ExceptionMgr.ErrorOccuredHandler h = e => { if (e == ex) lock (errors) errors.Add(e); };
            ExceptionMgr.RegisterErrorHandler(h);
            string shown = null;
            try
            {
                var closer = FormCloser.Start<frmDumpError>(f => shown = FormCloser.Find<TextBox>(f).Text, DialogResult.Cancel);
                ExceptionMgr.PublishAndDumpError("order failed", ex);
                Assert.True(closer.Join(20000));
            }
            finally { ExceptionMgr.UnRegisterErrorHandler(h); }
            Assert.Single(errors);
            Assert.StartsWith("Error: order failed" + Environment.NewLine + "Stack Trace: ", shown);
            Assert.Contains("inner cause", shown);
        }

        [Fact]
        public void ObjectRuntimeTrackerShowsAnObjectsMembers()
        {
            // Inspect keeps its last paths in the user's registry (under Mono: files in ~/.mono/registry).
            string key = Registry.CurrentUser.OpenSubKey("SOFTWARE") == null ? "SOFTWARE" : Registry.CurrentUser.OpenSubKey(@"SOFTWARE\RENBEMEX") == null ? @"SOFTWARE\RENBEMEX" : null;
            List<string> nodes = new List<string>();
            try
            {
                var closer = FormCloser.Start<ObjectRuntimeTracker>(f =>
                {
                    foreach (TreeNode n in FormCloser.Find<TreeView>(f).Nodes[0].Nodes)
                        nodes.Add(n.Text);
                }, DialogResult.OK);
                using (ObjectRuntimeTracker tracker = new ObjectRuntimeTracker())
                {
                    Assert.NotNull(tracker.Icon);
                    TreeNode plain = new TreeNode();
                    tracker.PopulateObject(new object(), plain);        // a plain object, as a lock field holds
                    Assert.Empty(plain.Nodes);
                    tracker.Inspect(new Inspected());
                }
                Assert.True(closer.Join(20000));
            }
            finally
            {
                if (key != null) Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            Assert.Contains(nodes, n => n.Contains("Price") && n.Contains("42"));
            Assert.Contains(nodes, n => n.Contains("Symbol") && n.Contains("ABC"));
        }

        [Fact]
        public void ProcessDumpGeneratorWritesACoreOfTheProcess()
        {
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(ProcessDumpGenerator.GenerateDumpFile(file));
                byte[] head = new byte[4];
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))   // closed by now
                {
                    Assert.True(fs.Length > 1000000);
                    fs.Read(head, 0, 4);
                }
                Assert.Equal(new byte[] { 0x7f, (byte)'E', (byte)'L', (byte)'F' }, head);
                Assert.False(ProcessDumpGenerator.GenerateDumpFile("/dev/full"));    // a write that fails for want of space
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void DBAccessorConnectsOnlyWithAServer()
        {
            DBAccessor db = new DBAccessor();
            Assert.False(db.EstablishConnection(""));
            // Nothing listens on port 1 of 127.0.0.1.
            DBException e = Assert.Throws<DBException>(() => db.EstablishConnection("Data Source=127.0.0.1,1;Connect Timeout=1;User ID=u;Password=p"));
            Assert.Equal("Connection Fail", e.Reason);
            Assert.Equal(db.GetLastError, e.Message);
        }

        [Fact]
        public void DBAccessorUpdatesADataSetByItsTablesName()
        {
            // With no changed rows the adapter needs no connection.
            DataSet named = new DataSet();
            named.Tables.Add("Orders");
            Assert.True(new DBAccessor().Update(named, "Orders"));
        }
    }
}
