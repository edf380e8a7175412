// Stand-in for BepInEx, the mod loader: the members the plugin calls, with a working settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage( AttributeTargets.Class )]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;

        /// <summary>
        /// The version argument is dropped in this stub, whereas BepInEx keeps it as the plugin's
        /// version.
        /// </summary>
        public BepInPlugin( string GUID, string Name, string Version )
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected readonly ManualLogSource Logger;
        protected readonly ConfigFile Config;

        protected BaseUnityPlugin( )
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource( info.Name );
            Config = new ConfigFile( Path.Combine( "BepInEx", "config", info.GUID + ".cfg" ) );
        }
    }

    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource( string sourceName )
        {
            this.sourceName = sourceName;
        }

        public void LogInfo( object data )
        {
            Console.WriteLine( $"[Info: {sourceName}] {data}" );
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// In this stub Value is a plain field, so setting it neither saves the file nor raises a
        /// change event, as BepInEx's Value property can.
        /// </summary>
        public T Value;
    }

    /// <summary>
    /// A settings file of [section] lines, each followed by its "# description" and "key = value"
    /// lines.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<(string section, string text)> bound = new List<(string, string)>();

        public ConfigFile( string path )
        {
            this.path = path;
            string section = "";
            foreach( var line in File.Exists( path ) ? File.ReadAllLines( path ) : new string[0] )
            {
                string[] pair = line.Split( '=', 2 );
                if( line.StartsWith( "[" ) ) section = line.Trim().Trim( '[', ']' );
                else if( pair.Length == 2 && !line.StartsWith( "#" ) ) read[section + "." + pair[0].Trim()] = pair[1].Trim();
            }
        }

        /// <summary>
        /// Binding the same key twice adds a second entry in this stub, whereas BepInEx hands back
        /// the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>( string section, string key, T defaultValue, string description )
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            try
            {
                if( read.TryGetValue( section + "." + key, out string text ) )
                    entry.Value = (T)Convert.ChangeType( text, typeof( T ), CultureInfo.InvariantCulture );
            }
            catch( FormatException )
            {
            }
            bound.Add( ( section, $"# {description}\n{key} = {Convert.ToString( entry.Value, CultureInfo.InvariantCulture )}\n" ) );
            Directory.CreateDirectory( Path.GetDirectoryName( path ) );
            File.WriteAllLines( path, bound.GroupBy( b => b.section ).Select( g => $"[{g.Key}]\n" + string.Concat( g.Select( b => b.text ) ) ) );
            return entry;
        }
    }
}
