/*
 * Runs a Bluetooth LE test against a printer identified by its MAC address: Bluetooth opens the
 * device through a BluetoothLEUnion, sends one fixed command, and checks that the notified reply
 * carries the same MAC. A 50 ms timer increments Re_times, while busy-wait loops poll for a
 * writable connection and then for reply data. Replies reach the test through
 * Bluetooth_ValueChanged, which fills a shared BluetoothRec. Every exit path of BLETest calls
 * Disconnect, so the next test starts on a fresh connection object.
 */
using BLEDevice;
using System.Text;
using System.Windows.Forms;
using System.Timers;
using ZXing;
using System;
using System.Globalization;
using System.Threading;

namespace PrinterSetupUtility
{
    /// <summary>
    /// Holds the last notified payload and a flag that the receive callback sets and BLETest clears
    /// once it has read the data.
    /// </summary>
    class BluetoothRec
    {
        public byte[] BleRecdata;
        public Boolean HasReceiveData { get; set; }

        public BluetoothRec()
        {
        }
    }

    public class Bluetooth
    {
        public BluetoothLEUnion BluetoothBle;
        private System.Timers.Timer timer;
        private BluetoothRec RecDataEngine;
        /// <summary>
        /// Count of 50 ms timer ticks. It is reset before each wait, and a wait gives up once it
        /// exceeds 40, which is about two seconds.
        /// </summary>
        public int Re_times;

        /// <summary>
        /// Service and characteristic UUIDs handed to every BluetoothLEUnion that is created, both
        /// here and in Disconnect.
        /// </summary>
        private string _serviceGuid = "0000ff00-0000-1000-8000-00805f9b34fb";
        private string _writeCharacteristicGuid = "0000ff02-0000-1000-8000-00805f9b34fb";
        private string _notifyCharacteristicGuid = "0000ff01-0000-1000-8000-00805f9b34fb";

        public bool Printer_Locate_Mode = true;
        public delegate byte[] BluetoothPrintEventHandler(bool para);
        public event BluetoothPrintEventHandler BluetoothPrintCallback;

       

        public Bluetooth()
        {
            BluetoothBle = new BluetoothLEUnion(_serviceGuid, _writeCharacteristicGuid, _notifyCharacteristicGuid);
            BluetoothBle.ValueChanged += Bluetooth_ValueChanged;
            RecDataEngine = new BluetoothRec();
            RecDataEngine.HasReceiveData = false;

        }

        public void Disconnect()
        {


            // Disposing the BLE object and building a new one with the handler reattached lets a
            // later BLETest start on a fresh connection object.
            BluetoothBle.Dispose();
            //释放后重建，以便再次测试
            BluetoothBle = new BluetoothLEUnion(_serviceGuid, _writeCharacteristicGuid, _notifyCharacteristicGuid);
            BluetoothBle.ValueChanged += Bluetooth_ValueChanged;


        }


        #region 打印控制函数



        /************************************************************************************
        * 函数名称:void ScanBle_Elapsed(object sender, ElapsedEventArgs e)
        * 函数功能: 定时计数，用于等待超时
        ************************************************************************************/
        private void ScanBle_Elapsed(object sender, ElapsedEventArgs e)
        {
            Re_times++;



        }



        /************************************************************************************
        * 函数功能:  蓝牙测试通讯
        ************************************************************************************/
        public bool BLETest(string MAC,Form1 fm)
        {
            timer = new System.Timers.Timer();
            timer.Interval = 50;
            timer.Elapsed += new ElapsedEventHandler(ScanBle_Elapsed);
            timer.Enabled = true;
            timer.AutoReset = true;
            Re_times = 0;

            BluetoothBle.SelectDeviceFromIdAsync(MAC);
            timer.Start();

            // Spins until the write characteristic is available, or until the tick count passes
            // 40, in which case the test disconnects and fails.
            while (!BluetoothBle.GetCurrentWriteObject())
            {
                if (Re_times > 40)
                {
                    Re_times = 0;
                    timer.Close();
                    Disconnect();
                    return false;
                }
            }

            Re_times = 0;
            timer.Stop();

            // Pauses half a second after the connection becomes writable and before the command is
            // sent.
            Thread.Sleep(500);

            BluetoothBle.Write(new byte[] { 0x10, 0xFF, 0x30, 0x12 });
            timer.Start();
            

            while (!RecDataEngine.HasReceiveData)
            {
                if (Re_times > 40)
                {
                    Re_times = 0;
                    timer.Close();
                    Disconnect();
                    return false;
                }
            }

            Re_times = 0;
            timer.Close();

            RecDataEngine.HasReceiveData = false;
            // Only a 12-byte reply is accepted. Bytes 6 through 11 are read as the device MAC.
            if (RecDataEngine.BleRecdata.Length != 12)
            {
                Disconnect();
                return false;
            }

           
            // For example, reply bytes 6–11 of AA BB CC DD EE FF become "aabbccddeeff". The
            // comparison below is case-sensitive, so it matches only a MAC passed in lowercase.
            string BTT_MAC = (BitConverter.ToString(RecDataEngine.BleRecdata, 6, 6).Replace("-", "")).ToLower();

            if (string.Equals(BTT_MAC, MAC.Replace(":", ""))==false)
            {
                Disconnect();
                return false;
            }

            

            Disconnect();

            return true;
        }

    
      


        /************************************************************************************
        * 函数名称:void Bluetooth_ValueChanged(MsgType type, string str, bool Isok, byte[] data) 
        * 函数功能:  数据接收回调函数
        ************************************************************************************/
        private void Bluetooth_ValueChanged(MsgType type, string str, bool Isok, byte[] data)
        {
            // Stores each payload regardless of type or Isok, overwriting any earlier data.
            RecDataEngine.BleRecdata = data;
            RecDataEngine.HasReceiveData = true;


        }

     

        public string MacToStr(ulong ds)
        {
            string tmp;
            // On a little-endian machine, reversing puts the bytes in big-endian order, and bytes
            // 2–7 are the low 48 bits. For example, 0x0000AABBCCDDEEFF gives "aabbccddeeff".
            byte[] btTem = BitConverter.GetBytes(ds);
            Array.Reverse(btTem);
            tmp = BitConverter.ToString(btTem, 2, 6);
            tmp = tmp.Replace("-", "");
            return tmp.ToLower();

        }

        public string HexToStr(string mHex)
        {

            mHex = mHex.Replace(" ", "");

            if (mHex.Length <= 0) return "";

            byte[] vBytes = new byte[mHex.Length / 2];

            // Each two-character pair becomes one byte, and a pair that does not parse as hex
            // becomes 0.
            // A trailing odd character is ignored.
            for (int i = 0; i + 1 < mHex.Length; i += 2)

                if (!byte.TryParse(mHex.Substring(i, 2), NumberStyles.HexNumber, null, out vBytes[i / 2]))

                    vBytes[i / 2] = 0;



            // Decodes the bytes with the platform default encoding. For example, "41 42" gives
            // "AB".
            return Encoding.Default.GetString(vBytes);

        }
        #endregion

   

    }

}
