// Stand-in for Microsoft.Xna.Framework.Media.Video, which MonoGame's DesktopGL can't load or play. The two
// menu videos are missing art: each is a placeholder .xnb that gives the video's size, read by VideoReader
// below into one blank (transparent) frame.
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        /// <summary>The frame a VideoPlayer shows while it plays this video.</summary>
        internal Texture2D Frame { get; }

        internal Video(Texture2D frame)
        {
            Frame = frame;
        }
    }

    /// <summary>Reads a placeholder video: its width and height (the .xnb names this reader).</summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            Texture2D frame = new Texture2D(graphics.GraphicsDevice, input.ReadInt32(), input.ReadInt32());
            frame.SetData(new Color[frame.Width * frame.Height]);
            return new Video(frame);
        }
    }
}
