/*
 * Content control that carries a caption, a toggle command, an expanded flag and separate header
 * and body templates as dependency properties, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dravavik.Common.UI.Controls
{
    public class SliderControl : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(
                nameof(Caption),
                typeof(string),
                typeof(SliderControl),
                new PropertyMetadata(default(string)));

        /// <summary>
        /// The command is only stored, and nothing in this class links executing it to IsExpanded.
        /// </summary>
        public static readonly DependencyProperty ToggleSliderCommandProperty =
            DependencyProperty.Register(
                nameof(ToggleSliderCommand),
                typeof(ICommand),
                typeof(SliderControl),
                new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// Registered without BindsTwoWayByDefault, so a binding to IsExpanded writes back to its
        /// source only when the binding's mode is set to one that does, such as TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                nameof(IsExpanded),
                typeof(bool),
                typeof(SliderControl),
                new PropertyMetadata(default(bool)));

        /// <summary>
        /// Both templates are typed ControlTemplate rather than DataTemplate, so the values
        /// assigned must be control templates; each defaults to null.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(
                nameof(HeaderTemplate),
                typeof(ControlTemplate),
                typeof(SliderControl),
                new PropertyMetadata(default(ControlTemplate)));

        /// <summary>
        /// BodyTemplate is independent of HeaderTemplate; setting one leaves the other null.
        /// </summary>
        public static readonly DependencyProperty BodyTemplateProperty =
            DependencyProperty.Register(
                nameof(BodyTemplate),
                typeof(ControlTemplate),
                typeof(SliderControl),
                new PropertyMetadata(default(ControlTemplate)));

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public ICommand ToggleSliderCommand
        {
            get => (ICommand)GetValue(ToggleSliderCommandProperty);
            set => SetValue(ToggleSliderCommandProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ControlTemplate HeaderTemplate
        {
            get => (ControlTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public ControlTemplate BodyTemplate
        {
            get => (ControlTemplate)GetValue(BodyTemplateProperty);
            set => SetValue(BodyTemplateProperty, value);
        }
    }
}
