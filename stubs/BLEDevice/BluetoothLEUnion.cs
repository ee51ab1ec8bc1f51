// 替身（stand-in）：本机没有蓝牙，此类模拟一台BLE打印机，只提供 PrinterSetupUtility 调用的成员。
// 打印机地址取自环境变量 BLE_PRINTER_MAC（aa:bb:cc:dd:ee:ff 形式），地址相同才能连接；
// 连接后写入 10 FF 30 12，经 ValueChanged 回 12 字节，第 6~11 字节为打印机地址。
// Dispose 后此对象不能再连接。
using System;
using System.Threading.Tasks;

namespace BLEDevice
{
    public enum MsgType
    {
        BleData,
    }

    public class BluetoothLEUnion
    {
        public delegate void ValueChangedEvent(MsgType type, string str, bool Isok, byte[] data);
        public event ValueChangedEvent ValueChanged;

        string PrinterMac = Environment.GetEnvironmentVariable("BLE_PRINTER_MAC");
        volatile bool Connected = false;
        volatile bool Disposed = false;

        public BluetoothLEUnion(string serviceGuid, string writeCharacteristicGuid, string notifyCharacteristicGuid)
        {
        }

        //按MAC地址连接设备
        public Task SelectDeviceFromIdAsync(string mac)
        {
            return Task.Run(() => Connected = !Disposed && PrinterMac != null && string.Equals(mac, PrinterMac, StringComparison.OrdinalIgnoreCase));
        }

        public bool GetCurrentWriteObject()
        {
            return Connected;
        }

        public void Write(byte[] data)
        {
            if (!Connected || BitConverter.ToString(data) != "10-FF-30-12") return;
            //应答：指令4字节，2字节0，6字节地址
            byte[] re = new byte[12];
            Array.Copy(data, re, 4);
            string[] mac = PrinterMac.Split(':');
            for (int i = 0; i < 6; i++) re[6 + i] = Convert.ToByte(mac[i], 16);
            ValueChanged?.Invoke(MsgType.BleData, BitConverter.ToString(re), true, re);
        }

        public void Dispose()
        {
            Connected = false;
            Disposed = true;
        }
    }
}
