namespace RENBEMEX.OMS.Common
{
    public abstract class DataBaseLayer<TParameter, TDataReader, TConnection, TTransaction, TDataAdapter, TCommand>
    {
        protected DataBaseLayer(string ConnectionString)
        {
        }

        public abstract bool RollBackTransaction(string SavePointName);

        public abstract bool SaveTransactionPoint(string SavePointName);
    }
}
