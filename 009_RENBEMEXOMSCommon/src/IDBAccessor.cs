/*
 * Contract for SQL Server access through SqlClient: open a connection by connection string or by
 * server, database, user and password, then run stored procedures, queries, readers, non-queries
 * and scalars with SqlParameter arrays, push DataSet changes to a named table, and close the
 * connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for IDBAccessor.
	/// </summary>
	public interface IDBAccessor
	{
		string GetLastError{get;}
		bool EstablishConnection(string ConnectionString);
		bool EstablishConnection(string servername, string database, string userId, string password);
		void CloseConnection();

		void ExecuteProcedure(SqlCommand commandObject);
		DataSet ExecuteProcedure(string procedureName, SqlParameter[] sqlParameterObject);

		DataSet ExecuteQuery(string sQuery,SqlParameter[] sqlParameterObject);
		SqlDataReader ExecuteReaderCommand(string sQuery, SqlParameter[] sqlParameterObject);
		
		bool ExecuteNonQuery(string sQuery, SqlParameter[] sqlParameterObject);
			
		object ExecuteScalarQuery(string sQuery, SqlParameter[] sqlParameterObject);

		bool Update(DataSet myDataSet, string TableName);
	}
}
