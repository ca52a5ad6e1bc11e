/*
 * Declares two event handler delegates, each taking a sender plus its own argument type.
 */
namespace RENBEMEX.OMS.Common
{
	public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);
	public delegate void UsableEventHandler(object sender, UsableEventArgs uae);
}
