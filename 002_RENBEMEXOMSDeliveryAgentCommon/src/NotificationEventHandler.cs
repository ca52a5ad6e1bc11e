/*
 * Delegate type for handlers that receive a sender and NotificationEventArgs.
 */
namespace RENBEMEX.OMS.DeliveryAgent.Common
{
	public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
}
