using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GsmReader
{
    // Главное окно
    public class MainForm : Form
    {
        // Компоненты
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnDisconnect;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnSettings;
        private System.Windows.Forms.Button btnSIM1;
        private System.Windows.Forms.Button btnSIM2;
        private System.Windows.Forms.Label lblVendor;
        private System.Windows.Forms.Label lblModel;
        private System.Windows.Forms.Label lblSoftware;
        private System.Windows.Forms.Label lblIMEI;
        private System.Windows.Forms.Label lblIMSI;
        private System.Windows.Forms.Label lblOperator;
        private System.Windows.Forms.Label lblSIM;
        private GsmReader.CellLabelPanel cellLabelPanel;
        // Обслуживающая сота и соседние 1-6
        private GsmReader.CellPanel[] cellPanels;
        private System.Windows.Forms.Panel pnlHistory;

        // Данные измерения
        private Model model;

        // Признак работы потока опроса модема
        private volatile bool polling;

        // Запрос переключения SIM: 0 - нет, 1 - SIM1, 2 - SIM2
        private volatile int simRequest;

        // Конструктор
        public MainForm()
        {
            InitializeComponent();
            model = new Model();
            ShowModel();
        }

        // Освобождение ресурсов
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Установка стилей компонента
        private void InitializeComponent()
        {
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnSettings = new System.Windows.Forms.Button();
            this.btnSIM1 = new System.Windows.Forms.Button();
            this.btnSIM2 = new System.Windows.Forms.Button();
            this.lblVendor = new System.Windows.Forms.Label();
            this.lblModel = new System.Windows.Forms.Label();
            this.lblSoftware = new System.Windows.Forms.Label();
            this.lblIMEI = new System.Windows.Forms.Label();
            this.lblIMSI = new System.Windows.Forms.Label();
            this.lblOperator = new System.Windows.Forms.Label();
            this.lblSIM = new System.Windows.Forms.Label();
            this.cellLabelPanel = new GsmReader.CellLabelPanel();
            this.cellPanels = new GsmReader.CellPanel[7];
            this.pnlHistory = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(12, 12);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(90, 25);
            this.btnConnect.Text = "Подключить";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Enabled = false;
            this.btnDisconnect.Location = new System.Drawing.Point(108, 12);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(90, 25);
            this.btnDisconnect.Text = "Отключить";
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(204, 12);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 25);
            this.btnSave.Text = "Сохранить";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.Location = new System.Drawing.Point(300, 12);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(90, 25);
            this.btnSettings.Text = "Настройки";
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // btnSIM1
            // 
            this.btnSIM1.Enabled = false;
            this.btnSIM1.Location = new System.Drawing.Point(444, 12);
            this.btnSIM1.Name = "btnSIM1";
            this.btnSIM1.Size = new System.Drawing.Size(70, 25);
            this.btnSIM1.Text = "SIM1";
            this.btnSIM1.Click += new System.EventHandler(this.btnSIM_Click);
            // 
            // btnSIM2
            // 
            this.btnSIM2.Enabled = false;
            this.btnSIM2.Location = new System.Drawing.Point(520, 12);
            this.btnSIM2.Name = "btnSIM2";
            this.btnSIM2.Size = new System.Drawing.Size(70, 25);
            this.btnSIM2.Text = "SIM2";
            this.btnSIM2.Click += new System.EventHandler(this.btnSIM_Click);
            // 
            // lblVendor, lblModel, lblSoftware, lblIMEI, lblIMSI, lblOperator
            // 
            System.Windows.Forms.Label[] infoLabels = { this.lblVendor, this.lblModel, this.lblSoftware, this.lblIMEI, this.lblIMSI, this.lblOperator };
            string[] infoNames = { "lblVendor", "lblModel", "lblSoftware", "lblIMEI", "lblIMSI", "lblOperator" };
            for (int i = 0; i < infoLabels.Length; i++)
            {
                infoLabels[i].Location = new System.Drawing.Point(12 + (i % 3) * 200, 44 + (i / 3) * 22);
                infoLabels[i].Name = infoNames[i];
                infoLabels[i].Size = new System.Drawing.Size(196, 20);
                infoLabels[i].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            }
            // 
            // lblSIM
            // 
            this.lblSIM.Location = new System.Drawing.Point(12, 88);
            this.lblSIM.Name = "lblSIM";
            this.lblSIM.Size = new System.Drawing.Size(400, 20);
            this.lblSIM.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cellLabelPanel
            // 
            this.cellLabelPanel.Location = new System.Drawing.Point(12, 112);
            this.cellLabelPanel.Name = "cellLabelPanel";
            this.cellLabelPanel.Size = new System.Drawing.Size(68, 282);
            // 
            // cellPanels
            // 
            for (int i = 0; i < this.cellPanels.Length; i++)
            {
                this.cellPanels[i] = new GsmReader.CellPanel();
                this.cellPanels[i].Location = new System.Drawing.Point(86 + i * 74, 112);
                this.cellPanels[i].Name = "cellPanel" + i;
                this.cellPanels[i].Size = new System.Drawing.Size(68, 282);
                this.cellPanels[i].Title = (i == 0) ? "Serving" : "N" + i;
            }
            // 
            // pnlHistory
            // 
            this.pnlHistory.BackColor = System.Drawing.SystemColors.Window;
            this.pnlHistory.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlHistory.Location = new System.Drawing.Point(12, 402);
            this.pnlHistory.Name = "pnlHistory";
            this.pnlHistory.Size = new System.Drawing.Size(592, 100);
            this.pnlHistory.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlHistory_Paint);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(616, 514);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.btnDisconnect);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.btnSIM1);
            this.Controls.Add(this.btnSIM2);
            this.Controls.AddRange(infoLabels);
            this.Controls.Add(this.lblSIM);
            this.Controls.Add(this.cellLabelPanel);
            this.Controls.AddRange(this.cellPanels);
            this.Controls.Add(this.pnlHistory);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "GsmReader";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }

        // Вызов в потоке окна
        private void UI(MethodInvoker action)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        // Состояние кнопок при подключении и отключении
        private void SetConnected(bool connected)
        {
            btnConnect.Enabled = !connected;
            btnDisconnect.Enabled = connected;
        }

        // Вывод информации о модеме, SIM, сотах и истории
        private void ShowModel()
        {
            ModemInfo info = model.modem.info;
            lblVendor.Text = "Производитель: " + info.Vendor;
            lblModel.Text = "Модель: " + info.Model;
            lblSoftware.Text = "ПО: " + info.Software;
            lblIMEI.Text = "IMEI: " + info.IMEI;
            lblIMSI.Text = "IMSI: " + info.IMSI;
            lblOperator.Text = "Оператор: " + info.Operator;
            lblSIM.Visible = Program.settings.twoSIMshow;
            lblSIM.Text = (info.isSIM1on ? "Включена SIM1" : "Включена SIM2") + (info.isTwoSIM ? ", вставлены две SIM" : ", вставлена одна SIM");
            btnSIM1.Enabled = polling && info.isTwoSIMcontrol;
            btnSIM2.Enabled = btnSIM1.Enabled;
            if (model.Cells != null)
                for (int i = 0; i < cellPanels.Length && i < model.Cells.Length; i++)
                    cellPanels[i].info = model.Cells[i];
            pnlHistory.Invalidate();
        }

        // Подключение к модему по настройкам
        private void btnConnect_Click(object sender, EventArgs e)
        {
            model.modem.portName = Program.settings.portName;
            model.modem.BaudRate = Program.settings.baudRate;
            SetConnected(true);
            polling = true;
            Thread pollThread = new Thread(Poll);
            pollThread.IsBackground = true;
            pollThread.Start();
        }

        // Опрос модема до отключения
        private void Poll()
        {
            Modem modem = model.modem;
            try
            {
                modem.Open();
            }
            catch (ModemException ex)
            {
                UI(delegate
                {
                    SetConnected(false);
                    MessageBox.Show(this, ex.Message, "Ошибка подключения", MessageBoxButtons.OK, MessageBoxIcon.Error);
                });
                return;
            }
            modem.UpdateModemInfo();
            // Найденный вывод переключения SIM сохраняется для следующих подключений
            if (Program.settings.twoSIMshow && Program.settings.selectSIMPinStore == 0 && modem.info.isTwoSIMcontrol)
            {
                Program.settings.selectSIMPinStore = modem.simSwitchPin;
                Program.SaveSettings();
            }
            UI(ShowModel);
            while (polling)
            {
                // Переключение SIM между опросами
                if (simRequest != 0)
                {
                    bool sim1 = simRequest == 1;
                    simRequest = 0;
                    if (modem.switchSIM1(sim1))
                    {
                        modem.info.isSIM1on = sim1;
                        UI(ShowModel);
                    }
                    else
                        UI(delegate { MessageBox.Show(this, "SIM не переключена", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error); });
                }
                CellInfo[] cells = modem.UpdateCellInfo();
                if (cells != null)
                    UI(delegate { model.AddCells(cells); ShowModel(); });
            }
            modem.Break();
            UI(delegate { SetConnected(false); ShowModel(); });
        }

        // Отключение: опрос останавливается после текущего, порт закрывается
        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            polling = false;
            btnDisconnect.Enabled = false;
        }

        // Закрытие окна закрывает порт
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            polling = false;
            model.modem.Close();
        }

        // Переключение на SIM1 или SIM2
        private void btnSIM_Click(object sender, EventArgs e)
        {
            simRequest = (sender == btnSIM1) ? 1 : 2;
        }

        // Сохранение измерения в папку из настроек
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                string fileName = model.Save(Program.settings.folderName);
                MessageBox.Show(this, "Измерение сохранено: " + fileName, "Сохранение", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Ошибка сохранения", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Изменение настроек в диалоге
        private void btnSettings_Click(object sender, EventArgs e)
        {
            Preferences edited = new Preferences();
            edited.portName = Program.settings.portName;
            edited.baudRate = Program.settings.baudRate;
            edited.folderName = Program.settings.folderName;
            edited.twoSIMshow = Program.settings.twoSIMshow;
            edited.selectSIMPinStore = Program.settings.selectSIMPinStore;
            using (PreferencesForm form = new PreferencesForm(edited))
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    Program.settings = edited;
                    Program.SaveSettings();
                    ShowModel();
                }
        }

        // График истории уровня сигнала: от -113 дБм внизу до -47 дБм вверху
        private void pnlHistory_Paint(object sender, PaintEventArgs e)
        {
            double[] levels = model.rxLevels.ToArray();
            if (levels.Length < 2)
                return;
            Size size = pnlHistory.ClientSize;
            PointF[] points = new PointF[levels.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                double level = Math.Max(-113, Math.Min(-47, levels[i]));
                points[i] = new PointF(i * (size.Width - 1f) / (levels.Length - 1), (float)((size.Height - 1) * (-47 - level) / 66));
            }
            e.Graphics.DrawLines(Pens.Green, points);
        }
    }
}
