/*
 * Static helpers for the UI message box, log and data files, machine identification and
 * per-machine field encryption. WriteMessage colors lines by keyword and marshals them to the UI
 * thread, while WriteLog appends timestamped lines to a daily file under the profile directory.
 * GetUuid chains WMI, network and CPU lookups into one machine id. EncryptField and DecryptField
 * derive their AES key from that id. Most helpers catch their own errors and fall back to a
 * default value.
 */
using System;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net;
using System.Text;
using System.Windows.Forms;


namespace TelviDex
{
    static class CommonFunction
    {
        /// <summary>
        /// Case-sensitive substring test that is true if any keyword occurs anywhere in the
        /// message, so "ERROR" matches but "error" does not.
        /// </summary>
        private static bool IsWarningMessage(string message)
        {
            string[] warningKeywords = { "실패", "오류", "에러", "ERROR", "유효하지 않습니다", "만료", "강제 종료", "이중접속", "이중주문", "할 수 없습니다", "끊김", "무응답", "타임아웃" };
            foreach (var word in warningKeywords)
            {
                if (message.Contains(word))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Serializes WriteLog's create-and-append steps across threads within this process.
        /// </summary>
        private static readonly object _logLock = new object();

        public static void WriteMessage(RichTextBox messagTextBox, string message)
        {
            System.Console.WriteLine(message);

            if (messagTextBox == null) return;

            // The color is chosen on the calling thread, and the closure carries it to the UI
            // thread.
            Color textColor = IsWarningMessage(message) ? Color.Yellow : Color.White;
            Action action = () =>
            {
                messagTextBox.SelectionColor = textColor;
                messagTextBox.AppendText($"  [{DateTime.Now.ToString("HH:mm:ss")}] " + message + Environment.NewLine);
                messagTextBox.ScrollToCaret();
            };

            // Invoke is synchronous: a background caller waits until the UI thread has appended
            // the line.
            if (messagTextBox.InvokeRequired)
                messagTextBox.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Adds nothing over WriteMessage; the yellow color still depends only on the keyword test.
        /// </summary>
        public static void WriteWarningMessage(RichTextBox messagTextBox, string message)
        {
            WriteMessage(messagTextBox, message);
        }

        public static void CreateFile(string filePath)
        {
            // Existing files are left untouched. The using block closes the new empty file at once
            // so it is not held open.
            if (!File.Exists(filePath))
            {

                using (var file = File.Create(filePath))
                {
                    Console.WriteLine("파일생성성공");
                }
            }
        }

        public static void WriteLog(string name, string message)
        {
            try
            {
                string logFolderPath = Path.Combine(Constants.ProfileDir, "log");
                // One file per name and local day, so name "order" gives log\order_yyyyMMdd.log
                // inside ProfileDir.
                string logFilePath = Path.Combine(logFolderPath, $"{name}_{DateTime.Now.ToString("yyyyMMdd")}.log");
                
                // [HH:mm:ss.fff] 형식으로 타임스탬프 추가
                string logLine = $"[{DateTime.Now.ToString("HH:mm:ss.fff")}] {message}{Environment.NewLine}";

                lock (_logLock)
                {
                    Directory.CreateDirectory(logFolderPath);
                    File.AppendAllText(logFilePath, logLine, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // Logging failures are reported only to the console and never reach the caller.
                Console.WriteLine($"Failed to write log: {ex.Message}");
            }
        }


        public static void WriteFile(string filePath, string jsonString)
        {
            // Replaces the whole content. Errors are only printed, so the caller gets no signal
            // either way.
            try
            {
                // 기존 내용 모두 지우고 새로 작성
                System.IO.File.WriteAllText(filePath, jsonString, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to write file: {ex.Message}");
            }
        }

        /// <summary>
        /// 파일 읽기
        /// </summary>
        public static string ReadFile(string filePath)
        {
            // A missing file and a read error both yield an empty string. Otherwise the text is
            // returned with surrounding whitespace trimmed.
            string text = "";
            if (!File.Exists(filePath))
            {
                return text;
            }

            try
            {
                text = System.IO.File.ReadAllText(filePath, Encoding.UTF8);
                return text.Trim();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to read file: {ex.Message}");
                return "";
            }
        }

        /// <summary>
        /// 보드 ID 가져오기
        /// </summary>
        public static string GetBoardId()
        {
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_baseboard");
            var collection = searcher.Get();
            var baseboard = "";
            // If WMI reports several boards, the last one's serial number wins. With none, the
            // initial empty value is returned.
            foreach (ManagementBaseObject o in collection)
            {
                baseboard = (string)o["SerialNumber"];
                System.Console.WriteLine($"BBBB Baseboard ID : {baseboard}");
            }

            return baseboard;
        }

        /// <summary>
        /// CPU ID 가져오기
        /// </summary>
        public static string GetCpuId()
        {
            var cpuID = "";
            var query = new SelectQuery("select * from Win32_Processor");
            var searcher = new ManagementObjectSearcher(query);
            // Follows the same last-one-wins rule as GetBoardId. A missing ProcessorID becomes an
            // empty string.
            foreach (ManagementObject mo in searcher.Get())
            {
                cpuID = mo["ProcessorID"]?.ToString() ?? "";
                System.Console.WriteLine($"CCCC{cpuID}");
            }

            return cpuID;
        }

        /// <summary>
        /// 공인 IPv4 주소 찾기
        /// </summary>
        public static string GetPublicIP()
        {
            // Network errors from the download are not caught here and reach the caller. Only a
            // blank reply falls back to the internal address.
            string ip = new WebClient().DownloadString("http://ipinfo.io/ip").Trim();

            // ip가 null이거나 빈 문자열일 경우 GetInternalIP 메서드 호출
            if (string.IsNullOrWhiteSpace(ip))
            {
                ip = GetInternalIP();
            }
            return ip;
        }

        /// <summary>
        /// UUID 가져오기
        /// </summary>
        public static string GetUuid()
        {
            // Fallback order is the WMI UUID; if that is empty, the internal and public IPs joined
            // by an underscore; and if anything throws, including those IP lookups, the CPU id.
            // EncryptField and DecryptField derive their key from this value, so if it changes,
            // earlier ciphertext can no longer be decrypted to its original text.
            string uuid = "";
            try
            {

                string computerName = "localhost";
                ManagementScope managementScope = new ManagementScope(@"\\" + computerName + @"\root\CIMV2");
                managementScope.Connect();

                ObjectQuery objectQuery = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, objectQuery);

                foreach (ManagementObject managementObject in searcher.Get())
                {
                    System.Console.WriteLine("Your UUID is: " + managementObject["UUID"]?.ToString());
                    uuid = managementObject["UUID"]?.ToString() ?? "";
                }
                // uuid 변수가 비어있으면 사설 IP와 공인 IP로 대체
                if (string.IsNullOrEmpty(uuid))
                {
                    uuid = GetInternalIP() + "_" + GetPublicIP();// UUID 변수가 비어있을 때의 처리
                }

                System.Console.WriteLine("Your UUID is2: " + uuid);
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"Exception {e.Message} Trace {e.StackTrace}");
                uuid = GetCpuId();
            }

            return uuid;
        }


        /// <summary>
        /// 사설 IPv4 주소 찾기
        /// </summary>
        public static string GetInternalIP()
        {
            var hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            // Returns the first IPv4 address in DNS order. Throws if the host has only IPv6
            // addresses or none at all.
            foreach (var ip in hostEntry.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            throw new Exception("IPv4 주소를 찾을 수 없습니다.");
        }

        /// <summary>
        /// Fixed salt for the key derivation, so the same machine id always yields the same key and
        /// IV.
        /// </summary>
        private static readonly byte[] _fileEncKey = Encoding.UTF8.GetBytes("TelviDex");

        public static string EncryptField(string plainText)
        {
            // Null and empty values pass through, and any failure returns the plain text unchanged
            // instead of throwing.
            if (string.IsNullOrEmpty(plainText)) return plainText;
            try
            {
                // PBKDF2 with 1000 iterations. The first 32 bytes drawn become the key and the
                // next 16 the IV, and DecryptField must draw them in the same order.
                var key = new System.Security.Cryptography.Rfc2898DeriveBytes(GetUuid(), _fileEncKey, 1000);
                using (var aesAlg = System.Security.Cryptography.Aes.Create())
                {
                    aesAlg.Key = key.GetBytes(32);
                    aesAlg.IV = key.GetBytes(16);
                    using (var encryptor = aesAlg.CreateEncryptor())
                    using (var ms = new MemoryStream())
                    using (var cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(bytes, 0, bytes.Length);
                        cs.FlushFinalBlock();
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch { return plainText; }
        }

        public static string DecryptField(string cipherText)
        {
            // Mirrors EncryptField: null and empty values pass through, and any failure, such as
            // invalid Base64 or a padding error under a different key, returns the input
            // unchanged.
            if (string.IsNullOrEmpty(cipherText)) return cipherText;
            try
            {
                var key = new System.Security.Cryptography.Rfc2898DeriveBytes(GetUuid(), _fileEncKey, 1000);
                using (var aesAlg = System.Security.Cryptography.Aes.Create())
                {
                    aesAlg.Key = key.GetBytes(32);
                    aesAlg.IV = key.GetBytes(16);
                    byte[] bytes = Convert.FromBase64String(cipherText);
                    using (var decryptor = aesAlg.CreateDecryptor())
                    using (var ms = new MemoryStream(bytes))
                    using (var cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    using (var reader = new StreamReader(cs))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch { return cipherText; }
        }

        public static string GetMaskedValue(string value, int showStart = 0, int showEnd = 0)
        {
            // showStart takes precedence over showEnd, and both are clamped to the length. With
            // "12345678", showStart 2 gives "12***", showEnd 3 gives "***678", and neither gives
            // "***". showStart 10 on "abc" gives "abc***".
            if (string.IsNullOrEmpty(value)) return "";
            if (showStart > 0)
            {
                int safeStart = Math.Min(showStart, value.Length);
                return value.Substring(0, safeStart) + "***";
            }
            if (showEnd > 0)
            {
                int safeEnd = Math.Min(showEnd, value.Length);
                return "***" + value.Substring(value.Length - safeEnd);
            }
            return "***";
        }


    }
}
