using Zalnetec.Library.Logging;
using System;
using System.Threading;

namespace Zalnetec.Library.Controllers
{
    /// <summary>
    /// Definiert einen allgemeinen UseCase
    /// </summary>
    public abstract class UseCase : Verbose
    {
        protected string name = string.Empty;

        public UseCase(string name, bool asynchronous = false) : base(asynchronous)
        {
            this.name = name;

            // Validation is on unless the caller turns it off.
            this.DoValidate = true;
        }

        /// <summary>
        /// Set by Cancel. Implementation has to poll it itself to stop early.
        /// </summary>
        protected bool abortThread = false;
        /// <summary>
        /// Implementierung des UseCases
        /// </summary>
        protected abstract void Implementation();

        public bool DoValidate { get; set; }

        /// <summary>
        /// Validiert die Eingaben des Use Cases, wenn seine Eingaben ungültig sind wegen der Art seiner Benutzung wird eine <see cref="Exception"/> ausgelöst.
        /// </summary>
        public abstract void Validate();

        private Thread thread;
        /// <summary>
        /// Bricht einen asynchron laufenden UseCase ab
        /// </summary>
        public virtual void Cancel(bool abort = false)
        {
            try
            {
                if (this.thread != null)
                {
                    if (!abort)
                    {
                        abortThread = true;
                    }
                    else
                    {
                        thread.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                Log4NetExtensions.GetLogger<UseCase>(this).Error("Fehler beim Abbrechen eines UseCases", ex);
            }
        }

        /// <summary>
        /// Führt einen UseCase wie definiert aus.
        /// In dieser Methode werden je nach der übergebenen Eingabewerte und <see cref="Validate"/> Methoden verschiedenen behandlungen definiert
        /// Ist der UseCase zum Beispiel nicht gültig wird eine <see cref="Exception"/> ausgelöst, wird der UseCase jedoch als Thread ausgeführt wird stattdessen das <see cref="Verbose.Aborted"/> Event ausgelöst.
        /// </summary>
        public void Execute()
        {
            // When run synchronously, validation exceptions reach the caller directly.
            if (DoValidate)
                this.Validate();
            this.Implementation();
        }

        /// <summary>
        /// Führt einen UseCase in einem eigenständigen <see cref="Thread"/> aus
        /// </summary>
        public void ExecuteAsThread()
        {
            // Only one thread may run at a time. thread is reset only by the Finished or Aborted
            // handlers, so Implementation must raise one of them for the use case to run again.
            if (thread != null)
            {
                throw new Exception("Der Prozess läuft bereits!");
            }

            try
            {
                if (DoValidate)
                    Validate();
                thread = new Thread(Implementation);
                thread.Name = name;
                thread.SetApartmentState(ApartmentState.STA);
                //Am schluss oder wenn abgebrochen wird lösche ich die Thread-Instanz
                base.Finished += (sender, message) => { this.thread = null; };
                base.Aborted += (sender, exception) => { this.thread = null; };

                thread.Start();
            }
            catch (Exception ex)
            {
                // Validation or start failures are reported through Aborted instead of being
                // thrown.
                OnAborted(ex);
            }
        }
    }
}
