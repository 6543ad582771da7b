using System;

namespace LFS_External_Client
{
    /// <summary>
    /// Marks a clsConnection field as the Users column of the given name; LFSSQL reads and writes
    /// every marked field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StatsAttribute : Attribute
    {
        public string Name;

        public StatsAttribute(string name)
        {
            Name = name;
        }
    }
}
