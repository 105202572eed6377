using System;
using System.Threading;
using System.Timers;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// Represents a remote geoStream server that handles requests that
    /// are redirected from this server.
    /// Provides a metric for health that can quickly be modified after 
    /// requests/responses, and then restores health after a certain amount of time
    /// </summary>
    public class WorkerServer
    {
        /// <summary>
        /// Unhealthiness stays within 0..10000; each request adds 100, each success removes 100,
        /// and the timer removes 1 per second, so one unanswered request takes 100 seconds to wear
        /// off.
        /// </summary>
        private const int MaxUnhealthiness = 10000;
        private const int RequestPenalty = 100;
        private const int RecoveryIntervalMs = 1000;
        private const int RecoveryAmount = 1;

        private System.Timers.Timer recoveryTimer;
        private string url;
        private int unhealthiness;
        private DateTime lastRequestTime;

        public WorkerServer(string url)
        {
            Url = url;
            Unhealthiness = 0;
            LastRequestTime = DateTime.MinValue;


            // Every instance runs its own timer for its lifetime; nothing here stops or disposes
            // it.
            recoveryTimer = new System.Timers.Timer(RecoveryIntervalMs);
            recoveryTimer.Elapsed += OnRecoveryTimerElapsed;
            recoveryTimer.Enabled = true;
        }

        /// <summary>
        /// Static, so one lock covers all servers and selection sees a consistent set of scores.
        /// </summary>
        private static object syncRoot = new object();

        public string Url
        {
            get { return url; }

            private set
            {
                url = value;
            }
        }

        /// <summary>
        /// Gets the amount the server is currently considered unhealthy. 
        /// The higher the value the more unhealthy the server
        /// </summary>
        public int Unhealthiness
        {
            get { return unhealthiness; }

            private set
            {
                unhealthiness = value;
            }
        }

        /// <summary>
        /// Gets the last time a request was sent to this server
        /// </summary>
        public DateTime LastRequestTime
        {
            get { return lastRequestTime; }

            private set
            {
                lastRequestTime = value;
            }
        }

        /// <summary>
        /// Servers must hold at least one entry; an empty list throws on servers[0]. A server never
        /// requested has MinValue as its time and wins any tie.
        /// </summary>
        public static WorkerServer GetHealthiestServer(System.Collections.Generic.List<WorkerServer> servers)
        {
            lock (syncRoot)
            {
                // Find the healthiest server of all the currently available servers
                // On a tie, get the one that was least recently requested
                var healthiestWorker = servers[0];
                for (var i = 1; i < servers.Count; i++)
                {
                    var current = servers[i];
                    if (
                        current.Unhealthiness < healthiestWorker.Unhealthiness
                        ||
                        (current.Unhealthiness == healthiestWorker.Unhealthiness &&
                         current.LastRequestTime < healthiestWorker.LastRequestTime)
                        )
                    {
                        healthiestWorker = current;
                    }
                }
                return healthiestWorker;
            }
        }

        public void OnRequestSent()
        {
            lock (syncRoot)
            {
                // Local time here; only ever compared with other values set the same way.
                LastRequestTime = DateTime.Now;
                IncreaseUnhealthiness(RequestPenalty);
            }
        }

        public void OnSuccessfulResponse()
        {
            DecreaseUnhealthiness(RequestPenalty);
        }

        private void DecreaseUnhealthiness(int amount)
        {
            lock (syncRoot)
            {
                Unhealthiness = Math.Max(Unhealthiness - amount, 0);
            }
        }

        private void IncreaseUnhealthiness(int amount)
        {
            lock (syncRoot)
            {
                Unhealthiness = Math.Min(Unhealthiness + amount, MaxUnhealthiness);
            }
        }
        private void OnRecoveryTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DecreaseUnhealthiness(RecoveryAmount);
        }
    }
}
