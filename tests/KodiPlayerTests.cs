/*
 * Checks how KodiPlayer.apply turns a player item into content info, and that apply returns true
 * only when something actually changed.
 */
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass.EntityModel.AV;
using SOLNOTEC.Devices;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class KodiPlayerTests
    {
        readonly KodiPlayer player = new SOLNOTECKodi().player;

        [Fact]
        public void ContentInfoFallsBackAndOnlyAChangeCounts()
        {
            var episode = JToken.Parse("{'label':'e.mkv','title':' ','showtitle':'Show','album':'A','season':1,'episode':3,'director':['Ann','','Bo'],'duration':60}");
            // The blank title falls back to the label. Empty director names are dropped and the
            // rest are joined with ", ". The show title becomes the album, and season 1, episode 3
            // becomes "S1 E3".
            Assert.True(player.apply(1, "video", 1, episode));
            var info = player.playback.contentInfo;
            Assert.Equal(new[] { "e.mkv", "Ann, Bo", "Show", "S1 E3" }, new[] { info.Title, info.Artist, info.Album, info.Description });
            Assert.False(player.apply(1, "video", 1, episode));

            Assert.True(player.apply(0, "audio", 1, JToken.Parse("{'title':'T','artist':['Cy'],'album':'B','duration':60}")));
            info = player.playback.contentInfo;
            Assert.Equal(new[] { "T", "Cy", "B", "" }, new[] { info.Title, info.Artist, info.Album, info.Description });

            // A player id of -1 resets the player: status Stop, an empty title and playerId -1,
            // even though a title was passed in.
            Assert.True(player.apply(-1, string.Empty, 1, JToken.Parse("{'title':'T'}")));
            Assert.Equal(SOLNOTECMediaPlaybackPlaybackStatus.Stop, player.playback.status);
            Assert.Equal(string.Empty, player.playback.contentInfo.Title);
            Assert.Equal(-1, player.playerId);
        }
    }
}
