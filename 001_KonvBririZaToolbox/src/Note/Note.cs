using System;
using System.IO;
using System.Web;

namespace KonvBririZaToolbox.Note
{
	public class Note
	{

		private string _filnavn;

		/// <summary>
		/// Gets or sets the NoteId.
		/// </summary>
		public int NoteId { get; set; }

		/// <summary>
		/// Gets or sets the TabelNavn (Tabelname).
		/// </summary>
		public string TabelNavn { get; set; }

		/// <summary>
		/// Gets or sets the RecordId.
		/// </summary>
		public int RecordId { get; set; }

		/// <summary>
		/// Gets or sets the Dato.
		/// </summary>
		public DateTime Dato { get; set; }

		/// <summary>
		/// Gets or sets the BrugerInit.
		/// </summary>
		public string BrugerInit { get; set; }

		/// <summary>
		/// Gets or sets the note type.
		/// </summary>
		public int NoteType { get; set; }

		/// <summary>
		/// Gets or sets the RTF data.
		/// Byte array for binary data.
		/// </summary>
		public byte[] NoteRTF { get; set; }

		/// <summary>
		/// Gets or sets the NoteFoersteLinie.
		/// </summary>
		public string NoteFoersteLinie { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether it is a OLEObject.
		/// </summary>
		public bool OLEObjectJN { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the note is readonly.
		/// </summary>
		public bool Skrivebeskyttet { get; set; }

		/// <summary>
		/// Gets or sets the ScanId.
		/// </summary>
		public int? ScanId { get; set; }

		/// <summary>
		/// Gets or sets the Bemaerkning.
		/// </summary>
		public string Bemaerkning { get; set; }

		/// <summary>
		/// Gets or sets the file name. Setting it also sets FilExt and MIMEType.
		/// </summary>
		public string Filnavn
		{
			get => _filnavn;
			// FilExt and MIMEType can only be set here, so they always follow the latest file
			// name, including null.
			set
			{
				_filnavn = value;
				FilExt = GetFilExtFromFilename(value);
				MIMEType = GetMimeTypeFromFilename(value);
			}
		}

		public string MIMEType { get; private set; }

		public string FilExt { get; private set; }

		/// <summary>
		/// Gets or sets the type of the attachment.
		/// </summary>
		public int Type { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the note has attachment.
		/// </summary>
		public bool AttachmentJN { get; set; }

		public DateTime OprettetDato { get; set; }

		/// <summary>
		/// Gets or sets the person who created the note.
		/// </summary>
		public string OprettetAf { get; set; }

		public DateTime RettetDato { get; set; }

		/// <summary>
		/// Gets or sets the person who Rettet the note.
		/// </summary>
		public string RettetAf { get; set; }
		
		/// <summary>
		/// Extension without the leading dot, e.g. "a.pdf" gives "pdf". A name with no extension
		/// gives an empty string and a null name gives null.
		/// </summary>
		private string GetFilExtFromFilename(string filnavn)
		{
			var ext = Path.GetExtension(filnavn);
			
			if (!string.IsNullOrWhiteSpace(ext))
				ext = ext.Substring(1);

			return ext; 
		}

		/// <summary>
		/// A null name, or a blank mapping result, falls back to text/richtext.
		/// </summary>
		private string GetMimeTypeFromFilename(string filnavn)
		{
			var mt = filnavn == null ? null : MimeMapping.GetMimeMapping(filnavn);

			if (string.IsNullOrWhiteSpace(mt))
				mt = "text/richtext";

			return mt;
		}
	}
}
