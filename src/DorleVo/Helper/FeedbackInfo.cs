using System;

namespace DorleVo.Helper {
    static class FeedbackInfo {
        /// <summary>
        /// Endpoint from the feedbackUri setting, exposed read-only.
        /// </summary>
        private static Uri requestUri = new Uri(Properties.Settings.Default.feedbackUri);

        public static Uri REQUESTURI {
            get { return requestUri; }
        }
    }
}
