/*
 * Hosts the bot's polling loop as a Windows service. OnStart or StartDebug creates a cancellation
 * source and runs ReadIni on a background task, and OnStop or StopDebug cancels it. ReadIni reads
 * bot_digit.ini beside the executable, decrypts it and deserializes the JSON into a Configuracion.
 * It then calls Worker.RecorrerEmpresas repeatedly, pausing one second between passes, until
 * cancellation. All progress and errors go through one TextLog instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Bot_Vucem_472.Utils;

namespace Bot_Vucem_472
{
    public class Service1 : ServiceBase
    {
        private Thread _workerThread;
        private volatile bool _stopRequested = false;
        private TextLog _logManager;
        /// <summary>
        /// Each StartWorker creates a new source, and StopWorker cancels it, which ends ReadIni's
        /// loop.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _workerTask;
        public bool VUCEM_DISPONIBLE = false;
        private System.ComponentModel.IContainer components;
        public Service1()
        {

            InitializeComponent();
            _logManager = new TextLog(); 
        }

        protected override void OnStart(string[] args)
        {
            // Resetear flag de stop
            _stopRequested = false;
            _logManager.WriteLog("Servicio iniciado.",true);

            // Iniciar hilo independiente de SCM
            StartWorker();
        }
        protected override void OnStop()
        {

            _logManager.WriteLog("Servicio detenido.", true);
            // Pedir al worker que termine
            StopWorker();
        }

        private void StartWorker()
        {
            _cts = new CancellationTokenSource();
            // The task is not awaited, so OnStart returns to the service control manager at once
            // while the loop runs.
            _workerTask = Task.Run(() => ReadIni(_cts.Token));
        }

        private void StopWorker()
        {
            // A second stop call does nothing, and a stop before any start does nothing because
            // _cts is still null.
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }
        /// <summary>
        /// Bucle principal del trabajo del servicio.
        /// </summary>
        public async Task DoWork()
        {
            while (!_stopRequested)
            {
                Thread.Sleep(5000); // Esperar 5 segundos entre ciclos
            }
        }

        /// <summary>
        /// Método auxiliar para iniciar el servicio manualmente en modo consola (Debug).
        /// </summary>
        public void StartDebug()
        {
            StartWorker();
        }
        public void StopDebug()
        {
            StopWorker();
        }


        public async Task ReadIni(CancellationToken token)
        { 
            _logManager.WriteLog("Leyendo Ini...", true);
            var worker = new Worker();

            _logManager.WriteLog("Obteniendo ruta de INI", true);
            // Resolving against the executable's folder finds the file regardless of the process's
            // working directory.
            var iniPath = Path.Combine(AppContext.BaseDirectory, "bot_digit.ini");

            _logManager.WriteLog("Leyendo contenido de INI", true);
            // A missing or unreadable file throws here, outside any try, and ends the worker task
            // before the loop starts.
            var text = File.ReadAllText(iniPath);
            string desencriptado = "";

            // Desencriptas sólo el contenido
            try
            {
                var des = new Utils.Desencriptar();
            }
            catch (Exception ex)
            {
                
            }
            try
            {
                _logManager.WriteLog("Desencriptando INI", true);
                // If decryption fails, the error is logged and desencriptado keeps its initial
                // value for the deserializer.
                desencriptado = Utils.Desencriptar.WLDesencriptar(text);
            }
            catch (Exception ex)
            {
                _logManager.WriteLog("Error al desencriptar INI: " + ex.Message, true);
            }

            // Defines cómo leer el ini
                _logManager.WriteLog("Obteniendo configurador", true);
                var config = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Configuracion>(desencriptado);
                // Without a configuration the method returns and the loop never runs, while the
                // service stays started.
                if (config != null)
                {
                    try
                    {
                        // A stop takes effect at this check or during the delay below, but it
                        // waits for a running RecorrerEmpresas call to finish because that call
                        // gets no token.
                        while (!token.IsCancellationRequested)
                        {
                            _logManager.WriteLog("Recorriendo Mempresas", false);
                            // A failing pass is logged and the next one starts after the wait.
                            try
                            {
                                await worker.RecorrerEmpresas(config);
                            }
                            catch (Exception ex)
                            {
                                _logManager.WriteLog("Error en ReadIni: " + ex.Message, true);
                                _logManager.WriteLog("InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "N/A"), true);
                                _logManager.WriteLog("StackTrace: " + ex.StackTrace, true);
                            }


                            // Solo espera si seguimos vivos
                            await Task.Delay(1000, token);

                        }

                    }
                    catch (OperationCanceledException)
                    {
                       // Only the Task.Delay cancellation reaches this point, because the inner
                       // catch takes every exception from RecorrerEmpresas.
                       _logManager.WriteLog("Operación cancelada.", true);
                    }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
