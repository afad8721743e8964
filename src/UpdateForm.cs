/*
 * Shows a fixed dialog that compares the running version with what a version-check server reports.
 * The constructor lays out a two-column grid of captions and value controls, then hooks Load. On
 * load, the handler posts the program id, the app version and a fixed app type as form data and
 * reads the reply into SystemInfo. It then fills the latest-version, message and address fields,
 * or shows a failure text when the result code is not "0000" or anything throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Windows.Forms;

namespace TelviDex
{
    /// <summary>
    /// 업데이트 확인 폼: 현재 버전과 서버가 알려주는 최신 버전, 안내 메시지, 주소를 보여줍니다.
    /// </summary>
    public class UpdateForm : Form
    {
        private Label currentVersionLabel;
        private Label latestVersionLabel;
        private Label updateMessageLabel;
        private TextBox updateUrlTextBox;

        public UpdateForm()
        {
            InitializeComponent();
            this.Load += UpdateForm_Load;
        }

        private void InitializeComponent()
        {
            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(10) };
            currentVersionLabel = new Label { Name = "currentVersionLabel", AutoSize = true, Text = "v_" + Constants.APP_VERSION };
            latestVersionLabel = new Label { Name = "latestVersionLabel", AutoSize = true, Text = "확인중..." };
            updateMessageLabel = new Label { Name = "updateMessageLabel", AutoSize = true };
            updateUrlTextBox = new TextBox { Name = "updateUrlTextBox", ReadOnly = true, Width = 280 };
            tableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = "현재 버전" }, 0, 0);
            tableLayoutPanel.Controls.Add(currentVersionLabel, 1, 0);
            tableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = "최신 버전" }, 0, 1);
            tableLayoutPanel.Controls.Add(latestVersionLabel, 1, 1);
            tableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = "안내" }, 0, 2);
            tableLayoutPanel.Controls.Add(updateMessageLabel, 1, 2);
            tableLayoutPanel.Controls.Add(new Label { AutoSize = true, Text = "주소" }, 0, 3);
            tableLayoutPanel.Controls.Add(updateUrlTextBox, 1, 3);
            this.Controls.Add(tableLayoutPanel);
            this.ClientSize = new Size(420, 160);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.Text = Constants.PROGRAM_ALIAS + " 업데이트";
        }

        // 서버의 버전 확인 결과를 보여줍니다. 실패하면 그 내용을 보여줍니다.
        private async void UpdateForm_Load(object sender, EventArgs e)
        {
            // Any exception from the request, the read or building SystemInfo lands in the catch
            // below, which shows the exception's message next to a fixed server-error text.
            try
            {
                HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("programId", Constants.PROGRAM_ID),
                new KeyValuePair<string, string>("appVersion", Constants.APP_VERSION),
                new KeyValuePair<string, string>("appType", "WINDOW")
                });

                using (HttpClient httpClient = new HttpClient())
                {
                    // Without this line, HttpClient's default 100-second timeout would apply. With
                    // it, a silent server leaves the label at its checking text for at most five
                    // seconds.
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
                    HttpResponseMessage responseMessage = await httpClient.PostAsync(Constants.CHECK_APP_VERSION_URL, sendData);
                    SystemInfo systemInfo = new SystemInfo(await responseMessage.Content.ReadAsStringAsync());

                    if ("0000".Equals(systemInfo.resultCode))
                    {
                        // Only a versionCheck of "N" is shown as an update being available. Any
                        // other value reads as up to date.
                        latestVersionLabel.Text = "v_" + systemInfo.appVersion + ("N".Equals(systemInfo.versionCheck) ? " (업데이트 가능)" : " (최신 버전)");
                        updateMessageLabel.Text = systemInfo.updateMessage;
                        updateUrlTextBox.Text = systemInfo.updateUrl;
                    }
                    else
                    {
                        latestVersionLabel.Text = "확인 실패";
                        updateMessageLabel.Text = systemInfo.resultMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                latestVersionLabel.Text = "확인 실패";
                updateMessageLabel.Text = "서버접속 오류가 발생하였습니다. " + ex.Message;
            }
        }
    }
}
