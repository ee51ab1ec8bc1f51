/*
 * Turns the status byte at the start of each device reply into a Chinese message for the failure
 * reports in DFU.
 */
namespace DFU_Program
{
    class ErrCode
    {
        /// <summary>
        /// Codes 0x00 to 0x0a have their own text, and any other value gets the undefined-error
        /// message, so the result is never empty.
        /// </summary>
        static public string ErrCodeToStr(byte Err)
        {
            string str = "";
            switch (Err)
            {
                case 0x00:
                    str = "无错误";
                    break;
                case 0x01:
                    str = "未知指令";
                    break;
                case 0x02:
                    str = "发送数据格式错误";
                    break;
                case 0x03:
                    str = "目标存储器不存在";
                    break;
                case 0x04:
                    str = "升级起始未知对齐错误";
                    break;
                case 0x05:
                    str = "升级内容超过规定范围";
                    break;
                case 0x06:
                    str = "目标存储器写保护";
                    break;
                case 0x07:
                    str = "升级包顺序错误";
                    break;
                case 0x08:
                    str = "存储器初始化失败";
                    break;
                case 0x09:
                    str = "存储器写失败";
                    break;
                case 0x0a:
                    str = "写入内容校验失败";
                    break;
                default:
                    str = "未定义错误代码";
                    break;
            }
            return str;
        }
    }
}
