/*
 * Looks up single values in a plain-text settings file where each line holds a key, one space,
 * then the value. Every getter opens the file anew, reads it to the end and keeps the text after
 * the key from the last line starting with that key, so later duplicates win. With no matching
 * line it returns the literal string "null", not a null reference. The getters share only the file
 * name, so they can be called in any order.
 */
using System;
using System.IO;

namespace LFS_External_Client
{
    class SettingsReader
    {
        /// <summary>
        /// A relative path, so it resolves against the process's current working directory; a
        /// missing file makes the StreamReader constructor throw.
        /// </summary>
        private const string FileName = "settings.ini";
        public string GetAdmin()
        {
            string result = "null";
            StreamReader settingsReader = new StreamReader(FileName);
            string line = null;
            while (!settingsReader.EndOfStream)
            {
                line = settingsReader.ReadLine();
                // This is a prefix test, so a longer key such as admin_password2 also matches
                // here.
                if (line.StartsWith("admin_password"))
                {
                    // Replace removes every occurrence of the key and space, not only the leading
                    // one; a bare admin_password line with no space is returned unchanged.
                    result = line.Replace("admin_password ", "");
                }
            }
            settingsReader.Close();
            return result;
        }
        public string GetPort()
        {
            string result = "null";
            StreamReader settingsReader = new StreamReader(FileName);
            string line = null;
            while (!settingsReader.EndOfStream)
            {
                line = settingsReader.ReadLine();
                if (line.StartsWith("insim_port"))
                {
                    // For example, insim_port 29999 yields the string 29999, which the caller must
                    // parse itself.
                    result = line.Replace("insim_port ", "");
                }
            }
            settingsReader.Close();
            return result;
        }
        public string GetIP()
        {
            string result = "null";
            StreamReader settingsReader = new StreamReader(FileName);
            string line = null;
            while (!settingsReader.EndOfStream)
            {
                line = settingsReader.ReadLine();
                if (line.StartsWith("host_address"))
                {
                    result = line.Replace("host_address ", "");
                }
            }
            settingsReader.Close();
            return result;
        }
        public string GetDatabaseHost()
        {
            string result = "null";
            StreamReader settingsReader = new StreamReader(FileName);
            string line = null;
            while (!settingsReader.EndOfStream)
            {
                line = settingsReader.ReadLine();
                if (line.StartsWith("database_host"))
                {
                    result = line.Replace("database_host ", "");
                }
            }
            settingsReader.Close();
            return result;
        }
        public string GetPrimaryColour()
        {
            string result = "null";
            StreamReader settingsReader = new StreamReader(FileName);
            string line = null;
            while (!settingsReader.EndOfStream)
            {
                line = settingsReader.ReadLine();
                if (line.StartsWith("primary_colour"))
                {
                    result = line.Replace("primary_colour ", "");
                }
            }
            settingsReader.Close();
            return result;
        }
        public string GetSecondaryColour()
        {
            string result = "null";
            StreamReader settingsReader = new StreamReader(FileName);
            string line = null;
            while (!settingsReader.EndOfStream)
            {
                line = settingsReader.ReadLine();
                if (line.StartsWith("secondary_colour"))
                {
                    // Colour values follow the same key-space rule and come back as raw text, with
                    // no parsing or checking here.
                    result = line.Replace("secondary_colour ", "");
                }
            }
            settingsReader.Close();
            return result;
        }
    }
}
