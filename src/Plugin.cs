/*
 * Announces style-rank changes in a Unity game by playing a WAV voice line per rank, as a BepInEx
 * plugin. Awake reads two config values, creates a persistent AudioSource and loads eight clips
 * from an Audio folder under the game's data path. Update polls the StyleHUD singleton each frame,
 * reading its private comboActive field through Harmony's Traverse, and passes rank indices 0 to 7
 * to PlayLogic while enemies are present. PlayLogic and Update share currRankIndex, hasLinePlayed
 * and the per-clip cooldown flags, which a coroutine clears after the configured delay.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Announce
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "Announce";
        public const string PLUGIN_NAME = "Announce";
        public const string PLUGIN_VERSION = "1.0.1";
    }

    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Indexed like AUDIO_FILES; an entry is null when its file failed to load.
        /// </summary>
        private AudioClip[] clips;
        /// <summary>
        /// Last rank handled; -1 means none, so any rank, even 0, counts as a rise.
        /// </summary>
        private int currRankIndex;
        private AudioSource src;
        /// <summary>
        /// Set every frame from the enemy count; ranks are only announced while this is false.
        /// </summary>
        private bool outOfCombat;
        private GameObject obj = new GameObject();
        /// <summary>
        /// Order matters: index i is the clip for StyleHUD rankIndex i.
        /// </summary>
        private static readonly string[] AUDIO_FILES = {
          //Destructive Chaotic Brutal Anarchic Supreme Sadistic Shitstorm Ultrakill
                "destructive.wav", "chaotic.wav", "brutal.wav", "anarchic.wav",
            "supreme.wav", "sadistic.wav", "shitstorm.wav", "ultrakill.wav"
        };

        private bool allowDescendingRanks;
        private float cooldownTimer;
        /// <summary>
        /// One flag per clip, true from playback until audioCooldown clears it.
        /// </summary>
        private bool[] isInCooldown = new bool[AUDIO_FILES.Length];
        /// <summary>
        /// Set when a line plays and cleared when the combo drops; decides what rank is kept when
        /// combat ends.
        /// </summary>
        private bool hasLinePlayed;
        async void Awake( )
        {
            Logger.LogInfo( $"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!" );
            allowDescendingRanks =
                    Config.Bind<bool>( "Announcer", "allowDescendingRanks", false,
                              "Whether you want the announcer to announce decreases in rank." ).Value;
            cooldownTimer =
                    Config.Bind<float>( "Announcer", "cooldownTimer", 10.0f,
                              "The time it takes for a voice line to be ready to be played again." ).Value;

            Debug.Log( $"Allow descending ranks: {allowDescendingRanks}" );
            Debug.Log( $"Cooldown Timer: {cooldownTimer}" );
            currRankIndex = -1;
            this.src = obj.AddComponent<AudioSource>();
            // Keeps the AudioSource object alive across scene loads.
            DontDestroyOnLoad( obj);
            outOfCombat = true;
            GameObject _sfxObject = new GameObject();
            _sfxObject.AddComponent(typeof(AudioSource));
            hasLinePlayed = false;
            string [] paths = new string[AUDIO_FILES.Length];
            for( int i = 0; i < AUDIO_FILES.Length; i++ )
            {
                // For index 2 this gives dataPath/Audio/brutal.wav.
                paths[i] = System.IO.Path.Combine( Application.dataPath, "Audio", AUDIO_FILES[i] );
            }
            foreach( var p in paths )
            {
                Debug.Log( p );
            }
            // clips stays null until every load has finished and Awake resumes here.
            clips = await LoadClips( paths );
        }

        /// <summary>
        /// Loads clips in order, one at a time; a failed load logs and leaves null at that index,
        /// so the result always has paths.Length entries.
        /// </summary>
        private async Task<AudioClip[]> LoadClips( string[] paths )
        {
            AudioClip[] clips = new AudioClip[paths.Length];
            for( int i = 0; i < paths.Length; i++ )
            {
                AudioClip clip = null;
                using( var uwr = UnityWebRequestMultimedia.GetAudioClip( paths[i], AudioType.WAV ) )
                {
                    // The request is polled rather than awaited; Task.Delay(5) yields between
                    // checks.
                    uwr.SendWebRequest();

                    try
                    {
                        while( !uwr.isDone ) await Task.Delay( 5 );

                        // On a failed request only the error is logged, so clip stays null for
                        // this index.
                        if( uwr.isNetworkError || uwr.isHttpError ) Debug.Log( $"{uwr.error}" );
                        else
                        {
                            clip = DownloadHandlerAudioClip.GetContent( uwr );
                        }
                    }
                    catch( Exception err )
                    {
                        Debug.Log( $"{err.Message}, {err.StackTrace}" );
                    }
                }
                clips[i] = clip;
            }

            return clips;

        }

        /// <summary>
        /// Started once per playback; clears that clip's flag after cooldownTimer seconds.
        /// </summary>
        private IEnumerator audioCooldown( int index )
        {
            yield return new WaitForSeconds( cooldownTimer );
            isInCooldown[index] = false;
        }
        private void PlayLogic( int index )
        {
            // Same rank as last time does nothing, so a steady rank is announced once.
            if( currRankIndex == index) ;
            else
            {

                // With allowDescendingRanks every change plays, cooldown ignored; otherwise only a
                // rise to a clip not cooling down. Example: currRankIndex 3, index 2, flag off: no
                // sound, but currRankIndex becomes 2, so climbing back to 3 plays again once clip
                // 3's cooldown ends.
                if(allowDescendingRanks||( index > currRankIndex && !isInCooldown[index] ))
                {
                    if(src.isPlaying)
                    {
                        src.Stop();
                    }
                    src.clip = clips[index];
                    src.Play();
                    isInCooldown[index] = true;
                    StartCoroutine( audioCooldown( index ) );
                    hasLinePlayed = true;
                }
                // Recorded whether or not a line played, so a later step is compared with this
                // rank.
                currRankIndex = index;
            }
        }
        private void Update( )
        {
            if( MonoSingleton<StyleHUD>.Instance!= null)
            {
                // Traverse reads the field by name through reflection.
                bool comboActive = Traverse.Create( MonoSingleton<StyleHUD>.Instance ).Field("comboActive").GetValue<bool>();
                // A dropped combo resets tracking, so the next combo starts from -1.
                if(!comboActive)
                {
                    hasLinePlayed = false;
                    currRankIndex = -1;
                }
                if( comboActive && !outOfCombat)
                {
                    // A rankIndex outside 0 to 7 matches no case and is ignored.
                    switch( MonoSingleton<StyleHUD>.Instance.rankIndex )
                    {
                        case 0:
                            PlayLogic( 0 );
                            break;
                        case 1:
                            PlayLogic( 1 );
                            break;
                        case 2:
                            PlayLogic( 2 );
                            break;
                        case 3:
                            PlayLogic( 3 );
                            break;
                        case 4:
                            PlayLogic( 4 );
                            break;
                        case 5:
                            PlayLogic( 5 );
                            break;
                        case 6:
                            PlayLogic( 6 );
                            break;
                        case 7:
                            PlayLogic( 7 );
                            break;
                    }
                }
                if( MonoSingleton<EnemyTracker>.Instance.GetCurrentEnemies( ).Count == 0 )
                {
                    outOfCombat = true;
                    if(hasLinePlayed)
                    {
                        // Keeps the rank reached, so if combat resumes at that rank it is not
                        // announced again.
                        currRankIndex = MonoSingleton<StyleHUD>.Instance.rankIndex;
                    }
                    else
                    {
                        currRankIndex = -1;
                    }

                }
                else
                {
                    outOfCombat = false;
                }
            }
        }
        
    }
}
