namespace Sytemex.Converter.Conversion
{
    /// <summary>
    /// Quality of a device item: a smaller file (low bitrates), normal, or best quality (high bitrates).
    /// </summary>
    public enum ConversionQuality
    {
        FilesizeHigher = 0,
        FilesizeNormal = 1,
        QualityHigher = 2
    }
}
