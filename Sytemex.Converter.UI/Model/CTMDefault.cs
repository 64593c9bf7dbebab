/*
 * Gives a file two attempts. The first uses the base parameters, and its error is swallowed. If
 * the same file object is set again straight after, the second attempt uses empty encoder names,
 * custom mode, video bitrate 0, audio bitrate -1 and no MP4 extension, and its error reaches the
 * base handler.
 */
#region Using directives

using System;
using CAVEditLib;

#endregion

namespace Sytemex.Converter.UI.Model
{
    internal class CTMDefault : ConversionTaskManager
    {
        protected bool _isFirstPass = true;
        protected FileForConvert _oldFile = null;

        internal override void SetFileForConvert (FileForConvert file)
        {
            base.SetFileForConvert (file);
            // The same object twice in a row marks a second attempt, which also forgets the file,
            // so setting it a third time counts as a first attempt again.
            if (!ReferenceEquals (_oldFile, file))
            {
                _oldFile = file;
                _isFirstPass = true;
            }
            else
            {
                _oldFile = null;
                _isFirstPass = false;
            }
        }

        internal override void OnCompletedError (string error)
        {
            if (!_isFirstPass)
                base.OnCompletedError (error);
        }

        internal override void ResetState ()
        {
            _isFirstPass = true;
            _oldFile = null;
        }

        protected override OutputFileParameters CreateConversionParameters (FileForConvert file,
                                                                            CVideoStreamInfo videoStream)
        {
            OutputFileParameters param = base.CreateConversionParameters (file, videoStream);
            if (!_isFirstPass)
            {
                param.VideoEncoder = string.Empty;
                param.AudioEncoder = string.Empty;
                param.IsCustom = true;
                param.VideoBitrate = 0;
                param.AudioBitrate = -1;
                param.IsUseMp4Extension = false;
            }
            return param;
        }
    }
}
