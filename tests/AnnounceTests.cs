/*
 * Runs the example program as a child process in a temporary game folder and checks the audio
 * lines it prints. The folder holds eight one-second WAV files and, optionally, a settings file.
 * Game builds the folder, Run feeds the frames on standard input and collects standard output, and
 * Audio reduces that output to the play and stop actions in order. Each call to Game makes a new
 * folder, so no files carry over between runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Announce.Tests
{
    // Each test runs the example as a user does, in a fresh folder that stands for the game's, with
    // frames given as "rank combo enemies seconds, ...".
    public class AnnounceTests
    {
        private static string Game( string settings = null )
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory( dir + "/Audio" );
            Directory.CreateDirectory( dir + "/BepInEx/config" );
            // A 44-byte header whose byte rate, 8, makes the 8 bytes after it last one second.
            var wav = new byte[52];
            wav[28] = 8;
            // The tests' assertions take these names in rank order: rank 0 plays destructive, rank
            // 1 plays chaotic, and so on.
            foreach( var line in "destructive chaotic brutal anarchic supreme sadistic shitstorm ultrakill".Split( ' ' ) )
                File.WriteAllBytes( $"{dir}/Audio/{line}.wav", wav );
            // Settings go under the [Announcer] section. Without them the file is absent, and the
            // run writes its defaults there.
            if( settings != null ) File.WriteAllText( dir + "/BepInEx/config/Announce.cfg", "[Announcer]\n" + settings );
            return dir;
        }

        private static string Run( string dir, string frames )
        {
            // The working directory is set to dir, so the relative BepInEx/config path and
            // Application.dataPath both resolve inside the temporary folder.
            using var example = Process.Start( new ProcessStartInfo( "dotnet", AppContext.BaseDirectory + "Example.dll" )
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true
            } );
            // Each ", " separator becomes a newline, so every frame reaches the program as its own
            // line.
            example.StandardInput.Write( frames.Replace( ", ", "\n" ) + "\n" );
            // Closing input makes ReadLine give null, which ends the frame loop and lets ReadToEnd
            // return.
            example.StandardInput.Close();
            return example.StandardOutput.ReadToEnd();
        }

        private static string Audio( string output )
        {
            // Keeps only the audio lines and drops their time prefix, so "[Audio 1 s] play
            // destructive" becomes "play destructive".
            return string.Join( ", ", output.Split( '\n' ).Where( l => l.StartsWith( "[Audio" ) ).Select( l => l.Split( "] " )[1] ) );
        }

        [Fact]
        public void SettingsAreWrittenWithDefaultsThenReadLoggedAndUsed( )
        {
            string dir = Game();
            string output = Run( dir, "0 1 1 1" );
            string written = File.ReadAllText( dir + "/BepInEx/config/Announce.cfg" );
            Assert.Contains( "allowDescendingRanks = False", written );
            Assert.Contains( "cooldownTimer = 10", written );
            Assert.Contains( "Allow descending ranks: False\nCooldown Timer: 10", output );

            // allowDescendingRanks on: a drop plays the lower rank's line, and a rank that holds plays once.
            output = Run( Game( "allowDescendingRanks = true\ncooldownTimer = 2" ), "0 1 1 1, 0 1 1 1, 1 1 1 1, 1 1 1 1, 0 1 1 1" );
            Assert.Contains( "Allow descending ranks: True\nCooldown Timer: 2", output );
            Assert.Equal( "play destructive, play chaotic, play destructive", Audio( output ) );
        }

        [Fact]
        public void AFailedLoadIsLoggedAndItsRankPlaysNothing( )
        {
            string dir = Game();
            File.Delete( dir + "/Audio/chaotic.wav" );
            // Ten bytes fall under the 44-byte header check, so loading brutal throws
            // InvalidDataException.
            File.WriteAllBytes( dir + "/Audio/brutal.wav", new byte[10] );
            string output = Run( dir, "0 1 1 1, 0 1 1 1, 1 1 1 1, 2 1 1 1, 3 1 1 1" );
            Assert.Contains( "Could not find file", output );
            Assert.Contains( "brutal.wav is too short", output );
            Assert.Equal( "play destructive, play anarchic", Audio( output ) );
        }

        [Fact]
        public void ClimbingRanksPlaysEachLineOnceAndCutsOffTheLastOne( )
        {
            // The clock reads 0.5, 1, 1.5, 1.7, 1.9 and 4.9 s after each frame, and each clip
            // lasts one second.
            string output = Run( Game(), "0 1 2 0.5, 0 1 2 0.5, 1 1 2 0.5, 1 1 2 0.2, 2 1 2 0.2, 2 1 2 3" );
            Assert.Contains( "[Audio 1 s] play destructive", output );
            Assert.Equal( "play destructive, stop destructive, play chaotic, stop chaotic, play brutal", Audio( output ) );
        }

        [Fact]
        public void ALineInCooldownPlaysNothingUntilTheCooldownRunsOut( )
        {
            string output = Run( Game( "cooldownTimer = 2" ), "0 1 1 1, 0 1 1 0.1, 1 1 1 0.1, 0 1 1 0.1, 1 1 1 0.1, 0 0 1 3, 0 1 1 0.1" );
            Assert.Equal( "play destructive, stop destructive, play chaotic, play destructive", Audio( output ) );
        }

        [Fact]
        public void ADroppedComboResetsTheBaselineAndAClearedRoomKeepsIt( )
        {
            string output = Run( Game(), "2 1 1 1, 2 1 1 1, 2 0 1 1, 1 1 1 1, 1 1 0 1, 1 1 1 11, 1 1 1 1" );
            // Frames end at 1, 2, 3, 4, 5, 16 and 17 s, so chaotic plays on the fourth frame.
            Assert.Contains( "[Audio 4 s] play chaotic", output );
            Assert.Equal( "play brutal, play chaotic", Audio( output ) );
        }
    }
}
