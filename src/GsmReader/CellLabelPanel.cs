/*
 * Draws the fixed caption column for the cell panels. Its five right-aligned labels sit at y 170
 * to 262 in 23-pixel steps, and the panel is 68x282, matching CellPanel's value labels so each
 * caption lines up with its value row. Bottom anchoring keeps the captions aligned when the panel
 * is resized.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GsmReader
{
    // Компонент для вывода названий наименований сигналов базовой станций
    public class CellLabelPanel : UserControl
    {
        // Компоненты
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblGSMBand;
        private System.Windows.Forms.Label lblCellID;
        private System.Windows.Forms.Label lblBSIC;
        private System.Windows.Forms.Label lblChannel;
        private System.Windows.Forms.Label lblRxLevel;

        // Конструктор
        public CellLabelPanel()
        {
            InitializeComponent();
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
            this.lblGSMBand = new System.Windows.Forms.Label();
            this.lblCellID = new System.Windows.Forms.Label();
            this.lblBSIC = new System.Windows.Forms.Label();
            this.lblChannel = new System.Windows.Forms.Label();
            this.lblRxLevel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblGSMBand
            // 
            this.lblGSMBand.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblGSMBand.Location = new System.Drawing.Point(0, 262);
            this.lblGSMBand.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.lblGSMBand.Name = "lblGSMBand";
            this.lblGSMBand.Size = new System.Drawing.Size(68, 20);
            this.lblGSMBand.TabIndex = 2;
            this.lblGSMBand.Text = "Band:";
            this.lblGSMBand.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblCellID
            // 
            this.lblCellID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCellID.Location = new System.Drawing.Point(0, 239);
            this.lblCellID.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.lblCellID.Name = "lblCellID";
            this.lblCellID.Size = new System.Drawing.Size(68, 20);
            this.lblCellID.TabIndex = 2;
            this.lblCellID.Text = "Cell ID:";
            this.lblCellID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBSIC
            // 
            this.lblBSIC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblBSIC.Location = new System.Drawing.Point(0, 216);
            this.lblBSIC.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.lblBSIC.Name = "lblBSIC";
            this.lblBSIC.Size = new System.Drawing.Size(68, 20);
            this.lblBSIC.TabIndex = 2;
            this.lblBSIC.Text = "BSIC:";
            this.lblBSIC.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblChannel
            // 
            this.lblChannel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblChannel.Location = new System.Drawing.Point(0, 193);
            this.lblChannel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.lblChannel.Name = "lblChannel";
            this.lblChannel.Size = new System.Drawing.Size(68, 20);
            this.lblChannel.TabIndex = 2;
            this.lblChannel.Text = "Channel:";
            this.lblChannel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblRxLevel
            // 
            this.lblRxLevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRxLevel.Location = new System.Drawing.Point(0, 170);
            this.lblRxLevel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.lblRxLevel.Name = "lblRxLevel";
            this.lblRxLevel.Size = new System.Drawing.Size(68, 20);
            this.lblRxLevel.TabIndex = 2;
            this.lblRxLevel.Text = "RxLevel:";
            this.lblRxLevel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CellLabelPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblRxLevel);
            this.Controls.Add(this.lblChannel);
            this.Controls.Add(this.lblBSIC);
            this.Controls.Add(this.lblCellID);
            this.Controls.Add(this.lblGSMBand);
            this.Name = "CellLabelPanel";
            this.Size = new System.Drawing.Size(68, 282);
            this.ResumeLayout(false);
        }

    }
}
