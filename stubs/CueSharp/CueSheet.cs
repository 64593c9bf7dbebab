// Replacement for CueSharp, which no registry serves here: parses a cue sheet's tracks, their titles and INDEX entries.
using System;
using System.Collections.Generic;
using System.Text;

namespace CueSharp
{
    public class CueSheet
    {
        private readonly List<Track> _tracks = new List<Track>();

        public CueSheet(string cueFilename)
            : this(System.IO.File.ReadAllText(cueFilename, Encoding.Default), "\r\n".ToCharArray())
        {
        }

        public CueSheet(string cueString, char[] separators)
        {
            foreach (string raw in cueString.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                string line = raw.Trim();
                int space = line.IndexOf(' ');
                if (space < 0)
                    continue;
                string command = line.Substring(0, space).ToUpperInvariant();
                string value = line.Substring(space + 1).Trim();

                // A disc-level TITLE before any TRACK is ignored, unlike CueSharp, which keeps it
                // as the sheet title.
                if (command == "TRACK")
                    _tracks.Add(new Track());
                else if (command == "TITLE" && _tracks.Count > 0)
                    _tracks[_tracks.Count - 1].Title = value.Trim('"');
                else if (command == "INDEX" && _tracks.Count > 0)
                    _tracks[_tracks.Count - 1].AddIndex(value);
            }
        }

        public Track[] Tracks
        {
            get { return _tracks.ToArray(); }
        }

        public Track this[int tracknumber]
        {
            get { return Tracks[tracknumber]; }
        }
    }

    public class Track
    {
        private Index[] _indices = new Index[0];

        public string Title { get; set; }

        /// <summary>The track's INDEX entries in cue order; a position past them throws IndexOutOfRangeException.</summary>
        public Index this[int indexnumber]
        {
            get { return _indices[indexnumber]; }
        }

        // "01 03:25:40": the index number, then minutes:seconds:frames.
        internal void AddIndex(string value)
        {
            string[] time = value.Substring(value.IndexOf(' ') + 1).Trim().Split(':');
            Array.Resize(ref _indices, _indices.Length + 1);
            // Only minutes and seconds are kept; unlike CueSharp's Index, there is no index number
            // or frames.
            _indices[_indices.Length - 1] = new Index(int.Parse(time[0]), int.Parse(time[1]));
        }
    }

    public struct Index
    {
        private readonly int _minutes;
        private readonly int _seconds;

        public Index(int minutes, int seconds)
        {
            _minutes = minutes;
            _seconds = seconds;
        }

        public int Minutes
        {
            get { return _minutes; }
        }

        public int Seconds
        {
            get { return _seconds; }
        }
    }
}
