/*
 * Turns the suite's listener callbacks into C# events, tagged with the stage currently running:
 * latency, download or upload. Within a stage, the first progress call maps the suite's stage type
 * to a TestEvent and raises Started once, guarded by isEventReported, and every call raises
 * Progressed; complete raises Ended with the stored config and clears the flag so the next stage
 * starts fresh. Handlers are invoked one at a time from the invocation list, and an exception from
 * one is logged to analytics without stopping the rest or reaching the suite. The events start as
 * no-op lambdas, and removeAllListeners puts them back, so they are never null when raised.
 */
using Speedtest.Analytics;
using Speedtest.Server.Config.Generated;
using Speedtest.SharedSuite.Generated;
using Speedtest.Util;
using System.Threading.Tasks;
using UnityEngine;

namespace Speedtest.SharedSuite
{
    public class ProgressListener : IProgressListener {
        /* Delegate definitions
         */
        public enum TestEvent {
            Latency,
            Download,
            Upload,
        }

        public delegate void TestEventStartHandler(TestEvent evt, Suite suite);
        public delegate void TestEventProgressHandler(TestEvent evt, Suite suite, Reading reading);
        public delegate void TestEventEndHandler(TestEvent evt, Suite suite, Reading reading, settingsConfig config);
        public delegate void TestEventErrorHandler(TestEvent evt, Suite suite, SpeedtestEngineException ex);
        public delegate void TestEventIpLookupHandler(string serverIp, IpInfo info);

        /* Public events
         */
        public event TestEventStartHandler TestEventStarted = (a, b) => { };
        public event TestEventProgressHandler TestEventProgressed = (a, b, c) => { };
        public event TestEventEndHandler TestEventEnded = (a, b, c, d) => { };
        public event TestEventErrorHandler TestEventErrored = (a, b, c) => { };
        public event TestEventIpLookupHandler TestEventIpLookup = (a, b) => { };

        /* Member variables
         */
        private TestEvent currentTestEvent;
        /// <summary>
        /// True from a stage's first progress call until complete; while it is set, Started is not
        /// raised again.
        /// </summary>
        private bool isEventReported;
        private settingsConfig config;

        public ProgressListener(settingsConfig config)
        {
            this.config = config;
        }
	 
        override public void progress(Suite suite, Reading reading) {
            if (!isEventReported) {
                // Example: if the first progress call of the download stage reports
                // StageTypeDownload, currentTestEvent becomes Download and every later Progressed
                // and Ended in that stage carries Download.
                switch (suite.getCurrentStageType ()) {
                    case StageType.StageTypeLatency:
                        currentTestEvent = TestEvent.Latency;
                        break;
                    case StageType.StageTypeDownload:
                        currentTestEvent = TestEvent.Download;
                        break;
                    case StageType.StageTypeUpload:
                        currentTestEvent = TestEvent.Upload;
                        break;
                    default:
                        // An unknown stage keeps the previous currentTestEvent, and Started is
                        // still raised with it.
                        raiseErrored(suite, new SpeedtestEngineException(-1, "Unknown stage completed"), "ProgressListener:");
                        break;
                }

                // Each subscriber is called on its own, so one that throws is logged and the
                // others still receive Started.
                foreach (var d in this.TestEventStarted.GetInvocationList()) {
                    try {
                        (d as TestEventStartHandler)(currentTestEvent, suite);
                    } catch (System.Exception e) {
                        AnalyticsFactory.Tracker.logMessage("ProgressListener:" + e.Message + ": " + e.StackTrace);
                    }
                }

                isEventReported = true;
            }

            foreach (var d in this.TestEventProgressed.GetInvocationList()) {
                try {
                    (d as TestEventProgressHandler)(currentTestEvent, suite, reading);
                } catch (System.Exception e) {
                    AnalyticsFactory.Tracker.logMessage("ProgressListener:" + e.Message + ": " + e.StackTrace);
                }
            }
        }

        override public void complete(Suite suite, Reading reading) {
            // Passes the settingsConfig given to the constructor so Ended handlers can read the
            // settings without holding their own reference.
            foreach (var d in this.TestEventEnded.GetInvocationList()) {
                try {
                    (d as TestEventEndHandler)(currentTestEvent, suite, reading, this.config);
                } catch (System.Exception e) {
                    AnalyticsFactory.Tracker.logMessage("CompleteListener:" + e.Message + ": " + e.StackTrace);
                }
            }

            // Clearing the flag here is what lets the next stage's first progress call raise
            // Started again.
            isEventReported = false;
        }

        override public void ipLookupComplete(Suite suite, string serverIp, IpInfo ipInfo) {
            // Lookups with no info or no internal_ part raise no event at all.
            if (ipInfo == null || ipInfo.internal_ == null) {
                return;
            }

            // Copy string, otherwise we crash sometimes
            TestEventIpLookup(new string(serverIp.ToCharArray()), ipInfo);
        }

        override public void error(Suite suite, Error error) {
            SpeedtestEngineException ex;
            try {
                // Copy string, otherwise we crash sometimes
                ex = new SpeedtestEngineException(error.code, new string(error.description.ToCharArray()));
            } catch (System.Exception) {
                // A description that can't be copied, such as null, gives the fixed text "test failed".
                ex = new SpeedtestEngineException(error.code, "test failed");
            }
            // Errored carries the stage that was current when the error arrived, which is the last
            // stage entered.
            raiseErrored(suite, ex, "ErrorListener:");
            // Only the numeric code goes to analytics, not the description.
            AnalyticsFactory.Tracker.logMessage(string.Format("SuiteError:{0}", error.code));

            // Copy integer
            var errorCode = error.code;
            // The log is written only in debug builds, on a thread-pool task, so error() returns
            // without waiting for it.
            if (Debug.isDebugBuild) {
                Task.Factory.StartNew(() => {
                    UnityEngine.Debug.Log(string.Format("SSS Error: {0}", errorCode));
                });
            }
        }

        /// <summary>
        /// Shared by progress, for an unknown stage, and by error; logPrefix marks which caller
        /// logged a failing handler in analytics.
        /// </summary>
        private void raiseErrored(Suite suite, SpeedtestEngineException ex, string logPrefix) {
            foreach (var d in this.TestEventErrored.GetInvocationList()) {
                try {
                    (d as TestEventErrorHandler)(currentTestEvent, suite, ex);
                } catch (System.Exception e) {
                    AnalyticsFactory.Tracker.logMessage(logPrefix + e.Message + ": " + e.StackTrace);
                }
            }
        }

        override public void invalidTimestamp(Suite suite, InvalidTimestampNotice notice) {
            // Do nothing
        }

        /// <summary>
        /// The parts are joined as "major.minor.patch build"; for example 1, 2, 3 and "b" become
        /// "Server Version: 1.2.3 b".
        /// </summary>
        override public void serverVersion(Suite suite, uint major, uint minor, uint patch, string buildString) {
            UnityEngine.Debug.Log(string.Format("Server Version: {0}.{1}.{2} {3}", major, minor, patch, buildString));
        }

        /// <summary>
        /// Replacing the event fields with new no-op delegates drops every subscriber at once,
        /// which the += and -= operators cannot do from outside the class.
        /// </summary>
        public void removeAllListeners() {
            /* Reset the event listeners */
            this.TestEventErrored = (a, b, c) => { };
            this.TestEventStarted = (a, b) => { };
            this.TestEventEnded = (a, b, c, d) => { };
            this.TestEventProgressed = (a, b, c) => { };
            this.TestEventIpLookup = (a, b) => { };
        }
    }
}
