namespace PrinterSetupUtility
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox_MAC = new System.Windows.Forms.TextBox();
            this.button_BLETest = new System.Windows.Forms.Button();
            this.label_Result = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox_MAC
            // 
            this.textBox_MAC.Location = new System.Drawing.Point(12, 12);
            this.textBox_MAC.Name = "textBox_MAC";
            this.textBox_MAC.Size = new System.Drawing.Size(150, 21);
            this.textBox_MAC.TabIndex = 0;
            // 
            // button_BLETest
            // 
            this.button_BLETest.Location = new System.Drawing.Point(175, 10);
            this.button_BLETest.Name = "button_BLETest";
            this.button_BLETest.Size = new System.Drawing.Size(85, 23);
            this.button_BLETest.TabIndex = 1;
            this.button_BLETest.Text = "蓝牙测试";
            this.button_BLETest.UseVisualStyleBackColor = true;
            this.button_BLETest.Click += new System.EventHandler(this.button_BLETest_Click);
            // 
            // label_Result
            // 
            this.label_Result.AutoSize = true;
            this.label_Result.Location = new System.Drawing.Point(12, 45);
            this.label_Result.Name = "label_Result";
            this.label_Result.Size = new System.Drawing.Size(0, 12);
            this.label_Result.TabIndex = 2;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(274, 71);
            this.Controls.Add(this.label_Result);
            this.Controls.Add(this.button_BLETest);
            this.Controls.Add(this.textBox_MAC);
            this.Name = "Form1";
            this.Text = "打印机设置工具";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.TextBox textBox_MAC;
        internal System.Windows.Forms.Button button_BLETest;
        internal System.Windows.Forms.Label label_Result;
    }
}
