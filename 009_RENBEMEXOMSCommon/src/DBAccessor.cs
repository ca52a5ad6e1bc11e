/*
 * Wraps one SqlConnection and runs stored procedures, text queries, scalar and non-query commands,
 * adapter updates and bulk copies on it. One of the EstablishConnection overloads must succeed
 * first, because every execute method binds its command to ConnectionObject. Each method copies
 * the parameter array into the command in order, and a null entry aborts with an exception before
 * the command runs. Every database call runs inside using(Lck.Lock()) on the accessor's single
 * CustomLock. Most failures are rethrown as DBException, and the message is kept in ErrorString
 * for GetLastError.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RENBEMEX.OMS.Common
{

    public class DBAccessor : IDBAccessor
    {
        private SqlConnection ConnectionObject;

        /// <summary>
        /// The text-query methods and the DataSet form of ExecuteProcedure copy this value into
        /// their commands. Update and the SqlCommand overload keep the command's own timeout. The
        /// default of 0 tells SqlCommand to wait without limit.
        /// </summary>
        private int m_CommandTimeOut = 0;

        public int CommandTimeOut
        {
            get { return m_CommandTimeOut; }
            set { m_CommandTimeOut = value; }
        }
        /// <summary>
        /// Holds the message of the last failure caught by the one-string EstablishConnection, the
        /// query methods and Update. A success does not clear it, so GetLastError can return an
        /// older message.
        /// </summary>
        private string ErrorString;

		/// <summary>
		/// Every database call runs inside a using block on this one instance, so the handle it
		/// returns is disposed when the call finishes or throws.
		/// </summary>
		private CustomLock Lck = new CustomLock();
        public DBAccessor()
        {
        }

        public string GetLastError
        {
            get
            {
                return ErrorString;
            }
        }

        /// <summary>
        /// Returns false only for a null or empty string, without trying to connect. A connection
        /// failure records the message and throws DBException, so after an attempt the result is
        /// either true or an exception.
        /// </summary>
        public bool EstablishConnection(string ConnectionString)
        {
            if (ConnectionString == null || ConnectionString == "")
            {
                return false;
            }

            try
            {
                ConnectionObject = new SqlConnection(ConnectionString);
                ConnectionObject.Open();
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception " + e.Message);
                ErrorString = e.Message.ToString();
                throw (new DBException(e, "Connection Fail"));
            }
        }
        /// <summary>
        /// SqlConnectionStringBuilder composes a SQL-login connection string from the four values
        /// and handles any quoting they need. Unlike the other overload, this one leaves
        /// ErrorString unchanged when the connection fails.
        /// </summary>
        public bool EstablishConnection(string servername, string database, string userId,string password)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = servername;
                builder.UserID = userId;
                builder.Password = password;
                builder.InitialCatalog = database;
                string ConnectionString = builder.ConnectionString;
                ConnectionObject = new SqlConnection(ConnectionString);
                ConnectionObject.Open();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception " + e.Message);
                throw (new DBException(e, "Connection Fail."));
            }
        }

        public void CloseConnection()
        {
            // Throws NullReferenceException if neither EstablishConnection overload has assigned
            // the connection.
            ConnectionObject.Close();
        }

        /// <summary>
        /// Fills a new DataSet with every result set the procedure returns, one DataTable per set,
        /// named Table, Table1 and so on. Errors are written to the console and rethrown as they
        /// are, not wrapped in DBException.
        /// </summary>
        public DataSet ExecuteProcedure(string procedureName, SqlParameter[] sqlParameterObject)
        {
            SqlCommand commandObject = new SqlCommand();
            SqlDataAdapter dataAdapter;
            DataSet dataSet = new DataSet();
            int i;
            commandObject.Connection = ConnectionObject;
            commandObject.CommandType = CommandType.StoredProcedure;
            commandObject.CommandText = procedureName;
            commandObject.CommandTimeout = CommandTimeOut;
            try
            {
                // A null array means the call has no parameters. A null element throws after the
                // earlier elements are already attached. An SqlParameter can belong to only one
                // command's collection, so a given array can be passed to only one call.
                if (sqlParameterObject != null)
                {
                    for (i = 0; i < sqlParameterObject.Length; i++)
                    {
                        if (sqlParameterObject[i] != null)
                        {
                            commandObject.Parameters.Add(sqlParameterObject[i]);
                        }
                        else
                        {
                            throw (new Exception("DBExecuteProc : Invalid Parameter !"));
                        }
                    }
                }

                dataAdapter = new SqlDataAdapter(commandObject);
				using(Lck.Lock())
					dataAdapter.Fill(dataSet);
            }
            catch (SqlException e)
            {
                Console.WriteLine(e.Message);
                throw (e);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception " + e.Message);
                throw (e);
            }
            commandObject = null;
            return dataSet;
        }

        /// <summary>
        /// Runs a command the caller built. Only its Connection is replaced: its type, text,
        /// parameters and timeout stay as given. Output parameters can be read from the command
        /// afterwards, and errors are not wrapped.
        /// </summary>
        public void ExecuteProcedure(SqlCommand commandObject)
        {
            commandObject.Connection = ConnectionObject;

            try
            {
				using(Lck.Lock())
					commandObject.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                throw (e);
            }
            catch (Exception e)
            {
                throw (e);
            }
        }

        /// <summary>
        /// Runs sQuery as text, because a new SqlCommand defaults to CommandType.Text, and fills a
        /// DataSet the same way ExecuteProcedure does. Any failure, including a null parameter
        /// entry, is recorded and rethrown as DBException with the caught exception.
        /// </summary>
        public DataSet ExecuteQuery(string sQuery, SqlParameter[] sqlParameterObject)
        {
            DataSet dataSet = new DataSet();

            SqlDataAdapter dataAdapter = new SqlDataAdapter();
            SqlCommand commandObject = new SqlCommand();

            commandObject.Connection = ConnectionObject;
            commandObject.CommandText = sQuery;
            commandObject.CommandTimeout = CommandTimeOut;
            try
            {
                if (sqlParameterObject != null)
                {
                    for (int i = 0; i < sqlParameterObject.Length; i++)
                    {
                        if (sqlParameterObject[i] != null)
                        {
                            commandObject.Parameters.Add(sqlParameterObject[i]);
                        }
                        else
                        {
                            throw (new Exception("DBExecuteProc : Invalid Parameter !"));
                        }
                    }
                }

                dataAdapter.SelectCommand = commandObject;
				using(Lck.Lock())
					dataAdapter.Fill(dataSet);

            }
            catch (Exception e)
            {
                ErrorString = e.Message.ToString();
                throw (new DBException(e, "Error in Execution of Query "));
            }
            commandObject = null;
            return dataSet;
        }
        /// <summary>
        /// This method executes query using reader object
        /// Use reader.Read() to read rows of the result set
        /// Column name is the index for reading columns in any particular row
        /// reader.HasRows is used for checking empty result set.
        /// </summary>
        /// <returns>SqlDataReader</returns>
        public SqlDataReader ExecuteReaderCommand(string sQuery, SqlParameter[] sqlParameterObject)
        {
            SqlDataReader reader;
            SqlCommand commandObject = new SqlCommand();
            commandObject.Connection = ConnectionObject;
            commandObject.CommandType = CommandType.Text;
            commandObject.CommandText = sQuery;
            commandObject.CommandTimeout = CommandTimeOut;
            try
            {
                if (sqlParameterObject != null)
                {
                    for (int i = 0; i < sqlParameterObject.Length; i++)
                    {
                        if (sqlParameterObject[i] != null)
                        {
                            commandObject.Parameters.Add(sqlParameterObject[i]);
                        }
                        else
                        {
                            throw (new Exception("DBExecuteProc : Invalid Parameter !"));
                        }
                    }
                }
				// Only ExecuteReader is inside the lock block. The returned reader stays open on
				// the shared connection after the block ends, and the caller must close it.
				// Without multiple active result sets, the connection cannot run another command
				// while the reader is open.
				using(Lck.Lock())
					reader = commandObject.ExecuteReader();
            }
            catch (Exception e)
            {
                ErrorString = e.Message.ToString();
                throw (new DBException(e, "Error in Exection of Query"));
            }
            commandObject = null;
            return reader;
        }

        /// <summary>
        /// Returns true on success and throws DBException on any failure, so the result is never
        /// false. The rows-affected count from ExecuteNonQuery is discarded.
        /// </summary>
        public bool ExecuteNonQuery(string sQuery, SqlParameter[] sqlParameterObject)
        {
            SqlCommand commandObject = new SqlCommand(sQuery, ConnectionObject);
            commandObject.CommandTimeout = CommandTimeOut;
            try
            {
                if (sqlParameterObject != null)
                {
                    for (int i = 0; i < sqlParameterObject.Length; i++)
                    {
                        if (sqlParameterObject[i] != null)
                        {
                            commandObject.Parameters.Add(sqlParameterObject[i]);
                        }
                        else
                        {
                            throw (new Exception("DBExecuteProc : Invalid Parameter !"));
                        }
                    }
                }
				using(Lck.Lock())
					commandObject.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                ErrorString = e.Message.ToString();
                throw (new DBException(e, "Error in Execution on Non-Query"));
            }
            commandObject = null;
            return true;
        }

        public object ExecuteScalarQuery(string sQuery, SqlParameter[] sqlParameterObject)
        {
            SqlCommand commandObject = new SqlCommand(sQuery, ConnectionObject);
            commandObject.CommandTimeout = CommandTimeOut;
            // The initial object is always replaced. ExecuteScalar gives the first column of the
            // first row, null when there are no rows, and DBNull.Value when that cell is SQL NULL.
            object Result = new object();

            try
            {
                if (sqlParameterObject != null)
                {
                    for (int i = 0; i < sqlParameterObject.Length; i++)
                    {
                        if (sqlParameterObject[i] != null)
                        {
                            commandObject.Parameters.Add(sqlParameterObject[i]);
                        }
                        else
                        {
                            throw (new Exception("DBExecuteProc : Invalid Parameter !"));
                        }
                    }
                }
				using(Lck.Lock())
					Result = commandObject.ExecuteScalar();

            }
            catch (Exception e)
            {
                ErrorString = e.Message.ToString();
                throw (new DBException(e, "Error"));
            }
            commandObject = null;
            return Result;
        }

        /// <summary>
        /// This method updates the dataset in the database
        /// using the data adapter and command builder
        /// </summary>
        public bool Update(DataSet myDataSet, string TableName)
        {
            SqlDataAdapter dataAdapter = new SqlDataAdapter();
            // SqlCommandBuilder derives the INSERT, UPDATE and DELETE commands from the schema of
            // this select. Updates and deletes therefore need the table to have a primary key or
            // unique column.
            String sQuery = "select * from " + TableName;
            SqlCommand commandObject = new SqlCommand(sQuery, ConnectionObject);
            dataAdapter.SelectCommand = commandObject;

            SqlCommandBuilder commandBuilder = new SqlCommandBuilder(dataAdapter);

            try
            {
				using(Lck.Lock())
					dataAdapter.Update(myDataSet, myDataSet.Tables.Contains(TableName) ? TableName : SqlDataAdapter.DefaultSourceTableName);
            }
            catch (Exception e)
            {
                ErrorString = e.Message.ToString();
                throw (new DBException(e, "Update Fail"));
            }

            commandObject = null;
            return true;
        }

        /// <summary>
        /// Appends each object array from valueslist as a new row of the DataSet's first table,
        /// then bulk-copies that whole table into the server table of the same name. Item j goes to
        /// the column named datacolumnarray[j] as its ToString() text, or as DBNull when it is
        /// null. For example, {5, null} with columns {"Qty","Note"} sets Qty to "5" and Note to
        /// DBNull. A null valueslist does nothing.
        /// </summary>
        public void SendBulkCopyToServer(DataSet dataset,string[] datacolumnarray, IStoreList valueslist)
        {
            if (valueslist != null)
            {
                DataTable dt = dataset.Tables[0];

                foreach (object[] items in valueslist.GetItemList())
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < items.Length; j++)
                    {
                        if (items[j] != null)
                        {
                            dr[datacolumnarray[j]] = items[j].ToString();
                        }
                        else
                        {
                            dr[datacolumnarray[j]] = DBNull.Value;
                        }
                    }
                    dt.Rows.Add(dr);
                }

                SqlBulkCopy objBulkCopy = new SqlBulkCopy(ConnectionObject);
                objBulkCopy.DestinationTableName = dt.TableName;
                // Sends the whole table, including any rows that were in it before the call, as
                // one batch.
                objBulkCopy.BatchSize = dt.Rows.Count;
				using(Lck.Lock())
					objBulkCopy.WriteToServer(dt);
                objBulkCopy.Close();

                // Clears the rows so the next call sends only its own rows. If WriteToServer
                // throws, Close and Clear are skipped and the rows stay in the table.
                dt.Rows.Clear();
            }
        }
    }
}
