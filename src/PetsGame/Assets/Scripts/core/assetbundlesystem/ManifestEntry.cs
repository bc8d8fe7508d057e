/*
 * ManifestEntry records one downloadable content item: its name, packed version, size, download
 * priority, dependencies and runtime load state. The constructor classifies the item as a
 * manifest, movie or asset bundle from its name, and forces built-in movies to be optional. Two
 * static helpers convert between dotted version text and the packed 32-bit Version value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace leash.game.assetbundlesystem
{
    public class ManifestEntry
    {

        public ManifestEntry(string name, uint version, bool required, long size, DownloadPriority priority, bool builtIn) : this(name, version, required, size, priority, builtIn, null) { }
        /// <summary>
        /// Type checks run in order with later ones overriding, so a name that both starts with
        /// "manifest" and contains ".ogv" ends up as a MovieFile.
        /// </summary>
        public ManifestEntry(string name, uint version, bool required, long size, DownloadPriority priority, bool builtIn, DLCCache dlcCache)
    {
            AssetName = name;
            LoadedObjectList = new List<UnityEngine.Object>();

            Required = required;
            Version = version;
            Priority = priority;
            Size = size;
            LoadingState = LoadState.Unloaded;

            FileType = DLCCache.FileType.AssetBundleFile;

            // A name equal to the platform name, or any name starting with "manifest", is classed
            // as a manifest file rather than a bundle.
            if (name == DLCCache.GetPlatform() || name.StartsWith("manifest"))
            {
                FileType = DLCCache.FileType.ManifestFile;
            }

            // A file with an ogv in its name is treated as a movie.
            if (name.Contains(".ogv"))
            {
                FileType = DLCCache.FileType.MovieFile;
            }

            // We want to force built-in movies to be optional because they are going to be AWFULLY helpful when we have space issues.
            IsBuiltIn = builtIn;
            // This overrides the required flag passed in, but only for movies that are also built
            // in; every other entry keeps its argument.
            if (FileType == DLCCache.FileType.MovieFile)
            {
                if (builtIn)
                {
                    Required = false;
                }
            }
        }

        public const int kHigherThanAllPriorities = 100000;
        /// <summary>
        /// All bits set; VersionStringToVersion returns this on any parse failure. A valid
        /// "15.15.255.65535" packs to the same value, so it is logged and returned the same way.
        /// </summary>
        public const uint kErrorVersion = 0xffffffff;

        public DLCCache.FileType FileType { get; set; }
		public enum DownloadPriority
        {
            /// <summary>
            /// Values fall into numeric bands: -1 for Everything, chapters from 0, movies from 100,
            /// puzzle scenes from 1000 and events at 1200.
            /// </summary>
            Everything = -1,
		    Startup,
            Chapter1,
            Chapter2,
            Chapter3,
		    Chapter4,
            Chapter5,
            Chapter6,
            Chapter7,
            Chapter8,
            Chapter9,
            Chapter10,
            Chapter11,
            Chapter12,
            Chapter13,
            Chapter14,
            Chapter15,
            Chapter16,
            Chapter17,
            Chapter18,
            Chapter19,

		    Movies_RelationshipFeature = 100,
            Movies_MaxRecipe,
            Movies_LeonardRocks,
            Movies_GidgetSpa,
            Movies_ChloeFridge,
            Movies_SnowballEscape,
            Movies_ParkDigging,
            Movies_CharacterCameo,
            Movies_MelSquirrels,
            Movies_Norman,
            Movies_OrangeThrone,
            PuzzleScene_Max = 1000,
            PuzzleScene_Leonard,
            PuzzleScene_Gidget,
            PuzzleScene_Chloe,
            PuzzleScene_Snowball,
            PuzzleScene_ParkDigging,
            PuzzleScene_Mel,
            PuzzleScene_Norman,
            PuzzleScene_OrangeThrone,
            Event_OrangeThrone = 1200,
            Unused = 9999
		};


        public enum LoadState { Unloaded, Loading, Loaded };

        public string AssetName { get; private set; }
        public bool Required { get; private set; }
        public string[] Dependencies { get; set; }
        public uint Version { get; set; }

        /// <summary>
        /// Eight hex digits of the packed value, so version 0x12030000 reads "12030000".
        /// </summary>
        public string VersionString { get { return Version.ToString("X8"); } }

        public int ReferenceCount { get; set; }
        public bool IsBuiltIn { get; set; }
        public DownloadPriority Priority { get; set; }
        public long Size { get; set; }

        public AssetBundle Bundle { get; set; }
        /// <summary>
        /// Set once in the constructor, so it is never null on a constructed entry.
        /// </summary>
        public List<UnityEngine.Object> LoadedObjectList { get; private set; }
        public bool IsAvailable { get; set; }

        public LoadState LoadingState { get; set; }

        /// <summary>
        /// Packs major (4 bits), minor (4 bits), patch (8 bits) and build (16 bits); for example
        /// "1.2.3" gives (1&lt;&lt;28)|(2&lt;&lt;24)|(3&lt;&lt;16) = 0x12030000 with build left at
        /// 0. Any other part count, non-numeric part or out-of-range part yields kErrorVersion and
        /// a warning.
        /// </summary>
        public static uint VersionStringToVersion(string versionString)
        {
            uint version = kErrorVersion;

            string[] values = versionString.Split(new char[] { '.' });
            if (values.Length == 3 || values.Length == 4)
            {
                uint major = 0;
                uint minor = 0;
                uint patch = 0;
                uint build = 0;
                bool valid = uint.TryParse(values[0], out major) && uint.TryParse(values[1], out minor) && uint.TryParse(values[2], out patch) &&
                                        (major <= 15) && (minor <= 15) && (patch <= 255);
                if (values.Length == 4)
                {
                    // Uses &= so a bad fourth part invalidates an otherwise good three-part
                    // string.
                    valid &= uint.TryParse(values[3], out build) && (build <= 65535);
                }
                if (valid)
                {
                    version = ((major & 0xF) << 28) | ((minor & 0xF) << 24) | ((patch & 0xFF) << 16) | (build & 0xFFFF);
                }
            }

            if (version == kErrorVersion)
            {
                leash.core.logging.StaticLogEmitter.Warning(leash.core.logging.LogGroups.Content, "AssetBundleSystem", "VersionStringToVersion", "Unable to parse version string: {0}", versionString);
            }

            return version;
        }

        public static string VersionToVersionString(uint version)
        {
            uint major = (version >> 28) & 0xf;
            uint minor = (version >> 24) & 0xf;
            uint patch = (version >> 16) & 0xFF;
            uint build = (version >> 0) & 0xFFFF;
			string tempstr = ".";

            // Modified so that mono interprets this string correctly.
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append(major);
            sb.Append(tempstr);
            sb.Append(minor);
            sb.Append(tempstr);
            sb.Append(patch);
            sb.Append(tempstr);
            sb.Append(build);
            string str = sb.ToString();
            return str;
        }

    }
}
