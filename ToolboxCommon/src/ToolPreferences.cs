using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace ToolboxCommon
{
    /// <summary>
    /// A tool's preferences: the dependency properties that a subclass registers are kept between
    /// runs in %APPDATA%\Toolbox\Preferences\&lt;tool&gt;.xml, named by <see cref="ToolNameAttribute"/>.
    /// Stored values are read when the object is made, and a value is written as soon as it changes.
    /// </summary>
    public partial class ToolPreferences : DependencyObject
    {
        readonly string _filePath;
        readonly Dictionary<string, string> _stored = new Dictionary<string, string>();
        bool _loading;

        public static string PreferencesFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Toolbox", "Preferences");

        public string ToolName { get; }

        public ToolPreferences()
        {
            ToolName = GetType().GetCustomAttribute<ToolNameAttribute>(true)?.Name ?? GetType().Name;
            _filePath = Path.Combine(PreferencesFolder, ToolName + ".xml");
            load();
        }

        /// <summary>The dependency properties that this type and its bases up to ToolPreferences register.</summary>
        public IEnumerable<DependencyProperty> getProperties()
        {
            for (Type t = GetType(); t != null && t != typeof(DependencyObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType == typeof(DependencyProperty) && field.GetValue(null) is DependencyProperty dp)
                        yield return dp;
                }
            }
        }

        public void save(DependencyProperty property)
        {
            TypeConverter converter = converterFor(property.PropertyType);
            object value = GetValue(property);
            try
            {
                if (value == null)
                    _stored.Remove(property.Name);
                else
                    _stored[property.Name] = converter.ConvertToInvariantString(value);

                Directory.CreateDirectory(PreferencesFolder);
                new XElement("Preferences", _stored.Select(kv => new XElement("Value", new XAttribute("Name", kv.Key), kv.Value)))
                    .Save(_filePath);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to save preference {0} of {1}: {2}", property.Name, ToolName, e.Message);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (!_loading && getProperties().Contains(e.Property))
                save(e.Property);
        }

        void load()
        {
            if (!File.Exists(_filePath))
                return;
            try
            {
                foreach (XElement element in XElement.Load(_filePath).Elements("Value"))
                    _stored[(string)element.Attribute("Name")] = element.Value;
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to read the preferences of {0}: {1}", ToolName, e.Message);
                return;
            }

            _loading = true;
            try
            {
                foreach (DependencyProperty property in getProperties())
                {
                    if (!_stored.TryGetValue(property.Name, out string text))
                        continue;
                    try
                    {
                        SetValue(property, converterFor(property.PropertyType).ConvertFromInvariantString(text));
                    }
                    catch (Exception e)
                    {
                        Logging.PTLog("Preference {0} of {1} is not readable: {2}", property.Name, ToolName, e.Message);
                    }
                }
            }
            finally
            {
                _loading = false;
            }
        }
    }
}
