/*
 * Delegate type for InputValidationError handlers, receiving the sender and the event arguments.
 */
using System.Windows;

namespace Dravavik.Common.UI.Controls.DateTimePicker;

public delegate void InputValidationErrorEventHandler(object sender, InputValidationErrorEventArgs e);
