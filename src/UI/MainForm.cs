/*
 * Runs the settings window of the tray application. It manages the stored API key through
 * TokenStore, lists recent calls and shows the device state that other code sets. Key tests call
 * ApiClient.TestKey on a thread-pool thread and return to the UI thread with BeginInvoke, with the
 * key controls disabled in the meantime. A password-gated detail mode, checked through
 * DetailModeGuard, switches error texts and history rows between plain and technical wording, and
 * turns off whenever the form hides. A user close only hides the form until AllowClose is called.
 * KeyChanged is raised after a successful save or delete.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using mirazo.Api;
using mirazo.Core;
using mirazo.Security;

namespace mirazo.UI
{
    /// <summary>
    /// Kurulum penceresi: anahtar durumu, son aramalar, test araması,
    /// cihaz durumu, otomatik başlatma. Kapatılınca uygulama gizlenip
    /// tepsiye iner (arka planda okumaya devam eder).
    ///
    /// Detay Modu: müşteriye sade ("anahtarınız hatalı"),
    /// şifreyi bilen yetkiliye ham teknik mesaj.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// The form only enqueues manual test numbers here; it does not wait for the send.
        /// </summary>
        private readonly CallDispatcher _dispatcher;

        /// <summary>
        /// Stored in each ListViewItem.Tag so the result column can be rewritten when detail mode
        /// flips, without keeping a separate list.
        /// </summary>
        private sealed class HistoryEntry
        {
            public string Text;     // sade Türkçe açıklama
            public string Detail;   // teknik ayrıntı (Detay Modu açıkken)
            public bool Success;
        }
        /// <summary>
        /// After each insert the oldest rows are trimmed, so the list never holds more than 50
        /// entries.
        /// </summary>
        private const int MaxHistory = 50;

        /// <summary>
        /// Until this is set, closes with CloseReason.UserClosing become Hide; closes for any other
        /// reason are never cancelled.
        /// </summary>
        private bool _allowClose;
        /// <summary>
        /// True while code sets chkAutoStart itself, so only real user clicks reach
        /// AutoStart.SetEnabled.
        /// </summary>
        private bool _loading;
        private bool _detailMode;

        public event EventHandler KeyChanged;

        public bool DetailMode
        {
            get { return _detailMode; }
        }

        public MainForm(CallDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            InitializeComponent();
            lblVersion.Text = "Versiyon: " + Application.ProductVersion;
        }

        /// <summary>
        /// Call before closing the form for good; otherwise a user-reason close is turned into
        /// Hide.
        /// </summary>
        public void AllowClose()
        {
            _allowClose = true;
        }

        /// <summary>
        /// Show and Activate alone do not restore a minimized window, so the state is reset to
        /// Normal before the window is activated.
        /// </summary>
        public void ShowAndActivate()
        {
            if (!Visible) Show();
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            _loading = true;
            chkAutoStart.Checked = AutoStart.IsEnabled();
            _loading = false;

            RefreshKeyStatus();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_allowClose && e.CloseReason == CloseReason.UserClosing)
            {
                // Kapat'a basılınca tamamen çıkma; tepside okumaya devam et.
                e.Cancel = true;
                Hide();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Gizlenince Detay Modu kapanır: şifre her seferinde yeniden sorulur.
            if (!Visible && _detailMode)
            {
                SetDetailMode(false);
            }
        }

        /// <summary>
        /// Only the stored prefix is shown, followed by fixed mask dots. A null or empty prefix
        /// counts as "no key" and disables Delete.
        /// </summary>
        public void RefreshKeyStatus()
        {
            string prefix = TokenStore.GetStoredPrefix();
            if (String.IsNullOrEmpty(prefix))
            {
                lblKeyStatus.Text = "Durum: ● Anahtar kayıtlı değil — aramalar gönderilmiyor";
                lblKeyStatus.ForeColor = Color.Firebrick;
                btnDelete.Enabled = false;
            }
            else
            {
                lblKeyStatus.Text = "Durum: ● Kayıtlı anahtar: " + prefix + "••••••••";
                lblKeyStatus.ForeColor = Color.DarkGreen;
                btnDelete.Enabled = true;
            }
        }

        public void SetDeviceStatus(Device.DeviceState state, string text)
        {
            lblDevice.Text = "Cihaz: ● " + text;
            // Only Running is shown green; every other state is red.
            lblDevice.ForeColor = (state == Device.DeviceState.Running) ? Color.DarkGreen : Color.Firebrick;
        }

        /// <summary>
        /// Touches controls, so call it on the UI thread. The newest row goes to index 0; adding a
        /// 51st row drops the bottom (oldest) one. The phone is masked before display.
        /// </summary>
        public void AddHistory(DateTime time, string phone, string text, string detail, bool success)
        {
            var entry = new HistoryEntry { Text = text, Detail = detail, Success = success };
            ListViewItem item = new ListViewItem(time.ToString("HH:mm:ss"));
            item.Tag = entry;
            item.SubItems.Add(PhoneNormalizer.Mask(phone));
            item.SubItems.Add(FormatResult(entry));
            item.ForeColor = success ? SystemColors.WindowText : Color.Firebrick;

            lvHistory.BeginUpdate();
            lvHistory.Items.Insert(0, item);
            while (lvHistory.Items.Count > MaxHistory)
                lvHistory.Items.RemoveAt(lvHistory.Items.Count - 1);
            lvHistory.EndUpdate();
        }

        /// <summary>Detay Modu açıksa teknik satırı, değilse sade açıklamayı döndürür.</summary>
        private string FormatResult(HistoryEntry entry)
        {
            // Example: with detail mode off, a failed entry shows "✗ " + Text. Detail is used only
            // when the mode is on and Detail is non-empty.
            string line = (_detailMode && !String.IsNullOrEmpty(entry.Detail)) ? entry.Detail : entry.Text;
            return (entry.Success ? "✓ " : "✗ ") + line;
        }

        // ------------------------------------------------------------------
        // Detay Modu
        // ------------------------------------------------------------------

        private void btnDetail_Click(object sender, EventArgs e)
        {
            // A second click turns the mode off without asking for the password.
            if (_detailMode)
            {
                SetDetailMode(false);
                return;
            }

            // Checked before prompting, so no password dialog appears during a lockout.
            int lockoutSeconds = DetailModeGuard.LockoutRemainingSeconds;
            if (lockoutSeconds > 0)
            {
                ShowWarning("Çok fazla hatalı deneme. " + lockoutSeconds + " saniye sonra tekrar deneyin.");
                return;
            }

            string password = PasswordPrompt.Ask(this);
            // Null means the user cancelled; no warning is shown.
            if (password == null)
            {
                return;
            }

            if (DetailModeGuard.Verify(password))
            {
                SetDetailMode(true);
            }
            else
            {
                ShowWarning("Şifre hatalı.");
            }
        }

        private void SetDetailMode(bool enabled)
        {
            _detailMode = enabled;
            btnDetail.Text = enabled ? "Detay Modu: Açık" : "Detay Modu";
            btnDetail.ForeColor = enabled ? Color.Firebrick : SystemColors.ControlText;

            // Geçmiş satırlarının metni de hemen açık/sade hâlde yazılır.
            lvHistory.BeginUpdate();
            // Index 2 is the result column. Items without a HistoryEntry tag are left as they are.
            foreach (ListViewItem item in lvHistory.Items)
            {
                HistoryEntry entry = item.Tag as HistoryEntry;
                if (entry != null)
                    item.SubItems[2].Text = FormatResult(entry);
            }
            lvHistory.EndUpdate();
        }

        /// <summary>sade her zaman; teknik ek satır yalnızca Detay Modu açıkken.</summary>
        private string ErrorText(string simple, string detail)
        {
            // Example: simple "X", detail "Y", mode on gives "X\n\nDetay: Y"; with the mode off or
            // an empty detail, just "X".
            if (!_detailMode || String.IsNullOrEmpty(detail))
                return simple;
            return simple + "\n\nDetay: " + detail;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // Boş bırakılırsa KAYITLI anahtar test edilir.
            string key = TokenStore.Normalize(txtKey.Text);
            // An empty box after normalizing means the stored key is tested; Load returning null
            // means no key is stored. The stored key is not format-checked again here.
            if (key.Length == 0)
            {
                key = TokenStore.Load();
                if (key == null)
                {
                    ShowWarning("Test edilecek bir anahtar girin.");
                    return;
                }
            }
            else if (!TokenStore.IsValidFormat(key))
            {
                ShowWarning("Anahtar biçimi geçersiz. Beklenen: ixk_ + 48 karakter (toplam 52).");
                return;
            }

            // The callback runs on the UI thread after SetBusy(false).
            RunKeyTest(key, result =>
            {
                if (result.Kind == ApiResultKind.Success)
                    ShowInfo("Bağlantı başarılı, anahtar geçerli.");
                else
                    ShowWarning(ErrorText("Bağlantı testi başarısız, hata verdi.", result.DescribeDetail()));
            });
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string key = TokenStore.Normalize(txtKey.Text);
            if (!TokenStore.IsValidFormat(key))
            {
                ShowWarning("Anahtar biçimi geçersiz. Beklenen: ixk_ + 48 karakter (toplam 52).");
                return;
            }

            RunKeyTest(key, result =>
            {
                // Unauthorized blocks saving outright. Any other non-success result asks whether
                // to save anyway, and Success saves with no prompt.
                if (result.Kind == ApiResultKind.Unauthorized)
                {
                    ShowWarning(ErrorText("Anahtar doğrulanamadı, hata verdi. Kaydedilmedi.", result.DescribeDetail()));
                    return;
                }

                if (result.Kind != ApiResultKind.Success)
                {
                    DialogResult go = MessageBox.Show(this, ErrorText("Sunucuya ulaşılamadı, hata verdi.", result.DescribeDetail())
                        + "\n\nAnahtar yine de kaydedilsin mi?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (go != DialogResult.Yes)
                    {
                        return;
                    }
                }

                try
                {
                    // If saving fails, the typed key, the status and the listeners are left
                    // unchanged, so the user can retry.
                    TokenStore.Save(key);
                }
                catch (Exception ex)
                {
                    Logger.Error("Anahtar kaydedilemedi", ex);
                    ShowWarning(ErrorText("Anahtar kaydedilemedi, hata verdi.", ex.GetType().Name + ": " + ex.Message));
                    return;
                }

                // Reached only after Save succeeded: the box is cleared, the status is redrawn and
                // listeners are told.
                txtKey.Clear();
                RefreshKeyStatus();
                OnKeyChanged();
                ShowInfo("Anahtar kaydedildi. Gelen aramalar artık gönderilecek.");
            });
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            DialogResult confirm = MessageBox.Show(this,
                "Kayıtlı anahtar silinecek ve aramalar gönderilmeyecek. Emin misiniz?",
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (confirm != DialogResult.Yes)
            {
                return;
            }

            try
            {
                TokenStore.Delete();
            }
            catch (Exception ex)
            {
                ShowWarning(ErrorText("Anahtar silinemedi, hata verdi.", ex.GetType().Name + ": " + ex.Message));
                return;
            }

            // The status is refreshed and KeyChanged raised only when Delete did not throw.
            RefreshKeyStatus();
            OnKeyChanged();
        }

        private void btnSendTest_Click(object sender, EventArgs e)
        {
            string phone = PhoneNormalizer.Normalize(txtTestPhone.Text);
            // Normalize returns null for unusable input; the message states the accepted form.
            if (phone == null)
            {
                ShowWarning("Telefon numarası yalnızca rakam olmalı ve 10-13 hane olmalıdır.");
                return;
            }
            // Checks only that a key is stored, not that it is valid.
            if (!TokenStore.Exists())
            {
                ShowWarning("Önce API anahtarını kaydedin.");
                return;
            }

            _dispatcher.Enqueue(phone, true);
            txtTestPhone.Clear();
        }

        private void chkAutoStart_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading)
            {
                return; // Load sırasındaki programatik set kayıt defterine dokunmaz
            }

            // If the change fails, the box is flipped back under _loading, so this handler does
            // not run again and the box keeps matching the unchanged setting.
            if (!AutoStart.SetEnabled(chkAutoStart.Checked))
            {
                _loading = true;
                chkAutoStart.Checked = !chkAutoStart.Checked;
                _loading = false;
                ShowWarning("Otomatik başlatma ayarı değiştirilemedi.");
            }
        }

        private void btnHide_Click(object sender, EventArgs e)
        {
            Hide();
        }

        // ------------------------------------------------------------------

        private void RunKeyTest(string key, Action<ApiResult> onCompleted)
        {
            SetBusy(true);
            // TestKey blocks, so it runs on a pool thread to keep the window responsive.
            ThreadPool.QueueUserWorkItem(delegate
            {
                ApiResult result = ApiClient.TestKey(key);
                Logger.Info("Anahtar testi: " + result.Kind + " (HTTP " + result.HttpStatus + ")");
                try
                {
                    // BeginInvoke throws InvalidOperationException once the form's handle is gone;
                    // the catch below drops the result in that case.
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        // Controls are re-enabled before the callback, so they are usable again by
                        // the time its message box closes.
                        SetBusy(false);
                        onCompleted(result);
                    }));
                }
                catch (InvalidOperationException)
                {
                    // Test dönerken form kapandı — sonucu yok say.
                }
            });
        }

        /// <summary>
        /// Blocks a second test or save from starting while one is running; Delete and the detail
        /// controls stay active.
        /// </summary>
        private void SetBusy(bool busy)
        {
            btnTest.Enabled = !busy;
            btnSave.Enabled = !busy;
            txtKey.Enabled = !busy;
            UseWaitCursor = busy;
        }

        private void OnKeyChanged()
        {
            // Copying the handler to a local first keeps the null check and the call on the same
            // delegate.
            EventHandler handler = KeyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ShowInfo(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowWarning(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        // ==================================================================
        // Designer kodu
        // ==================================================================

        private System.ComponentModel.IContainer components = null;

        private GroupBox grpKey;
        private TextBox txtKey;
        private Button btnTest;
        private Button btnSave;
        private Label lblKeyStatus;
        private Button btnDelete;
        private Label lblKeyHint;
        private GroupBox grpHistory;
        private ListView lvHistory;
        private ColumnHeader colTime;
        private ColumnHeader colPhone;
        private ColumnHeader colResult;
        private GroupBox grpTest;
        private TextBox txtTestPhone;
        private Button btnSendTest;
        private CheckBox chkAutoStart;
        private Label lblDevice;
        private Label lblVersion;
        private Button btnHide;
        private Button btnDetail;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grpKey = new System.Windows.Forms.GroupBox();
            this.lblKeyHint = new System.Windows.Forms.Label();
            this.btnDelete = new System.Windows.Forms.Button();
            this.lblKeyStatus = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.grpHistory = new System.Windows.Forms.GroupBox();
            this.lvHistory = new System.Windows.Forms.ListView();
            this.colTime = new System.Windows.Forms.ColumnHeader();
            this.colPhone = new System.Windows.Forms.ColumnHeader();
            this.colResult = new System.Windows.Forms.ColumnHeader();
            this.grpTest = new System.Windows.Forms.GroupBox();
            this.btnSendTest = new System.Windows.Forms.Button();
            this.txtTestPhone = new System.Windows.Forms.TextBox();
            this.chkAutoStart = new System.Windows.Forms.CheckBox();
            this.lblDevice = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnHide = new System.Windows.Forms.Button();
            this.btnDetail = new System.Windows.Forms.Button();
            this.grpKey.SuspendLayout();
            this.grpHistory.SuspendLayout();
            this.grpTest.SuspendLayout();
            this.SuspendLayout();
            // grpKey
            this.grpKey.Controls.Add(this.lblKeyHint);
            this.grpKey.Controls.Add(this.btnDelete);
            this.grpKey.Controls.Add(this.lblKeyStatus);
            this.grpKey.Controls.Add(this.btnSave);
            this.grpKey.Controls.Add(this.btnTest);
            this.grpKey.Controls.Add(this.txtKey);
            this.grpKey.Location = new System.Drawing.Point(12, 12);
            this.grpKey.Name = "grpKey";
            this.grpKey.Size = new System.Drawing.Size(536, 112);
            this.grpKey.TabIndex = 0;
            this.grpKey.TabStop = false;
            this.grpKey.Text = "API Anahtarı";
            // txtKey
            this.txtKey.Location = new System.Drawing.Point(12, 26);
            this.txtKey.MaxLength = 64;
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(300, 23);
            this.txtKey.TabIndex = 0;
            this.txtKey.UseSystemPasswordChar = true;
            // btnTest
            this.btnTest.Location = new System.Drawing.Point(320, 25);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(95, 25);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Test Et";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // btnSave
            this.btnSave.Location = new System.Drawing.Point(421, 25);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(103, 25);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Kaydet";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // lblKeyStatus
            this.lblKeyStatus.AutoEllipsis = true;
            this.lblKeyStatus.Location = new System.Drawing.Point(12, 62);
            this.lblKeyStatus.Name = "lblKeyStatus";
            this.lblKeyStatus.Size = new System.Drawing.Size(400, 20);
            this.lblKeyStatus.TabIndex = 3;
            this.lblKeyStatus.Text = "Durum:";
            // btnDelete
            this.btnDelete.Location = new System.Drawing.Point(421, 58);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(103, 25);
            this.btnDelete.TabIndex = 4;
            this.btnDelete.Text = "Anahtarı Sil";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // lblKeyHint
            this.lblKeyHint.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblKeyHint.Location = new System.Drawing.Point(12, 86);
            this.lblKeyHint.Name = "lblKeyHint";
            this.lblKeyHint.Size = new System.Drawing.Size(512, 18);
            this.lblKeyHint.TabIndex = 5;
            this.lblKeyHint.Text = "Welronex > Kullanıcı Yönetimi ekranında oluşturulan anahtarı (ixk_...) yapıştırın.";
            // grpHistory
            this.grpHistory.Controls.Add(this.lvHistory);
            this.grpHistory.Location = new System.Drawing.Point(12, 132);
            this.grpHistory.Name = "grpHistory";
            this.grpHistory.Size = new System.Drawing.Size(536, 220);
            this.grpHistory.TabIndex = 1;
            this.grpHistory.TabStop = false;
            this.grpHistory.Text = "Son Aramalar";
            // lvHistory
            this.lvHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTime,
            this.colPhone,
            this.colResult});
            this.lvHistory.FullRowSelect = true;
            this.lvHistory.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvHistory.Location = new System.Drawing.Point(12, 22);
            this.lvHistory.MultiSelect = false;
            this.lvHistory.Name = "lvHistory";
            this.lvHistory.Size = new System.Drawing.Size(512, 186);
            this.lvHistory.TabIndex = 0;
            this.lvHistory.UseCompatibleStateImageBehavior = false;
            this.lvHistory.View = System.Windows.Forms.View.Details;
            // colTime
            this.colTime.Text = "Saat";
            this.colTime.Width = 70;
            // colPhone
            this.colPhone.Text = "Numara";
            this.colPhone.Width = 110;
            // colResult
            this.colResult.Text = "Sonuç";
            this.colResult.Width = 310;
            // grpTest
            this.grpTest.Controls.Add(this.btnSendTest);
            this.grpTest.Controls.Add(this.txtTestPhone);
            this.grpTest.Location = new System.Drawing.Point(12, 360);
            this.grpTest.Name = "grpTest";
            this.grpTest.Size = new System.Drawing.Size(536, 60);
            this.grpTest.TabIndex = 2;
            this.grpTest.TabStop = false;
            this.grpTest.Text = "Test Araması (cihazsız deneme)";
            // txtTestPhone
            this.txtTestPhone.Location = new System.Drawing.Point(12, 24);
            this.txtTestPhone.MaxLength = 20;
            this.txtTestPhone.Name = "txtTestPhone";
            this.txtTestPhone.Size = new System.Drawing.Size(200, 23);
            this.txtTestPhone.TabIndex = 0;
            // btnSendTest
            this.btnSendTest.Location = new System.Drawing.Point(220, 23);
            this.btnSendTest.Name = "btnSendTest";
            this.btnSendTest.Size = new System.Drawing.Size(110, 25);
            this.btnSendTest.TabIndex = 1;
            this.btnSendTest.Text = "Gönder";
            this.btnSendTest.UseVisualStyleBackColor = true;
            this.btnSendTest.Click += new System.EventHandler(this.btnSendTest_Click);
            // chkAutoStart
            this.chkAutoStart.AutoSize = true;
            this.chkAutoStart.Location = new System.Drawing.Point(14, 430);
            this.chkAutoStart.Name = "chkAutoStart";
            this.chkAutoStart.Size = new System.Drawing.Size(172, 19);
            this.chkAutoStart.TabIndex = 3;
            this.chkAutoStart.Text = "Windows açılışında başlat";
            this.chkAutoStart.UseVisualStyleBackColor = true;
            this.chkAutoStart.CheckedChanged += new System.EventHandler(this.chkAutoStart_CheckedChanged);
            // lblDevice
            this.lblDevice.AutoEllipsis = true;
            this.lblDevice.Location = new System.Drawing.Point(12, 455);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(280, 18);
            this.lblDevice.TabIndex = 4;
            this.lblDevice.Text = "Cihaz:";
            // lblVersion
            this.lblVersion.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblVersion.Location = new System.Drawing.Point(12, 476);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(280, 18);
            this.lblVersion.TabIndex = 5;
            this.lblVersion.Text = "Versiyon:";
            // btnHide
            this.btnHide.Location = new System.Drawing.Point(428, 446);
            this.btnHide.Name = "btnHide";
            this.btnHide.Size = new System.Drawing.Size(120, 34);
            this.btnHide.TabIndex = 6;
            this.btnHide.Text = "Gizle";
            this.btnHide.UseVisualStyleBackColor = true;
            this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
            // btnDetail
            this.btnDetail.Location = new System.Drawing.Point(302, 446);
            this.btnDetail.Name = "btnDetail";
            this.btnDetail.Size = new System.Drawing.Size(120, 34);
            this.btnDetail.TabIndex = 7;
            this.btnDetail.Text = "Detay Modu";
            this.btnDetail.UseVisualStyleBackColor = true;
            this.btnDetail.Click += new System.EventHandler(this.btnDetail_Click);
            // MainForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 500);
            this.Controls.Add(this.btnDetail);
            this.Controls.Add(this.btnHide);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblDevice);
            this.Controls.Add(this.chkAutoStart);
            this.Controls.Add(this.grpTest);
            this.Controls.Add(this.grpHistory);
            this.Controls.Add(this.grpKey);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Welronex Caller ID Paket Okuma";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.grpKey.ResumeLayout(false);
            this.grpKey.PerformLayout();
            this.grpHistory.ResumeLayout(false);
            this.grpTest.ResumeLayout(false);
            this.grpTest.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
