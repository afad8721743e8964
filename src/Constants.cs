using System;
using System.IO;

namespace TelviDex
{
    static class Constants
    {
        /// <summary>
        /// 클라이언트 버전
        /// </summary>
        /// 
        public const string APP_VERSION = "1.0.6";
        /// <summary>
        /// Recomputed on every read, so changing ProfileIndex redirects config, order and log paths
        /// at once. Example: ProfileIndex 2 gives "&lt;base&gt;\Profile_2".
        /// </summary>
        public static string ProfileDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Profile_{ProfileIndex}");

        /// <summary>
        /// 프로세스 경로
        /// </summary>

        public const string VERSION_PROCESS_NAME = "AutoUpdate.exe";

        /// <summary>
        /// 현재 프로그램 정보
        /// </summary>
        public static string PROGRAM_ID = "VALRANEX_KIWOOM_PLUS";
        public static string PROGRAM_ALIAS = "pelnevex-키움-플러스";
        public static string MANGO_PROGRAM_NAME = "TelviDex.exe";
        public static string MANGO_SCHEDULE_PROGRAM_NAME = "MangoSchedule.exe";

        /// <summary>
        /// 프로필 폴더
        /// </summary>
        public static int ProfileIndex = 1;
        /// <summary>
        /// 설정 정보 파일 경로
        /// </summary>
        public static string CONFIG_FILE_PATH => Path.Combine(ProfileDir, "configInfo.json");
        
        /// <summary>
        /// 주문  json 파일 경로
        /// </summary>
        public static string ORDER_FILE_PATH => Path.Combine(ProfileDir, "orderList.json");

        /// <summary>
        /// 프로필 폴더 초기화
        /// </summary>
        public static void InitProfileDir()
        {
            // Creates the whole path if missing and does nothing if it exists, so repeated calls
            // are harmless.
            Directory.CreateDirectory(ProfileDir);
        }

        /// <summary>
        /// 텔레그램 API URL
        /// </summary>

        public static readonly string TELEGRAM_URL = Environment.GetEnvironmentVariable("TELVIDEX_TELEGRAM_URL") ?? "https://api.telegram.org/bot";
        /// <summary>
        /// pelnevex 퍼블릭 웹소켓 URL
        /// </summary>

        public static readonly string MANGO_WEBSOCKET_PUBLIC_URL = Environment.GetEnvironmentVariable("TELVIDEX_SIGNAL_URL") ?? "wss://ws.valranex.example";

        /// <summary>
        /// pelnevex API URL
        /// </summary>

        public static readonly string SERVER_URL = Environment.GetEnvironmentVariable("TELVIDEX_SERVER_URL") ?? "https://api.valranex.example";

        /// <summary>
        /// 승인키 확인 URL
        /// </summary>

        public static readonly string CHECK_APPROVE_KEY_URL = SERVER_URL + "/client/checkApproveKey";

        /// <summary>
        /// 승인키 만기 시간 조회 URL
        /// </summary>

        public static readonly string GET_APPROVE_KEY_VALID_URL = SERVER_URL + "/client/getApproveKeyValid";

        /// <summary>
        /// 승인키 등록  URL
        /// </summary>

        public static readonly string RESISTER_APPROVE_KEY_URL = SERVER_URL + "/client/registerApproveKey";

        /// <summary>
        /// 앱 버전 확인  URL
        /// </summary>

        public static readonly string CHECK_APP_VERSION_URL = SERVER_URL + "/client/checkAppVersion";

        /// <summary>
        /// 승인키 상세 정보 조회  URL
        /// </summary>

        public static readonly string GET_APPROVE_KEY_DETAIL_URL = SERVER_URL + "/client/getApproveKeyDetail";

        /// <summary>
        /// 거래소
        /// </summary>
        public const string MANGO_EXCHANGE = "KRX";
    }
}
