/*
 * IsVisible and IsMouseOver raise change notifications through BindableBase. StartTime and EndTime
 * are plain auto-properties, so bindings do not see later changes to them.
 */
using Prism.Mvvm;
using System;

namespace Dravavik.Search.Helpers
{
    public class Junction : BindableBase
    {
        private bool _isVisible;
        private bool _isMouseOver;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsMouseOver
        {
            get => _isMouseOver;
            set => SetProperty(ref _isMouseOver, value);
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
