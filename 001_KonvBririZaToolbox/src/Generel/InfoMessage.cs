/*
 * Holds one message: its kind, a title, text and an optional number.
 */
namespace KonvBririZaToolbox.Generel
{
	public class InfoMessage
	{
		public InfoMessageType InfoType { get; set; }

		public string Title { get; set; }
		
		public string Message { get; set; }

		public int MessageInt { get; set; }
	}
}
