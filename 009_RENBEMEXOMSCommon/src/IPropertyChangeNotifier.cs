namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for IPropertyChangeNotifier.
	/// </summary>
	public interface IPropertyChangeNotifier
	{
		void OnPropertyChange(string propertyName, object oldValue, object newValue);
	}
}
