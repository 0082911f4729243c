/*
 * Keeps the user's Lync presence in step with their calls. On load it seeds the settings, builds a
 * location string in the background, applies the stored window options, starts the client if no
 * process is running, attaches to it and starts a one-second timer. When there is no wrap-up, each
 * tick publishes Available and the location if no AV call is active, or otherwise only sets the
 * text to "In a Call"; either way it then pushes myStatus to the status bar through the
 * dispatcher. When a conversation ends and no AV call remains, a background task sets isWrapUp,
 * publishes Busy "Wrapping Up" and sleeps for WrapTime seconds, which holds off the tick until the
 * flag clears. The break checkbox stops the timer and publishes Busy until it is unchecked; the
 * other handlers store settings in the registry.
 */
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Hardcodet.Wpf.TaskbarNotification;
using DR;

namespace PelraDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so tick code must reach
        /// controls through the Dispatcher.
        /// </summary>
        System.Timers.Timer mainT = new System.Timers.Timer();
        /// <summary>
        /// Filled in by a background task in Window_Loaded and read by each tick; it stays empty
        /// until that task finishes, so no location is published before then. For example, city
        /// "A", region "B" and country "C" give "A, B, C"; with no city and region "B" it becomes
        /// ", B".
        /// </summary>
        private string yourloc = "";

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must run before the GetKey reads below so that their values exist.
                Globals.CheckAllReg();
                
                try
                {
                    // The surrounding catch sees only failures to start the task; exceptions
                    // thrown inside it stay with the task.
                    Task.Factory.StartNew(() => {
                        Dlib.LocClass l = DR.Dlib.getLocation();

                        if (!String.IsNullOrEmpty(l.City))
                        {
                            yourloc = l.City;
                        }

                        if (!String.IsNullOrEmpty(l.RegionCode))
                        {
                            yourloc += ", " + l.RegionCode;
                        }

                        if (!String.IsNullOrEmpty(l.CountryCode))
                        {
                            yourloc += ", " + l.CountryCode;
                        }
                    });
                }
                catch { }

                try
                {
                    // If the stored value is not an integer, Convert throws and the catch also
                    // skips the StartMinimized check below.
                    tbWT.Value = Convert.ToInt32(Globals.GetKey("WrapTime"));

                    if (Globals.GetKey("StartMinimized") == "1")
                    {
                        cbMin.IsChecked = true;
                        this.WindowState = WindowState.Minimized;
                        MyNotifyIcon.ShowBalloonTip("RG Available", "The program is running minimized.", BalloonIcon.None);
                    }

                }
                catch { }

                try
                {
                    // Process names are matched without ".exe"; both paths are checked separately,
                    // so if both exist both are started.
                    if (System.Diagnostics.Process.GetProcessesByName("lync").Length == 0)
                    {
                        if (File.Exists(@"C:\Program Files\Microsoft Office\Root\Office16\lync.exe"))
                        {
                            System.Diagnostics.Process.Start(@"C:\Program Files\Microsoft Office\Root\Office16\lync.exe");
                        }

                        if (File.Exists(@"C:\Program Files\Microsoft Office\Office15\lync.exe"))
                        {
                            System.Diagnostics.Process.Start(@"C:\Program Files\Microsoft Office\Office15\lync.exe");
                        }
                    }
                }
                catch { }

                // If this throws, the outer catch shows the message, and the timer below is still
                // started because it sits outside the try.
                Globals.lc = LyncClient.GetClient(false);

                // Only conversations removed from the user's own manager start a wrap-up;
                // delegator conversations are counted only in HasAudioCall.
                Globals.lc.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;

                try
                {
                    Task.Factory.StartNew(() => {
                        // Sends the user's URI and display name as query parameters in the
                        // background; the page content that comes back is not used.
                        Dlib.GetPageContent("https://reseller.contoso-voice.example/reseller/reclog.aspx?uri=" + Globals.lc.Self.Contact.Uri + "&program=RGAvail&name=" + (string)Globals.lc.Self.Contact.GetContactInformation(ContactInformationType.DisplayName));
                    });
                }
                catch { }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            mainT.Interval = 1000;
            mainT.Elapsed += MainT_Elapsed;
            mainT.Start();
        }

        private void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            try
            {
                // Checked after the removal, so if another AV conversation is still open no
                // wrap-up starts.
                if (!Globals.HasAudioCall())
                {
                    // Run as a task so the sleeps do not block the thread that raised the event.
                    Task.Factory.StartNew(() => {
                        // Set before the first sleep, so ticks are held off for the whole span;
                        // with WrapTime "30" that is about 1 s plus 30000 ms.
                        Globals.isWrapUp = true;
                        try
                        {
                            Thread.Sleep(1000);
                            Globals.setLyncStatus(ContactAvailability.Busy, "Wrapping Up", "Wrapping Up");
                            Thread.Sleep(Convert.ToInt32(Globals.GetKey("WrapTime")) * 1000);
                        }
                        finally
                        {
                            // Done in finally so the flag clears even when WrapTime cannot be
                            // converted, letting ticks resume.
                            Globals.isWrapUp = false;
                        }
                    });
                }
            }
            catch { }
        }

        private void MainT_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (!Globals.isWrapUp)
                {
                    if (!Globals.HasAudioCall())
                    {
                        // Called every second while idle; setLyncStatus leaves out availability
                        // once it is already Free, but the note and activity are sent again each
                        // time.
                        Globals.setLyncStatus(ContactAvailability.Free, "Ready for Call", "Available");
                        try
                        {
                            if (!String.IsNullOrEmpty(yourloc) && Globals.GetKey("PublishLocation") == "1")
                            {
                                Globals.setLyncLocation(yourloc);
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // Only the displayed text changes; nothing is published while a call is
                        // active.
                        Globals.myStatus = "In a Call";
                    }
                }
            }
            catch { }

            try
            {
                // Runs whether or not the presence logic above threw; BeginInvoke queues the text
                // update on the UI thread.
                Task.Factory.StartNew(() => {
                    sbStatus.Dispatcher.BeginInvoke(new Action(() => {
                        sbStatus.Text = Globals.myStatus;
                    }));
                });
            }
            catch { }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // The timer is stopped and disposed before the updater is launched; closing is not
                // cancelled.
                mainT.Stop();
                mainT.Dispose();
            }
            catch { }

            try
            {
                // updater.exe is looked for in the folder of the running executable.
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\updater.exe");
            }
            catch { }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            catch { }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                Globals.SetKey("StartMinimized", "1");
            }
            catch { }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                Globals.SetKey("StartMinimized", "0");
            }
            catch { }
        }

        private void tbWT_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Stored as the text of Value; both GetKey readers pass it through
                // Convert.ToInt32, so non-integer text fails there.
                Globals.SetKey("WrapTime", tbWT.Value.ToString());
            }
            catch { }
        }

        private void cbBreak_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stopping the timer keeps ticks from replacing the break status with Available.
                mainT.Stop();
                Globals.setLyncStatus(ContactAvailability.Busy, "On a Break", "On Break");
            }
            catch { }
        }

        private void cbBreak_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The next tick republishes Available if no call is active and no wrap-up is
                // running.
                mainT.Start();
            }
            catch { }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the address with the system's default handler; failures are ignored.
                System.Diagnostics.Process.Start("https://www.contoso-voice.example");
            }
            catch { }
        }
    }
}
