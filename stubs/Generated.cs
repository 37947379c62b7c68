// Stand-in for the suite engine's generated C# binding, which can't be had; the engine itself is not rebuilt.
namespace Speedtest.SharedSuite.Generated
{
    public abstract class IResponse {
        public abstract bool success();
        public abstract int responseCode();
        public abstract string contentText();
        public abstract string contentType();
        public abstract Error error();
    }

    public abstract class IProgressListener {
        public abstract void progress(Suite suite, Reading reading);
        public abstract void complete(Suite suite, Reading reading);
        public abstract void ipLookupComplete(Suite suite, string serverIp, IpInfo ipInfo);
        public abstract void error(Suite suite, Error error);
        public abstract void invalidTimestamp(Suite suite, InvalidTimestampNotice notice);
        public abstract void serverVersion(Suite suite, uint major, uint minor, uint patch, string buildString);
    }

    public class Error {
        public int code;
        public string description;

        public Error() { }

        public Error(int code, string description)
        {
            this.code = code;
            this.description = description;
        }
    }

    public enum StageType {
        StageTypeLatency,
        StageTypeDownload,
        StageTypeUpload,
    }

    public class Suite {
        // Set by whoever drives the suite.
        public StageType currentStageType;

        public StageType getCurrentStageType() {
            return currentStageType;
        }
    }

    public class Reading { }

    public class InvalidTimestampNotice { }

    public class IpInfo {
        public string internal_;
    }
}

namespace Speedtest.Server.Config.Generated
{
    public class settingsConfig { }
}
