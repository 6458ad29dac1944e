/*
 * Declares the standard task window buttons with explicit integer values, numbering Yes through
 * Retry from 0 to 4 in order.
 */
using DevExpress.Xpf.Core;
using AppWindows.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using FocusManager = System.Windows.Input.FocusManager;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace AppWindows
{
	public enum TaskWindowCommonButtonID
	{

		/// <summary>
		/// None sits at -1, below every real button, so it means no button rather than sharing a
		/// code with Yes.
		/// </summary>
		None = -1,

		Yes = 0,

		No = 1,

		Ok = 2,

		Cancel = 3,

		Retry = 4
	}
}
