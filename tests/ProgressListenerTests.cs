using Speedtest.Server.Config.Generated;
using Speedtest.SharedSuite;
using Speedtest.SharedSuite.Generated;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class ProgressListenerTests {
    /// <summary>
    /// The tests compare by reference, expecting this exact object as the last argument of
    /// TestEventEnded.
    /// </summary>
    private settingsConfig config = new settingsConfig();
    private Suite suite = new Suite();
    private List<object> log = new List<object>();
    private ProgressListener listener;

    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets an empty log and a newly
    /// subscribed listener.
    /// </summary>
    public ProgressListenerTests() {
        listener = new ProgressListener(config);
        listener.TestEventStarted += (e, s) => log.Add("Started " + e);
        listener.TestEventProgressed += (e, s, r) => { log.Add("Progressed " + e); log.Add(r); };
        listener.TestEventEnded += (e, s, r, c) => { log.Add("Ended " + e); log.Add(c); };
        listener.TestEventErrored += (e, s, ex) => log.Add($"Errored {e} {ex.code} {ex.Message}");
        listener.TestEventIpLookup += (ip, info) => { log.Add("IpLookup " + ip); log.Add(info); };
    }

    // What the analytics stand-in writes while the action runs.
    private static string output(Action action) {
        // Console.Out is process-wide, so it is restored in finally even when the action throws.
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try {
            action();
        } finally {
            Console.SetOut(old);
        }
        return writer.ToString();
    }

    [Fact]
    public void eachStageStartsOnceProgressesAndEnds() {
        var expected = new List<object>();
        // For each stage, two progress calls must give one Started, then two Progressed events
        // with their own readings, then an Ended event that carries the config.
        foreach (var (stage, evt) in new[] {
                (StageType.StageTypeLatency, "Latency"),
                (StageType.StageTypeDownload, "Download"),
                (StageType.StageTypeUpload, "Upload") }) {
            suite.currentStageType = stage;
            Reading first = new Reading(), second = new Reading();
            listener.progress(suite, first);
            listener.progress(suite, second);
            listener.complete(suite, new Reading());
            expected.AddRange(new object[] { "Started " + evt, "Progressed " + evt, first, "Progressed " + evt, second, "Ended " + evt, config });
        }
        Assert.Equal(expected, log);
    }

    [Fact]
    public void throwingSubscriberIsLoggedAndOthersStillRun() {
        // A separate listener is used so the fixture's handlers record nothing. Each throwing
        // handler is subscribed before a recording one, to show that one failing subscriber does
        // not stop the next.
        var others = new ProgressListener(config);
        others.TestEventStarted += (e, s) => throw new Exception("bad start");
        others.TestEventProgressed += (e, s, r) => throw new Exception("bad progress");
        others.TestEventEnded += (e, s, r, c) => throw new Exception("bad end");
        others.TestEventErrored += (e, s, ex) => throw new Exception("bad error");
        others.TestEventStarted += (e, s) => log.Add("Started");
        others.TestEventProgressed += (e, s, r) => log.Add("Progressed");
        others.TestEventEnded += (e, s, r, c) => log.Add("Ended");
        others.TestEventErrored += (e, s, ex) => log.Add(ex.Message);

        // 7 names no StageType, so progress raises Errored with "Unknown stage completed". The
        // expected log also shows that a stage error still lets Started and Progressed follow.
        suite.currentStageType = (StageType)7;
        string text = output(() => {
            others.progress(suite, new Reading());
            others.complete(suite, new Reading());
            others.error(suite, new Error(3, "socket closed"));
        });
        Assert.Equal(new object[] { "Unknown stage completed", "Started", "Progressed", "Ended", "socket closed" }, log);
        // Each failing subscriber is expected to produce a line whose prefix names its event kind,
        // and error additionally logs the suite error code.
        Assert.Contains("analytics: ErrorListener:bad error", text);
        Assert.Contains("analytics: SuiteError:3", text);
        Assert.Contains("analytics: ProgressListener:bad start", text);
        Assert.Contains("analytics: ProgressListener:bad progress", text);
        Assert.Contains("analytics: CompleteListener:bad end", text);
    }

    [Fact]
    public void unknownStageErrorsAndKeepsPreviousEvent() {
        suite.currentStageType = StageType.StageTypeDownload;
        listener.progress(suite, new Reading());
        listener.complete(suite, new Reading());
        log.Clear();

        // Afterwards an unknown stage is reported under the previous event name, Download, with
        // code -1, and Started Download follows.
        suite.currentStageType = (StageType)7;
        listener.progress(suite, new Reading());
        Assert.Equal("Errored Download -1 Unknown stage completed", log[0]);
        Assert.Equal("Started Download", log[1]);
    }

    [Fact]
    public void errorRaisesErroredAndLogsCode() {
        string text = output(() => {
            listener.error(suite, new Error(3, "socket closed"));
            // A null description becomes "test failed" in the exception message. The event is
            // Latency because the suite still has its default stage.
            listener.error(suite, new Error(4, null));
        });
        Assert.Equal(new object[] { "Errored Latency 3 socket closed", "Errored Latency 4 test failed" }, log);
        Assert.Contains("analytics: SuiteError:3", text);
        Assert.Contains("analytics: SuiteError:4", text);
    }

    [Fact]
    public void ipLookupNeedsInfoWithInternal() {
        var info = new IpInfo { internal_ = "lan" };
        // Only the first call should raise TestEventIpLookup; a null IpInfo or one with a null
        // internal_ raises nothing.
        listener.ipLookupComplete(suite, "127.0.0.1", info);
        listener.ipLookupComplete(suite, "127.0.0.1", null);
        listener.ipLookupComplete(suite, "127.0.0.1", new IpInfo());
        Assert.Equal(new object[] { "IpLookup 127.0.0.1", info }, log);
    }

    [Fact]
    public void removeAllListenersDropsEverySubscriber() {
        listener.removeAllListeners();
        // Output is captured only to keep anything the listener writes off the test console; the
        // check is that no handler added to the log.
        output(() => {
            listener.progress(suite, new Reading());
            listener.complete(suite, new Reading());
            listener.error(suite, new Error(1, "x"));
            listener.ipLookupComplete(suite, "127.0.0.1", new IpInfo { internal_ = "lan" });
        });
        Assert.Empty(log);
    }
}
