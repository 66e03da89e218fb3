/*
 * Static helpers open modal WPF windows and return their result. The message variants build a
 * MessageDialogWindow, set the text and then any caption and buttons, and call ShowDialog. They
 * read GetDialogResult only after that call returns. The longer overloads all pass their work to
 * ShowCaptionedMessage, ShowMessageBox or ShowButtonMessage. Object arguments are cast to string,
 * so a non-string argument throws InvalidCastException, while null passes through as a null
 * string.
 */
using System.Windows;
using MessageDialogs;
using PasswordPrompt;

namespace Dialogs
{
	public static class DialogHelpers
	{
		/// <summary>
		/// Builds a PasswordWindow from the text instead of a MessageDialogWindow, and returns
		/// whatever result that window holds once its modal ShowDialog returns.
		/// </summary>
		public static MessageBoxResult ShowMessage(object text)
		{
			PasswordWindow _msgForm = new PasswordWindow((string)text);
			_msgForm.ShowDialog();
			var return_value = _msgForm.GetDialogResult();
			return return_value;
		}

		/// <summary>
		/// Each object argument is cast to string before it is applied to the standard Win32
		/// open-file dialog.
		/// </summary>
		public static string ShowOpenFileDialog(object initial_directory, object filter, object file_name)
		{
			Microsoft.Win32.OpenFileDialog file_dialog = null;

			file_dialog = new Microsoft.Win32.OpenFileDialog();
			file_dialog.InitialDirectory = (string)initial_directory;
			file_dialog.Filter = (string)filter;
			file_dialog.FileName = (string)file_name;

			// If the user chooses cancel, path will be null.
			bool? result = file_dialog.ShowDialog();
			string path;
			// ShowDialog returns a nullable bool, so comparing with true treats both false and
			// null as no selection.
			if (result == true)
			{
				path = file_dialog.FileName;
			}
			else
			{
				path = null;
			}

			return path;
		}

		/// <summary>
		/// The message must be set before ShowDialog, because that call blocks until the window
		/// closes, and the result is read only afterwards.
		/// </summary>
		public static MessageBoxResult ShowMessageBox(object messageBoxText)
		{
			MessageDialogWindow _msgForm = new MessageDialogWindow();
			_msgForm.SetMessage((string)messageBoxText);
			_msgForm.ShowDialog();
			var return_value = _msgForm.GetDialogResult();
			return return_value;
		}

		/// <summary>
		/// Works like ShowMessageBox, with the title also applied as the window caption before
		/// display.
		/// </summary>
		public static MessageBoxResult ShowCaptionedMessage(object messageBoxText, object title)
		{
			MessageDialogWindow _msgForm = new MessageDialogWindow();
			_msgForm.SetMessage((string)messageBoxText);
			_msgForm.Caption = (string)title;
			_msgForm.ShowDialog();
			var return_value = _msgForm.GetDialogResult();
			return return_value;
		}

		/// <summary>
		/// Passes only the text to ShowMessageBox, so no caption is set on the window.
		/// </summary>
		public static MessageBoxResult ShowSimpleMessage(object caption, object messageBoxText)
		{
			var return_value = ShowMessageBox(messageBoxText);
			return return_value;
		}

		public static MessageBoxResult ShowButtonMessage(object messageBoxText, object title, MessageBoxButton button)
		{
			MessageDialogWindow _msgForm = new MessageDialogWindow();
			_msgForm.SetMessage((string)messageBoxText);
			_msgForm.Caption = (string)title;
			// Buttons are set before ShowDialog, so the chosen MessageBoxButton set is in place
			// when the window appears.
			_msgForm.SetButtons(button);
			_msgForm.ShowDialog();
			var return_value = _msgForm.GetDialogResult();
			return return_value;
		}

		/// <summary>
		/// Passes the text and title on to ShowCaptionedMessage and returns its result.
		/// </summary>
		public static MessageBoxResult ShowCaptionedMessageWithOwner(object caption, object messageBoxText, object title)
		{
			var return_value = ShowCaptionedMessage(messageBoxText, title);
			return return_value;
		}

		/// <summary>
		/// This overload and each one below pass the text, title and button to ShowButtonMessage
		/// and return its result.
		/// </summary>
		public static MessageBoxResult ShowMessageWithIcon(object messageBoxText, object title, MessageBoxButton button, MessageBoxImage icon)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}

		public static MessageBoxResult ShowMessageWithButtons(object caption, object messageBoxText, object title, MessageBoxButton button)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}

		public static MessageBoxResult ShowMessageWithIconAndResult(object messageBoxText, object title, MessageBoxButton button, MessageBoxImage icon,
									 MessageBoxResult defaultResult)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}

		public static MessageBoxResult ShowMessageWithButtonsAndIcon(object caption, object messageBoxText, object title, MessageBoxButton button, MessageBoxImage icon)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}

		public static MessageBoxResult ShowMessageWithOptions(object messageBoxText, object title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}

		public static MessageBoxResult ShowMessageWithButtonsIconAndResult(object caption, object messageBoxText, object title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}

		public static MessageBoxResult ShowMessageFull(object caption, object messageBoxText, object title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			var return_value = ShowButtonMessage(messageBoxText, title, button);
			return return_value;
		}
	}
}
