namespace RENBEMEX.OMS.Common
{
    public interface IStoreItem
    {
    }
}
