using System;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;

namespace BalancaTorreWinUI3
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            
            bool runInBackground = false;

            // A background start is requested either by the launch activation arguments or,
            // failing that, by the last command-line argument; both compare exactly against
            // "runInBackground".
            Windows.ApplicationModel.Activation.ILaunchActivatedEventArgs recentArgs = AppInstance.GetCurrent().GetActivatedEventArgs()?.Data as Windows.ApplicationModel.Activation.ILaunchActivatedEventArgs;

            if (recentArgs != null && recentArgs.Arguments == "runInBackground")
                runInBackground = true;


            else
            {
                var cmdLine = Environment.GetCommandLineArgs();
                // The length check keeps the index-from-end read off an empty array.
                if (cmdLine.Length > 0 && cmdLine[^1] == "runInBackground")
                    runInBackground = true;
            }

            if (runInBackground)
            {
                // A background start ends the app here, from the constructor.
                this.Exit();
            }

        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            m_window = new MainWindow();
            m_window.Activate();
        }

        private Window m_window;
    }
}
