/*
 * Holds TuObjektMappe entries, reads and changes settings in the first entry only, and writes the
 * whole list as bytes: a signature, then per entry its type, Id, Caption, stream length and stream
 * bytes, the order that BririZaDatabase's Sql query reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KonvBririZaToolbox.BrReader
{
  public class BrData : List<TuObjektMappe>
  {
	  public BrData()
	  {
	  }

	  public void ChangeValue(string key, string value)
	  {
		  if (Count > 0)
		  {
		    this[0].ChangeValue(key, value);
	    }
	  }

	  /// <summary>
	  /// Keys match in any case; "J" gives "true", "N" gives "false", a null or empty value gives
	  /// defaultvalue, and an empty list gives string.Empty instead.
	  /// </summary>
	  public string GetValue(string key, string defaultvalue)
	  {
		  if (Count > 0)
	    {
	      var kvp = this[0].DataList.FirstOrDefault(k => k.Key.ToLower().Equals(key.ToLower()));
	      if (kvp.Value == "J")
	        return "true";
	      if (kvp.Value == "N")
	        return "false";
	      if (string.IsNullOrEmpty(kvp.Value))
	        return defaultvalue;

	      return kvp.Value;
		  }

		  return string.Empty;
	  }

	  public byte[] ToBytes()
	  {
	    var ms = new MemoryStream();

	    ValdafenDelphiSysStream.StreamWriteInteger(ms, ValdafenDelphiSysArkiv.ArkivSignature1);

	    foreach (var om in this)
	    {
	      ValdafenDelphiSysStream.StreamWriteInteger(ms, Convert.ToInt32(om.ObjektType));
	      ValdafenDelphiSysStream.StreamWriteStr(ms, om.Id);
	      ValdafenDelphiSysStream.StreamWriteStr(ms, om.Caption);
	      ValdafenDelphiSysStream.StreamWriteInteger(ms, Convert.ToInt32(om.ObjektStream.Length));
	      if (om.ObjektStream.Length > 0)
	      {
	        // Rewinding lets a stream that was read earlier still be copied in full; CopyTo's
	        // second argument is only the buffer size.
	        om.ObjektStream.Position = 0;
	        om.ObjektStream.CopyTo(ms, Convert.ToInt32(om.ObjektStream.Length));
	      }
	    }

	    ms.Position = 0;

	    return DelphiStreamUtil.ReadFully(ms, ms.Length);
	  }

  }
}
