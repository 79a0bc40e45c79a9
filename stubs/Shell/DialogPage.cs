// Stand-in for the Visual Studio shell's options page base class: its public properties are
// kept in the registry under the package's registry root.
using System;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Win32;

namespace Microsoft.VisualStudio.Shell
{
    public class DialogPage : Component
    {
        internal string RegistryRoot { get; set; }

        private string SettingsKey
        {
            get { return (RegistryRoot ?? "Software") + "\\DialogPage\\" + GetType().FullName; }
        }

        public virtual void LoadSettingsFromStorage()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                if (key == null)
                {
                    return;
                }
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(this))
                {
                    object value = key.GetValue(property.Name);
                    if (value != null && !property.IsReadOnly && property.Converter.CanConvertFrom(typeof(string)))
                    {
                        property.SetValue(this, property.Converter.ConvertFromInvariantString(value.ToString()));
                    }
                }
            }
        }

        public virtual void SaveSettingsToStorage()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(this))
                {
                    if (!property.IsReadOnly && property.ComponentType != typeof(Component) && property.Converter.CanConvertTo(typeof(string)))
                    {
                        key.SetValue(property.Name, property.Converter.ConvertToInvariantString(property.GetValue(this)) ?? string.Empty);
                    }
                }
            }
        }
    }
}
