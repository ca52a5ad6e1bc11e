/*
 * Contract for filters that test an object against extra arguments and also expose a text form.
 */
namespace RENBEMEX.OMS.CustomDataSource
{
    public interface IDataFilter
    {
        bool Filter(object x, params object[] values);

        string FilterString { get; }
    }
}
