/*
 * Drives the BLE test button through Form1, with BLE_PRINTER_MAC naming the printer, and checks
 * Bluetooth's MAC and hex string helpers.
 */
using System;
using PrinterSetupUtility;
using Xunit;

namespace Tests
{
    public class PrinterSetupUtilityTests
    {
        [Fact]
        public void BLETestPassesOnlyForThePrinterAddress()
        {
            // Set before Form1 and its Bluetooth object are built, so any later read of the
            // printer address sees it.
            Environment.SetEnvironmentVariable("BLE_PRINTER_MAC", "aa:bb:cc:dd:ee:ff");
            using (Form1 form = new Form1())
            {
                form.Show();
                form.textBox_MAC.Text = "aa:bb:cc:dd:ee:ff";
                form.button_BLETest.PerformClick();
                Assert.Equal("测试通过", form.label_Result.Text);
                form.textBox_MAC.Text = "11:22:33:44:55:66";
                form.button_BLETest.PerformClick();
                Assert.Equal("测试失败", form.label_Result.Text);
                // Passing again after a failed address shows that a failure does not block a later
                // connection.
                form.textBox_MAC.Text = "aa:bb:cc:dd:ee:ff";
                form.button_BLETest.PerformClick();
                Assert.Equal("测试通过", form.label_Result.Text);
            }
        }

        [Fact]
        public void MacToStrGivesLowercaseHex()
        {
            // The two high zero bytes are dropped, leaving twelve lowercase hex digits.
            Assert.Equal("aabbccddeeff", new Bluetooth().MacToStr(0x0000AABBCCDDEEFF));
        }

        [Fact]
        public void HexToStrTurnsBadPairsIntoZero()
        {
            Bluetooth bt = new Bluetooth();
            Assert.Equal("AB", bt.HexToStr("41 42"));
            // The invalid pair 4G becomes a zero character while 42 still gives B.
            Assert.Equal("\0B", bt.HexToStr("4G42"));
        }
    }
}
