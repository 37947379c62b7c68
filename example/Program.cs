/*
 * Runs an interactive console driver that plays the suite engine against a real ProgressListener
 * and HttpResponse. Each input line is read until end of input and split into a command, a first
 * argument and the rest, then sent to the listener method of the same name. The listener's events
 * are printed by the handlers subscribed at start. One Suite is shared by all commands, so its
 * stage persists between lines until the next progress command changes it. The get command fetches
 * a URL and prints what HttpResponse reports about the reply or the request failure.
 */
using Speedtest.Server.Config.Generated;
using Speedtest.SharedSuite;
using Speedtest.SharedSuite.Generated;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Plays the suite engine's part: reads one command a line from standard input and calls the
    /// listener or HttpResponse as the engine does.
    /// </summary>
    class Program {
        /// <summary>
        /// Printed for an unknown command, for an empty line, and whenever an argument is missing
        /// or fails to parse.
        /// </summary>
        const string Usage = "commands: progress latency|download|upload|N, complete, error CODE [DESCRIPTION], "
            + "ip SERVERIP [INTERNAL], version MAJOR MINOR PATCH BUILD, timestamp, reset, get URL";

        static async Task Main()
        {
            // These three objects live for the whole session, so "complete" reports whichever
            // stage the last "progress" set, or the default stage if none did.
            var listener = new ProgressListener(new settingsConfig());
            var suite = new Suite();
            var client = new HttpClient();
            // These handlers stay subscribed until a "reset" command calls removeAllListeners.
            listener.TestEventStarted += (evt, s) => Console.WriteLine("Started " + evt);
            listener.TestEventProgressed += (evt, s, r) => Console.WriteLine("Progressed " + evt);
            listener.TestEventEnded += (evt, s, r, c) => Console.WriteLine("Ended " + evt);
            listener.TestEventErrored += (evt, s, ex) => Console.WriteLine($"Errored {evt} {ex.code} {ex.Message}");
            listener.TestEventIpLookup += (ip, info) => Console.WriteLine($"IpLookup {ip} {info.internal_}");

            string line;
            while ((line = Console.ReadLine()) != null) {
                // Command, first argument, and the rest of the line.
                string[] w = line.Split(' ', 3);
                string rest = w.Length > 2 ? w[2] : null;
                try {
                    // An empty line splits into one empty word and falls through to the default
                    // case.
                    switch (w[0]) {
                        case "progress":
                            // Numbers are cast as they are, so "progress 7" gives a value that
                            // names no stage, while "progress x" throws a FormatException that is
                            // caught below.
                            suite.currentStageType = w[1] == "latency" ? StageType.StageTypeLatency
                                : w[1] == "download" ? StageType.StageTypeDownload
                                : w[1] == "upload" ? StageType.StageTypeUpload
                                : (StageType)int.Parse(w[1]);
                            listener.progress(suite, new Reading());
                            break;
                        case "complete":
                            listener.complete(suite, new Reading());
                            break;
                        case "error":
                            listener.error(suite, new Error(int.Parse(w[1]), rest));
                            break;
                        case "ip":
                            listener.ipLookupComplete(suite, w[1], new IpInfo { internal_ = rest });
                            break;
                        case "version":
                            // The line is split again into five parts, so the build string keeps
                            // any spaces. "version 1 2 3" has no v[4] and ends in the usage text,
                            // as does a negative number, which uint.Parse rejects.
                            string[] v = line.Split(' ', 5);
                            listener.serverVersion(suite, uint.Parse(v[1]), uint.Parse(v[2]), uint.Parse(v[3]), v[4]);
                            break;
                        case "timestamp":
                            listener.invalidTimestamp(suite, new InvalidTimestampNotice());
                            break;
                        case "reset":
                            listener.removeAllListeners();
                            break;
                        case "get":
                            HttpResponseMessage response = null;
                            HttpRequestException exception = null;
                            // Only HttpRequestException is caught here, so HttpResponse gets
                            // either a response with a null exception or a null response with the
                            // exception.
                            try {
                                response = await client.GetAsync(w[1]);
                            } catch (HttpRequestException e) {
                                exception = e;
                            }
                            IResponse r = new HttpResponse(response, exception);
                            // After a failed request, the tests expect this line to show False -1
                            // with an empty content type, code -1, and the exception's message.
                            Console.WriteLine($"{r.success()} {r.responseCode()} {r.contentType()} {r.error().code} {r.error().description}");
                            Console.WriteLine(r.contentText());
                            break;
                        default:
                            Console.WriteLine(Usage);
                            break;
                    }
                } catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException) {
                    // A missing or unparsable argument.
                    Console.WriteLine(Usage);
                }
            }
        }
    }
}
