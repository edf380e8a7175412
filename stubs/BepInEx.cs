// Stand-in for BepInEx, the mod loader: the members the plugin calls, with a working settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage( AttributeTargets.Class )]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin( string GUID, string Name, string Version )
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin( )
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource( info.Name );
            Config = new ConfigFile( Path.Combine( "BepInEx", "config", info.GUID + ".cfg" ) );
        }

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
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
        public T Value { get; internal set; }
    }

    /// <summary>
    /// A settings file of [section] headers and "key = value" lines; "#" lines are comments.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, string description, string value)> bound =
                new List<(string, string, string, string)>();

        public ConfigFile( string path )
        {
            this.path = path;
            if( !File.Exists( path ) ) return;
            string section = "";
            foreach( var raw in File.ReadAllLines( path ) )
            {
                string line = raw.Trim();
                int eq = line.IndexOf( '=' );
                if( line.StartsWith( "[" ) && line.EndsWith( "]" ) ) section = line.Substring( 1, line.Length - 2 ).Trim();
                else if( !line.StartsWith( "#" ) && eq > 0 )
                {
                    read[( section, line.Substring( 0, eq ).Trim() )] = line.Substring( eq + 1 ).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>( string section, string key, T defaultValue, string description )
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            try
            {
                if( read.TryGetValue( ( section, key ), out string text ) )
                {
                    entry.Value = (T)Convert.ChangeType( text, typeof( T ), CultureInfo.InvariantCulture );
                }
            }
            catch( FormatException )
            {
            }
            bound.Add( ( section, key, description, Convert.ToString( entry.Value, CultureInfo.InvariantCulture ) ) );
            Save();
            return entry;
        }

        private void Save( )
        {
            var lines = new List<string>();
            foreach( var group in bound.GroupBy( b => b.section ) )
            {
                lines.Add( $"[{group.Key}]" );
                foreach( var b in group )
                {
                    lines.Add( $"# {b.description}" );
                    lines.Add( $"{b.key} = {b.value}" );
                    lines.Add( "" );
                }
            }
            Directory.CreateDirectory( Path.GetDirectoryName( path ) );
            File.WriteAllLines( path, lines );
        }
    }
}
