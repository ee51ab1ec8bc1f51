// 替身（stand-in）：本机没有USB打印机，此类模拟一台打印机，只提供 DFUProgram 调用的成员。
// 初始状态取自环境变量 DFU_PRINTER：normal（默认，正常模式）、boot（DFU模式）、none（未连接）。
// 正常模式枚举为 VID_09C5/PID_0386，收到 10 FF 12 AA AA 后进入DFU模式，枚举为 VID_09E2/PID_106D；
// DFU模式按 Protocol 的帧格式应答升级指令，0x07 重启回正常模式。
// 测试可置 FlashFault，使写入的数据出错，校验和与文件不符。
using System;
using System.Collections.Generic;
using System.Text;

namespace DFU_Program
{
    class UsbDevice_Printer
    {
        static string Mode = Environment.GetEnvironmentVariable("DFU_PRINTER") ?? "normal";
        static List<byte> FlashData = new List<byte>();//已写入的数据
        static UInt32 NextIndex = 0;//下一个应收的包序号
        static byte[] ReData = new byte[0];//待读取的应答
        static public bool FlashFault = false;//写入出错（测试用）

        public string PRINTER_VID;
        public string PRINTER_PID;

        //枚举当前连接的打印机
        static public List<UsbDevice_Printer> GetPrinterList()
        {
            List<UsbDevice_Printer> list = new List<UsbDevice_Printer>();
            if (Mode == "normal") list.Add(new UsbDevice_Printer { PRINTER_VID = "VID_09C5", PRINTER_PID = "PID_0386" });
            else if (Mode == "boot") list.Add(new UsbDevice_Printer { PRINTER_VID = "VID_09E2", PRINTER_PID = "PID_106D" });
            return list;
        }
        static public UsbDevice_Printer GetPrinter(string vid, string pid)
        {
            foreach (var dev in GetPrinterList())
            {
                if (dev.PRINTER_VID.Equals(vid, StringComparison.OrdinalIgnoreCase) && dev.PRINTER_PID.Equals(pid, StringComparison.OrdinalIgnoreCase)) return dev;
            }
            return null;
        }
        public bool Open()
        {
            return GetPrinter(PRINTER_VID, PRINTER_PID) != null;
        }
        public void Close()
        {
        }
        public void Write(byte[] data, int timeout)
        {
            ReData = new byte[0];
            if (Mode == "normal")
            {
                //切换到DFU模式
                if (BitConverter.ToString(data) == "10-FF-12-AA-AA") Mode = "boot";
                return;
            }
            byte Type;
            byte[] Para;
            if (Mode != "boot" || Protocol.AnalyzePacket(data, out Type, out Para) != 1) return;
            byte[] re = { 0x00 };
            switch (Type)
            {
                case 0x02://查询设备参数：状态00，后跟设备信息
                    re = Encoding.ASCII.GetBytes("\0BR:STUB,PR:USB-PRINTER,FV:BOOT");
                    break;
                case 0x03://擦除
                    FlashData.Clear();
                    NextIndex = 0;
                    break;
                case 0x04://数据包：序号4字节，长度2字节，数据
                    if ((UInt32)(Para[1] << 24 | Para[2] << 16 | Para[3] << 8 | Para[4]) != NextIndex)
                    {
                        re[0] = 0x07;
                        break;
                    }
                    for (int i = 0; i < Para[5] * 256 + Para[6]; i++) FlashData.Add((byte)(Para[7 + i] ^ (FlashFault ? 1 : 0)));
                    NextIndex++;
                    break;
                case 0x06://校验：已写入数据的字节和
                    UInt32 sum = 0;
                    foreach (byte b in FlashData) sum += b;
                    re = new byte[5];
                    Protocol.Uint32ToByte(re, 1, sum);
                    break;
                case 0x07://重启，不应答
                    Mode = "normal";
                    return;
                default:
                    re[0] = 0x01;
                    break;
            }
            ReData = Protocol.Package(Type, re);
        }
        public void Read(ref byte[] data, int readlength, int timeout)
        {
            data = ReData;
            ReData = new byte[0];
        }
    }
}
