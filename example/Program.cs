// Does the host's part: loads the plugin as the mod loader does, then plays the game's part, one
// frame a line of standard input: rank combo enemies seconds.
using System;
using System.Globalization;
using UnityEngine;

new GameObject().AddComponent<Announce.Plugin>();
var hud = new GameObject().AddComponent<StyleHUD>();
var tracker = new GameObject().AddComponent<EnemyTracker>();
string line;
while( ( line = Console.ReadLine() ) != null )
{
    string[] frame = line.Split( ' ' );
    hud.rankIndex = int.Parse( frame[0] );
    hud.comboActive = frame[1] == "1";
    tracker.currentEnemies.Clear();
    for( int i = int.Parse( frame[2] ); i > 0; i-- ) tracker.currentEnemies.Add( new GameObject() );
    Engine.RunFrame( float.Parse( frame[3], CultureInfo.InvariantCulture ) );
}
