using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Opkraevningstjek.Security
{
  /// <summary>
  /// The logged-in user's own choices per database (last layout, check boxes), kept as name/value
  /// pairs in an XML file under the user's application data.
  /// </summary>
  public class UserSettings
  {
    private readonly string _fileName;
    private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

    public UserSettings(string dbId, string userName)
    {
      // Each database and user pair gets its own file, so the same user has separate settings for
      // each database.
      _fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Opkraevningstjek", $"{dbId}_{userName}.xml");
      if (File.Exists(_fileName))
        foreach (var setting in XElement.Load(_fileName).Elements("Setting"))
          _settings[(string)setting.Attribute("Name")] = setting.Value;
    }

    public bool HasSetting(string name)
    {
      return _settings.ContainsKey(name);
    }

    public string GetSetting(string name)
    {
      return _settings.TryGetValue(name, out var value) ? value : null;
    }

    public T GetSetting<T>(string name)
    {
      // A missing setting gives null, which throws for value types. Text is converted using the
      // current culture.
      return (T)Convert.ChangeType(GetSetting(name), typeof(T));
    }

    public void AddSetting(string name, string value)
    {
      _settings[name] = value;
    }

    public void Save()
    {
      // The folder may not exist before the first save.
      Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
      new XElement("Settings", _settings.Select(s => new XElement("Setting", new XAttribute("Name", s.Key), s.Value))).Save(_fileName);
    }
  }
}
