/*
 * Binds DataBaseLayer to the ODBC provider types and passes the connection string to the base.
 * Both save-point overrides always throw.
 */
using System;
using System.Data.Odbc;

namespace RENBEMEX.OMS.Common
{
    public class OdbcDataBase : DataBaseLayer<OdbcParameter, OdbcDataReader, OdbcConnection, OdbcTransaction, OdbcDataAdapter, OdbcCommand>
    {
        public OdbcDataBase(string ConnectionString) : base(ConnectionString)
        {
        }

        public override bool RollBackTransaction(string SavePointName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool SaveTransactionPoint(string SavePointName)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
