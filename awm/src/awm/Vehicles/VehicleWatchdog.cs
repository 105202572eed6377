/*
 * Keeps live vehicle histories current through one shared watchdog. Initialize must be called
 * first: it stores the resource manager, works out an optional monitoring delay, runs one
 * immediate history update on a new thread and then starts a repeating timer. The timer is rebuilt
 * whenever the configured position update interval changes, and each successful timed update
 * raises Elapsed.
 */
using Zalnetec.Library.Logging;
using zalnetec.awm.Configuration;
using System;

namespace zalnetec.awm.Vehicles
{
    public class VehicleWatchdog
    {
        private static VehicleWatchdog instance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static VehicleWatchdog Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VehicleWatchdog();
                }
                return instance;
            }
        }

        private ResourceManager resourceManager;
        private System.Threading.Timer updateTimer;
        /// <summary>
        /// Stays zero unless Initialize finds a delay value for the current user; it is passed to
        /// every history update.
        /// </summary>
        private TimeSpan vehicleMonitoringDelay = TimeSpan.Zero;

        public void Initialize(ResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
            // Only changes to the update interval rebuild the timer; other configuration changes
            // are ignored.
            PrisatraLibraryConfiguration.Instance.VehicleFleet.PropertyChanged += (sender, args) => 
            {
                if (args.PropertyName.Equals("VehiclePositionUpdateInterval"))
                {
                    UpdateVehiclePositionTimer();
                }
            };

            // The delay applies only to non-admin users who hold this permission; the stored value
            // is read as minutes, so "15" gives a 15-minute delay.
            var delay = Impl.Instance.UserIsAdmin == false && Impl.Instance.IsUacAllowed("vehicles.monitoringconsidersystemdelay")
              ? (resourceManager.Database as Database.PrisatraDatabaseFacade).GetSystemValue("vehicle_monitoring_delay")
              : null;
            
            if(delay != null)
            {
                vehicleMonitoringDelay = TimeSpan.FromMinutes(Convert.ToDouble(delay.ToString()));
            }

            // The first update runs on its own thread, so Initialize returns without waiting for
            // it; a failure is logged and not rethrown.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    this.resourceManager.UpdateVehicleHistories(vehicleMonitoringDelay);
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error("Fehler beim Aktualisieren der Live-Fuhrparkdaten", ex);
                }
            })).Start();

            UpdateVehiclePositionTimer();
        }

        public TimeSpan VehicleMonitoringDelay
        {
            get
            {
                return vehicleMonitoringDelay;
            }
        }

        public void StopTimer()
        {
            if (updateTimer != null)
            {
                updateTimer.Dispose();
                updateTimer = null;
            }
        }

        /// <summary>
        /// Disposes any existing timer and, unless the interval is 0, starts a new one. The
        /// interval is in seconds and serves as both the first due time and the period: 30 gives a
        /// first run after 30000 ms, then one every 30000 ms.
        /// </summary>
        public void UpdateVehiclePositionTimer()
        {
            if (updateTimer != null)
            {
                updateTimer.Dispose();
                updateTimer = null;
            }
            if (updateTimer == null && PrisatraLibraryConfiguration.Instance.VehicleFleet.VehiclePositionUpdateInterval != 0)
            {
                updateTimer = new System.Threading.Timer((timerState) =>
                {
                    try
                    {
                        // Runs on a thread-pool thread; Elapsed is raised only if the update did
                        // not throw, and exceptions are logged so the timer keeps firing.
                        this.resourceManager.UpdateVehicleHistories(vehicleMonitoringDelay);
                        this.OnElapsed();
                    }
                    catch (Exception ex)
                    {
                        this.GetLogger().Error(ex);
                    }
                }, null, PrisatraLibraryConfiguration.Instance.VehicleFleet.VehiclePositionUpdateInterval *1000, PrisatraLibraryConfiguration.Instance.VehicleFleet.VehiclePositionUpdateInterval * 1000);
            }
        }

        /// <summary>
        /// Raised on the timer thread after each successful timed update, but not after the initial
        /// update started by Initialize.
        /// </summary>
        public event Action Elapsed;
        protected void OnElapsed()
        {
            if(Elapsed != null)
            {
                Elapsed();
            }
        }
    }
}
