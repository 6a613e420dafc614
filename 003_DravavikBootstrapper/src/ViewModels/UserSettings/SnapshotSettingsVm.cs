/*
 * Backs the snapshot page of the user settings dialog: the folder snapshots go to, a file name
 * prefix, the image format and the numbering scheme. The constructor fills the fixed format and
 * numbering choice lists and wires authorization. Init copies the four values from the local
 * settings and takes a JSON round-trip copy as a baseline. IsDirty and Reset work against that
 * copy, and Save writes the four values back, falling back to the common application data folder
 * when no folder is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class SnapshotSettingsVm : SettingsVmBase
    {
        /// <summary>
        /// IsValidPathLength compares against both limits with strict less-than, so a path of
        /// exactly 260 characters fails.
        /// </summary>
        private const int maxAllowedPathLength = 260;
        private const int maxAllowedFileNameLength = 248;
        
        private string _saveSnapshotsTo;
        private string _snapshotPrefix;
        private SnapshotFileFormat _selectedSnapshotFormat;
        private Dictionary<SnapshotFileFormat, string> _snapshotFileFormatList;
        private SnapshotNumbering _selectedSnapshotNumbering;
        private Dictionary<SnapshotNumbering, string> _snapshotNumberingFormatList;
        /// <summary>
        /// This is the machine-wide application data folder, which Save uses when the folder field
        /// is empty or whitespace.
        /// </summary>
        private readonly string ProgramDatafolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);


        public SnapshotSettingsVm()
        {
            SubscribeLocaleChange();
            Order = 10;
            IconKey = IconKeys.Snapshot;
            Help = "This feature will allow creating and saving a snapshot or series of snapshots from the playing.\nvideo and in a standard format(JPG, PNG, TIFF).";
            Header = "snapshot_settings";
            GetAuthZStream().Subscribe(ValidateAuthZ);
            // The lists are filled once here; their setters raise no change notification, so a
            // later replacement would not reach a bound view.
            SnapshotFileFormatList = new Dictionary<SnapshotFileFormat, string>();
            SnapshotFileFormatList.Add(SnapshotFileFormat.JPG, SnapshotFileFormat.JPG.ToString());
            SnapshotFileFormatList.Add(SnapshotFileFormat.PNG, SnapshotFileFormat.PNG.ToString());
            SnapshotFileFormatList.Add(SnapshotFileFormat.TIFF, SnapshotFileFormat.TIFF.ToString());
            SnapshotNumberingFormatList = new Dictionary<SnapshotNumbering, string>();
            SnapshotNumberingFormatList.Add(SnapshotNumbering.DateTime, "Date and Time");
            SnapshotNumberingFormatList.Add(SnapshotNumbering.Sequence, SnapshotNumbering.Sequence.ToString());
        }

        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowCreatingSnapshot;
        }

        
        /// <summary>
        /// Returns true only when the path names an existing directory, its parent directory
        /// exists, its last segment is non-blank, and both lengths are under their limits.
        /// "C:\Snaps\" fails because the trailing separator leaves an empty file name.
        /// </summary>
        private bool IsValidPathLength(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            var fileName = Path.GetFileName(path);
            return Directory.Exists(Path.GetDirectoryName(path))
                   && !string.IsNullOrWhiteSpace(fileName)
                   && Directory.Exists(path)
                   && path.Length < maxAllowedPathLength
                   && fileName.Length < maxAllowedFileNameLength;

        }

        private bool IsValidFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // The pattern matches a drive-letter or UNC root, or a leading relative segment,
            // followed by segments free of \ / : * ? " < > | and line breaks.
            // IgnorePatternWhitespace lets it span lines, and with no start or end anchors IsMatch
            // succeeds when any part of the string matches.
            Regex r = new Regex(@"(?:(?:(?:\b[a-z]:|\\\\[a-z0-9_.$]+\\[a-z0-9_.$]+)\\|
                  \\?[^\\/:*?""<>|\r\n]+\\?)               
                  (?:[^\\/:*?""<>|\r\n]+\\)*               
                  [^\\/:*?""<>|\r\n]*)", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
            
            return r.IsMatch(path);
        }
        
        [JsonProperty()]
        public string SaveSnapshotsTo
        {
            get => _saveSnapshotsTo;
            // This setter raises the change notification on every assignment, even when the value
            // is unchanged, unlike the SetProperty-based setters.
            set
            {
                _saveSnapshotsTo = value;
                RaisePropertyChanged(nameof(SaveSnapshotsTo));
            }
        }
        
        public string SaveSnapshotsToHelp
        {
            get => "Please ensure the path specified is correct and exists on the local machine.";

        }

        [JsonProperty()]
        public string SnapshotPrefix
        {
            get => _snapshotPrefix;
            set => SetProperty(ref _snapshotPrefix, value);
        }

        [JsonProperty()]
        public SnapshotFileFormat SelectedSnapshotFormat
        {
            get => _selectedSnapshotFormat;
            set => SetProperty(ref _selectedSnapshotFormat, value);
        }
   
        public Dictionary<SnapshotFileFormat, string> SnapshotFileFormatList
        {
            get => _snapshotFileFormatList;
            set => _snapshotFileFormatList= value;
        }
        
        [JsonProperty()]
        public SnapshotNumbering SelectedSnapshotNumbering
        {
            get => _selectedSnapshotNumbering;
            set => SetProperty(ref _selectedSnapshotNumbering, value);
        }
       
        public Dictionary<SnapshotNumbering, string> SnapshotNumberingFormatList
        {
            get => _snapshotNumberingFormatList;
            set => _snapshotNumberingFormatList= value;
        }
        
        public override void Init(UserSettingsModel userSettings)
        {
            // Without local settings nothing is loaded and no baseline is taken, so any earlier
            // baseline, or none, stays in place.
            if (userSettings?.LocalSettings == null)
            {
                return;
            }
            
            SelectedSnapshotFormat = userSettings.LocalSettings.SnapshotFileFormat;
            SelectedSnapshotNumbering = userSettings.LocalSettings.SnapshotNumbering;
            SnapshotPrefix = userSettings.LocalSettings.SnapshotPrefix;
            SaveSnapshotsTo = userSettings.LocalSettings.SaveSnapshotTo;

            // The baseline is taken after all four setters so it matches what the page now shows.
            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            Cloned = JsonConvert.DeserializeObject<SnapshotSettingsVm>(JsonConvert.SerializeObject(this));
        }
        
        public override void Save(IUserSettingsService userSettingsService)
        {
            if (userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }

            // The fallback folder is written to both the model and this page, so the field shows
            // the folder actually stored. Save takes no new baseline, so this assignment alone can
            // make IsDirty report a change.
            userSettingsService.UserSettings.LocalSettings.SaveSnapshotTo = SaveSnapshotsTo = String.IsNullOrWhiteSpace(SaveSnapshotsTo) ? ProgramDatafolderPath : SaveSnapshotsTo;
            userSettingsService.UserSettings.LocalSettings.SnapshotPrefix = SnapshotPrefix;
            userSettingsService.UserSettings.LocalSettings.SnapshotFileFormat = SelectedSnapshotFormat;
            userSettingsService.UserSettings.LocalSettings.SnapshotNumbering = SelectedSnapshotNumbering;
        }


        public override void Reset()
        {
            // Reset needs a baseline. Cancel only calls it when IsDirtyVm is true, and IsDirty
            // stays false while Cloned is null.
            var cloned = (SnapshotSettingsVm) Cloned;

            SaveSnapshotsTo = cloned.SaveSnapshotsTo;
            SnapshotPrefix = cloned.SnapshotPrefix;
            SelectedSnapshotFormat = cloned.SelectedSnapshotFormat;
            SelectedSnapshotNumbering = cloned.SelectedSnapshotNumbering;
        }

        public override bool IsDirty => !Equals(Cloned as SnapshotSettingsVm);

        public bool Equals(SnapshotSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }

            // The string comparison is ordinal and case-sensitive, so "C:\Snaps" and "c:\snaps"
            // count as a change.
            return SaveSnapshotsTo == other.SaveSnapshotsTo
                   && SnapshotPrefix == other.SnapshotPrefix
                   && SelectedSnapshotFormat == other.SelectedSnapshotFormat
                   && SelectedSnapshotNumbering == other.SelectedSnapshotNumbering;
        }
    }
}
