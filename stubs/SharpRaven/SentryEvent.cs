// Stands in for SharpRaven.Data.SentryEvent of the SharpRaven (Sentry) client: LoggerExtensions.LogExceptionSentry
// wraps the exception to report in it and hands it to RavenClient.Capture.
using System;

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        internal Exception Exception { get; }
    }
}
