/*
 * Builds a small help window whose one label fills the client area and shows, centred on separate
 * lines, the program alias, the current version after a "v_" prefix and the manual's address.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TelviDex
{
    /// <summary>
    /// 도움말 폼: 프로그램 이름, 버전, 매뉴얼 주소를 보여줍니다.
    /// </summary>
    public class HelpForm : Form
    {
        public HelpForm()
        {
            Label helpLabel = new Label
            {
                Name = "helpLabel",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = Constants.PROGRAM_ALIAS + "\r\n버전 v_" + Constants.APP_VERSION + "\r\n\r\n매뉴얼 : https://wikidocs.net/book/19649"
            };
            this.Controls.Add(helpLabel);
            this.ClientSize = new Size(360, 140);
            this.Name = "HelpForm";
            this.Text = "도움말";
        }
    }
}
