/*
 * Window whose button passes the typed MAC address and the form itself to Bluetooth.BLETest, and
 * shows pass or fail in the label.
 */
using System;
using System.Windows.Forms;

namespace PrinterSetupUtility
{
    public partial class Form1 : Form
    {
        Bluetooth bluetooth = new Bluetooth();

        public Form1()
        {
            InitializeComponent();
        }

        private void button_BLETest_Click(object sender, EventArgs e)
        {
            label_Result.Text = bluetooth.BLETest(textBox_MAC.Text, this) ? "测试通过" : "测试失败";
        }
    }
}
