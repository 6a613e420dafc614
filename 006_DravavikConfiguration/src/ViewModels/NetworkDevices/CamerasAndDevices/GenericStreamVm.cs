/*
 * Holds a named source and its list of stream entries, each with an id, a default string and a
 * profile, for editing in the configuration UI. RegisterProps records each stream's current
 * profile through the base change-tracking so a later profile edit is detected.
 * ClearRegisteredProp drops those registrations. Clone builds new stream objects, so edits on the
 * copy leave the original entries unchanged.
 */
using System.Collections.ObjectModel;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class GenericStreamVm : ChangeNotifier
    {
        private string _sourceName;
        private ObservableCollection<StreamUri> _streams;

        public string SourceName { 
            get=> _sourceName;
            set=> SetProperty(ref _sourceName, value);
        }
        public ObservableCollection<StreamUri> Streams { 
            get=> _streams;
            set=> SetProperty(ref _streams, value);
        }

        /// <summary>
        /// Passes registration to every stream; a null Streams is skipped. The snapshot is taken at
        /// call time, so edits made before this call count as the starting state.
        /// </summary>
        public void RegisterProps()
        {
            if (Streams != null)
            {
                foreach(var stream in Streams) {
                    stream.RegisterProps();
                }
            }
        }
        /// <summary>
        /// Undoes RegisterProps for every current stream; a null Streams is skipped.
        /// </summary>
        public void ClearRegisteredProp()
        {
            if (Streams != null)
            {
                foreach (StreamUri stream in Streams)
                {
                    stream.ClearRegisteredPorp();
                }
            }
        }

        /// <summary>
        /// A copy with copies of the streams, so the details page edits its own profiles.
        /// </summary>
        public GenericStreamVm Clone()
        {
            return new GenericStreamVm
            {
                SourceName = SourceName,
                Streams = Streams == null ? null : new ObservableCollection<StreamUri>(Streams.Select(s =>
                    new StreamUri { StreamId = s.StreamId, DefaultString = s.DefaultString, Profile = s.Profile }))
            };
        }
    }
    public class StreamUri : ChangeNotifier
    {
        private Guid _streamId;
        private string _defaultString;
        private string _profile;

        public Guid StreamId { 
            get => _streamId;
            set => SetProperty(ref _streamId, value);
        }
        public string DefaultString { 
            get => _defaultString;
            set => SetProperty(ref _defaultString, value);
        }
        public string Profile { 
            get => _profile;
            set => SetProperty(ref _profile, value);
        }

        public void RegisterProps()
        {
            // The profile is copied into a local so the closure compares against the value at
            // registration. For example, registered as "Main" and then set to "Sub", the check is
            // true; set back to "Main", it is false again.
            string oldProfile = Profile;
            RegisterProp(nameof(Profile),  () => oldProfile != Profile);
        }

        /// <summary>
        /// Drops everything registered on this stream through the base ClearRegistries.
        /// </summary>
        public void ClearRegisteredPorp()
        {
            ClearRegistries();
        }
    }
}
