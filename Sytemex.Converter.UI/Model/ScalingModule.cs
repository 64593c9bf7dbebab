using System;

namespace Sytemex.Converter.UI.Model
{
    internal static class ScalingModule
    {
        /// <summary>
        /// Fits width x height into the recommended size keeping its proportions, with even sides;
        /// e.g. 640x360 into 720x480 gives 720x404. OutputVideoOptions pads the rest.
        /// </summary>
        internal static FrameSize Scale(int recommendedWidth, int recommendedHeight, int width, int height)
        {
            if (width <= 0 || height <= 0 || recommendedWidth <= 0 || recommendedHeight <= 0)
                return new FrameSize(recommendedWidth, recommendedHeight);

            double scale = Math.Min((double)recommendedWidth / width, (double)recommendedHeight / height);
            int scaledWidth = Math.Min(recommendedWidth, (int)Math.Round(width * scale) & ~1);
            int scaledHeight = Math.Min(recommendedHeight, (int)Math.Round(height * scale) & ~1);
            return new FrameSize(scaledWidth, scaledHeight);
        }
    }
}
