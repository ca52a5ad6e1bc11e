using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace RENBEMEX.OMS.Common
{
	public class ObjectRuntimeTracker : System.Windows.Forms.Form, IObjectInspector
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Button buttonGetObject;
		private System.Windows.Forms.TextBox textBoxSearchString;
		private System.Windows.Forms.ListBox listBoxSearchResults;
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Panel panel4_panel2;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel panel4_panel1;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Panel panel4_panel2_panel1;
		private System.Windows.Forms.Label lblSearchResults;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.CheckBox checkBoxFullPath;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox comboBoxSavedPaths;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
		const string LAST_SAVED_NAME = "~LastSavedPath";

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectRuntimeTracker"/> class.
        /// </summary>
        public ObjectRuntimeTracker()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        /// <summary>
        /// Inspects the specified o.
        /// </summary>
        /// <param name="o">The o.</param>
        public void Inspect(object o)
		{
			// The object must not be null, because its ToString supplies the root text.
			TreeNode node = new System.Windows.Forms.TreeNode(o.ToString());
			treeView1.Nodes.Add(node);
			node.Tag = o;
			this.PopulateObject(o,node);

            // Start the application with this object - Display all the properties
			Application.Run(this);
		}
        
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ObjectRuntimeTracker));
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel4_panel1 = new System.Windows.Forms.Panel();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel4_panel2 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.listBoxSearchResults = new System.Windows.Forms.ListBox();
			this.panel4_panel2_panel1 = new System.Windows.Forms.Panel();
			this.lblSearchResults = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxSavedPaths = new System.Windows.Forms.ComboBox();
			this.checkBoxFullPath = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.textBoxSearchString = new System.Windows.Forms.TextBox();
			this.buttonGetObject = new System.Windows.Forms.Button();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.panel1.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel4_panel1.SuspendLayout();
			this.panel4_panel2.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel4_panel2_panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel6.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.panel4,
																				 this.panel3});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(672, 304);
			this.panel1.TabIndex = 5;
			// 
			// panel4
			// 
			this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.panel4_panel1,
																				 this.splitter2,
																				 this.panel4_panel2});
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(0, 80);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(672, 224);
			this.panel4.TabIndex = 2;
			// 
			// panel4_panel1
			// 
			this.panel4_panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.treeView1});
			this.panel4_panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4_panel1.Location = new System.Drawing.Point(187, 0);
			this.panel4_panel1.Name = "panel4_panel1";
			this.panel4_panel1.Size = new System.Drawing.Size(485, 224);
			this.panel4_panel1.TabIndex = 6;
			// 
			// treeView1
			// 
			this.treeView1.ContextMenu = this.contextMenu1;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.HideSelection = false;
			this.treeView1.ImageIndex = -1;
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(485, 224);
			this.treeView1.TabIndex = 3;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem3,
																						 this.menuItem2,
																						 this.menuItem1});
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 0;
			this.menuItem3.Text = "Save Path";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "Copy Path";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(184, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 224);
			this.splitter2.TabIndex = 5;
			this.splitter2.TabStop = false;
			this.splitter2.DoubleClick += new System.EventHandler(this.splitter2_DoubleClick);
			// 
			// panel4_panel2
			// 
			this.panel4_panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.panel5,
																						this.panel4_panel2_panel1});
			this.panel4_panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel4_panel2.Name = "panel4_panel2";
			this.panel4_panel2.Size = new System.Drawing.Size(184, 224);
			this.panel4_panel2.TabIndex = 4;
			this.panel4_panel2.Visible = false;
			// 
			// panel5
			// 
			this.panel5.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.listBoxSearchResults});
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(0, 24);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(184, 200);
			this.panel5.TabIndex = 3;
			// 
			// listBoxSearchResults
			// 
			this.listBoxSearchResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxSearchResults.Name = "listBoxSearchResults";
			this.listBoxSearchResults.Size = new System.Drawing.Size(184, 199);
			this.listBoxSearchResults.TabIndex = 1;
			this.listBoxSearchResults.DoubleClick += new System.EventHandler(this.listBoxSearchResults_DoubleClick);
			// 
			// panel4_panel2_panel1
			// 
			this.panel4_panel2_panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																							   this.lblSearchResults});
			this.panel4_panel2_panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4_panel2_panel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.panel4_panel2_panel1.Name = "panel4_panel2_panel1";
			this.panel4_panel2_panel1.Size = new System.Drawing.Size(184, 24);
			this.panel4_panel2_panel1.TabIndex = 2;
			// 
			// lblSearchResults
			// 
			this.lblSearchResults.AutoSize = true;
			this.lblSearchResults.Font = new System.Drawing.Font("Tahoma", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSearchResults.Location = new System.Drawing.Point(3, 4);
			this.lblSearchResults.Name = "lblSearchResults";
			this.lblSearchResults.Size = new System.Drawing.Size(88, 14);
			this.lblSearchResults.TabIndex = 0;
			this.lblSearchResults.Text = "Search Results";
			// 
			// panel3
			// 
			this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.groupBox1,
																				 this.label1,
																				 this.comboBoxSavedPaths,
																				 this.checkBoxFullPath,
																				 this.button1,
																				 this.textBoxSearchString,
																				 this.buttonGetObject});
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(672, 80);
			this.panel3.TabIndex = 1;
			this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(344, 1);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(3, 71);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "groupBox1";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(16, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(73, 14);
			this.label1.TabIndex = 6;
			this.label1.Text = "Saved Paths :";
			// 
			// comboBoxSavedPaths
			// 
			this.comboBoxSavedPaths.Location = new System.Drawing.Point(16, 28);
			this.comboBoxSavedPaths.Name = "comboBoxSavedPaths";
			this.comboBoxSavedPaths.Size = new System.Drawing.Size(312, 21);
			this.comboBoxSavedPaths.TabIndex = 5;
			this.comboBoxSavedPaths.SelectedIndexChanged += new System.EventHandler(this.comboBoxSavedPaths_SelectionChangeCommitted);
			// 
			// checkBoxFullPath
			// 
			this.checkBoxFullPath.Location = new System.Drawing.Point(588, 14);
			this.checkBoxFullPath.Name = "checkBoxFullPath";
			this.checkBoxFullPath.Size = new System.Drawing.Size(72, 24);
			this.checkBoxFullPath.TabIndex = 4;
			this.checkBoxFullPath.Text = "Full Path";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(452, 41);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "Show/Hide Results";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBoxSearchString
			// 
			this.textBoxSearchString.Location = new System.Drawing.Point(372, 14);
			this.textBoxSearchString.Name = "textBoxSearchString";
			this.textBoxSearchString.Size = new System.Drawing.Size(208, 21);
			this.textBoxSearchString.TabIndex = 2;
			this.textBoxSearchString.Text = "";
			this.textBoxSearchString.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxSearchString_KeyDown);
			// 
			// buttonGetObject
			// 
			this.buttonGetObject.Location = new System.Drawing.Point(372, 41);
			this.buttonGetObject.Name = "buttonGetObject";
			this.buttonGetObject.TabIndex = 1;
			this.buttonGetObject.Text = "Find";
			this.buttonGetObject.Click += new System.EventHandler(this.buttonGetObject_Click);
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 304);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(672, 8);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// 
			// statusBar1
			// 
			this.statusBar1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.statusBar1.Location = new System.Drawing.Point(0, 486);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(672, 24);
			this.statusBar1.TabIndex = 7;
			this.statusBar1.Text = "StoreContainer \\ StoreIDictList";
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.panel6});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 312);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(672, 174);
			this.panel2.TabIndex = 9;
			// 
			// panel6
			// 
			this.panel6.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.propertyGrid1});
			this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(672, 174);
			this.panel6.TabIndex = 0;
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.CommandsVisibleIfAvailable = true;
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.LargeButtons = false;
			this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(672, 174);
			this.propertyGrid1.TabIndex = 6;
			this.propertyGrid1.Text = "propertyGrid1";
			this.propertyGrid1.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid1.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// ObjectRuntimeTracker
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(672, 510);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel2,
																		  this.statusBar1,
																		  this.splitter1,
																		  this.panel1});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ObjectRuntimeTracker";
			this.Text = "Object Runtime Tracker";
			this.Load += new System.EventHandler(this.ObjectRuntimeTracker_Load);
			this.Closed += new System.EventHandler(this.ObjectRuntimeTracker_Closed);
			this.panel1.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel4_panel1.ResumeLayout(false);
			this.panel4_panel2.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel4_panel2_panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel6.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Populates the object.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="parent">The parent.</param>
        public void PopulateObject(object o,TreeNode parent)
		{
			PopulateObject(o,parent,o.GetType());
		}

        /// <summary>
        /// Populates the object.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="t">The t.</param>
        public void PopulateObject(object o,TreeNode parent, Type t)
		{
			// Primitive types such as Int32 and Boolean get no member nodes. String and Decimal
			// are not primitive and are still expanded.
			if (t.IsPrimitive)
			   return;

			// Add Base type node
			if(t.BaseType != null && t.BaseType != typeof( Object ))
			{
				TreeNode childnode = parent.Nodes.Add("[BaseType]" + t.BaseType.Name);
				childnode.ForeColor = System.Drawing.Color.Brown;
				
				PopulateObject(o, childnode, t.BaseType );
			}

			// Add all Properties and Fields
			BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
			foreach(PropertyInfo p in t.GetProperties(f))
				PopulateTree(o,parent,p);
			foreach(FieldInfo fp in t.GetFields(f))
				PopulateTree(o,parent,fp);		

		}


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        private object GetValue(object o, MemberInfo info)
		{
			if(info is PropertyInfo)		
				return ((PropertyInfo)info).GetValue(o,null);
			if(info is FieldInfo)
				return ((FieldInfo)info).GetValue(o);
			return null;
		}

        /// <summary>
        /// Gets the display text.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        private string GetDisplayText(object o, MemberInfo info)
		{
			if(info == null)
				return GetObjectType(o).Name + " : " + o.ToString();

			string strValue = "";
			try
			{
				object objValue = GetValue(o,info);			
				if(objValue !=null)
					strValue = objValue.ToString();
			}
			catch
			{
			}
			

			// Member nodes read "Name : Type : value", for example "Count : Int32 : 3". A value
			// that cannot be read shows as empty.
			string DisplayText = info.Name + " : " + GetObjectType(info).Name + " : " + strValue;
			return DisplayText;
		}

        /// <summary>
        /// Determines whether the specified member info is collection.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="info">The info.</param>
        /// <returns>
        /// 	<c>true</c> if the specified member info is collection; otherwise, <c>false</c>.
        /// </returns>
        private bool IsCollection(object o, MemberInfo info)
		{
			if(info is PropertyInfo)
			{
				PropertyInfo pinfo = (PropertyInfo)info;
				bool bArray = pinfo.PropertyType.IsArray;
				// The interface is looked up by its exact case-sensitive name, so this finds
				// System.Collections.IEnumerable. String implements it, so string members also get
				// an "Elements" node listing their characters.
				bool bIEnum = pinfo.PropertyType.GetInterface("IEnumerable",false)!=null;
				return bArray || bIEnum;
			}
			else if(info is FieldInfo)
			{
				FieldInfo finfo = (FieldInfo)info;
				bool bArray = finfo.FieldType.IsArray;
				bool bIEnum = finfo.FieldType.GetInterface("IEnumerable",false)!=null;
				return bArray || bIEnum;
			}
			return false;
		}

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        private Type GetObjectType(MemberInfo info)
		{
			if(info is PropertyInfo)		
				return ((PropertyInfo)info).PropertyType;
			if(info is FieldInfo)
				return ((FieldInfo)info).FieldType;
			return null;
		}

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        private Type GetObjectType(object o)
		{
			return o.GetType();
		}

        /// <summary>
        /// Sets the special properties.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="info">The info.</param>
        private void SetSpecialProperties(TreeNode node, MemberInfo info)
		{
			if(info is PropertyInfo)
			{
				node.ForeColor = Color.Black;
			} 
			else if(info is FieldInfo)
			{
				node.ForeColor = Color.Olive;
			} 		
		}

        /// <summary>
        /// Populates the tree.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="propnode">The propnode.</param>
        /// <param name="info">The info.</param>
        private void PopulateTree(object o, TreeNode propnode, MemberInfo info)
		{
			try
			{
			// Child members are populated when the user selects the node.
			TreeNode node = new TreeNode();

			SetSpecialProperties(node, info);
			
			// The member is read again for the display text and for the collection check. A getter
			// with side effects therefore runs more than once per node.
			node.Tag = GetValue(o,info);
			node.Text = GetDisplayText(o,info);
			propnode.Nodes.Add(node);

			// Check collection
			if(IsCollection(o,info))
			{
				TreeNode arraynode = node.Nodes.Add("Elements");
				arraynode.BackColor = Color.BlueViolet;
				arraynode.ForeColor = Color.White;

				// An array value is IEnumerable too, so the array branch is reached only when the
				// value is not IEnumerable, such as null. Iterating that throws, and the catch
				// below leaves "Elements" empty.
				if(GetValue(o,info) is IEnumerable)
				{
               // OK, arraynode will have items and tags
					PopulateIEnumerable(o,info, arraynode);					
				}
				else
				{
					object obj = GetValue(o,info);
					PopulateArray(o,info,arraynode);
				}
			}
			}
			catch(Exception)
			{
			}
		}

        /// <summary>
        /// Populates the I enumerable.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="info">The info.</param>
        /// <param name="arraynode">The arraynode.</param>
        public void PopulateIEnumerable(object o, MemberInfo info, TreeNode arraynode)
		{
			System.Collections.IEnumerable e = (IEnumerable)GetValue(o,info);			
			IEnumerator em = e.GetEnumerator();
			// All elements are read when the owning member is populated, not when "Elements" is
			// opened.
			while( em.MoveNext())
			{
				string DisplayText = "";
				object curr = em.Current;
				if(curr!=null)
				{
					// A dictionary entry shows only its key, but the Tag keeps the whole entry, so
					// selecting it shows both key and value in the grid.
					if(curr is DictionaryEntry)
					{
						DictionaryEntry d = (DictionaryEntry)curr;
						DisplayText = "Key:" + d.Key.ToString();
					}
					else
					{
						DisplayText = GetDisplayText(curr,null);
					}
				}
				else
					DisplayText ="<null>";

				TreeNode node = arraynode.Nodes.Add(DisplayText);
				node.Tag = curr;
			}
		}

        /// <summary>
        /// Populates the array.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="info">The info.</param>
        /// <param name="arraynode">The arraynode.</param>
        public void PopulateArray(object o, MemberInfo info, TreeNode arraynode)
		{
			Array e = (Array)GetValue(o,info);
			foreach(object r in e)
			{
				string DisplayText;
				if(r is DictionaryEntry)
				{
					DictionaryEntry d = (DictionaryEntry)r;					
					DisplayText ="Key:"+d.Key.ToString();
				}
				else
				{
					DisplayText = GetDisplayText(r,null);
				}
				
				TreeNode node = arraynode.Nodes.Add(DisplayText);
				node.Tag = r;
			}
		}

        /// <summary>
        /// Populates the array.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="node">The node.</param>
        public void PopulateArray(object o, System.Windows.Forms.TreeNode node)
		{
		}

        /// <summary>
        /// Handles the AfterSelect event of the treeView1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
        private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Members are added only the first time a node with no children is selected, so
			// reselecting never duplicates them. A collection node already holds its "Elements"
			// child, so its own members are never added here.
			if(e.Node.Nodes.Count == 0)
			{
				if(e.Node.Tag != null)
				{
					this.PopulateObject(e.Node.Tag,e.Node);
				}
			}

			// Base-type nodes have no Tag, so selecting one clears the grid.
			propertyGrid1.SelectedObject = e.Node.Tag;
			statusBar1.Text = this.GetFullPath(e.Node);
		
		}

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private string GetFullPath(TreeNode node)
		{			
			ArrayList al = new ArrayList();
			TreeNode n =node;
			// The root is never added, and every segment is followed by a backslash. This status
			// bar path therefore differs from the FullPath strings that are copied and saved.
			while (n.Parent != null)
			{
				al.Add(n);
				n = n.Parent;
			}
			
			al.Reverse();
			StringBuilder sb = new StringBuilder();

			foreach(object o in al )
			{
				TreeNode no = o as TreeNode;
				sb.Append(ExtractRelevantString(no.Text));
				sb.Append("\\");
			}

			return sb.ToString();
		}

        /// <summary>
        /// Extracts the relevant string.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private string ExtractRelevantString(string s)
		{
			// Long node texts are cut at the first colon, so "Count : Int32 : 3" (17 characters)
			// becomes "Count". Texts of 15 characters or fewer are kept whole, so "X : Int32 : 1"
			// stays as it is.
			if(s.Length > 15)
			{
				int idx = s.IndexOf(":");
				if(idx != -1)
					return s.Substring(0,idx).Trim();
			}

			 return s.Trim();
		}

        /// <summary>
        /// Gets the selected node.
        /// </summary>
        /// <returns></returns>
        private TreeNode GetSelectedNode()
		{
			return this.treeView1.SelectedNode;
		}

        /// <summary>
        /// Gets the search selected item.
        /// </summary>
        /// <returns></returns>
        private TreeNode GetSearchSelectedItem()
		{
			return this.listBoxSearchResults.SelectedItem as TreeNode;
		}

        /// <summary>
        /// Handles the Click event of the buttonGetObject control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void buttonGetObject_Click(object sender, System.EventArgs e)
		{
			FindNode();				
		}
		
        /// <summary>
        /// Finds the node.
        /// </summary>
        /// <param name="searchstring">The searchstring.</param>
        /// <param name="basenode">The basenode.</param>
        /// <returns></returns>
        private TreeNode FindNode(string searchstring , TreeNode basenode)
		{
			if(searchstring.Length == 0)
				return null;
			
			foreach(TreeNode node in basenode.Nodes)
			{
				// A segment matches only when it equals the whole node text, value part included.
				// For example, "Count : Int32 : 3" no longer matches once the count becomes 4, and
				// the walk then stays at the previous node.
				if(node.Text == searchstring)
					return node;
			}

			return null;
		}

        /// <summary>
        /// Finds the node full.
        /// </summary>
        /// <param name="searchstring">The searchstring.</param>
        private void FindNodeFull(string searchstring)
		{
			string[] segments= searchstring.Split(Convert.ToChar("\\"));
			
			TreeNode currnode = this.treeView1.Nodes[0];
			// Segments that match no child are skipped and the walk continues from the last match.
			// A FullPath string begins with the root's own text, which is not a child of the root,
			// so that first segment is passed over this way.
			foreach(string s in segments)
			{
				TreeNode node = this.FindNode(s,currnode);
				if(node != null)
				{
					currnode = node;
					// Setting SelectedNode raises AfterSelect, which fills in the children of the
					// matched node. That is what lets the next segment be found one level deeper,
					// so the selection has to be set inside the loop and not once at the end.
					treeView1.SelectedNode = node;
				}
			}
		}

        /// <summary>
        /// Finds the node.
        /// </summary>
        private void FindNode() 
		{
			this.listBoxSearchResults.Items.Clear();
			TreeNode baseNode = GetSelectedNode();
			string searchstring = this.textBoxSearchString.Text;
			if (searchstring.Length == 0)
				return;

			if (checkBoxFullPath.Checked == true)
			{
				// Full path mode ignores the current selection and walks from the root.
				this.FindNodeFull(searchstring);
				return;
			}

			if (baseNode == null)
				return;

			// Only the direct children of the selected node are searched, using a case-sensitive
			// substring match.
			foreach(TreeNode node in baseNode.Nodes)
			{
				if (node.Text.IndexOf(searchstring,0) != -1)
					listBoxSearchResults.Items.Add(node);
			}
			if(panel4_panel2.Visible == false)
				panel4_panel2.Visible = true;				
		}

        /// <summary>
        /// Handles the DoubleClick event of the listBoxSearchResults control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void listBoxSearchResults_DoubleClick(object sender, System.EventArgs e)
		{
			TreeNode node = GetSearchSelectedItem();
			if (node == null)
				return;
			node.EnsureVisible();
			treeView1.SelectedNode = node;					
		}

        /// <summary>
        /// Handles the KeyDown event of the textBoxSearchString control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void textBoxSearchString_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == Keys.Return)
			FindNode();		
		}

        /// <summary>
        /// Handles the Click event of the button1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void button1_Click(object sender, System.EventArgs e)
		{
			ShowHideSearchResults();	
		}

        /// <summary>
        /// Shows the hide search results.
        /// </summary>
        public void ShowHideSearchResults()
		{
			panel4_panel2.Visible = !panel4_panel2.Visible;		
		}

        /// <summary>
        /// Handles the DoubleClick event of the splitter2 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void splitter2_DoubleClick(object sender, System.EventArgs e)
		{
			ShowHideSearchResults();	
		}

        /// <summary>
        /// Handles the Click event of the menuItem1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// Passing true keeps the copied path on the clipboard after this process exits.
			Clipboard.SetDataObject(this.GetSelectedNode().FullPath.ToString(),true);
		}

        /// <summary>
        /// Handles the Paint event of the panel3 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
        private void panel3_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

        /// <summary>
        /// Handles the Click event of the menuItem3 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void menuItem3_Click(object sender, System.EventArgs e)
		{			
			TreeNode node = GetSelectedNode();
			this.SavePath(node.FullPath.ToString());		
		}

        /// <summary>
        /// Saves the path.
        /// </summary>
        /// <param name="s">The s.</param>
        private void SavePath(string s)
		{
			SavePath(s,"");
		}

        /// <summary>
        /// Saves the path.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="name">The name.</param>
        private void SavePath(string s, string name)
		{
			string processname = GetProcessName();
			// Paths are kept per user and per process module name, so each host program has its
			// own list. CreateSubKey opens the key if it already exists.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RENBEMEX\OMS\ObjectRunTimeTrackerMRU\" + processname);
			
			if (name.Length == 0)
				name = Microsoft.VisualBasic.Interaction.InputBox("Please specify any Name", "Path Name","",0,0);
				
			// An existing name is overwritten. The list is then rebuilt, which also replays the
			// last path again.
			key.SetValue(name,s);
			this.PopulatePaths();
		}

        /// <summary>
        /// Saves the last path.
        /// </summary>
        private void SaveLastPath()
		{
			// This runs from Closed and does nothing when there is no selection, so an unchanged
			// last path is kept.
			if (this.treeView1 == null) return;
			if (this.treeView1.SelectedNode == null) return;

			this.SavePath(this.treeView1.SelectedNode.FullPath.ToString(), LAST_SAVED_NAME);	
		}

        /// <summary>
        /// Gets the name of the process.
        /// </summary>
        /// <returns></returns>
        private string GetProcessName()
		{
			return System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
		}

        /// <summary>
        /// Populates the paths.
        /// </summary>
        private void PopulatePaths()
		{
			comboBoxSavedPaths.Items.Clear();
			string processname = GetProcessName();
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\RENBEMEX\OMS\ObjectRunTimeTrackerMRU\" + processname);
                   
			foreach( string s in key.GetValueNames())
			{				
				string Path = key.GetValue(s).ToString();
				// The last-path entry shares the key with user-named paths. Instead of being
				// listed, it is replayed, so a user path given that same name is consumed here as
				// well.
				if (s == LAST_SAVED_NAME)
				{
					this.FindNodeFull(Path);			
				}
				else
				{
					NameValuePair pair = new NameValuePair(s , Path);
					comboBoxSavedPaths.Items.Add(pair);					
				}
			}
			
		}

        /// <summary>
        /// Handles the SelectionChangeCommitted event of the comboBoxSavedPaths control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void comboBoxSavedPaths_SelectionChangeCommitted(object sender, System.EventArgs e)
		{					
			NameValuePair pair = (NameValuePair)comboBoxSavedPaths.SelectedItem;
			if (pair == null)
				return;
			string Path =  pair.Value.ToString();
			this.FindNodeFull(Path);		
		}

        /// <summary>
        /// Handles the Load event of the ObjectRuntimeTracker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ObjectRuntimeTracker_Load(object sender, System.EventArgs e)
		{	
			
			// Load is raised by Application.Run, after Inspect has already added and populated the
			// root node. That order is what gives FindNodeFull a Nodes[0] to start from when the
			// last saved path is restored here.
			this.PopulatePaths();
		}

        /// <summary>
        /// Handles the Closed event of the ObjectRuntimeTracker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ObjectRuntimeTracker_Closed(object sender, System.EventArgs e)
		{
			this.SaveLastPath();		
		}

	}
}
