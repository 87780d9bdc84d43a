using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvdaTia
{
    public partial class MainWindow : Window
    {
        Timer time = new Timer(1500);
        
        private WindowState ws;
        public bool close = false;        

        private int previous;
        
        public static System.Windows.Forms.NotifyIcon nIcon = new System.Windows.Forms.NotifyIcon();

        public static int countSync = 0;

        NotificationWindow.PopupNotifier popupNotifier1 = new NotificationWindow.PopupNotifier();

        public void Start(bool saved )
        {           
            if (Settings.IsTS == 0)
            {
                Process currentProcess = Process.GetCurrentProcess();
                var runningProcess = from process in Process.GetProcesses() where process.ProcessName == currentProcess.ProcessName select process;

                if (runningProcess.Count() > 1)
                {                    
                    MessageBox.Show("Another instance is already running.", "Application already running", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Environment.Exit(0);
                }
            }            
            
            InitializeComponent();

            if (Settings.IsTasks == 0)
            {
                tasks.Visibility = System.Windows.Visibility.Collapsed;                
            }

            lblVersion.Content = "v " + Settings.Version;

            try
            {
                if (System.Windows.SystemParameters.PrimaryScreenHeight == 720)
                {
                    this.Height = 680;
                }

                SplashWindow splashscreen = new SplashWindow();
                splashscreen.ShowDialog();            

                previous = Settings.UnReadSms;

                Storyboard storyboard = (Storyboard)this.FindResource("animate");
                storyboard.Begin(this.mainGrid);

                lblWelcome.Content = "Welcome " + Settings.Login;
                
                App.m = new Main();
                                                                
                TabItem ti = new TabItem();
                
                ti.Content = App.m;
                ti.Header = "Conversation";

                this.tabcontrol.Items.Add(ti);

                time.Elapsed += (s, e) => { CallMeBack(); };
                time.Start();
                CheckSyncer(Telephone_sync.SyncerCount);
                this.StateChanged += new EventHandler(MainWindow_StateChanged);

                this.Focus();                
            }
            catch (Exception err)
            {
                Logging.Log("mainwindow", err);
            }                        
        }

        Boolean TeleFirstTime = true;     

		private void CallMeBack()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				ShowIcon(true, true);
			}));

			time.Stop();
		}

        public void CheckSyncer(int count)
        {
            try
            {
                if (count == 0)
                {
                    btnSync.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (count == 1)
                {
                    btnSync.Visibility = System.Windows.Visibility.Visible;
                    btnSync.Content = count + " item not synced";
                }
                else
                {
                    btnSync.Visibility = System.Windows.Visibility.Visible;
                    btnSync.Content = count + " items not synced";
                }
            }
            catch (Exception err) 
            {
                Logging.Log("mainwindow  checksyncer", err);
            }
        }

        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    ws = WindowState;
                    break;
                case WindowState.Minimized:
                    if ( Settings.MinimizeToTray)
                    {
                        ShowInTaskbar = false;
                        ShowPopup("Minimize Sucessful", "Client is still running...");
                    }
                    else
                    {
                        ShowInTaskbar = true;
                    }
                    nIcon.Visible = true;
                    break;
                case WindowState.Maximized:
                    ws = WindowState;
                    break;
            }
        }

        private void Exit_Click(Object sender, EventArgs e)
        {
            CloseForm();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenLogs();            
        }

        public void OpenLogs()
        {
            try
            {
                bool b = true;

                foreach (TabItem item in tabcontrol.Items)
                {
                    if (item.Header.ToString() == "Logs")
                    {
                        tabcontrol.SelectedItem = item;
                        b = false;
                        break;
                    }
                }

                if (b == true)
                {
                    App.log = new Logs(); 

                    TabItem ti = new TabItem();
                    ti.Header = "Logs";
                    ti.Content = App.log;

                    this.tabcontrol.Items.Add(ti);
                    this.tabcontrol.SelectedItem = ti;
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow openlogs", err);
            }
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            if (Settings.Login.Equals("brisanex") && App.mw != null)
            {
                OpenTelephonebook(false);
                this.Topmost = false;
            }            
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {

            nIcon.Visible = false;
            popupNotifier1.Hide();
        }

        public void CloseForm()
        {
            try
            {
                if (Settings.IsSaved)
                {
                    XmlSaveLogin login = new XmlSaveLogin();
                    login.Write();
                }                

                countSync = Telephone_sync.SyncerCount;
                close = true;

                AutoSync();
                App.mt.MakeXml();

                ReportBugs();

                if (close)
                {
                    nIcon.Visible = false;
                    Environment.Exit(0);
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow closeform", err);
            }
        }

        void AutoSync()
        {
            try
            {
                if (Settings.AutoSync)
                {
                    Telephonebook_send tel = new Telephonebook_send();
                    tel.Start(false, true);
                }
                else
                {
                    if (countSync > 0)
                    {
                        MessageBoxResult res = MessageBox.Show("(!)There are " + countSync + " item(s) unsynced in your addressbook." + Environment.NewLine + "Do you want to sync now ?", "Sync telephonebook", MessageBoxButton.YesNoCancel, MessageBoxImage.Hand, MessageBoxResult.Yes);

                        if (res == MessageBoxResult.Yes)
                        {
                            Telephonebook_send tell = new Telephonebook_send();
                            tell.Start(false, true);
                        }
                        else if (res == MessageBoxResult.Cancel)
                        {
                            close = false;
                        }
                    }                    
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow autosync", err);
            }
        }

        void ReportBugs()
        {
        }

        public void ShowIcon(Boolean showZero, Boolean notify)
        {
            try
            {
                Settings.UnReadSms = CountUnreadSms(false);
                int unread = Settings.UnReadSms;

                nIcon.Text = "Conversation Client";
                nIcon.MouseDown -= new System.Windows.Forms.MouseEventHandler(notifier_MouseDown);
                nIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(notifier_MouseDown);
                nIcon.Visible = true;                                

                if (Settings.NotifyOnRefresh || showZero || unread == 0)
                {
                    previous = unread;

                    if (unread == 0)
                    {
                        nIcon.Icon = EvdaTia.Properties.Resources.dtc;
                        if (showZero)
                            ShowPopup("", "You have no unread messages.");
                    }
                    else
                    {
                        nIcon.Icon = EvdaTia.Properties.Resources.dtcsms;
                        if (notify)
						{
							try
							{
								System.Media.SoundPlayer sp = new System.Media.SoundPlayer(Properties.Resources.sms);
								sp.Play();
							}
							catch { }
							
                            ShowPopup(null, "You have " + unread + " unread message(s).");                            
						}
                    }
                }
                else
                {
                    if (previous != unread && previous < unread)
                    {
                        nIcon.Icon = EvdaTia.Properties.Resources.dtcsms;
                        if (notify)
						{ 
							try
							{
								System.Media.SoundPlayer sp2 = new System.Media.SoundPlayer(Properties.Resources.sms);
								sp2.Play();
							}
							catch { }
							
                            ShowPopup(null, "You have " + unread + " unread message(s).");

                            previous = unread;
						}
                    }
                    else
                    {
                        previous = unread;
                    }
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow showicon", err);
            }
        }

        int CountUnreadSms(bool isLast24hours)
        {
            int count = 0;

            if (!isLast24hours)
            { 
                foreach (Conversation item in App.mc.ConversationCollection)
                {
                    if (int.Parse(item.Readen) == 0)
                        count++;
                }
            }
            else
            {
                foreach (Conversation item in App.mc.ConversationCollection)
                {
                    DateTime dt = Convert.ToDateTime(item.DateTime);
                    
                    if (int.Parse(item.Readen) == 0)
                    {
                        if (dt > DateTime.Now.AddHours(-24) && dt <= DateTime.Now)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        public void ShowPopup(string title, string text)
		{
            try
            {
                if (text != "" && text != null)
                {
                    if (title == null || title == "")
                    {
                        popupNotifier1.TitleText = "Hi " + Settings.Login;
                    }
                    else
                    {
                        popupNotifier1.TitleText = title;
                    }

                    popupNotifier1.ContentText = text;
                    popupNotifier1.BorderColor = System.Drawing.ColorTranslator.FromHtml("#FFDBAE3A");
                    popupNotifier1.Size = new System.Drawing.Size(200, 75);

                    popupNotifier1.Delay = 4000;
                    popupNotifier1.HeaderColor = System.Drawing.ColorTranslator.FromHtml("#FFDBAE3A");

                    popupNotifier1.HeaderHeight = 15;
                    popupNotifier1.ShowCloseButton = false;
                    popupNotifier1.ShowGrip = false;

                    popupNotifier1.ShowCloseButton = true;                    
                    popupNotifier1.Click -= new EventHandler(Open_Click);
                    popupNotifier1.Click += new EventHandler(Open_Click);

                    popupNotifier1.Popup();
                }
            }
            catch (Exception err)
            {
                Logging.Log("mainwindows showpopup", err);
            }
        }

        protected void Open_Click(object sender, EventArgs e)
        {
            WindowState = ws;
            ShowInTaskbar = true;        
            this.Focus();
        }
        
        private void notifier_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) 
        {
            ContextMenu contextMenu = ((ContextMenu)this.FindResource("NotifierContextMenu"));

            int clicks = e.Clicks;

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                contextMenu.IsOpen = true;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left && clicks > 1)
            {                
                clicks = 0;
                contextMenu.IsOpen = false;

                if (WindowState == WindowState.Minimized)
                {
                    WindowState = ws;
                    ShowInTaskbar = true;
                    this.Focus();
                    App.m.dataGrid1.ItemsSource = null;
                    App.m.dataGrid1.ItemsSource = App.mc.ConversationCollection;
                    App.m.Sorting();
                }
            }
        }

        private void Menu_Open(object sender, RoutedEventArgs e)
        {
            WindowState = ws;
            ShowInTaskbar = true;
            this.Focus();
        }

        private void Menu_Close(object sender, RoutedEventArgs e)
        {
            CloseForm();
        }
        
        private void grid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                    button2.Content = "+-";
                    button2.FontSize = 13;
                }
                else if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                    button2.Content = "+";
                    button2.FontSize = 15;
                }
            }
            else
            {
                this.DragMove();
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            CloseForm();            
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                button2.Content = "+-";
                button2.FontSize = 13;
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                button2.Content = "+";
                button2.FontSize = 15            ;
            }
        }


        private void button3_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
    
        private void button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem ti = (TabItem)tabcontrol.SelectedItem;
                ti.Template = null;
                tabcontrol.Items.Remove(ti);
                ti.Content = null;
                ti = null;
            }
            catch (Exception err)
            {
                Logging.Log("mainwindow button_click", err);
            }
        }

        private void tabcontrol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source is TabControl)
            {
                lblResponse.Content = "...";
            }
        }

        private void BalanceItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool b = true;

                foreach (TabItem tii in tabcontrol.Items)
                {
                    if (tii.Header.ToString() == "Balance")
                    {
                        tabcontrol.SelectedItem = tii;
                        b = false;
                    }
                }

                if (b == true)
                {
                    TabItem ti = new TabItem();
                    ti.Header = "Balance";
                    ti.Content = new Balance();

                    this.tabcontrol.Items.Add(ti);
                    this.tabcontrol.SelectedItem = ti;
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow BalanceItem", err);
            }
        }

        private void update_Click(object sender, RoutedEventArgs e)
        {
            Update update = new Update(false);
            update.Latest();
        }

        private void website_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.messaging.example");
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        private void bugreport_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Telephonebook_send tel = new Telephonebook_send();
                tel.Start(true, true);                
            }
            catch (Exception err)
            {
                Logging.Log("mainwindow btnsync", err);
            }
        }

        private void phonebook_Click(object sender, RoutedEventArgs e)
        {
            OpenTelephonebook();
        }

        public void OpenTelephonebook()
        {
            OpenTelephonebook(true);
        }

        public void OpenTelephonebook(bool showFront)
        {
            try
            {
                if (tabcontrol != null)
                {
                    if (TeleFirstTime)
                    {
                        TeleFirstTime = false;
                        App.t = new Telephonebook(); 
                    }
                    else
                    {
                        App.t.CountSyncItems();
                    }                    

                    bool b = true;

                    foreach (TabItem tii in tabcontrol.Items)
                    {
                        if (tii.Header.ToString() == "Phonebook")
                        {
                            if (showFront)
                            {
                                tabcontrol.SelectedItem = tii;
                            }
                            App.t = (Telephonebook)tii.Content;
                            b = false;
                            break;
                        }
                    }

                    if (b == true)
                    {
                        TabItem ti = new TabItem();
                        ti.Content = App.t;
                        ti.Header = "Phonebook";

                        this.tabcontrol.Items.Add(ti);

                        if (showFront)
                        {
                            this.tabcontrol.SelectedItem = ti;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logging.Log("mainwindow opentelephonebook", err);
            }        
        }

        private void fixedMessages_Click(object sender, RoutedEventArgs e)
        {
            OpenFixedMessages();
        }

        public void OpenFixedMessages()
        {
            try
            {
                App.fm = new FixedMsg();

                if (tabcontrol != null)
                {
                    bool b = true;

                    foreach (TabItem tii in tabcontrol.Items)
                    {
                        if (tii.Header.ToString() == "Fixed msg")
                        {
                            tabcontrol.SelectedItem = tii;
                            App.fm = (FixedMsg)tii.Content;
                            b = false;
                            break;
                        }
                    }

                    if (b == true)
                    {
                        TabItem ti = new TabItem();
                        ti.Content = App.fm;
                        ti.Header = "Fixed msg";

                        this.tabcontrol.Items.Add(ti);
                        this.tabcontrol.SelectedItem = ti;
                    }
                }
            }
            catch (Exception err)
            {
                Logging.Log("mainwindow openfixedmessages", err);
            }
        }

        public void OpenConv()
        {
            tabcontrol.SelectedIndex = 0;
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            App.CloseMain();
        }        

        public void OpenTasks()
        {
            try
            {
                bool b = true;

                foreach (TabItem item in tabcontrol.Items)
                {
                    if (item.Header.ToString() == "Daily tasks")
                    {
                        tabcontrol.SelectedItem = item;
                        b = false;
                        break;
                    }
                }

                if (b == true)
                {
                    App.mtask = new Task();

                    TabItem ti = new TabItem();
                    ti.Header = "Daily tasks";
                    ti.Content = App.mtask;

                    this.tabcontrol.Items.Add(ti);
                    this.tabcontrol.SelectedItem = ti;
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow opentasks", err);
            }
        }

        public void OpenMap()
        {
            try
            {
                if (App.brisanexMap == null)
                {
                    App.brisanexMap = new Design.BrisanexMap();
                    App.brisanexMap.Show();
                    App.brisanexMap.Activate();                    
                    App.brisanexMap.Topmost = true;
                    App.brisanexMap.Topmost = false;
                    App.brisanexMap.Focus();
                }
                else
                {
                    if (App.brisanexMap.WindowState == WindowState.Minimized)
                    {
                        App.brisanexMap.WindowState = WindowState.Normal;
                    }

                    if (!App.brisanexMap.IsVisible)
                    {
                        App.brisanexMap.Show();
                    }

                    App.brisanexMap.Activate();
                    App.brisanexMap.Topmost = true;
                    App.brisanexMap.Topmost = false;
                    App.brisanexMap.Focus();                
                }
            }
            catch (Exception err)
            {
                Logging.Log("MainWindow openmap", err);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            OpenTasks();
        }

        private void feedback_Click(object sender, RoutedEventArgs e)
        {
            BugReport.Report rep = new BugReport.Report("conv", Settings.Version, Settings.Login, Settings.Proxy);
        }

        private void map_Click(object sender, RoutedEventArgs e)
        {
            OpenMap();
        }

        private void AutoResponder_Click(object sender, RoutedEventArgs e)
        {
            OpenAutoResponder();
        }

        public void OpenAutoResponder()
        {
            try
            {
                App.ar = new AutoRespond();

                if (tabcontrol != null)
                {
                    bool b = true;

                    foreach (TabItem tii in tabcontrol.Items)
                    {
                        if (tii.Header.ToString() == "Auto responder")
                        {
                            tabcontrol.SelectedItem = tii;
                            App.ar = (AutoRespond)tii.Content;
                            b = false;
                            break;
                        }
                    }

                    if (b == true)
                    {
                        TabItem ti = new TabItem();
                        ti.Content = App.ar;
                        ti.Header = "Auto responder";

                        this.tabcontrol.Items.Add(ti);
                        this.tabcontrol.SelectedItem = ti;
                    }
                }
            }
            catch (Exception err)
            {
                Logging.Log("mainwindow openautoresponder", err);
            }
        }
    }
}
