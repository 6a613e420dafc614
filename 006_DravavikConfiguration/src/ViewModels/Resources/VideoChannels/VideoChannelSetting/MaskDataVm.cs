/*
 * Holds one video mask's editable state so the UI can bind to it. LoadModel copies a MaskData into
 * the properties, multiplying pixel size by 10, and then snapshots the values for change tracking.
 * GetModel builds a new MaskData from the current properties and divides pixel size by 10 again.
 * ResetChangeStatus takes a fresh snapshot, so later edits are compared against the state at that
 * moment. With opt-in serialization, only MaskRect, Type, Name, PixelSize and MaskColor are
 * written to JSON.
 */
using System.Windows.Input;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// OptIn means only members marked with JsonProperty are serialized, so Left, Top, Width,
    /// Height, Id, IsSelected, IsMarked and the two commands stay out of JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MaskDataVm : ChangeNotifier, ISupportLazyLoading
    {
        private MaskArea _maskRect;

        [JsonProperty]
        public MaskArea MaskRect
        {
            get => _maskRect;
            set => SetProperty(ref _maskRect, value);
        }

        private double _left;

        public double Left
        {
            get => _left;
            set => SetProperty(ref _left, value);
        }

        private double _top;

        public double Top
        {
            get => _top;
            set => SetProperty(ref _top, value);
        }

        private double _width;

        public double Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        private double _height;

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        private MaskType _type;

        [JsonProperty]
        public MaskType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        private string _name;

        [JsonProperty]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        private Guid _id;

        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// This value is on the view-model scale, so the default of 5 becomes 0.5 in the model
        /// through GetModel.
        /// </summary>
        private double _pixelSize = 5;

        [JsonProperty]
        public double PixelSize
        {
            get => _pixelSize;
            set => SetProperty(ref _pixelSize, value);
        }

        private string _maskColor= "#FFFFFFFF";

        [JsonProperty]
        public string MaskColor
        {
            get => _maskColor;
            set => SetProperty(ref _maskColor, value);
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// The owning settings view model assigns these commands when it creates or loads the mask;
        /// they are null until then.
        /// </summary>
        public ICommand DeleteMaskCommand { get; set; }
        public ICommand MaskSettingCommand { get; set; }

        public bool IsMarked { get; set; }
        /// <summary>
        /// Each current value is copied into a local so that every lambda compares the live
        /// property against the value captured here. A property counts as changed only while it
        /// differs from that snapshot. For example, changing Name from "Mask1" to "Mask2" and back
        /// to "Mask1" reads as unchanged again.
        /// </summary>
        private void RegisterChanges()
        {
            var name = Name;
            var maskType = Type;
            var color = MaskColor;
            var pixelSize = PixelSize;
            var maskrect = MaskRect;            

            RegisterProp(nameof(Name), () => name != Name);
            RegisterProp(nameof(Type), () => maskType != Type);
            RegisterProp(nameof(MaskColor), () => color != MaskColor);
            RegisterProp(nameof(PixelSize), () => pixelSize != PixelSize);
            RegisterProp(nameof(MaskRect), () => maskrect != MaskRect);
        }

        public void LoadModel(MaskData maskData)
        {
            Name = maskData.Name;
            Type = maskData.MaskType;
            MaskColor = maskData.Color;
            // The model stores pixel size ten times smaller than the view model, so a model value
            // of 0.5 shows as 5 here.
            PixelSize = maskData.PixelSize * 10;
            Id = maskData.Id;
            MaskRect = maskData.Area;
            // The snapshot has to be taken after all the assignments above; otherwise the loaded
            // values would themselves count as changes.
            RegisterChanges();
        }

        public MaskData GetModel()
        {
            // PixelSize is cast to float and then divided by 10, which reverses LoadModel: 5
            // becomes 0.5f. Left, Top, Width, Height and IsSelected are not carried into the
            // model.
            return new MaskData
            {
                Area = MaskRect,
                Id = Id,
                Color = MaskColor,
                MaskType = Type,
                Name = Name,
                PixelSize = (float)PixelSize / 10
            };
        }

        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            // Re-registering after the base reset makes the current values the new baseline for
            // detecting changes.
            RegisterChanges();
        }
    }
}
