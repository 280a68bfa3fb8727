/*
 * A track that plays in listed rooms of one zone, depending on tutorial completion: a beach track
 * plays only before the tutorial is done, others only after. On leaving, a track that is neither
 * beach nor ambience hands its current sample position to four named tracks so they can start from
 * the same point, then fades out unless it is already fading.
 */
namespace Tracks
{
    public class Mainpath : Rooms
    {
        private bool isBeach;
        private bool isAmbiance;

        public Mainpath(string zoneName, string trackName, Core.Point[] roomIndices, bool isBeach, bool isAmbiance, float volume = 1f) : base(zoneName, trackName, roomIndices, volume)
        {
            this.isBeach = isBeach;
            this.isAmbiance = isAmbiance;
        }

        public override void OnZoneChange(string zoneName, int floor, Core.Point room)
        {
            // The zone name must equal name exactly, with no upper-casing as in Floor.
            if (zoneName == name && ContainsRoom(room) && 
                    (isBeach ? !Services.ProfileManager.ActiveProfile.CompletedTutorial.Value : Services.ProfileManager.ActiveProfile.CompletedTutorial.Value))
            {
                if (state == State.Waiting || state == State.FadeOut)
                    Begin();
            }

            else
            {
                // FadeOut is included so the sample position is still handed over while fading,
                // while the check below avoids calling End a second time.
                if (state == State.Playing || state == State.FadeIn || state == State.FadeOut)
                {
                    if (!isBeach && !isAmbiance && Source != null)
                    {
                        // These tracks read StartAtSample when they next begin, so they pick up
                        // where this one left off.
                        Services.AudioManager.MusicPlayer.Tracks["EASTERN"].StartAtSample = Source.timeSamples;
                        Services.AudioManager.MusicPlayer.Tracks["WESTERN"].StartAtSample = Source.timeSamples;
                        Services.AudioManager.MusicPlayer.Tracks["SWAMP"].StartAtSample = Source.timeSamples;
                        Services.AudioManager.MusicPlayer.Tracks["MAINPATH"].StartAtSample = Source.timeSamples;
                    }

                    if (state != State.FadeOut)
                        End();
                }
            }
        }
    }
}
