/*
 * Tracks one in-flight request: each instance takes a unique number from a process-wide counter
 * and keeps its method name and UTC start time.
 */
namespace Zennetia.SyraLor.GeoStream.Server
{
    using System;

    public class OutStandingRequest
    {
        private string methodName;
        private ulong requestNum;
        /// <summary>
        /// Set at construction, so RunningTime counts from when the request object was created.
        /// </summary>
        private DateTime startTime = DateTime.UtcNow;
        private static object counterLock = new object();
        private static ulong nextRequestNum = 0L;

        public OutStandingRequest(string methodName)
        {
            // The lock stops two constructors running at once from getting the same number; the
            // first instance gets 0.
            lock (counterLock)
            {
                this.requestNum = nextRequestNum++;
            }
            this.MethodName = methodName;
        }

        public override string ToString()
        {
            return ("Runningtime: " + this.RunningTime + " ID: " + this.RequestNum + " MethodName: " + this.MethodName);
        }

        public string MethodName
        {
            get
            {
                return this.methodName;
            }
            private set
            {
                this.methodName = value;
            }
        }

        public TimeSpan RunningTime
        {
            get
            {
                return (DateTime.UtcNow - this.startTime);
            }
        }

        public ulong RequestNum
        {
            get
            {
                return this.requestNum;
            }
        }
    }
}
