/*
 * Holds identity strings parsed from the ASCII reply to the device-info command. The byte
 * overloads decode the bytes as ASCII and pass the text on to the string overload. That overload
 * splits the text on commas and then on colons, and stores the value of each recognised key in its
 * field.
 */
using System;
using System.Text;

namespace DFU_Program
{
    class DeviceInf
    {
        /// <summary>
        /// Each field starts as "未知" and keeps that value unless the reply contains its key.
        /// </summary>
        public string Company = "未知";//公司
        public string Brand = "未知";//品牌
        public string ProductModel = "未知";//设备型号
        public string HardwareVersion = "未知";//硬件版本
        public string FirmwareVersion = "未知";//固件版本
        public string BootJumpAddr = "未知";//BOOT JUMP地址
        public string BootMaxAppSize = "未知";
        public string BootZiku = "未知";//BOOT字库类型
        public string BootZikuSize = "未知";//字库大小
        public string BootCPUID = "未知";//boot cpuid

        public string APPSoftName = "未知";//APP 软件名
        public string SoftwareVersion = "未知";//应用软件版本
        //解析设备信息
        public int GetDeviceInf(byte[] InfData)
        {
            // ASCII decoding turns bytes above 0x7F into '?', and any bytes after the last pair,
            // zeros included, become part of the last value.
            string InfString = System.Text.ASCIIEncoding.ASCII.GetString(InfData);

            return GetDeviceInf(InfString);
        }
        //解析设备信息
        public int GetDeviceInf(byte[] InfData, int len )
        {
            string InfString = System.Text.ASCIIEncoding.ASCII.GetString(InfData,0,len);

            return GetDeviceInf(InfString);
        }
        //解析设备信息
        public int GetDeviceInf(string InfStr)
        {
            // Example: "CO:X,FV:1.2,JA:08:00" sets Company to "X" and FirmwareVersion to "1.2".
            // The JA entry splits into three parts and is skipped, as are unknown keys. A repeated
            // key keeps its last value, and the result is 1 whatever the input.
            string[] para = InfStr.Split(',');//分割
            foreach (var par in para)
            {
                string[] PAR = par.Split(':');
                if (PAR.Length == 2)
                {
                    switch (PAR[0])
                    {
                        case "CO":
                            Company = PAR[1];
                            break;
                        case "BR":
                            Brand = PAR[1];
                            break;
                        case "PR":
                            ProductModel = PAR[1];
                            break;
                        case "HV":
                            HardwareVersion = PAR[1];
                            break;
                        case "FV":
                            FirmwareVersion = PAR[1];
                            break;
                        case "JA":
                            BootJumpAddr = PAR[1];
                            break;
                        case "MS":
                            BootMaxAppSize = PAR[1];
                            break;
                        case "ZK":
                            BootZiku = PAR[1];
                            break;
                        case "ZS":
                            BootZikuSize = PAR[1];
                            break;
                        case "CID":
                            BootCPUID = PAR[1];
                            break;
                        case "AN":
                            APPSoftName = PAR[1];
                            break;
                        case "SV":
                            SoftwareVersion = PAR[1];
                            break;
                    }
                }
            }
            return 1;
        }

    }
}
