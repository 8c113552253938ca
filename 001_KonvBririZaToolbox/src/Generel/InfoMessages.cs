/*
 * Collects InfoMessage entries as a list, with one helper per message kind that fills in the type,
 * and a number that defaults to -1 when none is given.
 */
using System.Collections.Generic;
using System.Linq;

namespace KonvBririZaToolbox.Generel
{
	public class InfoMessages : List<InfoMessage>
	{
		public void AddError(string title, string message, int messageint = -1)
		{
			Add( new InfoMessage { InfoType = InfoMessageType.ImtError, Title = title, Message = message, MessageInt = messageint } );
		}

		public void AddWarning(string title, string message, int messageint = -1)
		{
			Add(new InfoMessage { InfoType = InfoMessageType.ImtWarning, Title = title, Message = message, MessageInt = messageint });
		}

		public void AddInformation(string title, string message, int messageint = -1)
		{
			Add(new InfoMessage { InfoType = InfoMessageType.ImtInformation, Title = title, Message = message, MessageInt = messageint });
		}

		public void AddSucces(string title, string message, int messageint = -1)
		{
			Add(new InfoMessage { InfoType = InfoMessageType.ImtSucces, Title = title, Message = message, MessageInt = messageint });
		}

		/// <summary>
		/// True as soon as any entry is an error; an empty list, or one with only warnings,
		/// information or successes, gives false.
		/// </summary>
		public bool HasError()
		{
			return this.Any(e => e.InfoType == InfoMessageType.ImtError);
		}

    }
}
