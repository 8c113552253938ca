/*
 * Four message kinds, from error (0) to success (3), in declaration order.
 */
namespace KonvBririZaToolbox.Generel
{
	public enum InfoMessageType
	{
		ImtError,
		ImtWarning,
		ImtInformation,
		ImtSucces
	}
}
