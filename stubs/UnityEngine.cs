// Stand-in for the Unity engine, the host that runs the plugin: plain versions of the members the
// plugin calls, and a frame loop that the host's part drives through Engine.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<Component> components = new List<Component>();
        private static readonly List<(float due, IEnumerator routine)> waiting = new List<(float, IEnumerator)>();
        public static float time;

        /// <summary>
        /// Runs one frame: the clock moves on, each component's Update runs, then the coroutines
        /// whose wait has run out resume.
        /// </summary>
        public static void RunFrame( float seconds )
        {
            time += seconds;
            foreach( var component in components.ToArray() )
                component.GetType().GetMethod( "Update", AnyInstance )?.Invoke( component, null );
            foreach( var wait in waiting.ToArray() )
            {
                if( wait.due > time ) continue;
                waiting.Remove( wait );
                Resume( wait.routine );
            }
        }

        internal static void Resume( IEnumerator routine )
        {
            if( routine.MoveNext() ) waiting.Add( ( time + ( routine.Current as WaitForSeconds )?.seconds ?? 0, routine ) );
        }
    }

    public class Object
    {
        /// <summary>
        /// Does nothing in this stub, which has no scene loads; Unity keeps the object alive across
        /// them.
        /// </summary>
        public static void DontDestroyOnLoad( Object target )
        {
        }
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Returns nothing in this stub, unlike Unity, which returns a Coroutine.
        /// </summary>
        public void StartCoroutine( IEnumerator routine )
        {
            Engine.Resume( routine );
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds( float seconds )
        {
            this.seconds = seconds;
        }
    }

    public class GameObject : Object
    {
        public T AddComponent<T>( ) where T : Component
        {
            return (T)AddComponent( typeof( T ) );
        }

        public Component AddComponent( Type componentType )
        {
            var component = (Component)Activator.CreateInstance( componentType );
            Engine.components.Add( component );
            componentType.GetMethod( "Awake", Engine.AnyInstance )?.Invoke( component, null );
            return component;
        }
    }

    public static class Debug
    {
        public static void Log( object message )
        {
            Console.WriteLine( message );
        }
    }

    public static class Application
    {
        /// <summary>
        /// Gives the working directory in this stub, whereas Unity gives the game's data folder.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
    }

    public enum AudioType
    {
        WAV
    }

    public class AudioClip : Object
    {
        public string name;
        public float length;
    }

    public class AudioSource : Component
    {
        private float endTime;
        public AudioClip clip;
        public bool isPlaying => clip != null && Engine.time < endTime;

        public void Play( )
        {
            if( clip == null ) return;
            endTime = Engine.time + clip.length;
            Console.WriteLine( $"[Audio {Engine.time:0.##} s] play {clip.name}" );
        }

        public void Stop( )
        {
            endTime = Engine.time;
            Console.WriteLine( $"[Audio {Engine.time:0.##} s] stop {clip.name}" );
        }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The audioType argument is ignored in this stub, whereas Unity uses it to decode the
        /// file.
        /// </summary>
        public static UnityWebRequest GetAudioClip( string uri, AudioType audioType )
        {
            return new UnityWebRequest { url = uri };
        }
    }

    // A request for a local file, read at once, so it is done when sent.
    public class UnityWebRequest : IDisposable
    {
        internal string url;
        internal byte[] data;
        public bool isDone, isNetworkError, isHttpError;
        public string error;

        /// <summary>
        /// Finishes at once and returns nothing in this stub, whereas Unity sends the request in
        /// the background and returns an operation to wait on.
        /// </summary>
        public void SendWebRequest( )
        {
            try
            {
                data = File.ReadAllBytes( url );
            }
            catch( Exception err )
            {
                isNetworkError = true;
                error = err.Message;
            }
            isDone = true;
        }

        public void Dispose( )
        {
        }
    }

    public static class DownloadHandlerAudioClip
    {
        // The length is the bytes after the canonical 44-byte header over the byte rate at 28.
        public static AudioClip GetContent( UnityWebRequest www )
        {
            if( www.data.Length < 44 ) throw new InvalidDataException( $"{www.url} is too short for a WAV header" );
            return new AudioClip
            {
                name = Path.GetFileNameWithoutExtension( www.url ),
                length = ( www.data.Length - 44 ) / (float)BitConverter.ToInt32( www.data, 28 )
            };
        }
    }
}
