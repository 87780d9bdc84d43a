using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;

namespace EvdaTia
{
    /// <summary>
    /// Een loopvenster voor de afbeelding met loading met tekst-veranderingen.
    /// Ook het updaten, initiliseren van de conversaties en telefoonlijst gebeurt hier.
    /// </summary>
    public partial class SplashWindow : Window
    {

        Thread loadingThread;
        Storyboard Showboard;
        Storyboard Hideboard;
        bool progressBool = true;
        delegate void ShowDelegate(string txt);
        delegate void HideDelegate();
        ShowDelegate showDelegate;
        HideDelegate hideDelegate;

        public SplashWindow()
        {
            InitializeComponent();
            lblLoading.Content = "";
            Version.Text = Settings.Version;
            showDelegate = new ShowDelegate(showText);
            hideDelegate = new HideDelegate(hideText);
            Showboard = this.Resources["showStoryBoard"] as Storyboard;
            Hideboard = this.Resources["HideStoryBoard"] as Storyboard;
            loadingThread = new Thread(load);
            loadingThread.Start();
        }

        private void load()
        {
            try
            {
                //update checken
                this.Dispatcher.Invoke(showDelegate, new object[] { "Checking for updates..." });
                Thread.Sleep(350);
                bool isLatestVersion = true;
                Update oUpdate = new Update(true);
                isLatestVersion = oUpdate.CheckUpdate();
                if (isLatestVersion || !isLatestVersion)
                {
                    this.Dispatcher.Invoke(hideDelegate);
                    Thread.Sleep(50);

                    //conversaties initiliseren
                    this.Dispatcher.Invoke(showDelegate, new object[] { "Loading conversation..." });
                    Thread.Sleep(50);
                    this.Dispatcher.Invoke(hideDelegate);
                    Thread.Sleep(50);

                    //saldo initiliseren
                    this.Dispatcher.Invoke(showDelegate, new object[] { "Loading balance..." });
                    Thread.Sleep(50);
                    this.Dispatcher.Invoke(hideDelegate);
                    Thread.Sleep(50);

                    //telefoonlijst initiliseren
                    this.Dispatcher.Invoke(showDelegate, new object[] { "Loading phonebook..." });

                    BackgroundWorker MyWorker = new BackgroundWorker();
                    MyWorker.DoWork += MyWorker_DoWork;
                    MyWorker.RunWorkerCompleted += MyWorker_RunWorkerCompleted;
                    MyWorker.RunWorkerAsync();

                    string loadingText = "Initializing";
                    if (App.isFirstTime)
                    {
                        loadingText += " for the first time";
                    }
                    this.Dispatcher.Invoke(showDelegate, new object[] { loadingText + "..." });
                    this.Dispatcher.Invoke(hideDelegate);
                    Thread.Sleep(500);
                    while (progressBool)
                    {
                        Thread.Sleep(1000);
                        this.Dispatcher.Invoke(showDelegate, new object[] { loadingText });
                        this.Dispatcher.Invoke(hideDelegate);
                        Thread.Sleep(1000);
                        this.Dispatcher.Invoke(showDelegate, new object[] { loadingText + "." });
                        this.Dispatcher.Invoke(hideDelegate);
                        Thread.Sleep(1000);
                        this.Dispatcher.Invoke(showDelegate, new object[] { loadingText + ".." });
                        this.Dispatcher.Invoke(hideDelegate);
                        Thread.Sleep(1000);
                        this.Dispatcher.Invoke(showDelegate, new object[] { loadingText + "..." });
                        this.Dispatcher.Invoke(hideDelegate);
                        Thread.Sleep(500);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log("SplashWindow Load", ex);           //verzenden naar mijn logbestand
            }
        }

        //laatste backgroundworker controleren
        private void MyWorker_RunWorkerCompleted(Object Sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                progressBool = false;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.Close();//sluit het venster dit venster af bij deze conditie
                }));
            }
            catch(Exception ex)
            {
                Logging.Log("SplashWindow myworker completed", ex);           //verzenden naar mijn logbestand
            }
        }

        //Opstarten achtergrondworker
        private void MyWorker_DoWork(Object Sender, DoWorkEventArgs e)
        {
            Settings.splashBusy = true;
            try
            {
                if (CheckTeleTimeStamp() && System.IO.File.Exists(Settings.FileNameTelephonebook))    //als telefoonlijst te oud is en telefoonlijst al bestaat
                {
                    System.IO.File.Delete(Settings.FileNameTelephonebook);          //oude te vernieuwen telefooonlijst verwijderen
                }
                if (CheckFixedTimeStamp() && System.IO.File.Exists(Settings.FileNameFixedmsg))    //als de snelzendbestand te oud is en het bestand al bestaat
                {
                    System.IO.File.Delete(Settings.FileNameFixedmsg);          //oude te vernieuwen bestand verwijderen
                }

                App.mt = new MakeTelephonebook(true); //telefoonlijst maken
                Telephone_sync.Start();
                App.mc = new MakeConversation(true, "", "");        // Een nieuw conversatie object maken die de conversaties initialiseert
                ImageConverter.CleanDirectory();        //opschonen temp directory

                if (Settings.ConnectionProblem)     //als er een verbinding probleem is
                {
                    MessageBox.Show("(!) Internet connection failed ! ");
                }
            }
            catch (Exception ex)
            {
                Logging.Log("SplashWindow myworker dowork", ex);           //verzenden naar mijn logbestand
            }
            Settings.splashBusy = false;
        }

        //timestamp checken van telefoonlijst
        private bool CheckTeleTimeStamp()
        {
            try
            {
                var oDoc = new MyWebRequest(true, true, true, Settings.SyncTelephonebook, "&action=last_phonebook_update").GetDoc;      //webrequest met xml terugkoppeling
                if (oDoc != null)       //als er geen fout was bij de webrequest
                {
                    var oResultCode = oDoc.SelectSingleNode("response/status/resultcode");      //resultaat code
                    if (oResultCode != null && oResultCode.InnerText == "10")         //als de code true is
                    {
                        var oLastUpdate = oDoc.SelectSingleNode("response/status/resultmessage");     //de tijd van de nieuwe/oude telefoonlijst
                        DateTime fileUpdate = System.IO.File.GetLastWriteTimeUtc(Settings.FileNameTelephonebook);       //de tijd van telefoonlijst in utc
                        if (long.TryParse(oLastUpdate.InnerText, out long xmlDate))     //de tijd omzetten naar long en vergelijken. Als deze lukt
                        {
                            //vergelijken. Als xml telefoonlijst nieuwer is dan de oude. Terugkeren dat de lijst nieuwer is
                            Console.WriteLine("date file: " + long.Parse(TimeStamp(fileUpdate)) + " - date xml: " + xmlDate);
                            if (xmlDate > long.Parse(TimeStamp(fileUpdate)))
                            {
                                Console.WriteLine("xml date is newer then file date. " + (xmlDate - long.Parse(TimeStamp(fileUpdate))));
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        //Datum checkt van de snelbestand...
        private bool CheckFixedTimeStamp()
        {
            try
            {
                var oDoc = new MyWebRequest(true, true, true, Settings.SyncTelephonebook, "&action=last_fixed_update").GetDoc;      //webrequest met xml terugkoppeling
                if (oDoc != null)       //als er geen fout was bij de webrequest
                {
                    var oResultCode = oDoc.SelectSingleNode("response/status/resultcode");      //resultaat code
                    if (oResultCode != null && oResultCode.InnerText == "10")         //als de code true is
                    {
                        var oLastUpdate = oDoc.SelectSingleNode("response/status/resultmessage");     //de tijd van het nieuwe/oude snelbestand
                        DateTime fileUpdate = System.IO.File.GetLastWriteTimeUtc(Settings.FileNameFixedmsg);       //de tijd van het snelbestand in utc
                        if (long.TryParse(oLastUpdate.InnerText, out long xmlDate))     //de tijd omzetten naar long en vergelijken. Als deze lukt
                        {
                            //vergelijken. Als het xml bestand nieuwer is dan het oude. Terugkeren dat het bestand nieuwer is
                            if (xmlDate > long.Parse(TimeStamp(fileUpdate)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        //Unixtijd omzetter
        private static string TimeStamp(DateTime date)
        {
            return ((long)(date - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
        }

        //showText state
        private void showText(string txt)
        {
            lblLoading.Content = txt;
            BeginStoryboard(Showboard);
        }

        //hideText state
        private void hideText()
        {
            BeginStoryboard(Hideboard);
        }
    }
}
