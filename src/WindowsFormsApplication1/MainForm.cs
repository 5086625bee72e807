/*
 * Builds the main window from a settings dictionary. Language, database and portraits-folder
 * settings go into static fields that the documents read. The provider is then configured,
 * registered and logged in, and one DocumentTask per DocumentType is created as an MDI child that
 * is shown and tiled on Load. Failures, including a refused login, are reported in a message box
 * and set FailedConstructor instead of throwing. Camera status events are marshalled to the UI
 * thread and forwarded to every document's canvas.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Database;
using DocumentTask;
using log4net;
using VideoPlusInterface;

[assembly: log4net.Config.XmlConfigurator(Watch = true)]

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The main window: logs the provider in and shows one DocumentTask per DocumentType.
    /// </summary>
    public class MainForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainForm));
        /// <summary>
        /// Set from the constructor argument; Param reads this field, so Param works only after
        /// that assignment.
        /// </summary>
        public static Dictionary<string, string> globalParams;
        /// <summary>
        /// Lookups use the UI culture chosen in the constructor.
        /// </summary>
        public static ResourceManager lang = new ResourceManager("WindowsFormsApplication1.Lang", typeof(MainForm).Assembly);
        public static DBManager myDBManager;
        public static string portraitsDirPath = "";
        public bool FailedConstructor;
        public List<DocumentTask.DocumentTask> Documents = new List<DocumentTask.DocumentTask>();
        private INVRProvider myProvider;

        public MainForm(INVRProvider provider, Dictionary<string, string> myParams, Dictionary<string, string> camSettings, CommandLineParser parser)
        {
            try
            {
                myProvider = provider;
                globalParams = myParams;
                // An unknown name throws CultureNotFoundException, which is an ArgumentException,
                // and falls back to the invariant culture. An absent setting gives "", which is
                // already the invariant culture.
                try
                {
                    // A Language naming a culture picks that culture's satellite resource where one exists.
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Param("language", ""));
                }
                catch (ArgumentException)
                {
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                }
                // Matched case-insensitively: "ACCESS" gives Access, and any other value, or none,
                // gives SQLServer.
                DatabaseType dbType = Param("databasetype", "").ToLower() == "access" ? DatabaseType.Access : DatabaseType.SQLServer;
                // An explicit databaseprovider setting wins; otherwise the provider name follows
                // the dialect.
                myDBManager = new DBManager(dbType,
                    Param("databaseprovider", dbType == DatabaseType.Access ? "System.Data.OleDb" : "System.Data.SqlClient"),
                    Param("connectionstring", ""));
                portraitsDirPath = Param("portraitsdirpath", "");

                Text = "VideoPlus";
                IsMdiContainer = true;
                Size = new System.Drawing.Size(1280, 860);
                StartPosition = FormStartPosition.CenterScreen;

                provider.SetConfiguration(globalParams);
                // The three indexed keys are required. A missing one throws KeyNotFoundException,
                // which is caught below and sets FailedConstructor.
                provider.RegisterServer(globalParams["tcpaddress"], globalParams["accesscontrolusername"], globalParams["accesscontrolpassword"], Param("domain", ""), Param("authentication", ""));
                // A refused login returns before any document exists, so Documents stays empty.
                if (!provider.Login())
                {
                    MessageBox.Show(lang.GetString("Login failed") + " " + globalParams["tcpaddress"]);
                    FailedConstructor = true;
                    return;
                }
                provider.FetchCamerasFromServer();
                provider.CameraEvent += new CameraEventDelegate(provider_CameraEvent);

                foreach (DocumentType docType in Enum.GetValues(typeof(DocumentType)))
                {
                    DocumentTask.DocumentTask doc = new DocumentTask.DocumentTask(docType, provider);
                    doc.MdiParent = this;
                    Documents.Add(doc);
                }
                // Showing the documents waits for Load so they appear as the parent is shown; they
                // are then tiled side by side.
                Load += delegate
                {
                    foreach (DocumentTask.DocumentTask doc in Documents)
                        doc.Show();
                    LayoutMdi(MdiLayout.TileVertical);
                };
            }
            catch (Exception ex)
            {
                log.Error("MainForm::MainForm:: " + ex);
                MessageBox.Show("MainForm:: " + ex.Message);
                FailedConstructor = true;
            }
        }

        private static string Param(string name, string defaultValue)
        {
            return globalParams.ContainsKey(name) ? globalParams[name] : defaultValue;
        }

        /// <summary>
        /// Status changes come from the provider's own threads and reach the live tiles on the UI thread.
        /// </summary>
        private void provider_CameraEvent(object sender, DateTime time, string cameraID, string eventStatus)
        {
            log.Info("CameraEvent " + cameraID + " " + eventStatus);
            // BeginInvoke needs a window handle, so events that arrive before the handle exists
            // are logged and then dropped.
            if (!IsHandleCreated)
                return;
            // The call is queued asynchronously, so the provider's thread is not blocked. Only the
            // camera ID, not its status, reaches RefreshIO.
            BeginInvoke(new MethodInvoker(delegate
            {
                foreach (DocumentTask.DocumentTask doc in Documents)
                    doc.myVideoCanvas.RefreshIO(new List<string> { cameraID });
            }));
        }
    }
}
