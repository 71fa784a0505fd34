using QuasaRix.Auto;
using QuasaRix.Datastore;
using QuasaRix.Model;
using System.Drawing;
using System.Windows.Forms;

namespace QuasaRix
{
    /// <summary>
    /// The main window: takes the account and the sheet, runs a job and shows its log and page.
    /// </summary>
    internal partial class MainForm : Form, ILogable
    {
        private AutoDoc? runningDoc;

        public MainForm()
        {
            this.InitializeComponent();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.textExcel.Text = dialog.FileName;
                }
            }
        }

        private async void buttonImport_Click(object sender, EventArgs e)
        {
            await this.RunJob(account => new AutoImportDoc(this, account));
        }

        private async void buttonForward_Click(object sender, EventArgs e)
        {
            await this.RunJob(account => new AutoForwardDoc(this, account));
        }

        private void buttonPause_Click(object sender, EventArgs e)
        {
            this.runningDoc?.SetPause(this.buttonPause.Text == "Tạm dừng");
        }

        private async Task RunJob(Func<QLVBAccount, AutoDoc> createJob)
        {
            this.buttonImport.Enabled = this.buttonForward.Enabled = false;
            try
            {
                var account = new QLVBAccount { Username = this.textUsername.Text, Password = this.textPassword.Text };
                this.AppendLog(account.ToString());
                var path = this.textExcel.Text;
                var fromRow = (int)this.numericFrom.Value;
                var docs = await ExcelDocHandler.LoadExcels(this, path, fromRow, (int)this.numericTo.Value);
                var job = createJob(account);
                job.OnPauseStateChanged += (o, paused) => this.Invoke((Action)(() => this.buttonPause.Text = paused ? "Tiếp tục" : "Tạm dừng"));
                await job.SetupBrowser();
                this.runningDoc = job;
                this.buttonPause.Enabled = true;
                await job.Start(path, docs, fromRow);
            }
            catch (Exception ex)
            {
                this.AppendLog(ex.Message);
            }
            finally
            {
                this.runningDoc = null;
                this.buttonPause.Enabled = false;
                this.buttonPause.Text = "Tạm dừng";
                this.buttonImport.Enabled = this.buttonForward.Enabled = true;
            }
        }

        public void AppendLog(string msg)
        {
            this.BeginInvoke((Action)(() => this.textLog.AppendText($"{DateTime.Now:HH:mm:ss} {msg}{Environment.NewLine}")));
        }

        public void StreamBrowserPageScr(Stream img)
        {
            Bitmap frame;
            using (var source = Image.FromStream(img))
            {
                frame = new Bitmap(source);
            }
            this.BeginInvoke((Action)(() =>
            {
                this.pictureBrowser.Image?.Dispose();
                this.pictureBrowser.Image = frame;
            }));
        }
    }
}
