namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Output frame size; a named Code, when set, is used instead of Width x Height.
    /// </summary>
    internal class FrameSize
    {
        internal FrameSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal string Code { get; set; }
        internal int Width { get; set; }
        internal int Height { get; set; }
        /// <summary>
        /// Null when the output keeps the aspect ratio its pixels give.
        /// </summary>
        internal FrameAspectRatio FrameAspectRatio { get; set; }
    }

    /// <summary>
    /// Display aspect ratio of a frame, such as "16:9".
    /// </summary>
    internal class FrameAspectRatio
    {
        internal FrameAspectRatio(string aspectRatioString)
        {
            AspectRatioString = aspectRatioString;
        }

        internal string AspectRatioString { get; private set; }
    }
}
