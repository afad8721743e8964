using System.Drawing;
using System.Windows.Forms;

namespace TelviDex
{
    partial class ImportConfigForm
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드
        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.descLabel = new System.Windows.Forms.Label();
            this.condGroupBox = new System.Windows.Forms.GroupBox();
            this.condPathLabel = new System.Windows.Forms.Label();
            this.condPathTextBox = new System.Windows.Forms.TextBox();
            this.condBrowseButton = new System.Windows.Forms.Button();
            this.importCondButton = new System.Windows.Forms.Button();
            this.tvGroupBox = new System.Windows.Forms.GroupBox();
            this.tvPathLabel = new System.Windows.Forms.Label();
            this.tvPathTextBox = new System.Windows.Forms.TextBox();
            this.tvBrowseButton = new System.Windows.Forms.Button();
            this.tvProfileLabel = new System.Windows.Forms.Label();
            this.tvProfileComboBox = new System.Windows.Forms.ComboBox();
            this.tvProfileInfoLabel = new System.Windows.Forms.Label();
            this.importTvButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.condGroupBox.SuspendLayout();
            this.tvGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // descLabel
            // 
            this.descLabel.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.descLabel.Location = new System.Drawing.Point(15, 10);
            this.descLabel.Name = "descLabel";
            this.descLabel.Size = new System.Drawing.Size(450, 40);
            this.descLabel.TabIndex = 0;
            this.descLabel.Text = "이전에 사용하던 망고트레이딩 프로그램의 설정을 현재 프로그램으로 가져옵니다.\r\n설치 경로가 다르면 [찾아보기] 버튼으로 변경하세요.";
            this.descLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // condGroupBox
            // 
            this.condGroupBox.Controls.Add(this.condPathLabel);
            this.condGroupBox.Controls.Add(this.condPathTextBox);
            this.condGroupBox.Controls.Add(this.condBrowseButton);
            this.condGroupBox.Controls.Add(this.importCondButton);
            this.condGroupBox.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.condGroupBox.Location = new System.Drawing.Point(15, 55);
            this.condGroupBox.Name = "condGroupBox";
            this.condGroupBox.Size = new System.Drawing.Size(450, 115);
            this.condGroupBox.TabIndex = 1;
            this.condGroupBox.TabStop = false;
            this.condGroupBox.Text = "망고트레이딩-키움-조건식";
            // 
            // condPathLabel
            // 
            this.condPathLabel.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.condPathLabel.Location = new System.Drawing.Point(10, 25);
            this.condPathLabel.Name = "condPathLabel";
            this.condPathLabel.Size = new System.Drawing.Size(60, 23);
            this.condPathLabel.TabIndex = 0;
            this.condPathLabel.Text = "설치경로";
            this.condPathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // condPathTextBox
            // 
            this.condPathTextBox.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.condPathTextBox.Location = new System.Drawing.Point(75, 25);
            this.condPathTextBox.Name = "condPathTextBox";
            this.condPathTextBox.Size = new System.Drawing.Size(275, 23);
            this.condPathTextBox.TabIndex = 1;
            // 
            // condBrowseButton
            // 
            this.condBrowseButton.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.condBrowseButton.Location = new System.Drawing.Point(356, 24);
            this.condBrowseButton.Name = "condBrowseButton";
            this.condBrowseButton.Size = new System.Drawing.Size(84, 25);
            this.condBrowseButton.TabIndex = 2;
            this.condBrowseButton.Text = "찾아보기";
            this.condBrowseButton.UseVisualStyleBackColor = true;
            this.condBrowseButton.Click += new System.EventHandler(this.condBrowseButton_Click);
            // 
            // importCondButton
            // 
            this.importCondButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.importCondButton.Font = new System.Drawing.Font("맑은 고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.importCondButton.Location = new System.Drawing.Point(10, 60);
            this.importCondButton.Name = "importCondButton";
            this.importCondButton.Size = new System.Drawing.Size(430, 42);
            this.importCondButton.TabIndex = 3;
            this.importCondButton.Text = "망고트레이딩-키움-조건식 설정가져오기";
            this.importCondButton.UseVisualStyleBackColor = false;
            this.importCondButton.Click += new System.EventHandler(this.importCondButton_Click);
            // 
            // tvGroupBox
            // 
            this.tvGroupBox.Controls.Add(this.tvPathLabel);
            this.tvGroupBox.Controls.Add(this.tvPathTextBox);
            this.tvGroupBox.Controls.Add(this.tvBrowseButton);
            this.tvGroupBox.Controls.Add(this.tvProfileLabel);
            this.tvGroupBox.Controls.Add(this.tvProfileComboBox);
            this.tvGroupBox.Controls.Add(this.tvProfileInfoLabel);
            this.tvGroupBox.Controls.Add(this.importTvButton);
            this.tvGroupBox.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvGroupBox.Location = new System.Drawing.Point(15, 180);
            this.tvGroupBox.Name = "tvGroupBox";
            this.tvGroupBox.Size = new System.Drawing.Size(450, 145);
            this.tvGroupBox.TabIndex = 2;
            this.tvGroupBox.TabStop = false;
            this.tvGroupBox.Text = "망고트레이딩-키움-TV(트레이딩뷰)";
            // 
            // tvPathLabel
            // 
            this.tvPathLabel.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvPathLabel.Location = new System.Drawing.Point(10, 25);
            this.tvPathLabel.Name = "tvPathLabel";
            this.tvPathLabel.Size = new System.Drawing.Size(60, 23);
            this.tvPathLabel.TabIndex = 0;
            this.tvPathLabel.Text = "설치경로";
            this.tvPathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tvPathTextBox
            // 
            this.tvPathTextBox.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvPathTextBox.Location = new System.Drawing.Point(75, 25);
            this.tvPathTextBox.Name = "tvPathTextBox";
            this.tvPathTextBox.Size = new System.Drawing.Size(275, 23);
            this.tvPathTextBox.TabIndex = 1;
            // 
            // tvBrowseButton
            // 
            this.tvBrowseButton.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvBrowseButton.Location = new System.Drawing.Point(356, 24);
            this.tvBrowseButton.Name = "tvBrowseButton";
            this.tvBrowseButton.Size = new System.Drawing.Size(84, 25);
            this.tvBrowseButton.TabIndex = 2;
            this.tvBrowseButton.Text = "찾아보기";
            this.tvBrowseButton.UseVisualStyleBackColor = true;
            this.tvBrowseButton.Click += new System.EventHandler(this.tvBrowseButton_Click);
            // 
            // tvProfileLabel
            // 
            this.tvProfileLabel.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvProfileLabel.Location = new System.Drawing.Point(10, 56);
            this.tvProfileLabel.Name = "tvProfileLabel";
            this.tvProfileLabel.Size = new System.Drawing.Size(60, 23);
            this.tvProfileLabel.TabIndex = 4;
            this.tvProfileLabel.Text = "프로필";
            this.tvProfileLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tvProfileComboBox
            // 
            this.tvProfileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tvProfileComboBox.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvProfileComboBox.Location = new System.Drawing.Point(75, 56);
            this.tvProfileComboBox.Name = "tvProfileComboBox";
            this.tvProfileComboBox.Size = new System.Drawing.Size(100, 23);
            this.tvProfileComboBox.TabIndex = 5;
            this.tvProfileComboBox.SelectedIndexChanged += new System.EventHandler(this.tvProfileComboBox_SelectedIndexChanged);
            // 
            // tvProfileInfoLabel
            // 
            this.tvProfileInfoLabel.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.tvProfileInfoLabel.Location = new System.Drawing.Point(181, 56);
            this.tvProfileInfoLabel.Name = "tvProfileInfoLabel";
            this.tvProfileInfoLabel.Size = new System.Drawing.Size(259, 23);
            this.tvProfileInfoLabel.TabIndex = 6;
            this.tvProfileInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // importTvButton
            // 
            this.importTvButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.importTvButton.Font = new System.Drawing.Font("맑은 고딕", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.importTvButton.Location = new System.Drawing.Point(10, 90);
            this.importTvButton.Name = "importTvButton";
            this.importTvButton.Size = new System.Drawing.Size(430, 42);
            this.importTvButton.TabIndex = 3;
            this.importTvButton.Text = "망고트레이딩-키움-TV(트레이딩뷰) 설정가져오기";
            this.importTvButton.UseVisualStyleBackColor = false;
            this.importTvButton.Click += new System.EventHandler(this.importTvButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Font = new System.Drawing.Font("맑은 고딕", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.closeButton.Location = new System.Drawing.Point(190, 338);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(100, 32);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "닫기";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // ImportConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(480, 382);
            this.Controls.Add(this.descLabel);
            this.Controls.Add(this.condGroupBox);
            this.Controls.Add(this.tvGroupBox);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportConfigForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "이전프로그램 설정가져오기";
            this.Load += new System.EventHandler(this.ImportConfigForm_Load);
            this.condGroupBox.ResumeLayout(false);
            this.condGroupBox.PerformLayout();
            this.tvGroupBox.ResumeLayout(false);
            this.tvGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label descLabel;
        private System.Windows.Forms.GroupBox condGroupBox;
        private System.Windows.Forms.Label condPathLabel;
        private System.Windows.Forms.TextBox condPathTextBox;
        private System.Windows.Forms.Button condBrowseButton;
        private System.Windows.Forms.Button importCondButton;
        private System.Windows.Forms.GroupBox tvGroupBox;
        private System.Windows.Forms.Label tvPathLabel;
        private System.Windows.Forms.TextBox tvPathTextBox;
        private System.Windows.Forms.Button tvBrowseButton;
        private System.Windows.Forms.Label tvProfileLabel;
        private System.Windows.Forms.ComboBox tvProfileComboBox;
        private System.Windows.Forms.Label tvProfileInfoLabel;
        private System.Windows.Forms.Button importTvButton;
        private System.Windows.Forms.Button closeButton;
    }
}
