/*
 * Converts a lossless album in passes when it has a cue sheet, embedded as a tag or as a .cue file
 * beside it. The first pass encodes the whole album to one mp3, and each later pass cuts one track
 * from that mp3: straight to the final file for mp3 targets, otherwise to a temp mp3 that the next
 * pass converts. SetOutputOptions picks each pass from shared flags and the track counter.
 * OnCompleted finishes only after the last track, then tags outputs and deletes intermediates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CAVEditLib;
using CueSharp;
using Sytemex.Converter.UI.Utils;
using Luminescence.Xiph;

namespace Sytemex.Converter.UI.Model
{
    class CTMFlac : ConversionTaskManager
    {
        /// <summary>
        /// Start of each track in microseconds, in cue order; index i is track i, and the count is
        /// the number of tracks to produce.
        /// </summary>
        private List<long> _trackStartTimes = new List<long>();
        private List<string> _trackNames = new List<string>();
        /// <summary>
        /// Whole-album mp3 written by the first pass; every splitting pass reads from it, and it is
        /// deleted at the end.
        /// </summary>
        private string _fullConvertedFileName;
        /// <summary>
        /// False during the whole-album pass; OnCompleted sets it, so every later pass splits.
        /// </summary>
        private bool _splitting;
        private bool _noCue;
        /// <summary>
        /// Zero-based index of the track being set up; it advances only once that track's final
        /// output has been queued.
        /// </summary>
        private int _currentTrackNumber;
        private int _converterStartTimes;
        /// <summary>
        /// Alternates for non-mp3 targets: true means the next pass cuts a temp mp3, false means it
        /// converts that temp file.
        /// </summary>
        private bool _convertingToTempMp3;
        private readonly string _cueSheetTagName = "CUESHEET";
        private readonly string _cueExtension = ".cue";
        private readonly string _mp3Extension = ".mp3";
        private List<string> _tempMp3Files = new List<string>();
        /// <summary>
        /// Final per-track files in track order; position i gets track number i+1 and title i when
        /// tagged.
        /// </summary>
        private List<string> _outFiles = new List<string>();
        private string _inputFlacFile;
        private ConversionTaskManager _itemTaskManager;

        #region Properties

        private static string DestinationExtension
        {
            get
            {
                return DeviceManager.Instance.SelectedDeviceItem.FileExtension;
            }
        }

        #endregion

        #region Constructor

        public CTMFlac()
        {
            _splitting = false;
            _noCue = false;
            _convertingToTempMp3 = true;
        }

        #endregion

        #region Methods

        internal override void SetFileForConvert(FileForConvert file)
        {
            // Only the first call after a reset sets this, so tags always come from the source album.
            if (string.IsNullOrEmpty(_inputFlacFile))
                _inputFlacFile = file.FileInfo.FullName;

            _file = file;
            _itemTaskManager = ConversionTaskManager.GetTaskManager(file, true);
            _itemTaskManager.SetFileForConvert(_file);
        }

        internal override void SetInputFileName(ICAVConverter converter, string fileName)
        {
            // While splitting, every pass reads the whole-album mp3 instead of the source file.
            if (_splitting)
                converter.InputOptions.FileName = _fullConvertedFileName;
            else
                base.SetInputFileName(converter, fileName);
        }

        internal override void SetOutputOptions(ICAVConverter converter, OutputVideoOptions options)
        {
            // With no cue sheet, the task manager converts the file as a whole and the splitting
            // state stays unused.
            if (NoCueWithInputFile(converter.AVPrope.FileName))
            {
                _noCue = true;
                _itemTaskManager.SetOutputOptions(converter, options);
                return;
            }


            // Points the output at an mp3 of the whole album; the splitting branches below replace
            // it with per-track settings.
            TuneForConvertFullFile(options);

            if (_splitting)
            {
                // Counted as passes start, so during pass p, GetSplittingProgress treats p-1
                // passes as done.
                _converterStartTimes++;

                // Cue data is read once, on the first splitting pass, and the album folder is
                // prepared then.
                if (NoTrackInfo())
                {
                    CollectTrackInfoFromCue(converter.AVPrope.FileName);
                    if(!System.IO.File.Exists(GetOutputDirectory()))
                        System.IO.Directory.CreateDirectory(GetOutputDirectory());
                }

                // Mp3 targets need one pass per track; other targets need two, a cut and then a
                // conversion, so the counter advances only after the second.
                if (DestinationFormatIsMp3())
                {
                    TuneForConvertingToMp3(converter, options);
                    _outFiles.Add(converter.OutputOptions.FileName);
                    NextTrack();
                }
                else if (_convertingToTempMp3)
                {
                    converter.AVPrope.LoadFile(_fullConvertedFileName, "");
                    var fileInfo = new FileInfo(_fullConvertedFileName);
                    CTMMp3 ctm = new CTMMp3();
                    ctm.SetFileForConvert(new FileForConvert(fileInfo));
                    ctm.SetOutputOptions(converter, options);
                    TuneForConvertingToMp3(converter, options);
                    // Recorded so OnCompleted can delete it; the flag change makes the next pass
                    // convert this file.
                    _tempMp3Files.Add(converter.OutputOptions.FileName);
                    _convertingToTempMp3 = false;
                }
                else if (!_convertingToTempMp3)
                {
                    // Reads the temp mp3 that the previous pass wrote for this track, since the
                    // counter has not moved.
                    TuneForConvertingToDestiantionFormat(converter, options);
                    _outFiles.Add(converter.OutputOptions.FileName);
                    _convertingToTempMp3 = true;
                    NextTrack();
                }
            }
            else if (!_splitting)
            {
                _fullConvertedFileName = converter.OutputOptions.FileName;
            }

        }

        protected override void SetConvertedPercent(ICProgressInfo progressInfo)
        {
            base.SetConvertedPercent(progressInfo);
            // With a cue sheet, the whole-album pass fills only the first half of the bar, e.g.
            // 60% is shown as 30%.
            if (!_splitting && !_noCue)
                _file.PercentConverted /= 2;

            if (_splitting)
                _file.PercentConverted = GetSplittingProgress();
        }

        internal override void OnCompleted()
        {
            // Every finished pass lands here; base.OnCompleted is held back until the last track
            // is done or there is no cue sheet.
            _splitting = true;
            _isConversionComplete = false;

            if (ConversionComplete())
            {
                AttachTags();
                DeleteFullConvertedFileIfExist();
                DeleteTempMp3FilesIfExist();
                base.OnCompleted();
            }
        }

        internal override void ResetConverter(ICAVConverter converter)
        {
            converter.InputOptions.Init();
            converter.OutputOptions.Init();
        }

        internal override void ResetState()
        {
            _splitting = false;
            _noCue = false;
            _convertingToTempMp3 = true;
            _trackStartTimes = new List<long>();
            _trackNames = new List<string>();
            _outFiles = new List<string>();
            _tempMp3Files = new List<string>();
            _currentTrackNumber = 0;
            _converterStartTimes = 0;
            _inputFlacFile = null;
        }

        /// <summary>
        /// With a cue sheet, nothing is tagged here; AttachTags tags each track at the end.
        /// </summary>
        internal override void SetTags()
        {
            if (_noCue)
            {
                if (_itemTaskManager != null)
                    _itemTaskManager.SetTags();
                else
                    base.SetTags();
            }
        }

        #region Utility

        private void TuneForConvertFullFile(OutputVideoOptions options)
        {
            options.SetOutputAudioOptions(VideoRenderer.Instance.OutputDirectory,
                _file.NameVideo, DeviceManager.Instance.SelectedDeviceItem.Name,
                _mp3Extension);
        }

        private void TuneForConvertingToDestiantionFormat(ICAVConverter converter, OutputVideoOptions options)
        {
            // E.g. index 2 titled Outro with .ogg writes Outro's file into the album folder as 3
            // Outro.ogg, reading the .mp3 of the same name.
            var file = GetOutputFileName();
            file = Helpers.CleanInput(file);
            string outFileName = System.IO.Path.Combine(GetOutputDirectory(), file);
            string outputName = Path.ChangeExtension(outFileName, _mp3Extension);
            converter.AVPrope.LoadFile(outputName, "");
            _itemTaskManager.SetOutputOptions(converter, options);
            converter.InputOptions.Init();
            converter.InputOptions.FileName = outputName;
            converter.OutputOptions.FileName = outFileName;
        }

        private void TuneForConvertingToMp3(ICAVConverter converter, OutputVideoOptions options)
        {
            converter.AVPrope.LoadFile(_fullConvertedFileName, "");
            var fileInfo = new FileInfo(_fullConvertedFileName);
            CTMMp3 ctm = new CTMMp3();
            ctm.SetFileForConvert(new FileForConvert(fileInfo));
            ctm.SetOutputOptions(converter, options);
            // The cut is an mp3 whatever codec the target's preset names (e.g. vorbis for ogg).
            converter.OutputOptions.AudioCodec = "libmp3lame";

            // The window runs from the track's start to the next start, or to _file.Duration for
            // the last track, so Duration must be in microseconds too. E.g. starts 0, 180 s and
            // 400 s in a 600 s album give the last track 200 s.
            if (LastTrack())
            {
                converter.InputOptions.TimeStart = _trackStartTimes[_currentTrackNumber];
                converter.OutputOptions.TimeLength = _file.Duration - _trackStartTimes[_currentTrackNumber];
            }
            else if (NotLastTrack())
            {
                converter.InputOptions.TimeStart = _trackStartTimes[_currentTrackNumber];
                converter.OutputOptions.TimeLength = _trackStartTimes[_currentTrackNumber + 1] - _trackStartTimes[_currentTrackNumber];
            }

            var fileName = Path.ChangeExtension(GetOutputFileName(), _mp3Extension);
            fileName = Helpers.CleanInput(fileName);
            converter.OutputOptions.FileName = Path.Combine(GetOutputDirectory(), fileName);
        }

        private bool DestinationFormatIsMp3()
        {
            return DestinationExtension.ToUpperInvariant() == _mp3Extension.ToUpperInvariant();
        }

        private string GetOutputFileName()
        {
            // One-based number, a space, the cue title, then the device extension: index 0 titled
            // Intro with .ogg gives 1 Intro.ogg.
            return ((_currentTrackNumber + 1) + " " + _trackNames[_currentTrackNumber]) + DestinationExtension;
        }

        private string GetOutputDirectory()
        {
            // One folder per album, named after the source file without its extension, e.g.
            // Album.flac gives Album under the output directory.
            return System.IO.Path.Combine(VideoRenderer.Instance.OutputDirectory, System.IO.Path.GetFileNameWithoutExtension(_file.FileInfo.Name));
        }

        private void DeleteFullConvertedFileIfExist()
        {
            if (File.Exists(_fullConvertedFileName))
                File.Delete(_fullConvertedFileName);
        }

        private bool ConversionComplete()
        {
            // All tracks have been handled and there was at least one; with zero tracks both
            // counts are 0, and allTracksDone alone would be true.
            bool allTracksDone = (_currentTrackNumber == _trackStartTimes.Count);
            bool hadTracks = (_currentTrackNumber != 0) && _trackStartTimes.Count != 0;

            return (allTracksDone && hadTracks) || _noCue;

        }

        private double GetSplittingProgress()
        {
            // Maps splitting progress to 50–100 across all passes. E.g. 4 tracks to mp3, the third
            // track (counter already 3) at 40%: 50 + (40 + 2·100) / 4 / 2 = 80.
            var totalPasses= (DestinationFormatIsMp3()) ? (_trackStartTimes.Count()) : (2 * _trackStartTimes.Count());
            var passesDone= (DestinationFormatIsMp3()) ? (_currentTrackNumber - 1) : (_converterStartTimes - 1);

            return 50 + ((_file.PercentConverted) + (passesDone) * 100) / (totalPasses) / 2;
        }

        private bool NoCueWithInputFile(string fileName)
        {
            var tagger = new FlacTagger(fileName);
            bool noEmbeddedCue = (tagger[_cueSheetTagName] == null);
            bool noCueFile = (!File.Exists(Path.ChangeExtension(fileName, _cueExtension)));
            // True only when there is neither an embedded cue sheet nor a .cue file beside the
            // input.
            return (noEmbeddedCue) ? (noCueFile) : (false);
                


        }

        private void NextTrack()
        {
            _currentTrackNumber++;
        }

        private bool NotLastTrack()
        {
            return !(_currentTrackNumber == _trackStartTimes.Count);
        }

        private bool LastTrack()
        {
            return (_currentTrackNumber == _trackStartTimes.Count - 1);
        }

        private bool NoTrackInfo()
        {
            return _trackStartTimes.Count == 0;
        }

        private void CollectTrackInfoFromCue(string fileName)
        {
            FlacTagger tagger = new FlacTagger(fileName);
            CueSheet sheet;
            // An embedded cue sheet takes priority; its tag values are joined and parsed with CR
            // and LF as separators.
            if (tagger[_cueSheetTagName] != null)
                sheet = new CueSheet(tagger[_cueSheetTagName].Aggregate((x, y) => x + y), "\r\n".ToCharArray());
            else
                sheet = new CueSheet(System.IO.Path.ChangeExtension(fileName, _cueExtension));

            for (int i = 0; i < sheet.Tracks.Count(); i++)
            {
                try
                {
                    _trackNames.Add(sheet[i].Title);
                    // The start comes from INDEX 01, falling back to INDEX 00; the title is added
                    // first, so the fallback adds only the time.
                    _trackStartTimes.Add(ToMicroSeconds(GetTrackStartTime(sheet, i, 1)));
                }
                catch (IndexOutOfRangeException)
                {
                    _trackStartTimes.Add(ToMicroSeconds(GetTrackStartTime(sheet, i, 0)));
                }
            }
        }

        private static long GetTrackStartTime(CueSheet sheet, int trackNumber, int index)
        {
            int minutes = sheet[trackNumber][index].Minutes;
            int seconds = sheet[trackNumber][index].Seconds;
            // Cue frames are dropped, so starts are whole seconds: 03:25:40 gives 205.
            return (minutes * 60) + seconds;
        }

        private static long ToMicroSeconds(long seconds)
        {
            return 1000000 * seconds;
        }

        private void DeleteTempMp3FilesIfExist()
        {
            foreach (var file in _tempMp3Files)
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        private void AttachTags()
        {
            for (var i = 0; i < _outFiles.Count; i++)
            {
                var file = _outFiles[i];
                if (File.Exists(file))
                {
                    // The source album's tags are copied first; then the track number and cue
                    // title overwrite them.
                    SetTagsForFile(_inputFlacFile, file);

                    // Formats TagLib cannot write (e.g. ac3) are left untagged, as SetTagsForFile does.
                    try
                    {
                        using (var f = TagLib.File.Create(file))
                        {
                            f.Tag.Track = (uint) (i + 1);
                            f.Tag.Title = _trackNames[i];
                            f.Save();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteWarning("CTMFlac.AttachTags()", "Couldn't tag '" + file + "': " + ex.Message);
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
