using System;

namespace DorleVo.Helper {
    static class FeedbackInfo {
        /// <summary>
        /// Fixed endpoint, exposed read-only.
        /// </summary>
        private static Uri requestUri = new Uri("https://dict.example/index.php/api/v1/feedback");

        public static Uri REQUESTURI {
            get { return requestUri; }
        }
    }
}
