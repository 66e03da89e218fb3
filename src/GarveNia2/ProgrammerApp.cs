/*
 * Runs a WPF launcher that reads command-line arguments and opens a programmer dialog, or reports
 * failures. OnStartup registers two global exception handlers first, builds LaunchOptions from the
 * arguments, and opens the dialog only when the IsUsageRequested check is false. Errors take one
 * of two routes: they are written to the parent console, or shown in a message dialog. OnStartup
 * then ends the application, and OnExit saves settings. The static helpers each cast an object
 * argument to its real type and make a single call, so a wrong type throws InvalidCastException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Alpha.Controllers.GarveNia;

[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
public partial class ProgrammerApp : global::System.Windows.Application
{
	/// <summary>
	/// Set before the XAML loads, so InitializeComponent loads it at most once per instance.
	/// </summary>
	private bool _contentLoaded;

	/// <summary>
	/// Handles AppDomain.UnhandledException by showing a resource prefix followed by the exception
	/// message, with the Hand icon.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUnhandledException(object e, global::System.UnhandledExceptionEventArgs o)
	{
		// The `as` cast gives null when the thrown object is not an Exception.
		global::System.Exception ex = GetExceptionObject(o) as global::System.Exception;
		ShowMessage(ConcatStrings(global::StringResources.ResourceStrings.GetString(10454), GetExceptionMessage(ex)), global::StringResources.ResourceStrings.GetString(10538), global::System.Windows.MessageBoxButton.OK, global::System.Windows.MessageBoxImage.Hand);
	}

	/// <summary>
	/// Handles exceptions raised on the UI dispatcher with the same kind of message box as the
	/// AppDomain handler.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnDispatcherUnhandledException(object e, global::System.Windows.Threading.DispatcherUnhandledExceptionEventArgs o)
	{
		ShowMessage(ConcatStrings(global::StringResources.ResourceStrings.GetString(10552), GetExceptionMessage(GetDispatcherException(o))), global::StringResources.ResourceStrings.GetString(10636), global::System.Windows.MessageBoxButton.OK, global::System.Windows.MessageBoxImage.Hand);
		// Marking the exception handled keeps the dispatcher running rather than letting the
		// exception end the process.
		SetHandled(o, handled: true);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void OnStartup(global::System.Windows.StartupEventArgs e)
	{
		// Declared outside the try so the general catch can pass it to IsCriticalException; it
		// stays null if the LaunchOptions constructor throws.
		global::App.CommandLine.LaunchOptions launchOptions = null;
		base.OnStartup(e);
		// Both handlers are attached before any launch work, so exceptions the catches below do
		// not cover still reach a message box.
		AddUnhandledExceptionHandler(GetCurrentDomain(), new global::System.UnhandledExceptionEventHandler(OnUnhandledException));
		AddDispatcherExceptionHandler(this, new global::System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException));
		try
		{
			launchOptions = new global::App.CommandLine.LaunchOptions((global::System.Collections.Generic.IEnumerable<string>)GetStartupArgs(e));
			// The dialog opens only when DeviceInstaller.InstallDevice returns false for these
			// options.
			if (!IsUsageRequested(launchOptions))
			{
				string text = null;
				// With no port the text stays null. With ComPort 3, the text is the resource
				// prefix followed by "3".
				if (launchOptions.ComPort.HasValue)
				{
					text = (string)ConcatObjects(global::StringResources.ResourceStrings.GetString(10650), launchOptions.ComPort);
				}
				// Passes the port text (possibly null), the file name from the options and the
				// FactoryInstall flag.
				new global::FileDropProgrammer.MainWindow().ShowProgrammerDialog(text, (string)GetOptionFile(launchOptions), GetFactoryInstall(launchOptions));
			}
		}
		catch (global::OptionParsing.OptionException optionException)
		{
			// For option errors, attaches to the parent console, prints the exception, then sends
			// a resource key string to the active window.
			FlushLog();
			LogException(optionException);
			SendKeysWait(global::StringResources.ResourceStrings.GetString(10660));
		}
		catch (global::System.Exception ex)
		{
			// CanInstallDevice picks the console route or the dialog route; launchOptions may
			// still be null here.
			if (IsCriticalException(launchOptions))
			{
				FlushLog();
				LogException(ex);
				SendKeysWait(global::StringResources.ResourceStrings.GetString(10678));
			}
			else
			{
				// The dialog text is the log folder joined to a resource string, a blank line,
				// then the exception message.
				global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
				AppendLine2(stringBuilder, ConcatStrings(GetLogFolder(), global::StringResources.ResourceStrings.GetString(10696)));
				AppendBlankLine(stringBuilder);
				AppendLine2(stringBuilder, GetExceptionMessage(ex));
				ShowDialog(stringBuilder.ToString(), global::StringResources.ResourceStrings.GetString(10768), global::System.Windows.MessageBoxButton.OK, global::System.Windows.MessageBoxImage.Hand);
			}
		}
		// Reached after every path that returns normally, so the application shuts down once
		// startup work ends and Run returns in Main.
		ShutdownApp(this);
	}

	/// <summary>
	/// Settings are saved before base.OnExit raises the Exit event.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void OnExit(global::System.Windows.ExitEventArgs e)
	{
		SaveSettings(GetSettings());
		base.OnExit(e);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	[global::System.Diagnostics.DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			global::System.Uri resourceLocator = new global::System.Uri(global::StringResources.ResourceStrings.GetString(10782), global::System.UriKind.Relative);
			LoadComponent(this, resourceLocator);
		}
	}

	/// <summary>
	/// WPF needs an STA thread; Run blocks until Shutdown is called.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	[global::System.STAThread]
	[global::System.Diagnostics.DebuggerNonUserCode]
	public static void Main()
	{
		ProgrammerApp app = new ProgrammerApp();
		app.InitializeComponent();
		app.Run();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ProgrammerApp()
	{
		InitializeRuntime(this);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetExceptionObject(object value)
	{
		return ((global::System.UnhandledExceptionEventArgs)value).ExceptionObject;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetExceptionMessage(object value)
	{
		return ((global::System.Exception)value).Message;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatStrings(object obj, object second)
	{
		// Both arguments are cast to string; String.Concat treats a null as empty.
		return global::System.String.Concat((string)obj, (string)second);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static global::System.Windows.MessageBoxResult ShowMessage(object messageBoxText, object caption, global::System.Windows.MessageBoxButton button, global::System.Windows.MessageBoxImage icon)
	{
		return global::System.Windows.MessageBox.Show((string)messageBoxText, (string)caption, button, icon);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetDispatcherException(object value)
	{
		return ((global::System.Windows.Threading.DispatcherUnhandledExceptionEventArgs)value).Exception;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetHandled(object obj, bool handled)
	{
		((global::System.Windows.Threading.DispatcherUnhandledExceptionEventArgs)obj).Handled = handled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetCurrentDomain()
	{
		return global::System.AppDomain.CurrentDomain;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddUnhandledExceptionHandler(object obj, object value)
	{
		((global::System.AppDomain)obj).UnhandledException += (global::System.UnhandledExceptionEventHandler)value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddDispatcherExceptionHandler(object obj, object value)
	{
		((global::System.Windows.Application)obj).DispatcherUnhandledException += (global::System.Windows.Threading.DispatcherUnhandledExceptionEventHandler)value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetStartupArgs(object value)
	{
		return ((global::System.Windows.StartupEventArgs)value).Args;
	}

	/// <summary>
	/// True makes OnStartup skip the programmer dialog.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsUsageRequested(object obj)
	{
		return global::DeviceAutomation.DeviceInstaller.InstallDevice(obj);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatObjects(object obj, object second)
	{
		// Uses the object overload, which calls ToString on each value and treats null as empty.
		return global::System.String.Concat(obj, second);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetOptionFile(object value)
	{
		return ((global::App.CommandLine.LaunchOptions)value).GetFilename();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool GetFactoryInstall(object value)
	{
		return ((global::App.CommandLine.LaunchOptions)value).FactoryInstall;
	}

	/// <summary>
	/// The result of AttachToParentConsole is ignored by OnStartup.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool FlushLog()
	{
		return global::ConsoleInterop.ConsoleHelper.AttachToParentConsole();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void LogException(object value)
	{
		global::App.CommandLine.LaunchOptions.PrintExceptionMessage(value);
	}

	/// <summary>
	/// SendWait sends the keystrokes to the active application and waits until they are processed.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SendKeysWait(object value)
	{
		global::System.Windows.Forms.SendKeys.SendWait((string)value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsCriticalException(object obj)
	{
		// True routes the general catch to console output; false routes it to a message dialog.
		return global::DeviceAutomation.DeviceInstaller.CanInstallDevice(obj);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetLogFolder()
	{
		return global::AssemblyInfo.AssemblyMetadata.GetLogFolder();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object AppendLine2(object obj, object value)
	{
		// Appends the string plus a line terminator and returns the same builder.
		return ((global::System.Text.StringBuilder)obj).AppendLine((string)value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object AppendBlankLine(object obj)
	{
		return ((global::System.Text.StringBuilder)obj).AppendLine();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static global::System.Windows.MessageBoxResult ShowDialog(object messageBoxText, object caption, global::System.Windows.MessageBoxButton button, global::System.Windows.MessageBoxImage icon)
	{
		return global::Dialogs.DialogHelpers.ShowMessageWithIcon(messageBoxText, caption, button, icon);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ShutdownApp(object obj)
	{
		((global::System.Windows.Application)obj).Shutdown();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetSettings()
	{
		// The shared default settings instance that SaveSettings persists on exit.
		return global::Alpha.Controllers.GarveNia.Properties.Settings.Default;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SaveSettings(object obj)
	{
		((global::System.Configuration.SettingsBase)obj).Save();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void LoadComponent(object obj, object componentResourceLocation)
	{
		// Loads the XAML at the relative URI into this existing application object.
		global::System.Windows.Application.LoadComponent(obj, (global::System.Uri)componentResourceLocation);
	}
}
