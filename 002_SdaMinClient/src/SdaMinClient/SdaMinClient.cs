using System.Collections.ObjectModel;
using System.ServiceProcess;
using IXVEVO.Sda.Common;

namespace SdaMinClient
{
    /// <summary>
    /// Windows service host that owns the controller and hands itself over so the controller can
    /// stop the service.
    /// </summary>
    public class SdaMinClient : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        public MinClientController MinClientController { get; set; }

        private readonly Tracer _tracer = new Tracer("SdaMinClient");

        public SdaMinClient()
        {
            InitializeComponent();

            // Load the valid publishing authority certificates.
            Collection<System.Security.Cryptography.X509Certificates.X509Certificate> certificates =
                MinClientController.LoadCertificates();

            // Create the minimal client controller.
            MinClientController = new MinClientController(new SdaSoftwareLoader(new MsiVerifier()),
                new TlsCertificateVerifier { Certificates = certificates })
            {
                // This lets the controller stop the service after an install or when no server is
                // found.
                ServiceBase = this
            };
        }

        protected override void OnStart(string[] args)
        {
            _tracer.Info("OnStart");
            base.OnStart(args);
            MinClientController.OnStart();
        }

        protected override void OnStop()
        {
            _tracer.Info("OnStop");
            // The controller is cancelled before base.OnStop, so the enumerator and discovery see
            // cancellation while the service is stopping.
            MinClientController.OnStop();
            base.OnStop();
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
