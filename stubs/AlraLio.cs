// Stand-in for the host application's AlraLio utility libraries, which are not available here:
// only the members the sheet report calls, doing their work plainly on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace AlraLio.Localization
{
    public interface IResourceBundle
    {
        string GetString(string key);
    }
}

namespace AlraLio.UI
{
    public interface IShowDialog
    {
        DialogResult ShowDialog(IWin32Window owner);
    }
}

namespace AlraLio.Utility
{
    public enum EAttributeType { Density, DotGain, Trap, GrayBalance }
}

namespace AlraLio.Utility.Application
{
    public enum EApplicationType { ATSII, Belrero }

    public class ApplicationTypeModel
    {
        public EApplicationType ApplicationType => EApplicationType.ATSII;
    }

    public class BelreroApplicationLevel
    {
    }

    public class AUIUtility
    {
        private readonly EApplicationType m_type;

        public AUIUtility(BelreroApplicationLevel level, EApplicationType type)
        {
            m_type = type;
        }

        public bool IsBelreroApplication() => m_type == EApplicationType.Belrero;
    }
}

namespace AlraLio.Utility.Collections
{
    public class Set : HashSet<object>
    {
    }
}

namespace AlraLio.Utility.Reporting
{
    using AlraLio.Utility.Application;

    public interface IConfigurationSettings
    {
        bool IsDensityOnly();
    }

    public static class ConfigurationSettingsFactory
    {
        private class FullApplicationSettings : IConfigurationSettings
        {
            public bool IsDensityOnly() => false;
        }

        public static IConfigurationSettings GetConfigurationSettings(EApplicationType type) => new FullApplicationSettings();
    }
}

namespace AlraLio.Utility.IniFile
{
    using AlraLio.Utility.Application;

    public class FileLocationHelper
    {
        public FileLocationHelper(bool isBelrero, EApplicationType type, bool isDensityOnly)
        {
            string name = (isBelrero ? "Belrero" : type.ToString()) + (isDensityOnly ? "DensityOnly" : "");
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);
        }

        public string Folder { get; }
    }

    public class INIFileFactory
    {
        private readonly FileLocationHelper m_helper;

        public INIFileFactory(FileLocationHelper helper)
        {
            m_helper = helper;
        }

        public string GetIniFilePath(string iniFileName) => Path.Combine(Directory.CreateDirectory(m_helper.Folder).FullName, iniFileName);

        public string GetDefaultFileWriterDirectory() => Directory.CreateDirectory(Path.Combine(m_helper.Folder, "Reports")).FullName;
    }

    /// <summary>
    /// Reads and writes key=value lines under [section] headers.
    /// </summary>
    public class INIFile
    {
        private readonly string m_path;

        public INIFile(string path)
        {
            m_path = path;
        }

        public string Read(string section, string key)
        {
            string current = null;
            foreach (string line in ReadLines())
            {
                if (line.StartsWith("["))
                {
                    current = line;
                }
                else if (current == "[" + section + "]" && line.StartsWith(key + "="))
                {
                    return line.Substring(key.Length + 1);
                }
            }
            return null;
        }

        public void Write(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int header = lines.IndexOf("[" + section + "]");
            if (header < 0)
            {
                lines.Add("[" + section + "]");
                header = lines.Count - 1;
            }
            int at = header + 1;
            while (at < lines.Count && !lines[at].StartsWith("[") && !lines[at].StartsWith(key + "="))
            {
                at++;
            }
            if (at < lines.Count && lines[at].StartsWith(key + "="))
            {
                lines[at] = key + "=" + value;
            }
            else
            {
                lines.Insert(header + 1, key + "=" + value);
            }
            File.WriteAllLines(m_path, lines);
        }

        private List<string> ReadLines() => File.Exists(m_path) ? new List<string>(File.ReadAllLines(m_path)) : new List<string>();
    }

    public class ATS2IniFile : INIFile
    {
        public ATS2IniFile(INIFileFactory factory) : base(factory.GetIniFilePath("ATS2.ini"))
        {
        }
    }
}
