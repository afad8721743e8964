/*
 * Imports a previous program's settings into the current program, using one of two import buttons,
 * one per previous program. For each import, a profile folder is chosen, configInfo.json and
 * orderList.json are parsed, and the user confirms. The current files are then backed up to .bak,
 * and the source values are merged into them. mergeConfig copies settings, renaming keys and
 * decrypting then re-encrypting secret fields. mergeOrders merges order rows by 계좌 and 종목코드. If
 * any write or reload throws, both files are restored from their backups. The in-memory
 * Common.orderList and the grid are refreshed only after a successful import.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelviDex
{
    /// <summary>
    /// 이전 버전 프로그램(조건식 / TV)의 설정파일을 읽어 현재 프로그램으로 가져오는 폼
    /// </summary>
    public partial class ImportConfigForm : Form
    {
        /// <summary>
        /// Default install folders written into the two path boxes on load; the user can change
        /// them by typing or with the browse buttons.
        /// </summary>
        public const string DEFAULT_COND_PATH = @"C:\ValraNexKiwoomCond";
        public const string DEFAULT_TV_PATH = @"C:\ValraNexKiwoom";

        // 암호화 salt (이전 프로그램의 값)
        private const string COND_SALT = "ValraNexKiwoomCond";
        /// <summary>
        /// Each import button passes its own salt to decryptWithSalt as sourceSalt; decrypting with
        /// the other program's salt makes the encrypted keys fail and land in keyFailList.
        /// </summary>
        private const string TV_SALT = "ValraNexKiwoom";

        // 암호화되는 키 (복호화 후 현재 파일 방식으로 다시 암호화해서 저장)
        private static readonly string[] ENCRYPTED_KEYS = { "telegramTokenTextBox", "telegramChatIdTextBox", "approveKeyTextBox", "apiKeyTextBox", "secretKeyTextBox" };

        // 이전 TV 버전의 설정키 → 현재 설정키 매핑
        private static readonly Dictionary<string, string> TV_CONFIG_KEY_MAP = new Dictionary<string, string>()
        {
            { "autoBuyCheckBox", "autoTradingBuyCheckBox" },
            { "autoSellCheckBox", "autoTradingSellCheckBox" },
            { "tradingviewCheckBox", "tvDivideCheckBox" },
            { "tradingviewRadioButton1", "tvRadioButton1" },
            { "tradingviewRadioButton2", "tvRadioButton2" },
            { "tradingviewPercentNumericUpDown", "tvPercentNumericUpDown" },
            { "tradingviewCountNumericUpDown", "tvCountNumericUpDown" },
            { "tradingviewMaxCheckBox", "tvMaxCheckBox" },
            { "tradingviewMaxNumericUpDown", "tvMaxNumericUpDown" },
            { "tradingviewMaxCountCheckBox", "tvMaxCountCheckBox" },
            { "tradingviewMaxCountNumericUpDown", "tvMaxCountNumericUpDown" },
            { "reBuyCheckBox", "tvReBuyCheckBox" }
        };

        /// <summary>
        /// Both file names are looked up inside the chosen profile folder. updateTvProfileInfo and
        /// selectProfileFolder check for the same names.
        /// </summary>
        private const string CONFIG_FILE_NAME = "configInfo.json";
        private const string ORDER_FILE_NAME = "orderList.json";
        /// <summary>
        /// Number of profile folders offered in the combo box, giving entries Profile_1 through
        /// Profile_5.
        /// </summary>
        private const int MAX_PROFILE = 5;

        /// <summary>
        /// Used to prepare the current config file before backup, to reload settings after writing
        /// and to refresh the order grid.
        /// </summary>
        private readonly MainForm mainForm;

        public ImportConfigForm(MainForm mainForm)
        {
            InitializeComponent();
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Fills the path boxes and profile list, selects the profile matching
        /// Constants.ProfileIndex and wires the TV path box so the file-exists label follows edits.
        /// </summary>
        private void ImportConfigForm_Load(object sender, EventArgs e)
        {
            condPathTextBox.Text = DEFAULT_COND_PATH;
            tvPathTextBox.Text = DEFAULT_TV_PATH;

            // 현재 프로그램이 사용 중인 프로필폴더를 기본으로 표시
            tvProfileComboBox.Items.Clear();
            for (int No = 1; No <= MAX_PROFILE; No++)
                tvProfileComboBox.Items.Add($"Profile_{No}");
            int currentNo = Constants.ProfileIndex;
            // An index outside 1..MAX_PROFILE falls back to the first entry; e.g. ProfileIndex 3
            // selects index 2, "Profile_3", while 0 or 7 selects "Profile_1".
            tvProfileComboBox.SelectedIndex = (currentNo >= 1 && currentNo <= MAX_PROFILE) ? currentNo - 1 : 0;

            // Hooked after the default text is set, so later edits refresh the label. The explicit
            // call covers the defaults whether or not the index assignment raised
            // SelectedIndexChanged.
            tvPathTextBox.TextChanged += (s, ev) => updateTvProfileInfo();
            updateTvProfileInfo();
        }
        private void tvProfileComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            updateTvProfileInfo();
        }

        // 선택된 TV 프로필폴더 경로
        private string getTvProfileDir()
        {
            // Null when no profile is selected; callers treat null as nothing to show (label) or,
            // in importFrom, as a cue to ask with a folder dialog.
            if (tvProfileComboBox.SelectedItem == null)
                return null;
            // The trimmed install path joined with the entry text; e.g. "C:\ValraNexKiwoom " with
            // Profile_2 gives C:\ValraNexKiwoom\Profile_2.
            return Path.Combine(tvPathTextBox.Text.Trim(), tvProfileComboBox.SelectedItem.ToString());
        }

        // 선택한 프로필폴더 안에 설정파일이 있는지 표시
        private void updateTvProfileInfo()
        {
            string profileDir = getTvProfileDir();
            if (profileDir == null)
            {
                tvProfileInfoLabel.Text = "";
                return;
            }
            bool exists = false;
            // Any exception from an invalid path is swallowed and reported as "설정파일 없음" rather
            // than raised to the UI.
            try { exists = File.Exists(Path.Combine(profileDir, CONFIG_FILE_NAME)); } catch { }
            tvProfileInfoLabel.Text = exists ? "설정파일 있음" : "설정파일 없음";
            tvProfileInfoLabel.ForeColor = exists ? Color.Blue : Color.Red;
        }

        private void condBrowseButton_Click(object sender, EventArgs e)
        {
            browseFolder(condPathTextBox, "망고트레이딩-키움-조건식 설치 폴더를 선택하세요.");
        }
        private void tvBrowseButton_Click(object sender, EventArgs e)
        {
            browseFolder(tvPathTextBox, "망고트레이딩-키움-TV(트레이딩뷰) 설치 폴더를 선택하세요.");
        }
        /// <summary>
        /// Shared by both browse buttons; the text box is only changed when the dialog returns OK,
        /// so cancelling keeps the typed path.
        /// </summary>
        private void browseFolder(TextBox pathTextBox, string description)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = false;
                // Preselects the typed folder only when it exists, otherwise the dialog opens at
                // its own default.
                if (System.IO.Directory.Exists(pathTextBox.Text.Trim()))
                    dialog.SelectedPath = pathTextBox.Text.Trim();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    pathTextBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Shows a warning naming the path and returns false for blank or missing folders; both
        /// import buttons stop on false.
        /// </summary>
        private bool checkInstallPath(string path, string programName)
        {
            if (string.IsNullOrWhiteSpace(path) || !System.IO.Directory.Exists(path))
            {
                MessageBox.Show(this, programName + " 설치 폴더를 찾을 수 없습니다.\r\n설치경로를 확인해 주세요.\r\n[" + path + "]", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        private void importCondButton_Click(object sender, EventArgs e)
        {
            string path = condPathTextBox.Text.Trim();
            if (checkInstallPath(path, "망고트레이딩-키움-조건식") == false)
                return;

            // 조건식: 매수횟수 키 이름만 변경
            var orderKeyMap = new Dictionary<string, string>() { { "트레이딩뷰매수횟수", "조건식매수횟수" } };
            // Passes an empty config key map and a null profileDir, so importFrom asks for the
            // profile folder with a dialog; the order key map renames one order field.
            importFrom(path, "망고트레이딩-키움-조건식", COND_SALT, new Dictionary<string, string>(), orderKeyMap, null);
        }

        /// <summary>
        /// Unlike the other button, passes the profile folder chosen in the combo box, so no folder
        /// dialog opens, and renames config keys through TV_CONFIG_KEY_MAP.
        /// </summary>
        private void importTvButton_Click(object sender, EventArgs e)
        {
            string path = tvPathTextBox.Text.Trim();
            if (checkInstallPath(path, "망고트레이딩-키움-TV(트레이딩뷰)") == false)
                return;

            // TV: 선택한 프로필폴더에서 가져옴
            importFrom(path, "망고트레이딩-키움-TV(트레이딩뷰)", TV_SALT, TV_CONFIG_KEY_MAP, new Dictionary<string, string>(), getTvProfileDir());
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 이전 프로그램 폴더(installPath)에서 설정과 잔고설정을 읽어 병합 저장하고 화면에 반영
        /// (profileDir 을 지정하면 선택창 없이 해당 Profile 폴더에서 읽는다)
        /// </summary>
        private void importFrom(string installPath, string programName, string sourceSalt
            , Dictionary<string, string> configKeyMap, Dictionary<string, string> orderKeyMap, string profileDir)
        {
            // A null profileDir after the dialog means the user cancelled, so nothing is read or
            // written.
            if (profileDir == null)
                profileDir = selectProfileFolder(installPath, programName);
            if (profileDir == null)
                return;

            string srcConfigPath = Path.Combine(profileDir, CONFIG_FILE_NAME);
            string srcOrderPath = Path.Combine(profileDir, ORDER_FILE_NAME);
            bool hasConfig = File.Exists(srcConfigPath);
            bool hasOrder = File.Exists(srcOrderPath);
            // At least one of the two files must exist; a folder with only orderList.json still
            // imports orders and skips settings.
            if ((hasConfig || hasOrder) == false)
            {
                MessageBox.Show(this, "선택한 폴더에 설정파일(" + CONFIG_FILE_NAME + ", " + ORDER_FILE_NAME + ")이 없습니다.\r\nProfile_1, Profile_2 와 같은 Profile 폴더를 선택해 주세요.\r\n[" + profileDir + "]", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 원본 파일 읽기 (파싱 가능 여부 사전확인)
            JObject srcConfig = null;
            JArray srcOrders = null;
            // Both files are parsed before the confirmation and before any backup, so malformed
            // JSON aborts without touching the current files.
            try
            {
                if (hasConfig)
                    srcConfig = JObject.Parse(File.ReadAllText(srcConfigPath, Encoding.UTF8));
                if (hasOrder)
                    srcOrders = JArray.Parse(File.ReadAllText(srcOrderPath, Encoding.UTF8));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "설정파일을 읽을 수 없습니다.\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // srcOrders.Count is only evaluated when hasOrder is true, and at that point the parse
            // above has already succeeded.
            string confirmMsg = programName + " 설정을 현재 프로그램으로 가져옵니다.\r\n"
                + "\r\n"
                + "가져올 폴더 : " + profileDir + "\r\n"
                + "- 설정(" + CONFIG_FILE_NAME + ") : " + (hasConfig ? "있음" : "없음") + "\r\n"
                + "- 잔고설정(" + ORDER_FILE_NAME + ") : " + (hasOrder ? srcOrders.Count + "종목" : "없음") + "\r\n"
                + "\r\n"
                + "현재 설정은 같은 항목만 덮어쓰고, 기존 파일은 .bak 으로 백업합니다.\r\n"
                + "계속하시겠습니까?";
            if (MessageBox.Show(this, confirmMsg, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // Runs before the backups are taken, so whatever state it leaves the config file in is
            // what a rollback restores.
            mainForm.EnsureConfigFile();

            // A null backup means the file did not exist; restoreFile then deletes any file this
            // import created.
            string configBackup = backupFile(Constants.CONFIG_FILE_PATH);
            string orderBackup = backupFile(Constants.ORDER_FILE_PATH);

            int configCount = 0;
            int addedOrderCount = 0, updatedOrderCount = 0;
            List<OrderModel> newOrderList = null;
            string msgConfig = "설정";

            // Collects encrypted keys whose old value could not be decrypted; they are left
            // unchanged in the target and listed in the result message.
            List<string> keyFailList = new List<string>();
            try
            {
                // 1) 설정 병합 (같은 키만 덮어쓰고, 키 이름이 바뀐 항목은 매핑, 암호화 값은 다시 암호화)
                if (srcConfig != null)
                {
                    // The current config is re-read from disk rather than taken from the form, so
                    // the merge applies to the saved state.
                    JObject targetConfig = JObject.Parse(CommonFunction.ReadFile(Constants.CONFIG_FILE_PATH));

                    configCount = mergeConfig(srcConfig, targetConfig, sourceSalt, configKeyMap, keyFailList);

                    // The whole target object is written back, so keys absent from the source keep
                    // their current values.
                    CommonFunction.WriteFile(Constants.CONFIG_FILE_PATH, JsonConvert.SerializeObject(targetConfig));
                }

                // 2) 잔고설정(orderList) 병합 (계좌+종목코드 기준으로 있으면 덮어쓰고, 없으면 신규 추가)
                if (srcOrders != null)
                {
                    // mergeOrders returns a separate list, which is written to disk here but
                    // copied into Common.orderList only after everything succeeds.
                    newOrderList = mergeOrders(srcOrders, orderKeyMap, out addedOrderCount, out updatedOrderCount);
                    CommonFunction.WriteFile(Constants.ORDER_FILE_PATH, JsonConvert.SerializeObject(newOrderList));
                }

                // 설정 새로고침
                mainForm.ReloadConfig();
            }
            catch (Exception ex)
            {
                // 실패 시 원래 파일로 복구
                restoreFile(configBackup, Constants.CONFIG_FILE_PATH);
                // Both files are restored even if only the first write happened, returning the
                // pair to their pre-import state.
                restoreFile(orderBackup, Constants.ORDER_FILE_PATH);
                // A failing reload is swallowed so the rollback message is still shown.
                try { mainForm.ReloadConfig(); } catch { }
                MessageBox.Show(this, "설정을 가져오는 중 오류가 발생하여 이전 설정으로 복구했습니다.\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 잔고설정 갱신
            if (newOrderList != null)
            {
                // Done outside the try so the in-memory list changes only after both writes and
                // the reload succeeded.
                Common.orderList.Clear();
                Common.orderList.AddRange(newOrderList);
                mainForm.ApplyOrderListToGrid();
            }

            // 결과 메시지
            StringBuilder msg = new StringBuilder();
            msg.AppendLine(programName + " 설정을 가져왔습니다.");
            msg.AppendLine();
            if (srcConfig != null)
                msg.AppendLine("- " + msgConfig + " : " + configCount + "개 항목");
            if (srcOrders != null)
                msg.AppendLine("- 잔고설정 : 신규 " + addedOrderCount + "종목 / 갱신 " + updatedOrderCount + "종목");
            // Keys whose decryption failed are listed so the user knows to re-enter them.
            if (keyFailList.Count > 0)
            {
                msg.AppendLine();
                msg.AppendLine("다음 항목은 복호화할 수 없어 가져오지 않았습니다. (다른 PC에서 저장된 설정)");
                msg.AppendLine("- " + string.Join(", ", keyFailList));
                msg.AppendLine("직접 다시 입력해 주세요.");
            }
            msg.AppendLine();
            msg.Append("설정을 확인한 후 [설정저장] 버튼을 눌러주세요.");

            MessageBox.Show(this, msg.ToString(), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // 이전 프로그램 Profile 폴더(Profile_1, Profile_2 ...) 선택
        private string selectProfileFolder(string installPath, string programName)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = programName + " 설정을 가져올 Profile 폴더(Profile_1, Profile_2 ...)를 선택하세요.";
                dialog.ShowNewFolderButton = false;

                string defaultPath = Path.Combine(installPath, "Profile_1");
                // Prefers the install folder itself when it already holds a settings file, then
                // Profile_1 when it exists, otherwise the install folder.
                if (File.Exists(Path.Combine(installPath, CONFIG_FILE_NAME)) || File.Exists(Path.Combine(installPath, ORDER_FILE_NAME)))
                    dialog.SelectedPath = installPath;
                else if (Directory.Exists(defaultPath))
                    dialog.SelectedPath = defaultPath;
                else
                    dialog.SelectedPath = installPath;

                // Cancel returns null, which importFrom treats as abort.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return null;
                return dialog.SelectedPath;
            }
        }

        /// <summary>
        /// 이전 설정(source) 값을 현재 설정(target) json 에 덮어씀
        ///  - 암호화 값(API 키 등)은 복호화 → 재암호화해서 저장
        ///  - 키 이름이 바뀐 항목은 configKeyMap 으로 매핑
        ///  - 비어있는 값, 현재 파일에 없는 키는 건너뜀
        /// </summary>
        private int mergeConfig(JObject source, JObject target, string sourceSalt, Dictionary<string, string> configKeyMap, List<string> keyFailList)
        {
            // Only a JSON boolean true counts as encrypted; a missing flag or a string "true" is
            // treated as plain text.
            bool sourceEncrypted = source["isEncrypted"] != null && source["isEncrypted"].Type == JTokenType.Boolean && (bool)source["isEncrypted"];
            bool targetEncrypted = target["isEncrypted"] != null && target["isEncrypted"].Type == JTokenType.Boolean && (bool)target["isEncrypted"];

            int count = 0;
            // The source key is mapped first, so every check below uses the current name; e.g.
            // autoBuyCheckBox is tested and written as autoTradingBuyCheckBox.
            foreach (JProperty source_prop in source.Properties())
            {
                string 키 = configKeyMap.ContainsKey(source_prop.Name) ? configKeyMap[source_prop.Name] : source_prop.Name;

                // These two keys describe the file itself, so the target keeps its own values.
                if (키 == "isEncrypted" || 키 == "jsonString")
                    continue;
                // Only keys the current file already has are written, so the merge never adds new
                // keys.
                if (target.Property(키) == null)
                    continue; // 현재 프로그램에 없는 이전버전 전용 항목은 건너뜀
                if (isEmptyToken(source_prop.Value))
                    continue; // 빈 값은 덮어쓰지 않음

                // Secrets cannot be copied as-is because the two files may differ in encryption
                // and salt; they go through plain text instead.
                if (Array.IndexOf(ENCRYPTED_KEYS, 키) >= 0)
                {
                    // 암호화된 값 → 이전 파일 salt 로 복호화 후, 현재 파일 방식으로 재암호화
                    string plainText = source_prop.Value.ToString();
                    if (sourceEncrypted)
                    {
                        // A null result counts as a failure and skips the key without incrementing
                        // count; a plain source value is used directly.
                        plainText = decryptWithSalt(plainText, sourceSalt);
                        if (plainText == null)
                        {
                            keyFailList.Add(키);
                            continue;
                        }
                    }
                    // Re-encrypted only when the target file's flag is true, so the value matches
                    // how the current file stores secrets.
                    target[키] = targetEncrypted ? CommonFunction.EncryptField(plainText) : plainText;
                }
                else
                {
                    // DeepClone keeps the written token independent of the source object.
                    target[키] = source_prop.Value.DeepClone();
                }
                // Counts written keys: e.g. 10 source keys with 2 absent from the target, 1 empty
                // and 1 failed decryption give 6.
                count++;
            }
            return count;
        }

        /// <summary>
        /// 이전 잔고설정(orders)을 현재 잔고설정(Common.orderList)에 병합
        ///  - "계좌"+"종목코드" 가 일치하는 종목은 값만 덮어씀
        ///  - 현재 잔고설정에 없는 종목은 새로 추가(나머지 항목은 기본값)
        /// </summary>
        private List<OrderModel> mergeOrders(JArray sourceOrders, Dictionary<string, string> orderKeyMap, out int added, out int updated)
        {
            // Both counters are reset here, before any early exit, because they are out
            // parameters.
            added = 0;
            updated = 0;

            // 현재 잔고설정을 복사
            List<OrderModel> result = JsonConvert.DeserializeObject<List<OrderModel>>(JsonConvert.SerializeObject(Common.orderList)) ?? new List<OrderModel>();

            // result is a serialize/deserialize copy of Common.orderList (an empty list if that
            // yields null), so the live list is untouched until importFrom copies it in.
            foreach (JToken token in sourceOrders)
            {
                JObject item = token as JObject;
                if (item == null)
                    continue;

                // Items that are not JSON objects or lack a non-blank 종목코드 are skipped; a missing
                // 계좌 becomes an empty string.
                string 종목코드 = item["종목코드"] != null ? item["종목코드"].ToString().Trim() : "";
                if (string.IsNullOrEmpty(종목코드))
                    continue;
                string 계좌 = item["계좌"] != null ? item["계좌"].ToString().Trim() : "";

                // Matches on both trimmed fields, with a null 계좌 compared as "". Added rows join
                // result, so a duplicate later in the source counts as updated; two identical new
                // entries give added 1, updated 1.
                OrderModel order = result.Find(o => 종목코드.Equals(o.종목코드) && 계좌.Equals(o.계좌 ?? ""));
                if (order == null)
                {
                    order = newOrder(계좌, 종목코드);
                    result.Add(order);
                    added++;
                }
                else
                {
                    updated++;
                }

                // 나머지 항목 덮어씀 (종목코드/계좌는 건드리지 않음)
                foreach (JProperty prop in item.Properties())
                {
                    // The order key map renames a field before all checks, the same way config
                    // keys are mapped.
                    string 키 = orderKeyMap.ContainsKey(prop.Name) ? orderKeyMap[prop.Name] : prop.Name;

                    // The match keys stay as found or as set by newOrder.
                    if (키 == "계좌" || 키 == "종목코드")
                        continue;
                    if (isEmptyToken(prop.Value))
                        continue; // 빈 값은 덮어쓰지 않음

                    // 매도보류/강제청산은 가져오지 않음
                    if (키 == "매도보류" || 키 == "강제청산")
                        continue;

                    // Looked up by exact, case-sensitive name; unknown or read-only properties are
                    // ignored, as are properties of types other than bool and string.
                    PropertyInfo property = typeof(OrderModel).GetProperty(키);
                    if (property == null || !property.CanWrite)
                        continue;

                    // A JSON boolean is cast directly; any other token is parsed as text, and an
                    // unparsable value leaves the property unchanged.
                    if (property.PropertyType == typeof(bool))
                    {
                        if (prop.Value.Type == JTokenType.Boolean)
                            property.SetValue(order, (bool)prop.Value);
                        else
                        {
                            // 문자열로 저장된 true/false("True"/"False"...) 도 처리
                            bool boolVal;
                            if (bool.TryParse(prop.Value.ToString(), out boolVal))
                                property.SetValue(order, boolVal);
                        }
                    }
                    else if (property.PropertyType == typeof(string))
                    {
                        // Non-string tokens are stored as their text, so a JSON number 3 becomes
                        // "3".
                        property.SetValue(order, prop.Value.ToString());
                    }
                }
            }

            return result;
        }

        // 신규 종목 기본값 (문자열 항목은 "0", 구분은 신규매수)
        private OrderModel newOrder(string 계좌, string 종목코드)
        {
            // Every writable string property starts at "0", then the identifying fields and fixed
            // defaults are set, so source values only overwrite what they supply.
            OrderModel order = new OrderModel();
            foreach (PropertyInfo property in typeof(OrderModel).GetProperties())
            {
                if (property.PropertyType == typeof(string) && property.CanWrite)
                    property.SetValue(order, "0");
            }
            order.계좌 = 계좌;
            order.종목코드 = 종목코드;
            // 매도보류 and 강제청산 are never copied by mergeOrders, so new rows always keep "-" for them.
            order.구분 = "신규매수";
            order.매도보류 = "-";
            order.강제청산 = "-";
            return order;
        }

        private static bool isEmptyToken(JToken token)
        {
            // Null tokens, JSON null, undefined and whitespace-only strings count as empty; 0,
            // false, [] and {} do not, so they overwrite existing values.
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return true;
            if (token.Type == JTokenType.String && string.IsNullOrWhiteSpace(token.ToString()))
                return true;
            return false;
        }

        /// <summary>
        /// 주어진 salt 로 AES 복호화
        /// </summary>
        private static string decryptWithSalt(string cipherText, string salt)
        {
            // Null or empty input is returned unchanged instead of being decrypted.
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;
            try
            {
                byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
                // The key material is derived with PBKDF2 over 1000 iterations, using
                // CommonFunction.GetUuid() as the password and the UTF-8 bytes of the salt.
                using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(CommonFunction.GetUuid(), saltBytes, 1000))
                using (Aes aesAlg = Aes.Create())
                {
                    // Key then IV are taken in order from the same derived stream; reading them in
                    // a different order would give a different key and IV.
                    aesAlg.Key = pbkdf2.GetBytes(32);
                    aesAlg.IV = pbkdf2.GetBytes(16);

                    byte[] buffer = Convert.FromBase64String(cipherText);
                    using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    using (StreamReader streamReader = new StreamReader(cryptoStream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
            catch
            {
                // Any failure, such as invalid Base64, bad padding or a wrong key, returns null,
                // which mergeConfig records in keyFailList.
                return null;
            }
        }

        // 원본 파일 백업 (이전 설정은 .bak 으로 보관) / 실패한 가져오기는 이 값으로 롤백
        private static string backupFile(string path)
        {
            if (!File.Exists(path))
                return null;
            // Overwrites any earlier .bak, so only the state before the latest import is kept.
            string backupPath = path + ".bak";
            File.Copy(path, backupPath, true);
            return backupPath;
        }
        private static void restoreFile(string backup, string path)
        {
            try
            {
                // Errors while restoring are swallowed so the caller's error message is still
                // shown.
                if (backup != null && File.Exists(backup))
                    File.Copy(backup, path, true);
                else if (backup == null && File.Exists(path))
                    File.Delete(path); // 원래 없었던 파일이면 다시 삭제
            }
            catch { }
        }
    }
}
