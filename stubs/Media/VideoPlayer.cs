// Stand-in for Microsoft.Xna.Framework.Media.VideoPlayer, which throws on MonoGame's DesktopGL. It plays
// the placeholder Video (stubs/Media/Video.cs): its frame is what GetTexture returns.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class VideoPlayer
    {
        Video _video;

        public bool IsLooped { get; set; }

        public void Play(Video video)
        {
            _video = video;
        }

        /// <summary>The current frame of the video playing.</summary>
        public Texture2D GetTexture()
        {
            return _video.Frame;
        }
    }
}
