/*
 * Finds one USB printer by its vendor and product ID strings and sends a firmware or font image to
 * it over a small request/reply command protocol. IsConnected stores the matching printer in the
 * shared static DFU_DEV, and Upgrade, SendComm and Reboot all use it, so IsConnected must return
 * true first. Upgrade loads the file into an Updata, opens the device and passes it to
 * UpdataonefileToUsb, which runs five steps in order: query device info, send the control/erase
 * command, stream the packets, verify the checksum, and query info again. Each step reports
 * through the ProgressChangeDele callback.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DFU_Program
{
    class DFU
    {
        /// <summary>
        /// These are compared as whole strings with PRINTER_VID and PRINTER_PID, so they must match
        /// that exact text, prefix included.
        /// </summary>
        static string VID = "VID_09E2";
        static string PID = "PID_106D";

        static Updata Updata;
        /// <summary>
        /// Set only by IsConnected; Upgrade and Reboot open and close it around each use.
        /// </summary>
        static UsbDevice_Printer DFU_DEV;
        //检测设备是否连接
        static public bool IsConnected()
        {
            bool jg = false;
            List<UsbDevice_Printer> USBDEVlist = UsbDevice_Printer.GetPrinterList();
            // DFU_DEV is overwritten for each printer examined, so on a miss it holds the last
            // printer in the list; only a true result means it is the target.
            for (int i = 0; i < USBDEVlist.Count; i++)
            {
                DFU_DEV = USBDEVlist[i];
                if (DFU_DEV.PRINTER_VID.Equals(VID) && (DFU_DEV.PRINTER_PID.Equals(PID)))
                {
                    jg = true;
                    break;
                }
            }
            return jg;
        }
        /// <summary>
        /// Status messages pass -1 for progress1 and Style 0; the data loop passes the packet
        /// percentage with Style 1 and "*". progress2 carries a coarse stage value of 0, 20, 80 or
        /// 100, and jg is passed through unchanged.
        /// </summary>
        public delegate void ProgressChangeDele(bool jg, int progress1, int progress2, int Style, string info1, string info2);
        /// <summary>
        /// Returns 0 on success and -1 on any failure, so the stage codes from UpdataonefileToUsb
        /// are not passed on. Application images go to one of two fixed start addresses chosen by
        /// Update_Pro_Flag; font data starts at 0.
        /// </summary>
        static public int Upgrade(bool jg, string path, ProgressChangeDele ProgressChange, FlashSel flashSel,bool Update_Pro_Flag)
        {
            int jg1 = 0;
            Updata = new Updata();
            Updata.BeiZhu = "APP ";
            Updata.FileName = path;
            Updata.Ver = "未知";
            Updata.FlashSel = (byte)flashSel;
            //读取数据文件
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, (int)fs.Length);
            fs.Close();
            UInt32 Addr = 0;
            if (flashSel == FlashSel.FlashSel_app)
            {
                if (Update_Pro_Flag)
                {
                    Addr = 0x08008000;
                    Updata.Update_Produce_mode = true;
                    
                }
                else
                {
                    Addr = 0x0802D800;
                    Updata.Update_Produce_mode = false;
                }
            }
            else if (flashSel == FlashSel.FlashSel_font)
            {
                Addr = 0x00000000;
            }

            // ReadFile returns non-zero for an empty file, so that case stops here, before the
            // device is opened.
            if (Updata.ReadFile(Addr, data) == 0)
            {
                if (ProgressChange != null) ProgressChange.Invoke(jg, -1, 0, 0, ">文件读取完成", "文件读取完成");
            }
            else
            {
                if (ProgressChange != null) ProgressChange.Invoke(jg, -1, 0, 0, ">文件读取失败", "文件读取失败");
                jg1 = -1;
                return jg1;
            }

            if (DFU_DEV.Open() == false)
            {
                if (ProgressChange != null) ProgressChange.Invoke(jg, -1, 0, 0, ">USB打开失败", "USB打开失败");
                jg1 = -1;
                return jg1;
            }
            if (UpdataonefileToUsb(jg, Updata, ProgressChange) != 0)
            {
                // The device is closed on the failure path too, so a failed transfer does not
                // leave the USB handle open.
                DFU_DEV.Close();
                jg1 = -1;
                return jg1;
            }
            DFU_DEV.Close();
            if (ProgressChange != null) ProgressChange.Invoke(jg, -1, 0, 0, ">升级完成", "升级完成");
            return jg1;
        }
        public enum FlashSel
        {
            FlashSel_app=0,
            FlashSel_font=1,
        }
        /// <summary>
        /// Frames the command with Protocol.Package, writes it with a fixed 2000 ms timeout, then
        /// reads into a 1024-byte buffer and returns a copy of whatever array Read leaves there. It
        /// returns 1 in every case, so a timeout or bad reply only shows up when the caller parses
        /// redata and checks the type and status byte.
        /// </summary>
        static public int SendComm(byte Type, byte[] Para, int Paralen, out byte[] redata, int readlength, int readTimeout)
        {
            redata = new byte[0];
            byte[] data = Protocol.Package(Type, Para, (UInt32)Paralen);
            DFU_DEV.Write(data, 2000);

            byte[] a = new byte[1024];
            DFU_DEV.Read(ref a, readlength, readTimeout);
            redata = new byte[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                redata[i] = a[i];
            }
            return 1;
        }
        static public int SendComm(byte Type, byte[] Para, out byte[] redata, int readlength, int readTimeout)
        {
            return SendComm(Type, Para, Para.Length, out redata, readlength, readTimeout);
        }
        /// <summary>
        /// Used for commands without parameters, such as the info query 0x02 and the reboot command
        /// 0x07.
        /// </summary>
        static public int SendComm(byte Type, out byte[] redata, int readlength, int readTimeout)
        {
            return SendComm(Type, new byte[0], out redata, readlength, readTimeout);
        }
        /// <summary>
        /// Returns 0 on success or a code for the stage that failed: 6 for the first info query, 7
        /// for the control command, 8 for a data packet, 9 for verification, and 10 for the final
        /// query. A stage succeeds only when the reply's type equals the command byte and its first
        /// parameter byte is 0x00; otherwise that byte is decoded by ErrCode for the message.
        /// </summary>
        static int UpdataonefileToUsb(bool jg, Updata ud, ProgressChangeDele DisplayUpdatePro)
        {
            int jg1 = 0;

            byte[] rebuff;
            byte TypeRe = 0;
            // An empty delegate replaces a null callback so that the Invoke calls below need no
            // null checks.
            if (DisplayUpdatePro == null) DisplayUpdatePro = delegate { };

            //1查询设备参数
            DisplayUpdatePro.Invoke(jg, -1, 0, 0, ">查询设备参数:", "查询设备参数");
            if (SendComm(0x02, out rebuff, 300, 3000) == 1)
            {
                byte[] ParaRe;
                Protocol.AnalyzePacket(rebuff, out TypeRe, out ParaRe);
                DeviceInf DEV_INF = new DeviceInf();
                if (TypeRe == 0x02 && ParaRe[0] == 0x00)
                {
                    DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 查询设备参数成功", "查询设备参数成功");
                    // Byte 0 is the status, and the rest is the ASCII key:value list that
                    // DeviceInf parses.
                    byte[] DEVData = new byte[ParaRe.Length - 1];
                    for (jg1 = 0; jg1 < DEVData.Length; jg1++)
                    {
                        DEVData[jg1] = ParaRe[jg1 + 1];
                    }
                    DEV_INF.GetDeviceInf(DEVData);
                }
                else
                {
                    DisplayUpdatePro.Invoke(jg, -1, 0, 0, "查询设备参数失败" + TypeRe.ToString("X2") + " " + ErrCode.ErrCodeToStr(ParaRe[0]), "查询设备参数失败");
                    return 6;
                }
            }
            else
            {
                return 6;
            }
            DisplayUpdatePro.Invoke(jg, -1, 0, 0, ">发送升级控制命令:", "发送升级控制命令");
            //2 发送升级控制命令
            byte[] Para = new byte[9];
            Para[0] = ud.FlashSel;
            Protocol.Uint32ToByte(Para, 1, ud.StartAddr);
            Protocol.Uint32ToByte(Para, 5, ud.EndAddr);
            if (SendComm(0x03, Para, out rebuff, 100, 5000) == 1)
            {
                //解析包
                byte[] ParaRe;
                Protocol.AnalyzePacket(rebuff, out TypeRe, out ParaRe);
                //解析参数是否正常
                if (TypeRe == 0x03 && ParaRe[0] == 0x00)
                {
                    DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 所需空间擦除成功", "所需空间擦除成功");
                }
                else
                {
                    DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 升级控制命令失败" + TypeRe.ToString("X2") + " " + ErrCode.ErrCodeToStr(ParaRe[0]), "升级控制命令失败");
                    return 7;
                }
            }
            else
            {
                return 7;
            }
            DisplayUpdatePro.Invoke(jg, -1, 0, 0, ">升级数据写入中:", "升级数据写入中");
            //3 发送升级升级数据包
            string pinfo = "";
            if (ud.FlashSel == (byte)FlashSel.FlashSel_app) pinfo = "正在写固件数据";
            else if (ud.FlashSel == (byte)FlashSel.FlashSel_font) pinfo = "正在写字库数据";
            // Each data command carries FlashSel, the packet index as 4 big-endian bytes, the
            // length as 2 big-endian bytes, and then the data, so a full packet makes 263
            // parameter bytes. Packets go strictly in index order with one reply each, and the
            // first rejected packet ends the run with 8.
            byte[] Para1 = new byte[7];
            Para1[0] = ud.FlashSel;
            for (jg1 = 0; jg1 < ud.PacketNum; jg1++)
            {
                Protocol.Uint32ToByte(Para1, 1, (UInt32)jg1);
                byte[] pdata = ud.GetPacket((UInt32)jg1);
                Para1[5] = (byte)(pdata.Length / 256);
                Para1[6] = (byte)(pdata.Length % 256);
                byte[] Para2 = new byte[Para1.Length + pdata.Length];
                for (int i = 0; i < Para1.Length; i++)
                {
                    Para2[i] = Para1[i];
                }
                for (int i = 0; i < pdata.Length; i++)
                {
                    Para2[Para1.Length + i] = pdata[i];
                }

                if (SendComm(0x04, Para2, out rebuff, 100, 3000) == 1)
                {
                    //解析包
                    byte[] ParaRe;
                    Protocol.AnalyzePacket(rebuff, out TypeRe, out ParaRe);
                    //解析参数是否正常
                    if (TypeRe == 0x04 && ParaRe[0] == 0x00)
                    {
                    }
                    else
                    {

                        DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 升级中失败" + TypeRe.ToString("X2") + " " + ErrCode.ErrCodeToStr(ParaRe[0]), " 升级中失败");
                        return 8;
                    }
                }
                else
                {
                    return 8;
                }
                // Integer division, with the last packet forced to 100. Example: PacketNum 3
                // reports 0, 33, then 100.
                int progr;
                if (jg1 == (ud.PacketNum - 1)) progr = 100;
                else progr = (int)(jg1 * 100 / ud.PacketNum);
                DisplayUpdatePro.Invoke(jg, progr, progr, 1, "*", pinfo);

            }
            DisplayUpdatePro.Invoke(jg, -1, 100, 0, "\r\n 升级数据写入完毕", "升级数据写入完毕");
            DisplayUpdatePro.Invoke(jg, -1, 0, 0, ">升级数据校验中:", "升级数据校验中");
            //4 数据校验
            Para[0] = ud.FlashSel;
            Protocol.Uint32ToByte(Para, 1, ud.StartAddr);
            Protocol.Uint32ToByte(Para, 5, ud.EndAddr);
            if (SendComm(0x06, Para, out rebuff, 100, 40000) == 1)
            {

                //解析包
                byte[] ParaRe;
                Protocol.AnalyzePacket(rebuff, out TypeRe, out ParaRe);
                //解析参数是否正常
                if (TypeRe == 0x06 && ParaRe[0] == 0x00)
                {
                    // The device's 32-bit byte-sum, big-endian, compared with Updata.Check.
                    UInt32 Check = 0;
                    Check += (UInt32)ParaRe[1] << 24;
                    Check += (UInt32)ParaRe[2] << 16;
                    Check += (UInt32)ParaRe[3] << 8;
                    Check += (UInt32)ParaRe[4];
                    if (ud.Check == Check)
                    {
                        DisplayUpdatePro.Invoke(jg, -1, 20, 0, " 校验成功", "校验成功");
                    }
                    else
                    {
                        DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 校验失败" + ud.Check.ToString("X8") + " " + Check.ToString("X8"), "校验失败");
                        return 9;
                    }
                }
                else
                {
                    DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 校验命令失败" + TypeRe.ToString("X2") + " " + ErrCode.ErrCodeToStr(ParaRe[0]), "校验命令失败");
                    return 9;
                }
            }
            else
            {
                return 9;
            }
            // This repeats step 1 with a 2000 ms timeout; a failure here returns 10 even though
            // the data has already been verified.
            DisplayUpdatePro.Invoke(jg, -1, 80, 0, ">查询升级后的设备参数:", "查询升级后的设备参数");
            //5查询设备参数
            if (SendComm(0x02, out rebuff, 300, 2000) == 1)
            {
                byte[] ParaRe;
                Protocol.AnalyzePacket(rebuff, out TypeRe, out ParaRe);
                if (TypeRe == 0x02 && ParaRe[0] == 0x00)
                {
                    DisplayUpdatePro.Invoke(jg, -1, 100, 0, " 查询升级后设备参数成功", "查询升级后设备参数成功");
                    DeviceInf DEV_INF = new DeviceInf();
                    // Byte 0 of the reply is the status, as in the first query.
                    byte[] DEVData = new byte[ParaRe.Length - 1];
                    Array.Copy(ParaRe, 1, DEVData, 0, DEVData.Length);
                    DEV_INF.GetDeviceInf(DEVData);
                }
                else
                {
                    DisplayUpdatePro.Invoke(jg, -1, 0, 0, " 查询设备参数失败" + TypeRe.ToString("X2") + " " + ErrCode.ErrCodeToStr(ParaRe[0]), "查询设备参数失败");
                    return 10;
                }
            }
            else
            {
                return 10;
            }
            return 0;
        }
        /// <summary>
        /// Sends 0x07 with a 100 ms read timeout and ignores both the result and the reply.
        /// </summary>
        static public void  Reboot()
        {
            byte[] rebuff =null;
            DFU_DEV.Open();
            SendComm(0x07, out rebuff, 100, 100);
            DFU_DEV.Close();
        }

    }
}
